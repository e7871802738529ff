namespace CDMLib.PCL
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    using StandardStorage;
    using FileAccess = StandardStorage.FileAccess;

    /// <summary>
    ///     Supports storing log messages to debug output and log storage files.
    /// </summary>
    internal sealed class Logger
    {
        #region Constants and Fields

        /// <summary>
        ///     Denotes the master log file (that captures messages of all severity levels)
        /// </summary>
        private static IFile MasterLogFile;

        /// <summary>
        ///     Only log messages of this severity level or above are saved to
        ///     the log. The higher the value, the more messages are written and the
        ///     bigger the log size.
        /// </summary>
        private static readonly SeverityLevel CurrentLevel = SeverityLevel.Trace;

        /// <summary>
        ///     Indicates whether the static constructor finished successfully; in general,
        ///     if this is false, we should return fast from the logger and won't store
        ///     anything on the log files
        /// </summary>
        private static readonly bool Initialized = false;

        /// <summary>
        ///     Indicates whether the log storage support is enabled or not.
        /// </summary>
        private static readonly bool IsEnabled = false;

        /// <summary>
        ///     Indicates whether logging is also enabled in release builds (defaults
        ///     to false)
        /// </summary>
        private static readonly bool LogInRelease = false;

        /// <summary>
        ///     Set to a log folder that is accessible to hold the logger storage files.
        /// </summary>
        private static IFolder LogFolder = StandardStorage.FileSystem.Current.GetFolderFromPathAsync(OsSpecificGlobal.Instance.GetTempFolder()).Result;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Logger" /> class.
        /// </summary>
        static Logger()
        {
            // The static constructor runs once per type, so this lock and the Initialized check
            // only guard against re-entry within the same initialization.
            lock (typeof(Logger))
            {
                if (!Initialized)
                {
                    try
                    {
                        // Enabled is read first; if reading settings throws, Initialized stays
                        // false and every later Write returns early.
                        IsEnabled = GetEnabled();
                        CurrentLevel = GetSeverity();
                        // Any non-null LogInRelease value turns release tracing on, including
                        // "false" or an empty string.
                        LogInRelease = Settings.GetLoggerValue("LogInRelease") != null;
                        // Set only after all three settings have been read, so a failure in any of
                        // them leaves the logger inert.
                        Initialized = true;
                        // Evaluating LogFolder.Path here means a failure resolving the temp folder
                        // also keeps Initialized false.
                        Trace.WriteLine("Log files at:" + LogFolder.Path);
                    }
                    catch (Exception)
                    { 
                        // Oops!
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }
                }
            }
        }
        /// <summary>
        ///     Hide the default public ctor, can't create a Logger explicitly
        /// </summary>
        private Logger()
        {
        }

        #endregion

        #region Methods

        /// <summary>Posts a log message to the Log.</summary>
        /// <param name="severity">The severity</param>
        /// <param name="text">The text message</param>
        /// <param name="className">Fully qualified name of the class that contains the log statement</param>
        /// <param name="methodName">Name of the method that contains the log statement</param>
        /// <param name="srcFilePath">Absolute path to the source file that contains the log statement</param>
        /// <param name="srcLineNo">Source file line of the log statement</param>
        public static void Write(SeverityLevel severity, string text, string className = null, string methodName = null,
            string srcFilePath = null, int srcLineNo = 0)
        {
            // Holding the type lock serializes formatting and file appends, so lines from
            // concurrent threads never interleave within a file.
            lock (typeof(Logger))
            {
                // Checked on every call because a failed static constructor leaves the type usable
                // but uninitialized.
                if (!Initialized)
                {
                    // Oops! 
                    // If we are not initialized, don't even attempt to log
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    return;
                }

                // Return fast if the logging "API" is disabled -or- the severity
                // verbosity level is currently set too high.
                if (!IsEnabled || (severity != SeverityLevel.Data && severity > CurrentLevel))
                {
                    return;
                }

                // UTC date time in ISO 8601 format
                string utcTimestamp = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");

                // format source location (if specified)
                string srcLocation = string.Empty;
                // Both a path and a nonzero line are required; a path alone adds no location
                // prefix.
                if (!string.IsNullOrWhiteSpace(srcFilePath) && srcLineNo != 0)
                {
                    srcLocation = string.Format("{0}({1})", srcFilePath, srcLineNo);
                }

                // Severity is left-padded to 8 columns and the thread id printed as at least 4 hex
                // digits, e.g. "2024-01-02T03:04:05.678Z ERROR   000A | msg".
                string msg = string.Format("{0} {1,-8}{2:X4} | {3}{4}",
                    utcTimestamp, severity.ToString().ToUpperInvariant(), Environment.CurrentManagedThreadId,
                    srcLocation, text);

                // Calls the private two-argument overload, which picks the file and appends the
                // formatted line.
                Write(severity, msg);
            }
        }

        /// <summary>Pulls in the logger severity level from settings file</summary>
        /// <returns>(see function description)</returns>
        private static SeverityLevel GetSeverity()
        {
            // This is the fallback for an unrecognized value; a missing setting defaults to
            // "Trace" instead.
            SeverityLevel result = SeverityLevel.Error;

            // Lowercased so the setting is matched case-insensitively.
            string level = Settings.GetLoggerValue("LogLevel", "Trace")?.ToLower();
            if (level != null)
            {
                switch (level)
                {
                    case "error":   result = SeverityLevel.Error; break;
                    case "warning": result = SeverityLevel.Warning; break;
                    case "trace":   result = SeverityLevel.Trace; break;
                    case "debug":   result = SeverityLevel.Debug; break;
                    default:        break; // Unrecognized value - stick with defaults
                }
            }

            return result;
        }

        /// <summary>Pulls in the logger enabled setting</summary>
        /// <returns>(see function description)</returns>
        private static bool GetEnabled()
        {
            // Retrieve setting whether logging is enabled or not 
            bool enabled = false;

            try
            {
                // A missing Log setting reads as "off", so logging stays disabled unless
                // explicitly turned on.
                string value = Settings.GetLoggerValue("Log", "off")?.ToLower();

                if (value != null)
                {
                    switch (value)
                    {
                        case "on":
                            enabled = true;
                            break;
                        case "off":
                            enabled = false;
                            break;
                        // Unknown values leave logging disabled; the break only helps spot a
                        // misspelled setting under a debugger.
                        default:
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                            break;
                    }
                }
                else if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                // ok, even if we don't have any valid file
                return enabled;
            }
            catch (Exception)
            {
                // Oops!
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            // ok, even if we don't have any valid file
            return enabled;
        }

        /// <summary>Gets the appropriate log file based on the specified severity level</summary>
        /// <param name="severity">The severity</param>
        /// <returns>(see function description)</returns>
        private static IFile GetLogFile(SeverityLevel severity)
        {
            string logFileName;
            switch (severity)
            {
                // Data and Error messages get their own files; every other level shares the master
                // file.
                case SeverityLevel.Data:    logFileName = "CDM.Data.txt"; break;
                case SeverityLevel.Error:   logFileName = "CDM.Error.txt"; break;

                case SeverityLevel.Warning:
                case SeverityLevel.Trace:
                case SeverityLevel.Debug:
                    logFileName = "CDM.Log.txt";
                    break;

                default:
                    // Oops!
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    // Reached only for a SeverityLevel value outside the listed cases; the
                    // exception propagates out of Write.
                    throw new ArgumentOutOfRangeException(nameof(severity), $"Unrecognized SeverityLevel value: {severity}");
            }

            // Also open the master log file (in addition to the log file associated with the
            // current severity level -- the master log file ensures there's one place where
            // all log messages can be found)
            if (MasterLogFile == null)
            {
                try
                {
                    MasterLogFile = LogFolder.CreateFileAsync("CDM.Log.txt", CreationCollisionOption.OpenIfExists).Result;
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

            // Compared by name so the shared levels reuse the cached master file handle instead of
            // reopening it.
            if (logFileName.Equals("CDM.Log.txt"))
            {
                // If the logFileName is the "master" log file, return it as is!
                return MasterLogFile;
            }

            try
            {
                // Attempt to retrieve current severity level's log file
                return LogFolder.CreateFileAsync(logFileName, CreationCollisionOption.OpenIfExists).Result;
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }

            // A null result makes the caller skip the write entirely, including the master copy.
            return null;
        }

        /// <summary>writes msg to log file on disk as well as to diagnotics log</summary>
        /// <param name="severity">The severity</param>
        /// <param name="msg">The message</param>
        private static void Write(SeverityLevel severity, string msg)
        {
            IFile logFile = GetLogFile(severity);

            if (logFile != null)
            {
                // Escaping line breaks keeps each message on one physical line so the files stay
                // line-per-entry.
                msg = msg.Replace("\n", "\\n").Replace("\r", "\\r");
                msg += Environment.NewLine;

                try
                {
                    if (LogInRelease)
                    {
                        // log in release build (also go to diagnostics log)
                        Trace.Write(msg);
                    }

                    byte[] bytes = Encoding.UTF8.GetBytes(msg);

                    // log into the appropriate file
                    Stream stream = logFile.OpenAsync(FileAccess.ReadAndWrite).Result;
                    using (stream)
                    {
                        // Seeks to the end because the stream is opened for read/write, not
                        // append; without it writes would overwrite the start.
                        stream.Seek(0, SeekOrigin.End);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                    }

                    // If we are writing other than to the master file, write to the master file, as well
                    if (logFile != MasterLogFile)
                    {
                        using (Stream s = MasterLogFile.OpenAsync(FileAccess.ReadAndWrite).Result)
                        {
                            s.Seek(0, SeekOrigin.End);
                            s.Write(bytes, 0, bytes.Length);
                            s.Flush();
                        }
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    { 
                        Debugger.Break();
                    }
                }
            }
        }

        #endregion
    }
}
