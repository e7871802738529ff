using System.Collections.Generic;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// Shows a launched service (giving it a web view through ServiceInstance.AttachWebView) and
    /// takes it away when it closes.
    /// </summary>
    public interface IServicePresentationDelegate
    {
        void PresentService(ServiceInstance serviceInstance, TransitionType? transitionType, object parentView);

        void DismissService(string serviceId, IJWebView webView, Dictionary<string, object> resultData);
    }
}
