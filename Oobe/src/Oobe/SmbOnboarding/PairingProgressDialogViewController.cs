/*
 * Drives the pairing progress dialog. The presenter sets the public text fields and
 * HideHelpButton, then shows the view. ViewWillAppear copies those values into the outlets, hooks
 * the help hyperlink, and sizes the dialog to its view. Both the hyperlink click and the nib's
 * HelpButtonHandler action raise HandleHelpButtonClick.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using CoreAnimation;
using Foundation;

namespace Oobe.SmbOnboarding
{
    [Register(nameof(PairingProgressDialogViewController))]
    public partial class PairingProgressDialogViewController : NSViewController
    {
        /// <summary>
        /// These strings are only read in ViewWillAppear, so changes made after the dialog appears
        /// are not shown until it appears again.
        /// </summary>
        public string ProgressText = string.Empty;
        public string ProgressText1 = string.Empty;

        public string HelpButtonText = string.Empty;
        bool _hideHelpButton = true;
        /// <summary>
        /// Exported for KVO. Setting it does not touch HelpButton directly; ViewWillAppear copies
        /// it into HelpButton.Hidden.
        /// </summary>
        [Export(nameof(HideHelpButton))]
        public bool HideHelpButton
        {
            get => _hideHelpButton;
            set
            {
                WillChangeValue(nameof(HideHelpButton));
                _hideHelpButton = value;
                DidChangeValue(nameof(HideHelpButton));
            }
        }

        /// <summary>
        /// The event starts with an empty handler, so raising it with no subscribers does nothing
        /// rather than failing.
        /// </summary>
        public event EventHandler<EventArgs> HandleHelpButtonClick = (c, d) => { };

        public PairingProgressDialogViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public PairingProgressDialogViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public PairingProgressDialogViewController() : base("PairingProgressDialogViewController", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (PairingProgressText != null)
            {
                PairingProgressText.StringValue = ProgressText;
            }

            if (PairingProgressText1 != null)
            {
                PairingProgressText1.StringValue = ProgressText1;
            }

            if (HelpButton != null)
            {
                HelpButton.Title = HelpButtonText;
                HelpButton.Hidden = HideHelpButton;

                // 🔹 Clear old subscriptions first
                HelpButton.HyperlinkTextButton_Click -= HelpButton_HyperlinkTextButton_Click;

                // 🔹 Add event
                HelpButton.HyperlinkTextButton_Click += HelpButton_HyperlinkTextButton_Click;
            }
            else
            {
                Console.WriteLine("HelpButton is null — check storyboard outlet connection.");
            }

            // Matching PreferredContentSize to the view's frame makes the presenting container use
            // the size laid out in the nib.
            this.PreferredContentSize = this.View.Frame.Size;
        }

        private void HelpButton_HyperlinkTextButton_Click(object sender, EventArgs e)
        {
            HandleHelpButtonClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference, so later null checks see it
        /// as gone.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (PairingProgressText != null)
            {
                PairingProgressText.Dispose();
                PairingProgressText = null;
            }

            if (PairingProgressText1 != null)
            {
                PairingProgressText1.Dispose();
                PairingProgressText1 = null;
            }

            if (HelpButton != null)
            {
                HelpButton.Dispose();
                HelpButton = null;
            }
        }

        /// <summary>
        /// The nib-connected action raises the same event as the hyperlink click, so subscribers
        /// handle both routes the same way.
        /// </summary>
        [Action("HelpButtonHandler:")]
        void HelpButtonHandler(NSObject sender)
        {
            HandleHelpButtonClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
