/*
 * Implements ILog by forwarding each verbose message, prefixed with its category, to this
 * library's debug log.
 */
namespace CDMLib.PCL
{
    using Manatee.Json;

    internal class JsonLogger : ILog
    {
        public void Verbose(string message, LogCategory category = LogCategory.General)
        {
            Log.Debug($"{category}: {message}");
        }

        private static readonly LogHelper Log = new LogHelper(typeof(JsonLogger).Name);
    }
}
