/*
 * A class registered under the name ConnectViaUsbView that has only an empty constructor.
 */
using Foundation;
using System.CodeDom.Compiler;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
	[Register ("ConnectViaUsbView")]
	public class ConnectViaUsbView
	{
        public ConnectViaUsbView()
        {
        }
	}
}
