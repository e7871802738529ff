/*
 * Controls a small progress dialog with two text lines and a help link. The caller sets the public
 * text fields, and ViewWillAppear copies them into the outlets and sizes the content to the view.
 * Clicks on the link, through its own event or the designer action, raise HandleHelpButtonClick
 * for the caller.
 */
using AppKit;
using Foundation;
using System;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.SmartApp;


namespace Oobe.SmbOnboarding
{
    public partial class PairingProgressDialogViewController : NSViewController 
    {

        /// <summary>
        /// Starts true; the exported HideHelpButton property exposes it to key-value observers.
        /// </summary>
        bool _hidewHelpButton = true;

        /// <summary>
        /// ViewWillAppear runs on each appearance, so this flag ensures the link's click handler is
        /// attached only once.
        /// </summary>
        bool _helpClickHooked;

        [Export("HideHelpButton")]
        public bool HideHelpButton
        {
            get
            {
                return _hidewHelpButton;
            }
            set
            {
                this.WillChangeValue("HideHelpButton");
                _hidewHelpButton = value;
                this.DidChangeValue("HideHelpButton");
            }
        }

        /// <summary>
        /// These are read only in ViewWillAppear, so set them before the view appears; later
        /// changes show on the next appearance.
        /// </summary>
        public string ProgressText = string.Empty;
        public string ProgressText1 = string.Empty;
        public string HelpButtonText = string.Empty;

        /// <summary>
        /// The empty default delegate means raising the event never hits a null, even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<EventArgs> HandleHelpButtonClick = delegate { };

        #region Constructors
        // Called when created from unmanaged code
        public PairingProgressDialogViewController(IntPtr handle): base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PairingProgressDialogViewController(NSCoder coder): base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public PairingProgressDialogViewController(): base("PairingProgressDialogViewController", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
           
        }

        #endregion
        

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        PairingProgressText.StringValue = ProgressText;
            PairingProgressText1.StringValue = ProgressText1;
            HelpButton.Title = HelpButtonText;
            if (!_helpClickHooked)
            {
                _helpClickHooked = true;
                HelpButton.HyperlinkTextButton_Click += (sender, args) =>
                {
                    HandleHelpButtonClick(this, EventArgs.Empty);
             
                };
            }

            // Makes the preferred content size match the view's frame, so the presenting container
            // can size the dialog to it.
            PreferredContentSize = View.Frame.Size;

        }

        /// <summary>
        /// The designer's action raises the same event as the link's own click handler.
        /// </summary>
        partial void HelpButtonHandler(NSObject sender)
        {
            HandleHelpButtonClick(this, EventArgs.Empty);
        }

    }
}
