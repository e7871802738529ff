/*
 * Implements ILogHelper on top of the developer settings, which are read again for every line, so
 * turning logging on or off or changing the level takes effect immediately. Every public log
 * method wraps its message in a Func and passes it, with a level and the caller's file and member,
 * to Write. Write filters by level and the switches, builds one line, and sends it to the console
 * and to the log files. File appends and ClearLog share one lock, so lines from several threads
 * never interleave with each other or with a truncation.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DevSettings;

namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// Writes log lines to LogFileName in the log folder (Logging.Basepath, else the developer
    /// settings folder), to the OOBE log while OOBE logging is on, and to the console while debug
    /// output is on. A line is written when logging is on and its level is at most MaxLogLevel.
    /// </summary>
    public class LogHelper : ILogHelper
    {
        #region Private Member Variables

        /// <summary>
        /// Static, so every LogHelper instance in the process takes the same lock, even when two of
        /// them write to the same file.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Can be null; Settings then falls back to DeveloperSettings.Default.
        /// </summary>
        private readonly IDeveloperSettings _devSettings;

        #endregion

        #region Constructor

        public LogHelper(IDeveloperSettings devSettings)
        {
            _devSettings = devSettings;
            // GetEntryAssembly can return null, and the name then falls back to "IXVEVO", which
            // gives "IXVEVO.log".
            LogFileName = (Assembly.GetEntryAssembly()?.GetName().Name ?? "IXVEVO") + ".log";
        }

        #endregion

        #region Properties

        public string LogFileName { get; set; }

        public string OobeLogFileName { get; set; }

        public string OobeLogFolder { get; set; }

        /// <summary>
        /// Read on every access rather than stored, so a default settings object that appears later
        /// is picked up.
        /// </summary>
        private IDeveloperSettings Settings => _devSettings ?? DeveloperSettings.Default;

        public bool IsLoggingEnabled => Settings?.IsLoggingEnabled ?? false;

        public bool IsOobeLoggingEnabled => Settings?.IsOobeLoggingEnabled ?? false;

        public int MaxLogLevel => Settings?.MaxLogLevel ?? 0;

        /// <summary>
        /// Logging.Basepath wins whenever it is set; otherwise the folder delegate is called each
        /// time, and when either the settings or the delegate is missing the folder is null.
        /// </summary>
        private string LogFolder => Logging.Basepath ?? Settings?.GetDeveloperSettingsFolder?.Invoke();

        /// <summary>
        /// A null path makes Append and Truncate do nothing, so without a folder, logging to the
        /// file is skipped silently.
        /// </summary>
        private string LogFilePath => LogFolder == null || LogFileName == null ? null : Path.Combine(LogFolder, LogFileName);

        private string OobeLogFilePath =>
            OobeLogFolder == null || OobeLogFileName == null ? null : Path.Combine(OobeLogFolder, OobeLogFileName);

        #endregion

        #region Public Methods

        public Task InitializeLog()
        {
            if (LogFolder != null)
            {
                Directory.CreateDirectory(LogFolder);
            }
            // The start line goes through Write like any other line, so it is dropped when Info is
            // above MaxLogLevel or both outputs are off; a null file makes the source just
            // "InitializeLog".
            Write(LogLevel.Info, () => $"Log started, logging {(IsLoggingEnabled ? "on" : "off")} up to level {MaxLogLevel}", false, null, nameof(InitializeLog));
            return Task.CompletedTask;
        }

        public Task ClearLog(bool clearOobeLog)
        {
            // Takes the same lock as Write, so a clear never lands in the middle of an append.
            lock (_fileLock)
            {
                Truncate(LogFilePath);
                if (clearOobeLog)
                {
                    Truncate(OobeLogFilePath);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each line of both logs is appended to its file as it is written, so nothing is left
        /// to save.
        /// </summary>
        public Task ForceSaveLog(bool includeOobeLog) => Task.CompletedTask;

        public void LogInfo(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => message, false, file, Action);

        public void LogInfo(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => message, logIt, file, Action);

        public void LogInfo(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, message, false, file, Action);

        public void LogInfo(Func<string> message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, message, logIt, file, Action);

        public void LogInfo(Func<string> message, LogLevel level, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(level, message, logIt, file, Action);

        public void LogInfo(LogLevel level, string message, bool enableHub = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(level, () => message, enableHub, file, Action);

        public void LogInfo(LogLevel level, Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(level, message, logIt, file, Action);

        /// <summary>
        /// With a category whose name is Net and the message "ready", the text becomes "[Net]
        /// ready".
        /// </summary>
        public void LogInfo(LogCategory category, string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => $"[{category}] {message}", false, file, Action);

        public void LogInfo(LogCategory category, Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => $"[{category}] {message?.Invoke()}", false, file, Action);

        public void LogVerbose(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Verbose, () => message, false, file, Action);

        public void LogVerbose(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Verbose, message, false, file, Action);

        public void LogD(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Debug, message, false, file, Action);

        /// <summary>
        /// Debug-level lines marked with a "JSession: " prefix, which makes them easy to find in
        /// the log.
        /// </summary>
        public void LogJSessionEventDump(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Debug, () => "JSession: " + message, false, file, Action);

        public void LogJSessionEventDump(Func<string> message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Debug, () => "JSession: " + message?.Invoke(), false, file, Action);

        /// <summary>
        /// With the default empty message the text is "Enter " followed by a trailing space; the
        /// bool overload writes "Enter" alone.
        /// </summary>
        public void LogEnter(string message = "", [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Enter " + message, false, file, Action);

        public void LogEnter(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Enter " + message, logIt, file, Action);

        public void LogEnter(Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Enter " + message?.Invoke(), logIt, file, Action);

        public void LogEnter(bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Enter", logIt, file, Action);

        public void LogExit(string message = "", [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Exit " + message, false, file, Action);

        public void LogExit(string message, bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Exit " + message, logIt, file, Action);

        public void LogExit(Func<string> message, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Exit " + message?.Invoke(), logIt, file, Action);

        public void LogExit(bool logIt, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.MethodEntryExit, () => "Exit", logIt, file, Action);

        public void LogError(string message, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, () => message, false, file, Action);

        public void LogError(string message, bool enableHub, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, () => message, enableHub, file, Action);

        public void LogError(Func<string> message, bool enableHub = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, message, enableHub, file, Action);

        /// <summary>
        /// A null exception adds nothing after the space, leaving only the message and one trailing
        /// space.
        /// </summary>
        public void LogException(string message, Exception ex, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, () => $"{message} {ex}", logIt, file, Action);

        public void LogException(Func<string> message, Exception ex, bool logIt = false, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, () => $"{message?.Invoke()} {ex}", logIt, file, Action);

        public void LogException(Exception ex, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Error, () => ex?.ToString(), false, file, Action);

        public void LogTiming(string message, long startTicks, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => $"{message} {Elapsed(startTicks)} ms", false, file, Action);

        public void LogTiming(Func<string> message, long startTicks, [CallerFilePath] string file = "", [CallerMemberName] string Action = "") =>
            Write(LogLevel.Info, () => $"{message?.Invoke()} {Elapsed(startTicks)} ms", false, file, Action);

        #endregion

        #region Private Methods

        /// <summary>
        /// A DateTime tick is 100 ns, so a start taken 5,000,000 ticks earlier gives 500; the cast
        /// drops any fraction of a millisecond.
        /// </summary>
        private static long Elapsed(long startTicks) => (long)new TimeSpan(DateTime.Now.Ticks - startTicks).TotalMilliseconds;

        /// <summary>
        /// The message is built only when the line is written. A true logIt writes the line
        /// whatever its level, while logging or debug output is on.
        /// </summary>
        private void Write(LogLevel level, Func<string> message, bool logIt, string file, string action)
        {
            var settings = Settings;
            // Without any settings nothing is written, even when logIt is true; otherwise logIt
            // skips only the level check.
            if (settings == null || !(logIt || (int)level <= settings.MaxLogLevel))
            {
                return;
            }
            bool toFile = settings.IsLoggingEnabled;
            // The OOBE log is written only when the main file log is also on.
            bool toOobeLog = toFile && settings.IsOobeLoggingEnabled;
            bool toConsole = settings.IsDebugOutputEnabled;
            // Returning here, before the line is built, means a Func message is never invoked when
            // neither output is on.
            if (!toFile && !toConsole)
            {
                return;
            }

            // Backslashes are turned into slashes so a Windows-style path still splits on any
            // platform; "src\Http\Client.cs" with action "GetAsync" gives "Client.GetAsync", and
            // an empty file leaves just the action.
            string source = string.IsNullOrEmpty(file) ? action : $"{Path.GetFileNameWithoutExtension(file.Replace('\\', '/'))}.{action}";
            // The message is invoked once, here, and that one text is shared by every output; the
            // time is local time to the millisecond, followed by the level name and the managed
            // thread id.
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Thread.CurrentThread.ManagedThreadId}] {source}: {message?.Invoke()}";
            if (toConsole)
            {
                // The console is written outside the lock, so the order of console lines from
                // different threads can differ from the order in the file.
                Console.WriteLine(line);
            }
            lock (_fileLock)
            {
                if (toFile)
                {
                    Append(LogFilePath, line);
                }
                if (toOobeLog)
                {
                    Append(OobeLogFilePath, line);
                }
            }
        }

        private static void Append(string path, string line)
        {
            if (path == null)
            {
                return;
            }
            // The folder is created again when it is missing, for example after it was deleted;
            // AppendAllText creates the file when it does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, line + Environment.NewLine);
        }

        private static void Truncate(string path)
        {
            if (path != null && File.Exists(path))
            {
                // The file is emptied but kept in place, so later appends keep writing to the same
                // path.
                File.WriteAllText(path, string.Empty);
            }
        }

        #endregion
    }
}
