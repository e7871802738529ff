/*
 * Presents a help dialog whose title and body text are chosen by helpType. HelpTypeSetup, the
 * default, shows the Wi-Fi choice help, and any other value shows the network help. Strings and
 * fonts are applied once in ViewDidLoad, so helpType must be set before the view loads. The OK
 * button dismisses the dialog.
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

namespace Oobe.ManualPrinterSetup
{
    [Register("SetupChoiceHelpDialogueViewController")]
    public partial class SetupChoiceHelpDialogueViewController : OobeViewController
    {
        public enum HelpType
        {
            HelpTypeSetup = 0,
            HelpTypeNetwork = 1,
        }

        #region Constructors
        public IResourceInstance ResourceInstance;
        /// <summary>
        /// Read only by LoadStringValues during ViewDidLoad; changing it after the view has loaded
        /// does not update the text.
        /// </summary>
        public HelpType helpType = HelpType.HelpTypeSetup;
        readonly nfloat TitleFontSize = 20;
        readonly string TitleFont = @"HPSimplified-Regular";  
        readonly nfloat BodyFontSize = 16;
        readonly string BodyFont = @"HPSimplified-Light";

        public SetupChoiceHelpDialogueViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SetupChoiceHelpDialogueViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SetupChoiceHelpDialogueViewController() : base("SetupChoiceHelpDialogueView", NSBundle.MainBundle)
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

            // The presented size follows the view's storyboard frame.
            this.PreferredContentSize = this.View.Frame.Size;

            LoadStringValues();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }
#endregion

        private void LoadStringValues()
        {
            // Any value other than HelpTypeSetup, which with this enum means HelpTypeNetwork, gets
            // the network strings.
            if (helpType == HelpType.HelpTypeSetup)
            {
                HelpTitleText.StringValue = _resourceInstance.GetString("ChoiceWifiHdr.Text");
                HelpBodyText.StringValue = _resourceInstance.GetString("ChoiceWifiHelpBody.Text");
            }
            else
            {
                HelpTitleText.StringValue = _resourceInstance.GetString("ChoiceNetworkHelpHdr.Text");
                HelpBodyText.StringValue = _resourceInstance.GetString("ChoiceNetworkHelpBody.Text");
            }

            SetTitleFont(HelpTitleText);

            SetBodyFont(HelpBodyText);

            OkButton.Title = _resourceInstance.GetString("OKButton.Content");

            SetButtonFont(OkButton);

        }

        private void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(TitleFont, TitleFontSize);
        }

        private void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(BodyFont, BodyFontSize);
        }

        private void SetButtonFont(NSButton button)
        {
            // The button uses the title font face at the body size of 16.
            button.Font = NSFont.FromFontName(TitleFont, BodyFontSize);
        }

        #region Actions

        partial void OkButtonClick(NSObject sender)
        {
            // Dismisses this dialog and reports no choice back to the view that presented it.
            this.DismissViewController(this);
        }

        #endregion

    }
}
