using System;

namespace GARVARO.MonitoringEngine
{
    public class DetachableCallback<T> where T : class
    {
        // should use "volatile" so compiler doesn't optimize out _callback access
        private readonly object _lockObject;
        private volatile Action<T> _callback;

        public DetachableCallback(Action<T> callback)
        {
            _lockObject = new object();
            _callback = callback;
        }

        public void Detach()
        {
            // Detach takes the same lock as Execute, so once it returns no callback is still
            // running or will start.
            lock (_lockObject)
                _callback = null;
        }

        public void Execute(T value)
        {
            // The callback runs while holding the lock, so Detach waits for a running call to
            // finish.
            lock (_lockObject)
                _callback?.Invoke(value);
        }
    } // end
}
