/*
 * Gives a box view a layer with corners of radius 5 clipped to them, a 2-point light gray border
 * and an off-white background; only the coder constructor, used when loading from a nib, applies
 * this.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register("GrayCustomBoxView")]
    public class  GrayCustomBoxView : NSView
    {
		[Export("initWithCoder:")]
		public GrayCustomBoxView(NSCoder coder) : base(coder)
        {
			Initialize();
        }

		private void Initialize()
        {
			WantsLayer = true;
			Layer.CornerRadius = 5;
			Layer.MasksToBounds = true;
			Layer.BorderColor = NSColor.FromRgb(225, 225, 225).CGColor;
			Layer.BorderWidth = 2;
			Layer.BackgroundColor = NSColor.FromRgb(245, 245, 245).CGColor;
        }
    }
}
