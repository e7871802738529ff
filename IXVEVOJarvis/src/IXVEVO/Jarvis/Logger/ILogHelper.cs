/*
 * Defines the logging contract used across the program: a log file, an optional OOBE log and a
 * level limit, plus overloads of each call that take either a finished string or a Func built only
 * when needed. The trailing file and Action parameters carry CallerFilePath and CallerMemberName,
 * so the compiler fills them with the calling source file and member unless a caller passes them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// Writes log lines to the log file in the developer settings folder and to the console,
    /// at the levels the developer settings turn on. The source file and member of a line come
    /// from the caller; a true logIt (enableHub) flag writes the line whatever its level.
    /// </summary>
    public interface ILogHelper
    {
        /// <summary>
        /// A bare file name; in LogHelper it is combined with the log folder and defaults to the
        /// entry assembly's name plus ".log".
        /// </summary>
        string LogFileName { get; set; }

        /// <summary>
        /// In LogHelper this file is written only when both the name and OobeLogFolder are set,
        /// since neither has a default.
        /// </summary>
        string OobeLogFileName { get; set; }

        string OobeLogFolder { get; set; }

        bool IsLoggingEnabled { get; }

        bool IsOobeLoggingEnabled { get; }

        /// <summary>
        /// A line whose level, taken as a number, is at most this value is written; in LogHelper it
        /// is 0 when there are no settings.
        /// </summary>
        int MaxLogLevel { get; }

        /// <summary>
        /// In LogHelper this creates the log folder and writes a start line that reports the
        /// current switches.
        /// </summary>
        Task InitializeLog();

        /// <summary>
        /// Empties the main log, and the OOBE log as well when asked; in LogHelper a file that does
        /// not exist is not created.
        /// </summary>
        Task ClearLog(bool clearOobeLog);

        Task ForceSaveLog(bool includeOobeLog);

        void LogInfo(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogInfo(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// The Func overloads let the caller skip building a costly message; in LogHelper it is
        /// invoked only once a line will actually be written.
        /// </summary>
        void LogInfo(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogInfo(Func<string> message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// Same as the other overloads, but the caller chooses the level, so the line is filtered
        /// against MaxLogLevel at that level.
        /// </summary>
        void LogInfo(Func<string> message, LogLevel level, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogInfo(LogLevel level, string message, bool enableHub = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogInfo(LogLevel level, Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// In LogHelper the category's name is put in square brackets before the message, at Info
        /// level.
        /// </summary>
        void LogInfo(LogCategory category, string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogInfo(LogCategory category, Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogVerbose(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogVerbose(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// Writes at Debug level; this overload only takes a Func, so the message is never built
        /// when the line is skipped.
        /// </summary>
        void LogD(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogJSessionEventDump(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogJSessionEventDump(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// Entry and exit lines use the MethodEntryExit level, so they are normally hidden unless
        /// MaxLogLevel reaches it or logIt is true.
        /// </summary>
        void LogEnter(string message = "", [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogEnter(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogEnter(Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogEnter(bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogExit(string message = "", [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogExit(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogExit(Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogExit(bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogError(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogError(string message, bool enableHub, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogError(Func<string> message, bool enableHub = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// Written at Error level, with the message followed by the exception's full text, which
        /// includes its stack trace.
        /// </summary>
        void LogException(string message, Exception ex, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogException(Func<string> message, Exception ex, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogException(Exception ex, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        /// <summary>
        /// startTicks are DateTime ticks; in LogHelper the elapsed milliseconds since then are
        /// appended after the message.
        /// </summary>
        void LogTiming(string message, long startTicks, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");

        void LogTiming(Func<string> message, long startTicks, [CallerFilePath] string file = "", [CallerMemberName] string Action = "");
    }
}
