// Part of the plain engine stand-in: Debug and the logger, writing to the console.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum LogOption { None = 0, NoStacktrace = 1 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    // writes to the console and raises Application.logMessageReceived
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, message, logType == LogType.Log ? "" : new StackTrace(3, false).ToString());
        }

        public void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        static readonly object s_lock = new object();

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (s_lock)
            {
                switch (type)
                {
                    case LogType.Log: Console.Out.WriteLine(message); break;
                    case LogType.Warning: Console.Error.WriteLine("Warning: " + message); break;
                    case LogType.Exception: Console.Error.WriteLine("Exception: " + stackTrace); break;
                    default: Console.Error.WriteLine(type + ": " + message); break;
                }
            }
            Application.RaiseLog(message, stackTrace, type);
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType != LogType.Exception) return logType <= filterLogType;
            return false;
        }

        static string S(object message) { return message == null ? "Null" : message is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : message.ToString(); }

        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", S(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, S(message)); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void Log(string tag, object message) { Log(LogType.Log, tag, message); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag, message); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag, message); }
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) { if (logEnabled) logHandler.LogException(exception, null); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug
    {
        static readonly ILogger s_Logger = new Logger(new ConsoleLogHandler());

        public static ILogger unityLogger { get { return s_Logger; } }
        public static ILogger logger { get { return s_Logger; } }
        /// <summary>
        /// isDebugBuild is settable here and starts as true. Unity's is read-only and reflects the
        /// build.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) { s_Logger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { ((Logger)s_Logger).Log(LogType.Log, message, context); }
        public static void LogFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Log, format, args); }
        public static void LogFormat(Object context, string format, params object[] args) { ((Logger)s_Logger).LogFormat(LogType.Log, context, format, args); }
        public static void LogWarning(object message) { s_Logger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { ((Logger)s_Logger).Log(LogType.Warning, message, context); }
        public static void LogWarningFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Warning, format, args); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { ((Logger)s_Logger).LogFormat(LogType.Warning, context, format, args); }
        public static void LogError(object message) { s_Logger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { ((Logger)s_Logger).Log(LogType.Error, message, context); }
        public static void LogErrorFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Error, format, args); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { ((Logger)s_Logger).LogFormat(LogType.Error, context, format, args); }
        public static void LogException(Exception exception) { s_Logger.LogException(exception); }
        public static void LogException(Exception exception, Object context) { ((Logger)s_Logger).LogException(exception, context); }
        public static void LogAssertion(object message) { s_Logger.Log(LogType.Assert, message); }
        public static void LogAssertionFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Assert, format, args); }

        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        /// <summary>
        /// The context argument is dropped here, unlike Unity, which passes it to the logger with
        /// the message.
        /// </summary>
        public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) s_Logger.LogFormat(LogType.Assert, format, args); }

        /// <summary>
        /// The DrawLine and DrawRay overloads, Break and ClearDeveloperConsole have empty bodies in
        /// this stub. In the Unity editor, the lines show in the Scene view and Break pauses play
        /// mode.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
