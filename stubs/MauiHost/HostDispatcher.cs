// Stand-in for the phone's UI thread (part of the host program that plays the platform).
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace StandIn.MauiHost;

/// <summary>
/// One UI thread that runs the work dispatched to it in order.
/// </summary>
public sealed class HostDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _busy;

    public HostDispatcher()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    /// <summary>
    /// True while work is queued or running.
    /// </summary>
    public bool IsBusy => _queue.Count > 0 || Volatile.Read(ref _busy) > 0;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    /// <summary>
    /// Runs the work on the UI thread and waits for it, including what it awaits.
    /// </summary>
    public T Run<T>(Func<Task<T>> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(async () =>
        {
            try
            {
                done.SetResult(await work());
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref _busy);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"host: unhandled on the UI thread: {ex}");
            }
            finally
            {
                Interlocked.Decrement(ref _busy);
            }
        }
    }

    private sealed class Context(HostDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object state) => dispatcher.Dispatch(() => callback(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Timer(HostDispatcher dispatcher) : IDispatcherTimer
    {
        private System.Threading.Timer _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            _timer = new System.Threading.Timer(_ => dispatcher.Dispatch(() =>
            {
                Tick?.Invoke(this, EventArgs.Empty);
                if (!IsRepeating)
                {
                    Stop();
                }
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
