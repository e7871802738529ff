/*
 * Shows a help dialog for either USB or network setup, filling its title and instruction steps
 * from resource strings chosen by helpType. helpType must be set before the view loads, because
 * ViewDidLoad reads it once to load the text. The close button dismisses the dialog. The search
 * button closes the hosting window and then raises OnSearchButtonClickEvent to its subscribers.
 * IsHelpTypeUSB is exposed through key-value coding so bindings can react to which variant is
 * shown.
 */
using System;

using AppKit;

using Foundation;

using Gotham_CustomControls;

using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
    [Register("SetupHelpShowHowDialogueViewController")]
    public class SetupHelpShowHowDialogueViewController : OobeViewController
    {
        public enum HelpType
        {
            HelpTypeUsb,
            HelpTypeNetwork
        }

        /// <summary>
        /// Starts with an empty delegate, so raising it with no subscribers does not throw.
        /// </summary>
        public event EventHandler<EventArgs> OnSearchButtonClickEvent = delegate { };

        readonly nfloat TitleFontSize = 20;
        readonly string TitleFont = "HPSimplified-Regular";
        readonly nfloat BodyFontSize = 16;
        readonly string BodyFont = "HPSimplified-Light";
        public HPResourceInstance.Abstractions.IResourceInstance ResourceInstance;
        /// <summary>
        /// Read only in LoadStringValues during ViewDidLoad; assigning it after the view has loaded
        /// does not change the shown text.
        /// </summary>
        public HelpType helpType;

        #region Constructors
        public SetupHelpShowHowDialogueViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SetupHelpShowHowDialogueViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SetupHelpShowHowDialogueViewController() : base("SetupHelpShowHowDialogueView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Reports the view's designed frame size as the preferred content size, so the
            // presented dialog matches the layout's size.
            PreferredContentSize = View.Frame.Size;
            LoadStringValues();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }

        private void LoadStringValues()
        {
            // USB fills two steps and sets IsHelpTypeUSB to true. Network fills three steps and
            // leaves IsHelpTypeUSB false, so the third step gets its text and font only in that
            // case.
            switch(helpType)
            {
                case HelpType.HelpTypeUsb:
                    IsHelpTypeUSB = true;
                    TitleText.StringValue = _resourceInstance.GetString("UsbConnectHeader.Text");
                    InstructionOneText.StringValue = _resourceInstance.GetString("UsbStep1.Text");
                    InstructionTwoText.StringValue = _resourceInstance.GetString("UsbStep2.Text");
                    break;
                case HelpType.HelpTypeNetwork:
                    TitleText.StringValue = _resourceInstance.GetString("EthernetHeader.Text");
                    InstructionOneText.StringValue = _resourceInstance.GetString("EthernetStep1.Text");
                    InstructionTwoText.StringValue = _resourceInstance.GetString("EthernetStep2.Text");
                    InstructionThreeText.StringValue = _resourceInstance.GetString("EthernetStep3.Text");
                    SetBodyFont(InstructionThreeText);
                    break;
            }

            // Pins the close button to the Aqua appearance instead of the current system
            // appearance, alongside the fixed gray glyph color below.
            CloseButton.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameAqua));
            // Draws the close button as a single character in the glyph font, colored RGB 78, 78,
            // 78.
            SetGlyphButtonIcon(CloseButton, "\uE743", NSColor.FromRgb(78, 78, 78));
            SearchAgainText.AttributedStringValue = StringHelper.GetBoldedAttributedString (_resourceInstance.GetString ("UsbConnectionDesc3.Text"), (nfloat)16, true,true);


            // Fonts are applied after the text is set; InstructionThreeText gets its font inside
            // the network case instead.
            SetTitleFont(TitleText);
            SetBodyFont(InstructionOneText);
            SetBodyFont(InstructionTwoText);

            SearchButton.Title = _resourceInstance.GetString("SearchAgain.Content");
            SetButtonFont(SearchButton);
        }

        /// <summary>
        /// Builds an attributed title spanning the whole string, applying the glyph font and the
        /// given color. The glyph font takes the button's current point size, so the glyph keeps
        /// the button's existing text size.
        /// </summary>
        private void SetGlyphButtonIcon(NSButton button, string title, NSColor color = null)
        {
            // Set the title
            button.Title = title;

            // Create the attributed title with a macglyphs font
            NSMutableAttributedString iconTitle = new NSMutableAttributedString(button.Title);
            nint len = iconTitle.Length;
            NSRange range = new NSRange(0, len);
            iconTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", button.Font.PointSize), range);
            iconTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
            button.AttributedTitle = iconTitle;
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
            button.Font = NSFont.FromFontName(TitleFont, BodyFontSize);
        }

        #region Actions

        [Action("CloseButtonOnClick:")]
        void CloseButtonOnClick(Foundation.NSObject sender)
        {           
            // Only dismisses; OnSearchButtonClickEvent is not raised on this path.
            DismissViewController(this);
        }

        [Action("SearchButtonOnClick:")]
        void SearchButtonOnClick(Foundation.NSObject sender)
        {
            // Closes the hosting window first and then notifies subscribers, so handlers run after
            // the dialog's window has closed.
            View.Window.Close();
            OnSearchButtonClickEvent(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Key-value compliant, so bindings update when LoadStringValues sets it for the USB case.
        /// </summary>
        [Export("IsHelpTypeUSB")]
        public bool IsHelpTypeUSB
        {
            get
            {
                return _isHelpTypeUSB;
            }
            set
            {
                WillChangeValue("IsHelpTypeUSB");
                _isHelpTypeUSB = value;
                DidChangeValue("IsHelpTypeUSB");
            }
        }

        bool _isHelpTypeUSB;

        #region Outlets

        [Outlet]
        AppKit.NSButton CloseButton { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionOneText { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionThreeText { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionTwoText { get; set; }

        [Outlet]
        AppKit.NSTextField SearchAgainText { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton SearchButton { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleText { get; set; }

        /// <summary>
        /// Disposes each designer outlet and sets it to null, releasing the native references.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (InstructionOneText != null)
            {
                InstructionOneText.Dispose();
                InstructionOneText = null;
            }

            if (InstructionThreeText != null)
            {
                InstructionThreeText.Dispose();
                InstructionThreeText = null;
            }

            if (InstructionTwoText != null)
            {
                InstructionTwoText.Dispose();
                InstructionTwoText = null;
            }

            if (SearchAgainText != null)
            {
                SearchAgainText.Dispose();
                SearchAgainText = null;
            }

            if (SearchButton != null)
            {
                SearchButton.Dispose();
                SearchButton = null;
            }

            if (TitleText != null)
            {
                TitleText.Dispose();
                TitleText = null;
            }

            if (CloseButton != null)
            {
                CloseButton.Dispose();
                CloseButton = null;
            }
        }

        #endregion
    }
}
