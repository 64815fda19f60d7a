using System.Runtime.CompilerServices;

namespace PrintEngine.Logging
{
    /// <summary>
    /// A log sink. The caller's member, file and line are filled in by the compiler.
    /// </summary>
    public interface ILogger
    {
        void Debug(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Info(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Warn(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Error(Type callerType, object ex, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    }

    /// <summary>
    /// The libraries log through Instance; it forwards to the logger the app installs in Logger
    /// and drops everything until then.
    /// </summary>
    public sealed class ProxyLogger : ILogger
    {
        public static ProxyLogger Instance { get; } = new ProxyLogger();

        public ILogger Logger { get; set; }

        public void Debug(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            => Logger?.Debug(callerType, message, memberName, sourceFilePath, sourceLineNumber);

        public void Info(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            => Logger?.Info(callerType, message, memberName, sourceFilePath, sourceLineNumber);

        public void Warn(Type callerType, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            => Logger?.Warn(callerType, message, memberName, sourceFilePath, sourceLineNumber);

        public void Error(Type callerType, object ex, string message, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            => Logger?.Error(callerType, ex, message, memberName, sourceFilePath, sourceLineNumber);
    }
}
