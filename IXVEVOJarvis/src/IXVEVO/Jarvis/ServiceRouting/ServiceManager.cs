using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// Knows the services by id, launches their instances and keeps the running ones in launch
    /// order (the service stack).
    /// </summary>
    public class ServiceManager : IServiceManager
    {
        /// <summary>
        /// The manager that the whole program shares: the first one created, also when the
        /// container creates it.
        /// </summary>
        public static class ServiceManagerActive
        {
            internal static IServiceManager _instance;

            public static IServiceManager Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        new ServiceManager();
                    }
                    return _instance;
                }
            }
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Service> _services = new Dictionary<string, Service>();
        readonly Dictionary<string, IServicePresentationDelegate> _presentationDelegates = new Dictionary<string, IServicePresentationDelegate>();
        readonly List<ServiceInstance> _running = new List<ServiceInstance>();
        Dictionary<string, Service> _supported;

        public ServiceManager()
        {
            Interlocked.CompareExchange(ref ServiceManagerActive._instance, this, null);
        }

        public void RegisterService(Service service)
        {
            lock (_lock)
            {
                _services[service.ServiceId] = service;
            }
        }

        /// <summary>
        /// The services by id as last taken; refresh takes them again from the registrations.
        /// </summary>
        public Task<Dictionary<string, Service>> GetSupportedServices(bool refresh)
        {
            lock (_lock)
            {
                if (refresh || _supported == null)
                {
                    _supported = new Dictionary<string, Service>(_services);
                }
                return Task.FromResult(new Dictionary<string, Service>(_supported));
            }
        }

        /// <summary>
        /// The delegate shows the given service when its launch names no delegate of its own.
        /// </summary>
        public void RegisterServicePresentationDelegate(IServicePresentationDelegate presentationDelegate, string serviceId)
        {
            lock (_lock)
            {
                _presentationDelegates[serviceId] = presentationDelegate;
            }
        }

        /// <summary>
        /// Null when no service has the id.
        /// </summary>
        public ServiceInstance LaunchServiceInstance(string serviceId, Dictionary<string, object> serviceLaunchOptions,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null)
        {
            ServiceInstance instance;
            lock (_lock)
            {
                if (serviceId == null || !_services.TryGetValue(serviceId, out var service))
                {
                    return null;
                }
                if (servicePresentationDelegate == null)
                {
                    _presentationDelegates.TryGetValue(serviceId, out servicePresentationDelegate);
                }
                instance = service.Create();
                instance.Manager = this;
                _running.Add(instance);
            }

            instance.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
            return instance;
        }

        /// <summary>
        /// The latest running instance of the service, or null.
        /// </summary>
        public ServiceInstance GetServiceInstance(string serviceId)
        {
            lock (_lock)
            {
                return _running.LastOrDefault(i => i.ServiceId == serviceId);
            }
        }

        /// <summary>
        /// The running instance shown in the web view, or null.
        /// </summary>
        public ServiceInstance GetServiceInstance(IJWebView webView)
        {
            lock (_lock)
            {
                return webView == null ? null : _running.LastOrDefault(i => i.WebView == webView);
            }
        }

        internal void Remove(ServiceInstance instance)
        {
            lock (_lock)
            {
                _running.Remove(instance);
            }
        }

        /// <summary>
        /// Closes, newest first, the instances launched after the given one.
        /// </summary>
        internal void CloseInstancesAbove(ServiceInstance instance, ServiceClosedReason reason)
        {
            List<ServiceInstance> above;
            lock (_lock)
            {
                var index = _running.IndexOf(instance);
                above = index < 0 ? new List<ServiceInstance>() : _running.Skip(index + 1).Reverse().ToList();
            }
            foreach (var other in above)
            {
                other.Close(reason);
            }
        }
    }
}
