/*
 * NSView registered for nib loading. Both native constructors call Initialize, which, like
 * ReleaseDesignerOutlets, is empty, so the view adds no behaviour.
 */
using System;

using AppKit;
using Foundation;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
    [Register("ConnectToWifiView")]
    public class ConnectToWifiView : NSView
    {
        public ConnectToWifiView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConnectToWifiView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
