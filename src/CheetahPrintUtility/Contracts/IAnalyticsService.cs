/*
 * Declares the analytics contract: user id, tracking switch, event logging, and starting or
 * clearing super events.
 */
namespace CheetahPrintUtility.Contracts
{
    public interface IAnalyticsService
    {
        string UserId { get; set; }
        bool IsTrackingEnabled { get; set; }
        void LogEvent(string action, string label = null, long? value = null);
        void StartSuperEvent(string superEventName);
        void ClearSuperEventDetails();
    }
}
