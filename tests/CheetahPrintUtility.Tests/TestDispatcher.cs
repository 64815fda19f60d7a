using Microsoft.Maui.Dispatching;

namespace CheetahPrintUtility.Tests;

/// <summary>
/// Runs dispatched work inline, so bound values can change outside a phone's UI thread.
/// </summary>
public class TestDispatcher : IDispatcher, IDispatcherProvider
{
    static TestDispatcher() => DispatcherProvider.SetCurrent(new TestDispatcher());

    public static void Install() { }

    public bool IsDispatchRequired => false;
    public IDispatcher GetForCurrentThread() => this;
    public bool Dispatch(Action action) { action(); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
}
