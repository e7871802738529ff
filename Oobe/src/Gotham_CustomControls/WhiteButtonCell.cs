/*
 * Provides a button that, after its normal drawing, turns on a layer and paints it white at 80
 * percent opacity. These layer settings are reapplied on every draw.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Gotham_CustomControls
{
    [Register("WhiteButtonCell")]
    public class WhiteButtonCell : AppKit.NSButton
    {
        public WhiteButtonCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WhiteButtonCell(Foundation.NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            // The layer is enabled during the first draw, so the white background appears from
            // that pass onward.
            this.WantsLayer = true;

            this.Layer.BackgroundColor = NSColor.White.CGColor;
            this.Layer.Opacity = 0.8f;
        }
    }
}
