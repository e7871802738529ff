using Foundation;

namespace Gotham_Mac
{
    partial class ManagePrivacyViewController
    {
        [Outlet]
        Gotham_CustomControls.ProgressIndicator ProgressCtrl { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ProgressCtrl != null)
            {
                ProgressCtrl.Dispose();
                ProgressCtrl = null;
            }
        }
    }
}
