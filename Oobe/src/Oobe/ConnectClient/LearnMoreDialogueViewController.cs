/*
 * Shows a dialog with one heading and four body lines, each read from the shared resource instance
 * when the view loads, in one title font and one body font. Its OK button closes the dialog by
 * dismissing this controller. All three constructors lead to an empty Initialize, so text is
 * filled only in ViewDidLoad, once the outlets are connected.
 */
using AppKit;
using Foundation;
using System;

namespace Oobe.ConnectClient
{
    [Register("LearnMoreDialogueViewController")]
    public partial class LearnMoreDialogueViewController : OobeViewController
    {
        readonly nfloat titleFontSize =  (nfloat) 20;
        readonly string titleFont = "HPSimplified-Regular";
       
        readonly nfloat bodyFontSize = (nfloat) 16;
        readonly string bodyFont = "HPSimplified-Light";
        public LearnMoreDialogueViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public LearnMoreDialogueViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        public LearnMoreDialogueViewController() : base("LearnMoreDialogueView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize() { }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            LoadStringValues();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The presenter sizes the dialog from the XIB layout, because the loaded view's frame
            // size is copied into PreferredContentSize rather than left at a default.
            this.PreferredContentSize = this.View.Frame.Size;
        }

        private void  LoadStringValues()
        {
            LearnMoreHeader.StringValue = _resourceInstance.GetString("LearnMoreHeader.Text");
            SetTitleFont(LearnMoreHeader);

            LearnMoreItemOne.StringValue = _resourceInstance.GetString("LearnMoreItem1.Text");
            SetBodyFont(LearnMoreItemOne);

            LearnMoreItemTwo.StringValue = _resourceInstance.GetString("LearnMoreItem2.Text");

            SetBodyFont(LearnMoreItemTwo);

            LearnMoreItemThree.StringValue = _resourceInstance.GetString("LearnMoreItem3.Text");

            SetBodyFont(LearnMoreItemThree);
            
            // The fourth line uses the LearnMoreLast key, not a numbered LearnMoreItem key, so the
            // resource table needs that exact name.
            LearnMoreItemFour.StringValue = _resourceInstance.GetString("LearnMoreLast.Text");

            SetBodyFont(LearnMoreItemFour);

            // The OK button gets only its title here; its font stays as the XIB set it.
            ButtonOk.Title = _resourceInstance.GetString("OKButton.Content");


        }

        private void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, titleFontSize);
        }

        private void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(bodyFont, bodyFontSize);
        }

        private void SetButtonFont(NSButton button)
        {
            button.Font = NSFont.FromFontName(titleFont, bodyFontSize);

        }


        partial void On_OkClick(NSObject sender)
        {
            // The controller passes itself as the one to dismiss, which closes this dialog from
            // whichever controller presented it.
            this.DismissViewController(this);
        }
    }
}
