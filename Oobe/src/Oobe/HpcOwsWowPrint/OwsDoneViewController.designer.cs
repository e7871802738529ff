using Foundation;
using AppKit;

namespace Oobe.HpcOwsWowPrint
{
    [Register("OwsDoneViewController")]
    partial class OwsDoneViewController
    {
        [Outlet]
        AppKit.NSTextFieldCell OwsDoneHeader { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (OwsDoneHeader != null)
            {
                OwsDoneHeader.Dispose();
                OwsDoneHeader = null;
            }
        }
    }
}
