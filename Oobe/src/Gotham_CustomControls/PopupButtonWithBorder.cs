/*
 * Styles a pop-up button's backing layer just before every draw, giving it rounded corners, a
 * white fill and a faint shadow.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register ("PopupButtonWithBorder")]
	public class PopupButtonWithBorder : NSPopUpButton
	{
		public PopupButtonWithBorder (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PopupButtonWithBorder (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize()
		{

		}

		public override void ViewWillDraw ()
		{
			// The layer is requested here rather than at construction, so the styling first takes
			// effect on the first draw.
			WantsLayer = true;
			Layer.CornerRadius = 3.0f;
			Layer.BackgroundColor = NSColor.FromRgb (255, 255, 255).CGColor;
			Layer.ShadowOffset = new CGSize (0.05, 0.05);
			Layer.ShadowColor = NSColor.FromRgba (0, 0, 0, 0.2f).CGColor;
			Layer.BorderColor = NSColor.FromRgba (0, 0, 0, 0.15f).CGColor;
			Layer.ShadowOpacity = 0.3f;
			Layer.ShadowRadius = 0.0f;
			// Leaving MasksToBounds off lets the shadow render outside the layer's bounds.
			Layer.MasksToBounds = false;
		}
	}
}
