/*
 * Declares launching an email composer and the outcomes that attempt can report.
 */
namespace CheetahPrintUtility.PlatformDependencies;

public enum StartEmailResult
{
    Sent,
    NotConfigured,
    Error,
    Cancelled
}

public interface IExternalApplicationUtil
{
    bool CanSendEmail();
    Task<StartEmailResult> StartEmail(string emailBody, string subject, bool sendLog);
}
