namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// A line of text written through the registered log helper: "text".Log().
    /// </summary>
    public static class StringLogExtensions
    {
        public static void Log(this string message) => Logging.Write(message);
    }
}
