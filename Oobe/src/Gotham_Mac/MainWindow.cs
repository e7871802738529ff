/*
 * Sets up the main window's look when it loads from the nib, and supplies delegates for the
 * sharing picker and for the window. The picker delegate passes its subject string to each sharing
 * service delegate it creates, which puts that subject on the share before items go out. The
 * window delegate records minimize state in a static on BaseViewController. On close it raises
 * AppClosingEvent and then hands the close to the view controller. It also asks for a carousel
 * redraw after each move.
 */
using System;
using AppKit;
using IXVEVO.Jarvis.DeviceSvcs;
using CoreGraphics;
using Gotham_Common;
using Foundation;

namespace Gotham_Mac
{
	[Register ("MainWindow")]
    public class MainWindow : NSWindow
    {
        public MainWindow (System.IntPtr handle) : base (handle) { }

        [Export ("initWithCoder:")]
        public MainWindow (NSCoder coder) : base (coder) { }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            // Only the titlebar transparency depends on this OS version check; the white
            // background below is set in both branches.
            if (SysUtils.GetOsVersion() >= 1100)
            {
                TitlebarAppearsTransparent = false;
            }
            else
            {
                TitlebarAppearsTransparent = true;
            }
                   
            this.BackgroundColor = NSColor.White;
        }
    }

    public class SharingServicePickerDelegate : NSSharingServicePickerDelegate
    {
        string _subject;

        public SharingServicePickerDelegate(string subject)
        {
            _subject = subject;        
        }

        public override INSSharingServiceDelegate DelegateForSharingService(NSSharingServicePicker sharingServicePicker, NSSharingService sharingService)
        {
            // A fresh delegate is built each time the picker asks for a service, and each one
            // holds the same subject.
            return new SharingServiceDelegate(_subject);
        }
    }

    public class SharingServiceDelegate : NSSharingServiceDelegate
    {
        string _subject;

        public SharingServiceDelegate(string subject)
        {
            _subject = subject;
        }

        public override void WillShareItems(NSSharingService sharingService, NSObject[] items)
        {
            sharingService.Subject = _subject;
        }        
    }

    public class MainWindowDelegate : NSWindowDelegate
    {
        private readonly ViewController _mainVc;

        /// <summary>
        /// Starting with an empty handler lets WillClose raise the event without a null check, even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> AppClosingEvent = delegate { };

        public MainWindowDelegate(ViewController mainVc)
        {
            _mainVc = mainVc;
        }

        public override void WillMiniaturize(NSNotification notification)
        {
			// LastNSWinState is static, so this state is shared by every reader of
			// BaseViewController rather than kept per window.
			BaseViewController.LastNSWinState = LAST_NSWIN_STATE.Will_Miniaturize;
		}
		
        public override void DidMiniaturize(NSNotification notification)
		{
			BaseViewController.LastNSWinState = LAST_NSWIN_STATE.Did_Miniaturize;
        }
		
        public override void DidDeminiaturize(NSNotification notification)
		{
			BaseViewController.LastNSWinState = LAST_NSWIN_STATE.Did_Deminiaturize;
        }

        public override void WillClose(NSNotification notification)
        {
            // Subscribers run before the view controller's handler; if _mainVc is null, only the
            // event fires.
            AppClosingEvent(this, EventArgs.Empty);
            _mainVc?.HandleAppClosing(notification);
        }

		public override void DidMove(NSNotification notification)
		{
			_mainVc?.HandleAppCommand(new AppCommandArgs(AppCommand.RedrawCarousel, null));
		}

        /// <summary>
        /// WillPositionSheet Fix for alerts. It has an issue with positioning the alert window in 10.13 and earlier.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="sheet">Sheet.</param>
        /// <param name="usingRect">Using rect.</param>
        public override CGRect WillPositionSheet(NSWindow window, NSWindow sheet, CGRect usingRect)
        {
            if (SysUtils.GetOsVersion() <= 1013)
            {
                // CGRect is a struct, so this shift changes only the local copy that is returned
                // as the sheet position; newer versions get usingRect back unchanged.
                usingRect.Y -= 38; 
            }

            return usingRect;
        }
    }
}
