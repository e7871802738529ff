using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.ServiceRouting
{
    public interface IServiceManager
    {
        void RegisterService(Service service);

        Task<Dictionary<string, Service>> GetSupportedServices(bool refresh);

        void RegisterServicePresentationDelegate(IServicePresentationDelegate presentationDelegate, string serviceId);

        ServiceInstance LaunchServiceInstance(string serviceId, Dictionary<string, object> serviceLaunchOptions,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null);

        ServiceInstance GetServiceInstance(string serviceId);

        ServiceInstance GetServiceInstance(IJWebView webView);
    }
}
