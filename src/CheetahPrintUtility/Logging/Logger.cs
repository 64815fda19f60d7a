/*
 * Maps each severity to the matching call on the shared proxy logger. It passes along the caller's
 * type, plus the member, file and line that the caller information attributes fill in.
 */
using System.Runtime.CompilerServices;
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
    public static void LogMessage(LoggerSeverities severity, string message, Type callerType, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        switch (severity)
        {
            case LoggerSeverities.Debug: ProxyLogger.Instance.Debug(callerType, message, memberName, sourceFilePath, sourceLineNumber); break;
            case LoggerSeverities.Info: ProxyLogger.Instance.Info(callerType, message, memberName, sourceFilePath, sourceLineNumber); break;
            case LoggerSeverities.Warn: ProxyLogger.Instance.Warn(callerType, message, memberName, sourceFilePath, sourceLineNumber); break;
            // Error, and any value outside the enum, lands here. The error call gets no exception
            // object, only the message.
            default: ProxyLogger.Instance.Error(callerType, null, message, memberName, sourceFilePath, sourceLineNumber); break;
        }
    }
}
