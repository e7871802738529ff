using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;

namespace Tests.Jarvis.Web
{
    /// <summary>
    /// Test helper: a page in a web view core, whose script messages the test writes and whose
    /// answers it reads; it also presents launched services in that web view.
    /// </summary>
    public sealed class WebViewHost : IServicePresentationDelegate
    {
        public WebViewHost()
        {
            Core = new JWebViewCore(null, json =>
            {
                lock (Sent)
                {
                    Sent.Add(JObject.Parse(json));
                }
                return Task.CompletedTask;
            });
            Core.AddNativePlugins();
        }

        public JWebViewCore Core { get; }

        public List<JObject> Sent { get; } = new List<JObject>();

        public List<Dictionary<string, object>> Dismissed { get; } = new List<Dictionary<string, object>>();

        /// <summary>
        /// Posts a plugin call as the page's script does and answers what came back for it.
        /// </summary>
        public async Task<JObject> Call(string pluginId, string methodName, JObject options)
        {
            var callbackId = System.Guid.NewGuid().ToString();
            await Core.HandleMessage(new JObject
            {
                ["pluginId"] = pluginId,
                ["methodName"] = methodName,
                ["callbackId"] = callbackId,
                ["options"] = options
            }.ToString());
            // A plugin may answer after its method returned (an async void callback).
            for (var waited = 0; ; waited += 20)
            {
                lock (Sent)
                {
                    var answer = Sent.FirstOrDefault(m => (string)m["callbackId"] == callbackId);
                    if (answer != null || waited >= 5000)
                    {
                        return answer;
                    }
                }
                await Task.Delay(20);
            }
        }

        public void PresentService(ServiceInstance serviceInstance, TransitionType? transitionType, object parentView)
        {
            serviceInstance.AttachWebView(Core);
        }

        public void DismissService(string serviceId, IJWebView webView, Dictionary<string, object> resultData)
        {
            Dismissed.Add(resultData);
        }
    }
}
