/*
 * Registered class with only an empty constructor and no state.
 */
using AppKit;
using Foundation;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
    [Register("ConnectViaUsbView")]
    public class ConnectViaUsbView
    {
        public ConnectViaUsbView()
        {
        }
    }
}
