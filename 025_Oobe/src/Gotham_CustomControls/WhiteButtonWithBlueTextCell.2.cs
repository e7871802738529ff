using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    /// <summary>
    /// Cell type that only exists so the name can be referenced from interface files; it adds no
    /// behaviour.
    /// </summary>
    [Register("WhiteButtonWithBlueTextCell")]
    public class WhiteButtonWithBlueTextCell : NSButtonCell
    {
        public WhiteButtonWithBlueTextCell()
        {
        }

        public WhiteButtonWithBlueTextCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public WhiteButtonWithBlueTextCell(NSCoder coder) : base(coder)
        {

        }
    }
}
