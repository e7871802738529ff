using AppKit;
using Foundation;

namespace Oobe.ConnectClient
{
    [Register("ResetBeaconViewController")]
    partial class ResetBeaconViewController
    {
        [Outlet]
        NSTextField test { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (test != null)
            {
                test.Dispose();
                test = null;
            }
        }
    }
}
