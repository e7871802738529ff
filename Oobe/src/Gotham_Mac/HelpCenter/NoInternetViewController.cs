/*
 * Shows a sheet saying there is no internet connection, with a title, a description and an OK
 * button. Callers may set ErrorTitle, ErrorDesc and ErrorButtonText before it appears; if all
 * three are still empty, ViewWillAppear fills them from resource strings. ViewDidAppear sizes the
 * sheet to its laid-out view. Clicking OK raises PopUpDismissedEvent and then dismisses the sheet,
 * which is how HelpCenterViewController learns to navigate away.
 */
using System;
using System.CodeDom.Compiler;

#nullable enable
namespace Gotham_Mac.HelpCenter
{
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using Gotham_Common;
    using Gotham_CustomControls;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using IXVEVO.Jarvis.Logger;
    using HPResourceInstance.Abstractions;

    [Register("NoInternetViewController")]
    public class NoInternetViewController : BaseViewController
    {
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Starts empty so ViewWillAppear can tell that no caller text was supplied.
        /// </summary>
        public string ErrorTitle = String.Empty;
        public string ErrorDesc = String.Empty;
        public string ErrorButtonText = String.Empty;
        /// <summary>
        /// Set by the presenting controller through Presentor and only stored here.
        /// </summary>
        private NSViewController _presentor;

        /// <summary>
        /// Gets or sets the Presentor 
        /// </summary>
        public NSViewController Presentor { get => _presentor; set => _presentor = value; }

        ///<inheritDoc>
        public NoInternetViewController(IntPtr handle) : base(handle)
        {
            // Each constructor calls Initialize, so the resource instance is available before
            // ViewWillAppear whichever path creates the controller.
            this.Initialize();
        }

        /// <summary>
        /// Window will be closed with this event. 
        /// </summary>
        public event EventHandler<EventArgs> PopUpDismissedEvent = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="NoInternetViewController"/> class using a coder.
        /// </summary>
        /// <param name="coder">Coder for object parameters</param>
        [Export("initWithCoder:")]
        public NoInternetViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoInternetViewController"/> class.
        /// </summary>
        public NoInternetViewController() : base("NoInternetView", NSBundle.MainBundle)
        {
            this.Initialize();
        }
        void Initialize()
        {
            // The resource instance is fetched only once.
            if (this._resourceInstance == null)
            {
                this._resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.Instance);
            }
        }
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Defaults apply only when all three texts are empty; if a caller sets only
            // ErrorTitle, the description and button text stay empty on screen.
            if (String.IsNullOrEmpty(this.ErrorButtonText) && String.IsNullOrEmpty(this.ErrorDesc) && String.IsNullOrEmpty(this.ErrorTitle))
            {
                this.ErrorTitle = _resourceInstance.GetString("NoInternetTitle.Text");
                this.ErrorDesc = _resourceInstance.GetString("NoInternetDesc.Text");
                this.ErrorButtonText = _resourceInstance.GetString("OkButton.Content");
            }
            NoInternetTitle.StringValue = "";
            NoInternetDescription.StringValue = "";
            OkButton.Title = "";
            // Each control keeps the point size from its storyboard and switches to the named
            // font.
            NoInternetTitle.Font = NSFont.FromFontName("HPSimplified-Regular", this.NoInternetTitle.Font.PointSize);
            NoInternetDescription.Font = NSFont.FromFontName("HPSimplified-Regular", this.NoInternetDescription.Font.PointSize);
            OkButton.Font = NSFont.FromFontName("HPSimplified-Regular", this.OkButton.Font.PointSize);

            // The final texts are applied after the font change.
            NoInternetTitle.StringValue = ErrorTitle;
            NoInternetDescription.StringValue = ErrorDesc;
            OkButton.Title = ErrorButtonText;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Layout is forced first so the frame read next reflects the final content; its size
            // becomes the preferred size of the presented sheet.
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = View.Frame.Size;
        }

        /// <summary>
        /// Connected from the storyboard; ViewWillAppear sets its text and font.
        /// </summary>
        [Outlet]
        private NSTextField NoInternetDescription { get; set; }

        [Outlet]
        private StandardStyles.TitleText NoInternetTitle { get; set; }

        [Outlet]
        private PrimaryButton OkButton { get; set; }

        [Action("OnOKButtonClick:")]
        private void OnOKButtonClick(NSObject sender)
        {
            // Subscribers run before the dismissal; the default empty delegate means the event can
            // be raised without a null check.
            this.PopUpDismissedEvent(this, new EventArgs());
            this.DismissViewController(this);
        }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so a repeated call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (NoInternetTitle != null)
            {
                NoInternetTitle.Dispose();
                NoInternetTitle = null;
            }

            if (NoInternetDescription != null)
            {
                NoInternetDescription.Dispose();
                NoInternetDescription = null;
            }

            if (OkButton != null)
            {
                OkButton.Dispose();
                OkButton = null;
            }
        }
    }

}
