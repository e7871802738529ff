/*
 * Segmented control restyled as a flat white rounded box with a faint border and shadow. A
 * false-colour content filter recolours its content in two tones, and the filter is set up once at
 * construction. The layer styling and font are reapplied on every draw pass.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreFoundation;
using Foundation;
using CoreImage;

namespace Gotham_CustomControls
{
    [Register("NonGradientSegmentedControl")]
    public class NonGradientSegmentedControl : NSSegmentedControl
    {
        #region constructors
        public NonGradientSegmentedControl()
        {
            Initialize();
        }

        public NonGradientSegmentedControl(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NonGradientSegmentedControl(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        #region methods

        private void Initialize()
        {
            // The filter is installed once per instance from whichever constructor runs.
            AddFilter();
        }

        public override void ViewWillDraw()
        {
            // A layer is turned on here, since the styling below writes to Layer directly.
            WantsLayer = true;
            Layer.CornerRadius = 3;
            Layer.BackgroundColor = NSColor.FromRgb(255, 255, 255).CGColor;
            Layer.ShadowOffset = new CGSize(0.05f, 0.05f);
            Layer.ShadowColor = NSColor.FromRgba(0, 0, 0, 0.2f).CGColor;
            Layer.BorderColor = NSColor.FromRgba(0, 0, 0, 0.15f).CGColor;
            Layer.ShadowOpacity = 0.30f;
            // A zero radius with a tiny offset gives a hard, barely offset edge instead of a
            // blurred shadow.
            Layer.ShadowRadius = 0.00f;
            Layer.MasksToBounds = false;
            // The font is set by name at 13 points on every draw, which overrides any font set
            // elsewhere.
            Font = NSFont.FromFontName("HPSimplified-Regular", 13);
        }

        private void AddFilter()
        {
            // CIFalseColor maps each pixel's brightness onto a gradient between two colours: dark
            // tones get inputColor0 and light tones get inputColor1.
            CIFilter _maskFilter = CIFilter.FromName("CIFalseColor");
            _maskFilter.SetDefaults();
            _maskFilter.SetValueForKey(new CIColor(NSColor.FromRgb(9,148,221)), new NSString("inputColor0"));
            // Light areas become fully transparent, so only the dark parts show, drawn in the blue
            // above.
            _maskFilter.SetValueForKey(new CIColor(NSColor.Clear), new NSString("inputColor1"));
            ContentFilters = new CIFilter[] { _maskFilter };
        }
        #endregion

    }
}
