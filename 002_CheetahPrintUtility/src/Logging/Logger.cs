using PrintEngine.Logging;

namespace PE.Logging;

public enum LoggerSeverities
{
    Debug,
    Info,
    Warn,
    Error
}

/// <summary>
/// Logs one message through the app's logger at the given severity.
/// </summary>
public static class Logger
{
    public static void LogMessage(LoggerSeverities severity, string message, Type callerType)
    {
        switch (severity)
        {
            case LoggerSeverities.Debug: ProxyLogger.Instance.Debug(callerType, message); break;
            case LoggerSeverities.Info: ProxyLogger.Instance.Info(callerType, message); break;
            case LoggerSeverities.Warn: ProxyLogger.Instance.Warn(callerType, message); break;
            default: ProxyLogger.Instance.Error(callerType, null, message); break;
        }
    }
}
