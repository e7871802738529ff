using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// One run of a service: launched with options, shown by a presentation delegate in a web view,
    /// and closed with a reason and result data.
    /// </summary>
    public abstract class ServiceInstance
    {
        IServicePresentationDelegate _presentationDelegate;

        protected ServiceInstance(Service service)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public Service Service { get; }

        public string ServiceId => Service.ServiceId;

        public Dictionary<string, object> ServiceOptions { get; private set; }

        public ServiceInstanceState State { get; private set; }

        public IJWebView WebView { get; private set; }

        internal ServiceManager Manager { get; set; }

        public virtual void Launch(Dictionary<string, object> serviceLaunchOptions = null,
            TransitionType? transitionType = null, object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null)
        {
            ServiceOptions = serviceLaunchOptions;
            _presentationDelegate = servicePresentationDelegate;
            UpdateState(ServiceInstanceState.Launched);
            _presentationDelegate?.PresentService(this, transitionType, parentView);
        }

        /// <param name="closeServiceStack">Also closes the instances launched after this one.</param>
        public virtual void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            if (State == ServiceInstanceState.Closed)
            {
                return;
            }

            if (closeServiceStack)
            {
                Manager?.CloseInstancesAbove(this, reason);
            }

            _presentationDelegate?.DismissService(ServiceId, WebView, resultData);
            AttachWebView(null);
            Manager?.Remove(this);
            UpdateState(ServiceInstanceState.Closed);
        }

        /// <summary>
        /// Called by the presentation delegate with the web view that shows this instance, or with
        /// null when the view goes away.
        /// </summary>
        public void AttachWebView(IJWebView webView)
        {
            if (WebView != null)
            {
                OnWebViewRemoving(WebView);
            }
            WebView = webView;
            if (webView != null)
            {
                OnWebViewCreated(webView);
            }
        }

        protected virtual void OnWebViewCreated(IJWebView webView)
        {
        }

        protected virtual void OnWebViewRemoving(IJWebView webView)
        {
        }

        protected void UpdateState(ServiceInstanceState state)
        {
            State = state;
        }
    }
}
