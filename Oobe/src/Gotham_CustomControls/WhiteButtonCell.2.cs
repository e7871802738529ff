/*
 * Button with a white, 80 percent opaque, layer-backed background. The layer settings are applied
 * after the base drawing in each DrawRect, so they are reapplied on every redraw.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("WhiteButtonCell")]
    public class WhiteButtonCell : NSButton
    {
        public WhiteButtonCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WhiteButtonCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        public override void DrawRect(CGRect dirtyRect)
        {

            base.DrawRect(dirtyRect);
            WantsLayer = true;
            Layer.BackgroundColor = NSColor.White.CGColor;
            Layer.Opacity = 0.8f;
        }
    }

}
