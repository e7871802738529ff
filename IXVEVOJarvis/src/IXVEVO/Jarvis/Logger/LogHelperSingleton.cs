namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// The log helper of the program, registered once logging is set up, for code that is not
    /// handed one.
    /// </summary>
    public static class LogHelperSingleton
    {
        public static ILogHelper Instance { get; private set; }

        public static void Register(ILogHelper logHelper)
        {
            Instance = logHelper;
        }
    }
}
