/*
 * Pop-up telling the user there is no internet connection, with an OK button that closes it.
 * Callers may set the three text fields before it shows. ViewWillAppear fills in localized
 * defaults, applies the HPSimplified-Regular typeface and displays the text. ViewDidAppear sizes
 * the pop-up to its laid-out view, and OK raises PopUpDismissedEvent before dismissing.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using HPResourceInstance.Abstractions;
using StandardStyles;

namespace Gotham_Mac.HelpCenter
{
    public partial class NoInternetViewController : BaseViewController
    {
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Defaults are loaded only when all three texts are empty; if any one is set, the others
        /// stay as given and display blank when empty.
        /// </summary>
        public string ErrorTitle = string.Empty;
        public string ErrorDesc = string.Empty;
        public string ErrorButtonText = string.Empty;

        private NSViewController _presentor;

        public NSViewController Presentor
        {
            get { return _presentor;}
            set { _presentor = value; }
        }

        // Called when created from unmanaged code
        public NoInternetViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public NoInternetViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public NoInternetViewController() : base("NoInternetView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.EasyStartExtension);
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            if (string.IsNullOrEmpty(ErrorButtonText) &&
               string.IsNullOrEmpty(ErrorDesc) &&
               string.IsNullOrEmpty(ErrorTitle))
            {
                ErrorTitle = _resourceInstance.GetString("NoInternetTitle.Text");
                ErrorDesc = _resourceInstance.GetString("NoInternetDesc.Text");
                ErrorButtonText = _resourceInstance.GetString("OkButton.Content");
            }

            NoInternetTitle.StringValue = "";
            NoInternetDescription.StringValue = "";
            OkButton.Title = "";

            // Each control keeps the point size set in its nib; only the typeface is replaced.
            NoInternetTitle.Font = NSFont.FromFontName("HPSimplified-Regular", NoInternetTitle.Font.PointSize);
            NoInternetDescription.Font = NSFont.FromFontName("HPSimplified-Regular", NoInternetDescription.Font.PointSize);
            OkButton.Font = NSFont.FromFontName("HPSimplified-Regular", OkButton.Font.PointSize);

            NoInternetTitle.StringValue = ErrorTitle;
            NoInternetDescription.StringValue = ErrorDesc;
            OkButton.Title = ErrorButtonText;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            View.LayoutSubtreeIfNeeded();
            // Reports the laid-out size so the presentation can match the content.
            PreferredContentSize = View.Frame.Size;
        }

        /// <summary>
        /// Starts with an empty handler, so raising it never meets a null delegate even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<EventArgs> PopUpDismissedEvent = (c, d) => { return; };

        [Action("OnOKButtonClick:")]
        partial void OnOKButtonClick(NSObject sender)
        {
            // Raised before dismissal; HelpCenterViewController subscribes to it to navigate Home.
            this.PopUpDismissedEvent(this, EventArgs.Empty);
            DismissViewController(this);
        }
    }
}
