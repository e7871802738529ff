/*
 * Button cell registered under a name for use from interface files. Every constructor only hands
 * off to the base class, adding no behavior of its own.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("SecondaryButtonCell")]
    public class SecondaryButtonCell : NSButtonCell
    {
        public SecondaryButtonCell()
        {
        }

        public SecondaryButtonCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public SecondaryButtonCell(NSCoder coder) : base(coder)
        {

        }
    }
}
