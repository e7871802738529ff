namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The logon service that the whole program uses, once it is set up.
    /// </summary>
    public static class LogonServiceActive
    {
        public static ILogonService Instance { get; private set; }

        public static void Register(ILogonService logonService)
        {
            Instance = logonService;
        }
    }
}
