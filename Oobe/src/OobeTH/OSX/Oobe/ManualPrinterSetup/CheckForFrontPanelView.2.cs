/*
 * Registered class whose only member is an empty constructor; it holds no state.
 */
using AppKit;
using Foundation;

namespace OobeTH.OSX.Oobe.ManualPrinterSetup
{
    [Register("CheckForFrontPanelView")]
    public class CheckForFrontPanelView
    {
        public CheckForFrontPanelView()
        {
        }
    }
}
