/*
 * An NSView registered as ConnectToWifiView that can be created from a native handle or from a xib
 * through initWithCoder:. Both paths call Initialize, which, like ReleaseDesignerOutlets, does no
 * work.
 */
using Foundation;
using System;
using AppKit;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
	[Register ("ConnectToWifiView")]
	public class ConnectToWifiView : NSView
    {
        public ConnectToWifiView (IntPtr handle) : base (handle)
        {
            Initialize();
        }

		//explicit constructor for xibs, called from Appkit (explicit calling)
        [Export ("initWithCoder:")]
        public ConnectToWifiView (NSCoder coder) : base (coder)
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
