using Foundation;

namespace Oobe.ManualPrinterSetup
{
    partial class FindingPrinterDialogViewController
    {
        [Outlet]
        AppKit.NSTextField FindingText { get; set; }

        [Outlet]
        AppKit.NSTextField FindingTitle { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (FindingText != null)
            {
                FindingText.Dispose();
                FindingText = null;
            }

            if (FindingTitle != null)
            {
                FindingTitle.Dispose();
                FindingTitle = null;
            }
        }
    }
}
