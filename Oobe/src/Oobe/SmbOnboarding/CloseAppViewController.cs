/*
 * Shows the wizard's closing page. Construction chooses a resource instance, each appearance fills
 * the body label from it, and the Home button sends a navigation command for the printer-selection
 * page. All three constructors run Initialize, so that check happens whether the controller comes
 * from a native handle, a decoded archive or plain code.
 */
using System;
using AppKit;
using CoreAnimation;
using Gotham_CustomControls;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using StandardStyles;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Closing page of the wizard; Home goes back to printer selection.
    /// </summary>
    [Register("CloseAppViewController")]  
    public class CloseAppViewController : OobeViewController
    {
        public CloseAppViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CloseAppViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public CloseAppViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Switches to the ActionCenter resources only when none are set, so an instance
            // already provided by the base class is kept.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ActionCenter);
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The label is refreshed on every appearance rather than once, so it always shows the
            // text from the current resource instance.
            this.CloseAppBodyText.StringValue = _resourceInstance.GetString("EasyStartDoneBody.Text");
  
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            RaiseNavigationCommandEvent(PageId.SelectPrinter);
        }

        [Outlet]
        StandardStyles.BodyText CloseAppBodyText { get; set; }

        /// <summary>
        /// Disposes the single outlet if it is set and clears the reference either way, so a second
        /// call does nothing more.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (CloseAppBodyText != null) CloseAppBodyText.Dispose();
            CloseAppBodyText = null;

        }
    }
}
