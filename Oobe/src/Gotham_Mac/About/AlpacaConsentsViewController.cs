/*
 * Window controller for the Alpaca consents view, loaded from the AlpacaConsentsView XIB. All of
 * its work happens in ViewDidAppear. There it sets the window title and resolves system
 * information and an HTTP provider from the container inherited from BaseViewController. It then
 * builds a ConsentsVm and awaits its settings initialization using the bundle's short version
 * string. ReleaseDesignerOutlets disposes each of the five outlets and clears it.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.Agreements.Consents;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using ObjCRuntime;
using System;

namespace Gotham_Mac.About
{
	[Register ("AlpacaConsentsViewController")]
    public class AlpacaConsentsViewController : BaseViewController
    {
        /// <summary>
        /// Replaced with a new instance on every ViewDidAppear, so a window that appears again gets
        /// a fresh view model.
        /// </summary>
        private ConsentsVm _consentsVm;

        [Outlet]
        private NSTextField AlpacaGUIDText { get; set; }

        [Outlet]
        private NSTextView AlpacaLogsTextView { get; set; }

        [Outlet]
        private NSTextField AlpacaRecordsResult { get; set; }

        [Outlet]
        private NSSecureTextField PasswordText { get; set; }

        [Outlet]
        private ProgressIndicator SpinningIndicator { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public AlpacaConsentsViewController(IntPtr handle) : 
            base(handle)
        {
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AlpacaConsentsViewController(NSCoder coder) : 
            base(coder)
        {
            Initialize();
        }
        
        // Call to load from the XIB/NIB file
        public AlpacaConsentsViewController() : 
            base("AlpacaConsentsView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        // Shared initialization code
        void Initialize()
        {
        }

        // Shortcut to the designer defined subclass of NSView
        public new AlpacaConsentsView View => (AlpacaConsentsView)base.View;

        /// <summary>
        /// Declared async void because AppKit calls this override and cannot await it, so no caller
        /// receives the task or an exception from InitializeSettings.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // The title is set only when the view is already inside a window.
            if (View.Window != null)
            {
                View.Window.Title = "Alpaca Consents";
            }

            // --- Initialization for Alpaca consents.
            var systemInfo = DryIoc.Resolver.Resolve<ISystemInfo>(TheContainer);
            // When TheContainer is null, the view model is built with a null HTTP provider.
            IHttpProvider httpClient = TheContainer != null
                ? DryIoc.Resolver.Resolve<IHttpProvider>(TheContainer)
                : null;
            _consentsVm = new ConsentsVm(httpClient, systemInfo, _appSettings, null);
            // Reads CFBundleShortVersionString from the bundle's Info.plist. The same string is
            // passed to both InitializeSettings and AgreementsHelper.
            var appVersion =
                NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();

            // Passes the settings file name HPSmartSettings.xml, plus the connection, app-settings
            // and log helpers, which are not declared in this class and so come from
            // BaseViewController.
            await _consentsVm.InitializeSettings(appVersion, "HPSmartSettings.xml",
                _connectionHelper, new AgreementsHelper(appVersion, _appSettings, _logHelper));
            
        }

        /// <summary>
        /// Disposes each outlet that is set and then nulls the property, so a second call does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AlpacaGUIDText != null)
            {
                AlpacaGUIDText.Dispose();
                AlpacaGUIDText = null;
            }

            if (AlpacaLogsTextView != null)
            {
                AlpacaLogsTextView.Dispose();
                AlpacaLogsTextView = null;
            }

            if (AlpacaRecordsResult != null)
            {
                AlpacaRecordsResult.Dispose();
                AlpacaRecordsResult = null;
            }

            if (PasswordText != null)
            {
                PasswordText.Dispose();
                PasswordText = null;
            }

            if (SpinningIndicator != null)
            {
                SpinningIndicator.Dispose();
                SpinningIndicator = null;
            }
        }
    }
}
