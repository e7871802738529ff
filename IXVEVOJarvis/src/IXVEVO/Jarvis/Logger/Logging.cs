using System;
using System.Runtime.CompilerServices;

namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// Static logging through the registered log helper, and a scope that logs the entry and
    /// exit of a method: using (new Logging(this)) { ... }.
    /// </summary>
    public class Logging : IDisposable
    {
        private readonly string _scope;

        public Logging(object owner, [CallerMemberName] string method = "")
        {
            _scope = $"{owner?.GetType().Name}.{method}";
            LogHelperSingleton?.LogEnter(_scope, false, null, method);
        }

        /// <summary>
        /// When set, the folder of the log files, in place of the developer settings folder.
        /// </summary>
        public static string Basepath { get; set; }

        public static ILogHelper LogHelperSingleton => IXVEVO.Jarvis.Logger.LogHelperSingleton.Instance;

        public static void Write(string format, params object[] args) =>
            LogHelperSingleton?.LogInfo(LogLevel.Debug, () => args == null || args.Length == 0 ? format : string.Format(format, args), false, null, nameof(Write));

        public static void WriteException(Exception ex) =>
            LogHelperSingleton?.LogException(ex, null, nameof(WriteException));

        public static void WriteHttpResponse(string statusCode, string headers) =>
            LogHelperSingleton?.LogInfo(LogLevel.Verbose, () => $"HTTP response {statusCode}{Environment.NewLine}{headers}", false, null, nameof(WriteHttpResponse));

        public static void WriteHttpContent(string content) =>
            LogHelperSingleton?.LogInfo(LogLevel.Verbose, () => "HTTP content: " + content, false, null, nameof(WriteHttpContent));

        public void Dispose()
        {
            LogHelperSingleton?.LogExit(_scope, false, null, null);
        }
    }
}
