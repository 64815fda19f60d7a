/*
 * Implements the logger base's four severities by appending timestamped lines to one file, and
 * returns the whole file when the log is read.
 */
using CheetahPrintUtility.BaseClasses;

namespace CheetahPrintUtility.Logging;

/// <summary>
/// Writes the log to app.log in the app's data folder, one line per message.
/// </summary>
public class FileLogger : LoggerBase
{
    private readonly string _path = Path.Combine(FileSystem.AppDataDirectory, "app.log");

    /// <summary>
    /// Returns an empty string until the first message is logged, because the first append is what
    /// creates the file.
    /// </summary>
    public override string GetLogContents() => File.Exists(_path) ? File.ReadAllText(_path) : string.Empty;

    protected override void LogDebugMessage(string message) => Append("DEBUG", message);
    protected override void LogInfoMessage(string message) => Append("INFO", message);
    protected override void LogWarnMessage(string message) => Append("WARN", message);
    protected override void LogErrorMessage(string message) => Append("ERROR", message);

    private void Append(string severity, string message)
    {
        File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {severity} {message}{Environment.NewLine}");
    }
}
