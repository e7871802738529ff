/*
 * A class registered under the name WirelessSetupViaUsbView that has only an empty constructor.
 */
using Foundation;
using System.CodeDom.Compiler;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
	[Register ("WirelessSetupViaUsbView")]
	public class WirelessSetupViaUsbView
	{
        public WirelessSetupViaUsbView()
        {
        }
	}
}
