/*
 * WebKit view that hides every context-menu item. Before each load, it runs
 * Utilities.CheckAndUpdateCookieBanner for the URL when system utilities, app settings and a
 * logger were all supplied.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using WebKit;

namespace Gotham_Mac.SmartWebView
{   
    [Register("SmartAppWebView")]
    public class SmartAppWebView : WKWebView
    {
        private IAppSettings _appSettings;
        private IHPSystemUtilities _systemUtilities;
        private ILogHelper _loghelper;
        [Export("initWithCoder:")]
        public SmartAppWebView(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// All three services default to null; if any one is missing, LoadRequest skips the cookie
        /// check.
        /// </summary>
        public SmartAppWebView(CGRect frame, WKWebViewConfiguration configuration, IHPSystemUtilities systemUtilities = null, IAppSettings appSettings = null, ILogHelper logHelper = null) : base(frame, configuration)
        {
            _systemUtilities = systemUtilities;
            _appSettings = appSettings;
            _loghelper = logHelper;
        }

        public SmartAppWebView(NSObjectFlag t) : base (t)
        {

        }

        public SmartAppWebView(IntPtr handle) : base (handle) 
        {

        }

        public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
        {
            // Items are hidden rather than removed, so a right-click shows no usable entries.
            foreach (var item in menu.Items)
            {
                item.Hidden = true;
            }
        }

        public override WKNavigation LoadRequest(NSUrlRequest request)
        {
            if (_systemUtilities != null && _appSettings != null && _loghelper != null && request != null)
            {
                // CheckCookie is not awaited, so the base load starts at once without waiting for
                // the cookie check or its two-second delay.
                CheckCookie(request.Url.AbsoluteString, _systemUtilities, _appSettings, _loghelper);
            }
            // The message is built inside a lambda, so it is formatted only if the logger
            // evaluates it.
            _loghelper?.LogInfo(LogLevel.Verbose, () => { return $"Setting SmartWeb control URI to: {request.Url.AbsoluteString}"; });
            return base.LoadRequest(request);
        }

        private async Task CheckCookie(string uri, IXVEVO.Jarvis.SysUtils.IHPSystemUtilities systemUtilities, IXVEVO.Jarvis.Storage.IAppSettings appSettings, IXVEVO.Jarvis.Logger.ILogHelper Logger)
        {
            await Utilities.CheckAndUpdateCookieBanner(uri, systemUtilities, appSettings, Logger);
            await Task.Delay(2000);
        }
    }
}
