/*
 * Test page that runs the printer's internet diagnostics when it appears and writes the outcome
 * into a text field. While the check runs, the exported WaitingForData flag is true, and it is
 * reset once the text is set. The right button quits the application.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using CoreAnimation;
using Gotham_CustomControls;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using StandardStyles;
using IXVEVO.CrashTracker;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json;


namespace Oobe.SmbOnboarding
{
    [Register("InternetConnectionCheckViewController")]  
    public class InternetConnectionCheckViewController : OobeViewController
    {
        /// <summary>
        /// Raises key-value observing notifications around the change so bindings see it; the
        /// backing field starts true, so bound indicators show waiting before the check begins.
        /// </summary>
        [Foundation.Export("WaitingForData")]
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set
            {
                WillChangeValue("WaitingForData");
                _waitingForData = value;
                DidChangeValue("WaitingForData");
            }
        }

        private bool _waitingForData = true;

        public InternetConnectionCheckViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public InternetConnectionCheckViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public InternetConnectionCheckViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Fixed English strings rather than resource lookups; the body text is a placeholder
            // that the check later replaces or extends.
            this.IccTitle.StringValue = "Internet Connection Check";
            this.IccText.StringValue = "Display AFU or Pairing error here.";
        }

        // Runs the internet connection check on the printer and
        // shows the outcome.
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            WaitingForData = true;

            StringResponseResult responseBefore = null;
            StringResponseResult responseAfter = null;
            NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.NotTested;

            // The callbacks copy the status and the before and after responses into locals; the
            // status stays NotTested if setStatus is never called.
            bool rval = await 
                Wizard.OobeCommandArgs.OobeSetupHelper.SetupUtils.PerformInternetDiagnostics(
                    Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice,
                    setStatus: (status) =>
                    {
                        iccStatus = status;
                    },
                    setResponseBefore: (result) =>
                    {
                        responseBefore = result;
                    },
                    setResponseAfter: (result) =>
                    {
                        responseAfter = result;
                    }
                );

            // A failed call, or a Timeout or RunAdditionalTests status, replaces the text: e.g.
            // true with Timeout and an after response gives " Network Diagnostics Status =
            // Timeout", while false with no after response gives the GetInternetDiagnostics
            // message.
            if( !rval || 
                (rval && ( iccStatus == NetworkDiagnosticsStatus.Timeout || iccStatus == NetworkDiagnosticsStatus.RunAdditionalTests ))
              )
            {
                // No status => GetInternetDiagnostics() failed
                IccText.StringValue = responseAfter != null ?
                    $" Network Diagnostics Status = {iccStatus}"
                    : "Probably because GetInternetDiagnostics() failed";
            }
            else  // true and some other state than Timeout or RunAdditionalTests
            {
                // Any other status appends to the placeholder, e.g. "Display AFU or Pairing error
                // here. Network Diagnostics Test failed."
                IccText.StringValue += 
                    " Network Diagnostics Test failed.";
            }

            WaitingForData = false;
        }

        /// <summary>
        /// The right button ends the whole application instead of moving to another page.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }


        [Outlet]
        NSTextField IccText { get; set; }

        [Outlet]
        StandardStyles.TitleText IccTitle { get; set; }
        
        /// <summary>
        /// Disposes each outlet that is set and always nulls the property.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (IccTitle != null) IccTitle.Dispose();
            IccTitle = null;
            if (IccText != null) IccText.Dispose();
            IccText = null;
        }
    }
}
