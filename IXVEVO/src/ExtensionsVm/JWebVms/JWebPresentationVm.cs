/*
 * Keeps a stack of presented services, each paired with the web view created for it.
 * PresentService pushes an entry under the lock, attaches the view to the service instance and
 * loads the manifest URL when there is one. DismissService removes a matching entry and closes its
 * instance if it is not closed already. Both then raise change notifications, and ShowJWebUi,
 * CurrentServiceId and CurrentWebView all read the newest entry.
 */
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// Shows the services that pages launch: each presented service gets a web view of its own
    /// and goes on top of the ones shown before; the top one is what the JWeb UI shows, and
    /// ShowJWebUi tells whether there is one.
    /// </summary>
    public class JWebPresentationVm : BindableBase, IServicePresentationDelegate
    {
        /// <summary>
        /// One stack entry: the presented instance and its web view; DismissService can match on
        /// either.
        /// </summary>
        class Presented
        {
            public ServiceInstance Instance;
            public IJWebView WebView;
        }

        static JWebPresentationVm _instance;

        readonly object _lock = new object();
        /// <summary>
        /// Ordered from oldest to newest and touched only while holding _lock, so the last element
        /// is the top.
        /// </summary>
        readonly List<Presented> _presented = new List<Presented>();

        public static JWebPresentationVm Instance => _instance ?? (_instance = new JWebPresentationVm());

        public bool ShowJWebUi
        {
            get
            {
                lock (_lock)
                {
                    return _presented.Count > 0;
                }
            }
        }

        public string CurrentServiceId => Top()?.Instance.ServiceId;

        public IJWebView CurrentWebView => Top()?.WebView;

        public void PresentService(ServiceInstance serviceInstance, TransitionType? transitionType, object parentView)
        {
            if (serviceInstance == null)
            {
                return;
            }
            // Each presentation gets a new view tagged with the service id and given a fixed
            // starting frame.
            var webView = new JWebView(new CGRect(0, 0, 800, 600)) { NameTag = serviceInstance.ServiceId };
            lock (_lock)
            {
                _presented.Add(new Presented { Instance = serviceInstance, WebView = webView });
            }
            // Runs after the push and outside the lock, so _lock is not held during the instance's
            // call.
            serviceInstance.AttachWebView(webView);
            if (serviceInstance.Service.Manifest?.Url != null)
            {
                webView.PageSource = serviceInstance.Service.Manifest.Url;
            }
            Changed();
        }

        /// <summary>
        /// Takes the service away; a service that is still running is closed.
        /// </summary>
        public void DismissService(string serviceId, IJWebView webView, Dictionary<string, object> resultData)
        {
            Presented dismissed;
            lock (_lock)
            {
                // The web view is the more exact key. When one service id was presented twice,
                // this picks the entry that holds this view. Only when no view is given, or none
                // matches, does it fall back to the newest entry with that id.
                dismissed = _presented.LastOrDefault(p => p.WebView == webView && webView != null)
                    ?? _presented.LastOrDefault(p => p.Instance.ServiceId == serviceId);
                if (dismissed == null)
                {
                    return;
                }
                _presented.Remove(dismissed);
            }
            if (dismissed.Instance.State != ServiceInstanceState.Closed)
            {
                dismissed.Instance.Close(ServiceClosedReason.clientClosed, false, resultData);
            }
            Changed();
        }

        Presented Top()
        {
            lock (_lock)
            {
                return _presented.LastOrDefault();
            }
        }

        /// <summary>
        /// Called after each push or pop. All three properties come from the same top entry, so
        /// they are announced together.
        /// </summary>
        void Changed()
        {
            OnPropertyChanged(nameof(ShowJWebUi));
            OnPropertyChanged(nameof(CurrentServiceId));
            OnPropertyChanged(nameof(CurrentWebView));
        }
    }
}
