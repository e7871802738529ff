/*
 * Offers a retry after device authentication needs more time. On first appearance it sets the
 * title, renders DetailText into an embedded web view and shows the printer image from
 * DeviceAuthVm. If decoding that stream as an image throws, it hides the image view and instead
 * plays the same stream as a looping Lottie animation laid over the image view's frame. The single
 * button clears the app delegate's alert mark and runs ContinueCommand.
 */
namespace DeviceAuthentication
{
    using System;
    using Airbnb.Lottie;
    using AppKit;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthTryAgainViewController")]
    public class AuthTryAgainViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthTryAgainViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthTryAgainViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthTryAgainViewController() : base("NSView", NSBundle.MainBundle)
        {
            this.Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The inherited _appeared flag keeps the animation from being added twice and the
            // button handler from being attached twice on later appearances.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Need more time? (placeholder)";
				// DetailText goes to an EmbeddedLinksWKWebView through SetWebViewContent rather
				// than to a plain label. A font name, size 16 and a 1.3 factor are passed along
				// with it.
				DescriptionView.SetWebViewContent(DeviceAuthVm.DetailText, true, true, "HPSimplified-Light", 16, 1.3);
                // The printer stream may hold either image data or animation JSON. Whether the
                // image load throws decides which path is taken.
                try
                {
                    DeviceAuthVm.PrinterImage.Seek(0, System.IO.SeekOrigin.Begin);
                    DeviceImageView.Image = NSImage.FromStream(DeviceAuthVm.PrinterImage);
                }
                catch (Exception ex)
                {
                    // The image view is hidden and the exception message is written to the
                    // console. The animation then takes the image's place.
                    DeviceImageView.Hidden = true;
                    Console.WriteLine(ex.Message);
                    // The stream is rewound again because the failed image load may have moved its
                    // position.
                    DeviceAuthVm.PrinterImage.Seek(0, System.IO.SeekOrigin.Begin);
                    NSData data = NSData.FromStream(DeviceAuthVm.PrinterImage);
                    // If no data comes back, nothing replaces the hidden image and that area stays
                    // empty.
                    if (data != null)
                    {
                        NSError error;
                        NSDictionary dict = NSJsonSerialization
                        .Deserialize(data, NSJsonReadingOptions.MutableContainers, out error)
                        as NSDictionary;
                        var animation = LOTAnimationView.AnimationFromJSON(dict);
                        animation.LoopAnimation = true;
                        // The animation takes the image view's frame and is added to the root
                        // view, not to the hidden image view, because subviews of a hidden view
                        // are hidden too.
                        animation.Frame = this.DeviceImageView.Frame;
                        this.View.AddSubview(animation);
                        animation.PlayWithCompletion(
                        animationFinished => { });
                    }
                }

                // The button's title comes from the static resource strings shared by all
                // BaseAuthViewController instances.
                TryAgainBtn.Title = _resourceInstance.GetString("TryAgainBtn.Text");

                TryAgainBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.ContinueCommand.Execute(null);
                };
            }
        }
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Removes only the Resizable bit from the style mask, once the view has a window.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        [Outlet]
        EmbeddedLinksWKWebView DescriptionView { get; set; }

        [Outlet]
        NSImageView DeviceImageView { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleView { get; set; }

        [Outlet]
        PrimaryButton TryAgainBtn { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls its property. The null checks allow
        /// repeated calls.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (DescriptionView != null)
            {
                DescriptionView.Dispose();
                DescriptionView = null;
            }

            if (DeviceImageView != null)
            {
                DeviceImageView.Dispose();
                DeviceImageView = null;
            }

            if (TitleView != null)
            {
                TitleView.Dispose();
                TitleView = null;
            }

            if (TryAgainBtn != null)
            {
                TryAgainBtn.Dispose();
                TryAgainBtn = null;
            }
        }
    }
}
