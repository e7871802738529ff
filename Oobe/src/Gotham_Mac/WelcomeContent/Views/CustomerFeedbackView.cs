/*
 * Registers an NSView for storyboard use; both native constructors call Initialize, whose body is
 * empty.
 */
namespace Gotham_Mac.WelcomeContent.Views
{
    using AppKit;
    using Foundation;
    using System;

    [Register("CustomerFeedbackView")]
    public class CustomerFeedbackView : NSView
    {
        public CustomerFeedbackView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public CustomerFeedbackView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
