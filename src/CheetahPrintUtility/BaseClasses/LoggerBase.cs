using System.Diagnostics;
using System.Runtime.CompilerServices;
using PrintEngine.Logging;

namespace CheetahPrintUtility.BaseClasses;

/// <summary>
/// Turns the ILogger overloads into four abstract sinks. Subclasses only decide where the text is
/// stored and how it is read back.
/// </summary>
public abstract class LoggerBase : ILogger
{
    /// <summary>
    /// Guards every public logging call so that only one message reaches the Log*Message methods at
    /// a time. The overloads call each other while holding it. This works because C# lock is
    /// reentrant on the same thread.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Gets a value indicating whether debug is enabled for this logger
    /// </summary>
    public bool IsDebugEnabled => false;

    /// <summary>
    /// Gets a value indicating whether info is enabled for this logger
    /// </summary>
    public bool IsInfoEnabled => true;

    /// <summary>
    /// Gets a value indicating whether warning is enabled for this logger
    /// </summary>
    public bool IsWarnEnabled => true;

    /// <summary>
    /// Gets a value indicating whether errors are enabled for this logger
    /// </summary>
    public bool IsErrorEnabled => true;

    /// <summary>
    /// Gets the contents of the current log file.
    /// </summary>
    /// <returns>Log file contents as a <see langword="string"/>.</returns>
    public abstract string GetLogContents();

    /// <summary>
    /// Log a debug message, includes caller info.
    /// </summary>
    /// <param name="callerType">Current type.</param>
    /// <param name="message">Log message.</param>
    /// <param name="memberName">Name of the method where the exception was thrown.</param>
    /// <param name="sourceFilePath">Source file path where the exception was thrown.</param>
    /// <param name="sourceLineNumber">Line number in the source file where the exception was thrown.</param>
    public void Debug(Type callerType, string message,
        [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            Debug($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    /// <summary>
    /// Every Debug overload ends up here, so debug text is built and then always discarded.
    /// LogDebugMessage is never called from this class, which matches IsDebugEnabled returning
    /// false.
    /// </summary>
    public void Debug(string message)
    {
        // ignore debug on windows.
    }

    public void Debug(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Debug(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Debug(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Debug(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void DebugFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            // string.Format throws FormatException when the format refers to more arguments than
            // were supplied. The lock is released as the exception leaves the block.
            Debug(string.Format(format, args));
        }
    }

    /// <summary>
    /// Log an info message, includes caller info.
    /// </summary>
    /// <param name="callerType">Current type.</param>
    /// <param name="message">Log message.</param>
    /// <param name="memberName">Name of the method where the exception was thrown.</param>
    /// <param name="sourceFilePath">Source file path where the exception was thrown.</param>
    /// <param name="sourceLineNumber">Line number in the source file where the exception was thrown.</param>
    public void Info(Type callerType, string message,
        [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            // Caller arguments are filled in by the compiler only when the caller omits them,
            // giving e.g. "C:\src\Job.cs (42) - App.Job.Run: started".
            Info($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    public void Info(string message)
    {
        lock (_lock)
        {
            LogInfoMessage(message);
        }
    }

    public void Info(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Info(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Info(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Info(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void InfoFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            Info(string.Format(format, args));
        }
    }

    /// <summary>
    /// Log a warning message, includes caller info.
    /// </summary>
    /// <param name="callerType">Current type.</param>
    /// <param name="message">Log message.</param>
    /// <param name="memberName">Name of the method where the exception was thrown.</param>
    /// <param name="sourceFilePath">Source file path where the exception was thrown.</param>
    /// <param name="sourceLineNumber">Line number in the source file where the exception was thrown.</param>
    public void Warn(Type callerType, string message,
        [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            Warn($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    public void Warn(string message)
    {
        lock (_lock)
        {
            LogWarnMessage(message);
        }
    }

    public void Warn(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Warn(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Warn(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Warn(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void WarnFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            Warn(string.Format(format, args));
        }
    }


    /// <summary>
    /// Log an error message, includes caller info.
    /// </summary>
    /// <param name="callerType">Current type.</param>
    /// <param name="ex">An <see cref="Exception"/> or <see cref="UnhandledExceptionEventArgs"/> to log.</param>
    /// <param name="message">Log message.</param>
    /// <param name="memberName">Name of the method where the exception was thrown.</param>
    /// <param name="sourceFilePath">Source file path where the exception was thrown.</param>
    /// <param name="sourceLineNumber">Line number in the source file where the exception was thrown.</param>
    public void Error(Type callerType, object ex, string message,
        [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        // ex is typed as object so that UnhandledExceptionEventArgs from an unhandled-exception
        // handler can be passed straight in. If neither it nor its ExceptionObject is an
        // Exception, only the caller location and message are logged, with no type prefix.
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);

            // The exception path gives e.g. "System.IO.IOException occurred in C:\src\Job.cs (42)
            // - App.Job.Run: send failed", then a newline and the demystified details.
            Error(string.IsNullOrWhiteSpace(exceptionDetails.Item2)
                ? $"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}"
                : $"{exceptionDetails.Item1} occurred in {sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}{Environment.NewLine}{exceptionDetails.Item2}");
        }
    }

    public void Error(string message)
    {
        lock (_lock)
        {
            LogErrorMessage(message);
        }
    }

    public void Error(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Error(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Error(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            Error(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void ErrorFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            Error(string.Format(format, args));
        }
    }


    /// <summary>
    /// Returns (exception type name, demystified ToString()). Returns two empty strings for null, a
    /// non-Exception object, or event args whose ExceptionObject is not an Exception.
    /// </summary>
    private static Tuple<string, string> GetExceptionDetails(object exception)
    {
        Exception? ex;

        if (exception is UnhandledExceptionEventArgs unhandledEx)
            ex = unhandledEx.ExceptionObject as Exception;
        else
            ex = exception as Exception;

        if (ex is null)
        {
            return new Tuple<string, string>(string.Empty, string.Empty);
        }
        else
        {
            // Demystify rewrites the stack trace into readable C# signatures, covering async
            // methods, lambdas and iterators, before ToString() is taken.
            var exceptionDetails = ex.Demystify().ToString();
            return new Tuple<string, string>(ex.GetType().ToString(), exceptionDetails);
        }
    }

    /// <summary>
    /// The result is "TypeName: message", a newline, then the details. With the empty tuple and
    /// message "x", the result is ": x" followed by a newline.
    /// </summary>
    private static string FormatExceptionMessageText(string message, Tuple<string, string> exceptionDetails)
    {
        return $"{exceptionDetails.Item1}: {message}{Environment.NewLine}{exceptionDetails.Item2}";
    }

    protected LoggerBase()
    {
    }

    /// <summary>
    /// Subclasses receive fully formatted text and are called while _lock is held. Calls made
    /// through this class therefore never overlap.
    /// </summary>
    protected abstract void LogDebugMessage(string message);
    protected abstract void LogInfoMessage(string message);
    protected abstract void LogWarnMessage(string message);
    protected abstract void LogErrorMessage(string message);
}
