/*
 * Shows a white panel with a finding-printer title and a may-take-longer message, and dims the
 * content behind it with a grey overlay while the panel is visible. The overlay is added in
 * ViewWillAppear, and its reference is kept so ViewWillDisappear removes that same view.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;
using CoreGraphics;


using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using CoreAnimation;
using Gotham_CustomControls;
using CoreImage;

namespace Oobe.ManualPrinterSetup
{
    [Register("FindingPrinterDialogViewController")]
    public partial class FindingPrinterDialogViewController : BaseViewController
    {
        IResourceInstance _resourceInstance;
        #region Constructors
        NSView _overlay;
        public FindingPrinterDialogViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FindingPrinterDialogViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public FindingPrinterDialogViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        #endregion

        #region controller events
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Turning on layer backing gives the view a layer, which the next line needs before it
            // can set the background color.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            // If no resource instance is registered for OobeSetup, both labels keep their
            // storyboard text.
            if (_resourceInstance != null)
            {
                FindingTitle.StringValue = _resourceInstance.GetString("FindingPrinter.Text");
                FindingText.StringValue = _resourceInstance.GetString("TakeLonger.Text");
            }

            // The presented size follows the view's frame as laid out in the storyboard.
            PreferredContentSize = View.Frame.Size;
            _overlay = AddGreyOverlay(null);
        }
  

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            RemoveGreyOverlay(_overlay);
        }
        #endregion
    }
}
