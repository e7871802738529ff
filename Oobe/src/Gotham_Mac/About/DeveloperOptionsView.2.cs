/*
 * Registers a view class for the developer options screen; both the handle and coder constructors
 * call an empty Initialize method.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.About
{
    [Register("DeveloperOptionsView")]
    public partial class DeveloperOptionsView : NSView
    {

        public DeveloperOptionsView(IntPtr handle) : base(handle) => Initialize();

        [Export("initWithCoder:")]
        public DeveloperOptionsView(NSCoder coder) : base(coder) => Initialize();

        private void Initialize() {
        }
    }
}
