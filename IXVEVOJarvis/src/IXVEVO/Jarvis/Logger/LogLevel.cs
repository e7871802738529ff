namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// Level of a log line. A line is written when logging is on and its level is at most the
    /// maximum level of the developer settings (0..10); the names that share a number are the
    /// names the callers use for the same level.
    /// </summary>
    public enum LogLevel
    {
        Always = 0,
        Critical = 0,
        Defcon1 = 0,
        Error = 0,
        Certify = 0,

        Warn = 1,
        Warning = 1,

        Info = 2,
        INFO = 2,
        info = 2,
        Information = 2,
        Informational = 2,
        LL_INFO = 2,
        Normal = 2,
        Default = 2,
        Minimal = 2,
        min = 2,
        defaulton = 2,
        High = 2,

        System = 3,
        OobeSetup = 3,
        Print = 3,

        Debug = 4,
        DEBUG = 4,
        DBG = 4,
        Debug_1 = 4,
        Debug1 = 4,
        Debug3 = 4,
        Debug4 = 4,
        Detail = 4,
        Diagnostic = 4,
        MethodEntryExit = 4,

        Verbose = 5,
        VERBOSE = 5,
        Verbose2 = 5,
        LogVerbose = 5,
        MethodVerbose = 5,
        ApiCalls = 5,
        Unmasked = 5,

        Trace = 6,
        TRACE = 6,
        VeryVerbose = 6,

        /// <summary>Above every level the settings offer, so such a line is never written.</summary>
        Off = 100
    }

    /// <summary>
    /// Category of a settings or analytics log line; such lines are written at the Info level.
    /// </summary>
    public enum LogCategory
    {
        Settings,
        Analytics
    }
}
