/*
 * A class registered under the name CheckForFrontPanelView that has only an empty constructor.
 */
using Foundation;
using System.CodeDom.Compiler;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
	[Register ("CheckForFrontPanelView")]
	public class CheckForFrontPanelView
	{
        public CheckForFrontPanelView()
        {
        }
	}
}
