/*
 * Shows the data-collection "learn more" page: a title and sections on account creation, printer
 * setup, supply status, help and support, and customer experience, all filled from gotham resource
 * strings. The shared constructor setup loads the resource module, sets the page name and sets the
 * toolbar layout. Each ViewWillAppear rewrites every outlet's text and sets its font family to
 * HPSimplified-Regular at the point size it already has. The thank-you and printer-setup sections
 * are loaded as HTML into embedded web views, wrapped in a styled paragraph, and the printer-setup
 * view takes its height from the loaded content. ReleaseDesignerOutlets disposes each outlet and
 * clears its reference.
 */
using System;

using AppKit;
using CoreAnimation;
using Foundation;
using CoreImage;
using CoreGraphics;
using WebKit;
using Gotham_Common;
using System.Collections.Generic;
using HPResourceInstance.Abstractions;
using HPResourceInstance;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Gotham_Mac
{
    [Register ("PrivacyLearnMoreViewController")]
    public class PrivacyLearnMoreViewController : BaseViewController
    {
        #region Constructors
        bool _appeared;

        private IResourceInstance _resourceInstance;

        // Called when created from unmanaged code
        public PrivacyLearnMoreViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public PrivacyLearnMoreViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Call to load from the XIB/NIB file
        public PrivacyLearnMoreViewController () : base ("NSView", NSBundle.MainBundle)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
            if (null == _resourceInstance)
            {
                // Taken from the gotham module, while DashboardViewController uses jarvis; every
                // GetString call in this class depends on this instance.
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.gotham);
            }

            // The page title reuses the data-collection title string; keys in this class carry a
            // .Text suffix.
            Name = _resourceInstance.GetString("DataCollection_PageTitle.Text");

            ToolbarItems = new List<ToolbarItem>
            {
                ToolbarItem.Navigation,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
            };
        }
        #endregion Constructors

        /// <summary>
        /// Runs on every appearance, so all texts and fonts are set again each time the page is
        /// shown.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Wraps resource text in one paragraph with the same font family the labels get below,
            // a 13px size, a fixed color and 1.5 line height.
            string htmlStart = "<p style=\"font-family:HPSimplified-Regular;font-size:13px;color:#272727;line-height:1.5;\">";
            string htmlend = "</p>";

            // With autoresizing-mask translation off, only Auto Layout constraints position the
            // scroll view.
            BackgroundScrollView.TranslatesAutoresizingMaskIntoConstraints = false;

            ThankYouChooseTitle.StringValue = _resourceInstance.GetString("DataCollection_ThankYouTitle.Text");
            // Only the family changes; the point size set in the layout is kept. The same pattern
            // repeats for each label below.
            ThankYouChooseTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ThankYouChooseTitle.Font.PointSize);
            ThankYouChooseDesc.MakeTextStandardSize(this);
            ThankYouChooseDesc.TranslatesAutoresizingMaskIntoConstraints = false;
            // With scrolling off, the web view has to be tall enough for its content; for printer
            // setup the FinishedLoad handler below does this.
            ThankYouChooseDesc.MainFrame.FrameView.AllowsScrolling = false;
            string thankYouText = htmlStart + _resourceInstance.GetString("DataCollection_ThankYouText.Text") + htmlend;
            ThankYouChooseDesc.SetWebViewContent(thankYouText, true);

            AccountCreationTitle.StringValue = _resourceInstance.GetString("DataCollection_AccountCreateTitle.Text");
            AccountCreationTitle.Font = NSFont.FromFontName("HPSimplified-Regular", AccountCreationTitle.Font.PointSize);
            AccountCreationDesc.StringValue = _resourceInstance.GetString("DataCollection_AccountCreateText.Text");
            AccountCreationDesc.Font = NSFont.FromFontName("HPSimplified-Regular", AccountCreationDesc.Font.PointSize);

            PrinterSetupTitle.StringValue = _resourceInstance.GetString("DataCollection_PrinterSetupTitle.Text");
            PrinterSetupTitle.Font = NSFont.FromFontName("HPSimplified-Regular", PrinterSetupTitle.Font.PointSize);
            PrinterSetupDesc.MakeTextStandardSize(this);
            PrinterSetupDesc.TranslatesAutoresizingMaskIntoConstraints = false;
            PrinterSetupDesc.MainFrame.FrameView.AllowsScrolling = false;

            // The two strings are joined with an HTML line break, which is why this section goes
            // through a web view rather than a plain label.
            string printerSetupText = _resourceInstance.GetString("DataCollection_PrinterSetupText.Text") + "<br>" + _resourceInstance.GetString("PrinterOptInText3.Text");
            printerSetupText =  htmlStart + printerSetupText + htmlend;
            // The handler is attached before SetWebViewContent so the FinishedLoad for this
            // content is not missed.
            PrinterSetupDesc.FinishedLoad += (sender, e) =>
            {
                // The constraint takes the rendered document height. For example, content that
                // renders 84 points tall sets the constraint to 84, so the view shows all of it
                // without scrolling.
                PrinterSetupDescHeightConstraint.Constant = e.ForFrame.FrameView.DocumentView.Frame.Height;
                // Asks the view to update its constraints with the new constant.
                PrinterSetupDesc.UpdateConstraints();
            };
            PrinterSetupDesc.SetWebViewContent(printerSetupText, true);

            SupplyStatusTitle.StringValue = _resourceInstance.GetString("DataCollection_SupplyStatusTitle.Text");
            SupplyStatusTitle.Font = NSFont.FromFontName("HPSimplified-Regular", SupplyStatusTitle.Font.PointSize);
            // Plain sections use StringValue, which shows any markup in the string as literal
            // text.
            SupplyStatusDesc.StringValue = _resourceInstance.GetString("DataCollection_SupplyStatusText.Text");
            SupplyStatusDesc.Font = NSFont.FromFontName("HPSimplified-Regular", SupplyStatusDesc.Font.PointSize);

            HelpAndSupportTitle.StringValue = _resourceInstance.GetString("DataCollection_HelpSupportTitle.Text");
            HelpAndSupportTitle.Font = NSFont.FromFontName("HPSimplified-Regular", HelpAndSupportTitle.Font.PointSize);
            HelpAndSupportDesc.StringValue = _resourceInstance.GetString("DataCollection_HelpSupportText1.Text");
            HelpAndSupportDesc.Font = NSFont.FromFontName("HPSimplified-Regular", HelpAndSupportDesc.Font.PointSize);
            HelpAndSupportDesc2.StringValue = _resourceInstance.GetString("DataCollection_HelpSupportText2.Text");
            HelpAndSupportDesc2.Font = NSFont.FromFontName("HPSimplified-Regular", HelpAndSupportDesc2.Font.PointSize);

            ExperienceTitle.StringValue = _resourceInstance.GetString("DataCollection_CustomerExperienceTitle.Text");
            ExperienceTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ExperienceTitle.Font.PointSize);
            ExperienceDesc.StringValue = _resourceInstance.GetString("DataCollection_CustomerExperienceText.Text");
            ExperienceDesc.Font = NSFont.FromFontName("HPSimplified-Regular", ExperienceDesc.Font.PointSize);
        }

        #region Outlets

        /// <summary>
        /// The layout file connects these outlets; they are filled once the view has loaded, which
        /// is before ViewWillAppear runs.
        /// </summary>
        [Outlet]
        AppKit.NSTextField AccountCreationDesc { get; set; }

        [Outlet]
        AppKit.NSTextField AccountCreationTitle { get; set; }

        [Outlet]
        AppKit.NSScrollView BackgroundScrollView { get; set; }

        [Outlet]
        AppKit.NSTextField ExperienceDesc { get; set; }

        [Outlet]
        StandardStyles.SubheaderText ExperienceTitle { get; set; }

        [Outlet]
        AppKit.NSTextField HelpAndSupportDesc { get; set; }

        [Outlet]
        AppKit.NSTextField HelpAndSupportDesc2 { get; set; }

        [Outlet]
        StandardStyles.SubheaderText HelpAndSupportTitle { get; set; }

        /// <summary>
        /// Holds HTML content; ThankYouChooseDesc has the same type and is filled the same way
        /// through SetWebViewContent.
        /// </summary>
        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWebView PrinterSetupDesc { get; set; }

        /// <summary>
        /// Rewritten from the rendered height on each FinishedLoad of PrinterSetupDesc.
        /// </summary>
        [Outlet]
        AppKit.NSLayoutConstraint PrinterSetupDescHeightConstraint { get; set; }

        [Outlet]
        StandardStyles.SubheaderText PrinterSetupTitle { get; set; }

        [Outlet]
        AppKit.NSTextField SupplyStatusDesc { get; set; }

        [Outlet]
        StandardStyles.SubheaderText SupplyStatusTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWebView ThankYouChooseDesc { get; set; }

        [Outlet]
        StandardStyles.TitleText ThankYouChooseTitle { get; set; }

        /// <summary>
        /// Each outlet is disposed and set to null only if non-null, so a later call skips outlets
        /// that are already released.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (AccountCreationDesc != null) {
                AccountCreationDesc.Dispose ();
                AccountCreationDesc = null;
            }

            if (AccountCreationTitle != null) {
                AccountCreationTitle.Dispose ();
                AccountCreationTitle = null;
            }

            if (BackgroundScrollView != null) {
                BackgroundScrollView.Dispose ();
                BackgroundScrollView = null;
            }

            if (ExperienceDesc != null) {
                ExperienceDesc.Dispose ();
                ExperienceDesc = null;
            }

            if (ExperienceTitle != null) {
                ExperienceTitle.Dispose ();
                ExperienceTitle = null;
            }

            if (HelpAndSupportDesc != null) {
                HelpAndSupportDesc.Dispose ();
                HelpAndSupportDesc = null;
            }

            if (HelpAndSupportDesc2 != null) {
                HelpAndSupportDesc2.Dispose ();
                HelpAndSupportDesc2 = null;
            }

            if (HelpAndSupportTitle != null) {
                HelpAndSupportTitle.Dispose ();
                HelpAndSupportTitle = null;
            }

            if (PrinterSetupDesc != null) {
                PrinterSetupDesc.Dispose ();
                PrinterSetupDesc = null;
            }

            if (PrinterSetupTitle != null) {
                PrinterSetupTitle.Dispose ();
                PrinterSetupTitle = null;
            }

            if (SupplyStatusDesc != null) {
                SupplyStatusDesc.Dispose ();
                SupplyStatusDesc = null;
            }

            if (PrinterSetupDescHeightConstraint != null) {
                PrinterSetupDescHeightConstraint.Dispose ();
                PrinterSetupDescHeightConstraint = null;
            }

            if (SupplyStatusTitle != null) {
                SupplyStatusTitle.Dispose ();
                SupplyStatusTitle = null;
            }

            if (ThankYouChooseDesc != null) {
                ThankYouChooseDesc.Dispose ();
                ThankYouChooseDesc = null;
            }

            if (ThankYouChooseTitle != null) {
                ThankYouChooseTitle.Dispose ();
                ThankYouChooseTitle = null;
            }
        }

        #endregion Outlets
    }
}
