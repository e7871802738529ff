using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
    partial class LearnMoreDialogueViewController
    {
        [Outlet]
        Gotham_CustomControls.PrimaryButton ButtonOk { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton DotImageOne { get; set; }

        [Outlet]
        AppKit.NSTextField LearnMoreHeader { get; set; }

        [Outlet]
        AppKit.NSTextField LearnMoreItemFour { get; set; }

        [Outlet]
        AppKit.NSTextField LearnMoreItemOne { get; set; }

        [Outlet]
        AppKit.NSTextField LearnMoreItemThree { get; set; }

        [Outlet]
        AppKit.NSTextField LearnMoreItemTwo { get; set; }

        [Action("On_OkClick:")]
        partial void On_OkClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (LearnMoreHeader != null)
            {
                LearnMoreHeader.Dispose();
                LearnMoreHeader = null;
            }

            if (LearnMoreItemOne != null)
            {
                LearnMoreItemOne.Dispose();
                LearnMoreItemOne = null;
            }

            if (LearnMoreItemTwo != null)
            {
                LearnMoreItemTwo.Dispose();
                LearnMoreItemTwo = null;
            }

            if (LearnMoreItemThree != null)
            {
                LearnMoreItemThree.Dispose();
                LearnMoreItemThree = null;
            }

            if (LearnMoreItemFour != null)
            {
                LearnMoreItemFour.Dispose();
                LearnMoreItemFour = null;
            }

            if (ButtonOk != null)
            {
                ButtonOk.Dispose();
                ButtonOk = null;
            }

            if (DotImageOne != null)
            {
                DotImageOne.Dispose();
                DotImageOne = null;
            }
        }
    }
}
