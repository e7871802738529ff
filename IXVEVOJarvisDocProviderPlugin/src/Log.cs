using System;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    /// <summary>
    /// The plugin's log, written through the program's log helper.
    /// </summary>
    static class Log
    {
        public static void E(string tag, string message, Exception exception)
        {
            LogHelperSingleton.Instance?.LogException($"{tag}: {message}", exception);
        }
    }
}
