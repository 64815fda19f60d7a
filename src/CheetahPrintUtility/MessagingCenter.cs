namespace CheetahPrintUtility;

/// <summary>
/// Messages between pages. MAUI 10 made its own MessagingCenter internal; this one keeps the two
/// calls the app makes. A subscriber hears the messages of that name sent by TSender.
/// </summary>
public static class MessagingCenter
{
    private static readonly List<(Type Sender, string Message, Action<object> Callback)> _subscriptions = new();

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
    {
        lock (_subscriptions)
        {
            _subscriptions.Add((typeof(TSender), message, sender => callback((TSender)sender)));
        }
    }

    public static void Send<TSender>(TSender sender, string message) where TSender : class
    {
        List<Action<object>> callbacks;
        lock (_subscriptions)
        {
            callbacks = _subscriptions.Where(item => item.Message == message && item.Sender.IsInstanceOfType(sender)).Select(item => item.Callback).ToList();
        }
        foreach (var callback in callbacks)
        {
            callback(sender);
        }
    }
}
