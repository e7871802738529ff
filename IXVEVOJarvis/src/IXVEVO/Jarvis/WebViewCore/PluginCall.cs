/*
 * A plugin method gets one call per message and answers through Success or Error. Both build a
 * JSON object holding the callback id, plugin id, method name and a success flag, and hand it to
 * the answer function given at construction; JWebViewCore passes its Send, which serializes the
 * object to the page's script.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// One call from a page's script to a plugin method: its arguments, and the way back for the
    /// answer, which goes to the script as JSON under the call's callback id.
    /// </summary>
    public class PluginCall
    {
        readonly Func<JObject, Task> _answer;

        public PluginCall(string pluginId, string methodName, string callbackId, JSObject data, Func<JObject, Task> answer)
        {
            PluginId = pluginId;
            MethodName = methodName;
            CallbackId = callbackId;
            // A message without options still gets an empty object, so plugin methods can read
            // Data without a null check.
            Data = data ?? new JSObject();
            _answer = answer;
        }

        public string PluginId { get; }

        public string MethodName { get; }

        public string CallbackId { get; }

        public JSObject Data { get; }

        public Task Success()
        {
            return Success(new JSObject());
        }

        public Task Success(JSObject data)
        {
            var message = CreateAnswer(true);
            // Success(null) sends an explicit JSON null as data, whereas Success() sends an empty
            // object.
            message["data"] = data ?? (JToken)JValue.CreateNull();
            return _answer(message);
        }

        public Task Error(string message, Exception ex = null)
        {
            var answer = CreateAnswer(false);
            var error = new JObject { ["message"] = message };
            if (ex != null)
            {
                // Only the exception's message is sent to the script, not its type or stack trace.
                error["exception"] = ex.Message;
            }
            answer["error"] = error;
            return _answer(answer);
        }

        JObject CreateAnswer(bool success)
        {
            return new JObject
            {
                ["callbackId"] = CallbackId,
                ["pluginId"] = PluginId,
                ["methodName"] = MethodName,
                ["success"] = success
            };
        }
    }
}
