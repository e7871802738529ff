/*
 * Shows the push-button authentication page. On first appearance it fills the title and
 * description from DeviceAuthVm and decodes one or two Lottie animations from the view model's
 * JSON streams into looping animation views. It lays those out side by side in a horizontal stack
 * centered in the AnimationView outlet, optionally reveals a language and region warning, and
 * wires the only button to cancel. AnimationSubView supplies the fixed size the stack view needs
 * to place each animation.
 */
namespace DeviceAuthentication
{
    using System;
    using Airbnb.Lottie;
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthPushViewController")]
    public class AuthPushViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthPushViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthPushViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthPushViewController() : base("NSView", NSBundle.MainBundle)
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

            // The _appeared guard keeps the stack view from being built and added again, and the
            // cancel handler from being attached twice, on later appearances.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Push button on device (placeholder)";
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "Placeholder";

                // The JSON stream is rewound, read into NSData and parsed with NSJsonSerialization
                // into the dictionary form that LOTAnimationView.AnimationFromJSON accepts.
                // Mutable containers are requested for that parse.
                DeviceAuthVm.AnimationStream.Seek(0, System.IO.SeekOrigin.Begin);
                NSError error2;
                NSDictionary dict = NSJsonSerialization
                    .Deserialize(NSData.FromStream(DeviceAuthVm.AnimationStream), NSJsonReadingOptions.MutableContainers, out error2)
                    as NSDictionary;

                // Horizontal stack with 10 points between items. It holds the first animation and,
                // when a second is shown, an "OR" label followed by the second animation.
                NSStackView stackView_image = new NSStackView();
                stackView_image.Alignment = NSLayoutAttribute.CenterX;
                stackView_image.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
                stackView_image.Distribution = NSStackViewDistribution.EqualSpacing;
                stackView_image.Spacing = 10;

                // The animation is wrapped in AnimationSubView because the stack view sizes its
                // arranged subviews from their intrinsic size. The wrapper reports 200 by 150,
                // which matches the frame given to the animation inside it.
                NSView lottieView = new AnimationSubView();
                var animation1 = LOTAnimationView.AnimationFromJSON(dict);
                // Playback loops. The completion block is empty, so nothing reacts when a pass
                // ends.
                animation1.LoopAnimation = true;
                animation1.Frame = new CGRect(0, 0, 200, 150);
                lottieView.AddSubview(animation1);
                animation1.PlayWithCompletion(
                    animationFinished => { });
                stackView_image.AddArrangedSubview(lottieView);

                //add second animation
                if (DeviceAuthVm.ShowSecondImage && DeviceAuthVm.AnimationStream2 != null)
                {
                    // Reached only when both the flag is set and the second stream exists.
                    // Otherwise the stack holds the first animation alone.
                    DeviceAuthVm.AnimationStream2.Seek(0, System.IO.SeekOrigin.Begin);
                    NSError error;
                    NSDictionary dict2 = NSJsonSerialization
                    .Deserialize(NSData.FromStream(DeviceAuthVm.AnimationStream2), NSJsonReadingOptions.MutableContainers, out error)
                    as NSDictionary;

                    // A non-editable, non-selectable label with no border or background, so the
                    // separator reads as plain static text.
                    var label = new NSTextField();
                    label.Editable = false;
                    label.Selectable = false;
                    label.Bordered = false;
                    label.DrawsBackground = false;
                    label.Alignment = NSTextAlignment.Natural;
                    label.StringValue = "OR";
                    stackView_image.AddArrangedSubview(label);

                    NSView lottieView2 = new AnimationSubView();
                    var animation2 = LOTAnimationView.AnimationFromJSON(dict2);
                    animation2.LoopAnimation = true;
                    animation2.Frame = new CGRect(0, 0, 200, 150);
                    lottieView2.AddSubview(animation2);
                    animation2.PlayWithCompletion(
                        animationFinished => { });
                    stackView_image.AddArrangedSubview(lottieView2);
                }
                // Centers the stack horizontally at y 0 of AnimationView using its fitting size.
                // With one animation the fitting width is 200, so in an AnimationView 600 points
                // wide x = (600 - 200) / 2 = 200. With two animations the width grows to 200 + 10
                // + label width + 10 + 200.
                stackView_image.Frame = new CGRect((AnimationView.Frame.Width - stackView_image.FittingSize.Width) / 2,
                    0, 
                    stackView_image.FittingSize.Width, 
                    stackView_image.FittingSize.Height);
                AnimationView.AddSubview(stackView_image);

                // The warning image and label are only revealed here and are never hidden again by
                // this controller.
                if(DeviceAuthVm.ShowLangWarningForSMBPrinter)
                {
                    AlertImageView.Hidden = false;
                    RegAndLangWarningDescLabel.Hidden = false;
                    RegAndLangWarningDescLabel.StringValue = _resourceInstance.GetString("SetLangAndRegionFirstText");
                }

                CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text"); 

                // Cancel is the only action on this page. It clears the app delegate's alert mark
                // before running CancelCommand.
                CancelBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                };
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Removes only the Resizable bit from the style mask, once a window exists.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        [Outlet]
        NSImageView AlertImageView { get; set; }

        [Outlet]
        NSView AnimationView { get; set; }

        [Outlet]
        PrimaryButton CancelBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        StandardStyles.BodyText RegAndLangWarningDescLabel { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleView { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls its property. The null checks allow
        /// repeated calls.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AnimationView != null)
            {
                AnimationView.Dispose();
                AnimationView = null;
            }

            if (CancelBtn != null)
            {
                CancelBtn.Dispose();
                CancelBtn = null;
            }

            if (DescriptionView != null)
            {
                DescriptionView.Dispose();
                DescriptionView = null;
            }

            if (TitleView != null)
            {
                TitleView.Dispose();
                TitleView = null;
            }

            if (AlertImageView != null)
            {
                AlertImageView.Dispose();
                AlertImageView = null;
            }

            if (RegAndLangWarningDescLabel != null)
            {
                RegAndLangWarningDescLabel.Dispose();
                RegAndLangWarningDescLabel = null;
            }
        }
    }

    /// <summary>
    /// A plain NSView reports no intrinsic content size, so this subclass reports a fixed 200 by
    /// 150. That gives the stack view a definite size for each animation and lets it compute its
    /// fitting size.
    /// </summary>
    internal class AnimationSubView : NSView
    {
        public override CoreGraphics.CGSize IntrinsicContentSize
        {
            get
            {
                return new CGSize(200, 150);
            }
        }
    }
}
