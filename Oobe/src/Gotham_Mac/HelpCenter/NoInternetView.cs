/*
 * Registers an NSView for storyboard use; both native constructors call Initialize, which has an
 * empty body.
 */
namespace Gotham_Mac.HelpCenter
{
    using AppKit;
    using Foundation;
    using System;

    [Register("NoInternetView")]
    public class NoInternetView : NSView
    {
        public NoInternetView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public NoInternetView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
