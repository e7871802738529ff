/*
 * Offers the companion app before setup continues. Each construction reloads a shared
 * PrinterControl resource instance. Each appearance fills the title, body and button labels from
 * the page's own resources and rewires the two in-page buttons. Continue and Do Not Install then
 * each raise a distinct navigation command, Home returns to printer selection, and the wizard's
 * middle and right buttons quit the application instead of navigating.
 */
using System;
using AppKit;
using CoreAnimation;
using Gotham_CustomControls;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using StandardStyles;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;


namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Page offering to install the companion app; Continue and Do Not Install each raise their own
    /// navigation command.
    /// </summary>
    [Register("SmartAppDownloadViewController")]  
    public class SmartAppDownloadViewController : OobeViewController
    {
        private const string AppstoreUrl = "macappstore://itunes.apple.com/app/id1474276998?mt=12";
        private static IResourceInstance printerControlResources;

        public SmartAppDownloadViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SmartAppDownloadViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SmartAppDownloadViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Reassigned on every construction; the static field holds the last instance created.
            printerControlResources = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Reads from the static PrinterControl instance, which is always set before any
            // appearance because every constructor calls Initialize.
            var title = printerControlResources.GetString("FullTitle");
            var smbTitle = printerControlResources.GetString("FullTitle_SMB");
            // These labels come from the inherited _resourceInstance, not from the PrinterControl
            // instance read just above.
            this.AppDownloadTitle.StringValue = _resourceInstance.GetString("InstallAppHeader.Text"); 
            // The two body strings are joined by two newlines. The first ends the paragraph and
            // the second leaves one empty line before the next paragraph.
            this.AppDownloadBody1.StringValue = _resourceInstance.GetString("InstallAppBody1.Text") + "\n" + "\n" + _resourceInstance.GetString("InstallAppBody2.Text");
            this.AppDownloadContinueBtn.Title = _resourceInstance.GetString("Continue.Content");
            this.AppDownloadDoNotInstallBtn.Title = _resourceInstance.GetString("DoNotInstallBtn.Content");
            // Handlers are added in ViewWillAppear; each is removed first so that a click
            // raises the navigation command once however often the page appears.
            this.AppDownloadContinueBtn.Activated -= OnContinueActivated;
            this.AppDownloadContinueBtn.Activated += OnContinueActivated;
            this.AppDownloadDoNotInstallBtn.Activated -= OnDoNotInstallActivated;
            this.AppDownloadDoNotInstallBtn.Activated += OnDoNotInstallActivated;
        }

        /// <summary>
        /// This in-page Continue button navigates forward. The wizard's right button, handled
        /// further down, quits the application instead, so the two clicks lead to different
        /// outcomes.
        /// </summary>
        private void OnContinueActivated(object sender, EventArgs arg)
        {
            RaiseNavigationCommandEvent(PageId.SmartAppDownloadContinue);
        }

        private void OnDoNotInstallActivated(object sender, EventArgs arg)
        {
            RaiseNavigationCommandEvent(PageId.SmartAppDownloadNotInstall);
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // Targets the same page as the Home button on the other closing pages.
            RaiseNavigationCommandEvent(PageId.SelectPrinter);
        }
        /// <summary>
        /// Middle and right buttons both quit the application.
        /// </summary>
        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        [Outlet]
        StandardStyles.TitleText AppDownloadTitle { get; set; }


        [Outlet]
        NSTextField AppDownloadBody1 { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton AppDownloadContinueBtn { get; set; }


        [Outlet]
        Gotham_CustomControls.SecondaryButton AppDownloadDoNotInstallBtn { get; set; }


        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWebView AppDownloadWebView { get; set; }

        /// <summary>
        /// Disposes each of the five outlets that is set and nulls every reference, so running this
        /// twice has no further effect.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AppDownloadBody1 != null) AppDownloadBody1.Dispose();
            AppDownloadBody1 = null;
            if (AppDownloadContinueBtn != null) AppDownloadContinueBtn.Dispose();
            AppDownloadContinueBtn = null;
            if (AppDownloadDoNotInstallBtn != null) AppDownloadDoNotInstallBtn.Dispose();
            AppDownloadDoNotInstallBtn = null;
            if (AppDownloadTitle != null) AppDownloadTitle.Dispose();
            AppDownloadTitle = null;
            if (AppDownloadWebView != null) AppDownloadWebView.Dispose();
            AppDownloadWebView = null;
        }
    }
}
