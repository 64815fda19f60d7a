/*
 * Base for BLE requests that complete once with a success flag. The first
 * SetWasCompletedSuccessfully value settles Completed for awaiters and later values are dropped,
 * yet the subclass hook still runs on every call.
 */
namespace GARVARO.Ble;

public abstract class BleRequest
{
    public abstract bool IsOk { get; }

    private TaskCompletionSource<bool> _completed = new();

    public Task<bool> Completed => _completed.Task;

    public void SetWasCompletedSuccessfully(bool value)
    {
        _completed.TrySetResult(value);
        WasCompletedSuccessfullyChanged(value);
    }

    public bool IsCompleted => _completed.Task.IsCompleted;

    protected virtual void WasCompletedSuccessfullyChanged(bool value)
    {
    }
}
