using System;
using AppKit;
using Foundation;

namespace Oobe.WirelessPrinterSetup
{
    [Register("ConnectionsView")]
    public class ConnectionsView : NSView
    {
        public ConnectionsView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConnectionsView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
