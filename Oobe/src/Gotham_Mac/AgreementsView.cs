/*
 * A storyboard-registered view that only builds itself through the native handle.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_Mac
{
    [Register ("AgreementsView")]
    public partial class AgreementsView : NSView
    {
        public AgreementsView (IntPtr handle) : base (handle)
        {
        }
    }
}
