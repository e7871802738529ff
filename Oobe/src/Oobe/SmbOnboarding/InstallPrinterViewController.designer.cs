using AppKit;
using Foundation;

namespace Oobe.SmbOnboarding
{
    partial class InstallPrinterViewController
    {
        [Outlet]
        Gotham_CustomControls.ProgressIndicator InstallProgress { get; set; }

        [Outlet]
        NSTextField InstallText { get; set; }

        [Outlet]
        StandardStyles.TitleText InstallTitle { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (InstallTitle != null)
            {
                InstallTitle.Dispose();
                InstallTitle = null;
            }

            if (InstallText != null)
            {
                InstallText.Dispose();
                InstallText = null;
            }

            if (InstallProgress != null)
            {
                InstallProgress.Dispose();
                InstallProgress = null;
            }
        }
    }
}
