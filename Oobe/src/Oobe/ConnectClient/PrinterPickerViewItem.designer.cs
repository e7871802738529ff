using AppKit;
using Foundation;

namespace Oobe.ConnectClient
{
    [Register("PrinterPickerViewItem")]
    partial class PrinterPickerViewItem
    {
        [Outlet]
        public NSTextField Address { get; private set; }

        [Outlet]
        NSTextField DetailedName { get; set; }

        [Outlet]
        public NSImageView DeviceImage { get; private set; }

        [Outlet]
        public NSTextField DisplayName { get; private set; }

        [Outlet]
        NSTextField InstallationStatus { get; set; }

        [Outlet]
        NSTextField PrinterStatus { get; set; }

        [Outlet]
        NSImageView RecentIndicator { get; set; }

        [Outlet]
        public NSImageView StatusIcon { get; private set; }

        [Outlet]
        NSBox StatusIcon2 { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (Address != null)
            {
                Address.Dispose();
                Address = null;
            }

            if (DetailedName != null)
            {
                DetailedName.Dispose();
                DetailedName = null;
            }

            if (DeviceImage != null)
            {
                DeviceImage.Dispose();
                DeviceImage = null;
            }

            if (DisplayName != null)
            {
                DisplayName.Dispose();
                DisplayName = null;
            }

            if (InstallationStatus != null)
            {
                InstallationStatus.Dispose();
                InstallationStatus = null;
            }

            if (PrinterStatus != null)
            {
                PrinterStatus.Dispose();
                PrinterStatus = null;
            }

            if (RecentIndicator != null)
            {
                RecentIndicator.Dispose();
                RecentIndicator = null;
            }

            if (StatusIcon != null)
            {
                StatusIcon.Dispose();
                StatusIcon = null;
            }

            if (StatusIcon2 != null)
            {
                StatusIcon2.Dispose();
                StatusIcon2 = null;
            }
        }
    }
}
