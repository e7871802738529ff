/*
 * Runs a floating dialog shown when the client cannot reach a printer. It fills its labels and
 * buttons from the HplaunchPlugin resource instance, centres its window over a frame the caller
 * supplies, and reports the user's choice through two events. The caller must set
 * ClientNetworkSsid, PrinterIpString and WindowFrame before the view appears, because
 * ViewWillAppear and ViewDidAppear read them at that point. Every constructor runs Initialize, so
 * the resource instance exists before ViewWillAppear uses it. Exit setup raises ExitSetUPEvent and
 * then closes the window, while Try again closes the window first and then raises TryAgainEvent.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_Mac.CustomControls;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.Oobe.ConnectClient
{
    public partial class UnableToConnectPrinterDialogViewController : BaseViewController
    {
        public UnableToConnectPrinterDialogViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public UnableToConnectPrinterDialogViewController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        public UnableToConnectPrinterDialogViewController () : base ("UnableToConnectPrinterDialogView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // The instance is fetched only when it is not already set. ViewWillAppear reads every
            // localized label and button string from it.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.HplaunchPlugin);
            }
        }

        NSViewController _presentor;
        public NSViewController Presentor {
            get { return _presentor; }
            set { _presentor = value; }
        }

        /// <summary>
        /// Screen-space frame to centre the dialog over. ViewDidAppear ignores it and centres on
        /// the screen when any part of it falls outside the screen's size.
        /// </summary>
        CGRect _windowFrame;
        public CGRect WindowFrame {
            get { return _windowFrame; }
            set { _windowFrame = value; }
        }

        /// <summary>
        /// Handed to RemoveGreyOverlay when the view disappears.
        /// </summary>
        NSView _overlay;

        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> TryAgainEvent = delegate { };

        public event EventHandler<EventArgs> ExitSetUPEvent = delegate { };

        /// <summary>
        /// Shown as-is in the first description label.
        /// </summary>
        string _clientNetworkSsid;
        public string ClientNetworkSsid
        {
            get { return _clientNetworkSsid; }
            set { _clientNetworkSsid = value; }
        }
        
        IResourceInstance _resourceInstance;
        /// <summary>
        /// Passed through GetResourceString and shown in the last description label.
        /// </summary>
        string _printerIp;
        public string PrinterIpString
        {
            get { return _printerIp; }
            set { _printerIp = value;}
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The window may not exist yet when the nib wakes. With a clear, non-opaque background
            // the view's own drawing defines the dialog's shape, and the pop-up menu level keeps
            // it above normal windows.
            if (View.Window != null)
            {
                View.Window.MovableByWindowBackground = true;
                View.Window.BackgroundColor = NSColor.Clear;
                View.Window.IsOpaque = false;
                View.Window.Level = NSWindowLevel.PopUpMenu;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
			unableToConnetTitle.StringValue = _resourceInstance.GetString("PrinterConnectionFailedTitle.Text");
            unableToConnectDesc1.StringValue = ClientNetworkSsid;
            unableToConnectDec2.StringValue = "• " + _resourceInstance.GetString("PrinterConnectionFailedBullet1.Text");
            unableToConnectDec3.StringValue = "• " + _resourceInstance.GetString("PrinterConnectionFailedBullet2.Text");
            // The fourth and fifth fields take attributed values built by GetResourceString for
            // that field, so the font swap below leaves them alone.
            unableToConnectDec4.AttributedStringValue = GetResourceString(_resourceInstance.GetString("PrinterConnectionFailedBody2.Text"), unableToConnectDec4);
            unableToConnectDec5.AttributedStringValue = GetResourceString(PrinterIpString, unableToConnectDec5);
            tryAgainBtn.Title = _resourceInstance.GetString("TryAgainButton.Content");
            exitSetUpBtn.Title = _resourceInstance.GetString("ExitButton.Content");
            // Each of the four plain labels keeps its nib point size; only the typeface changes.
            unableToConnetTitle.Font = NSFont.FromFontName("HPSimplified-Regular", unableToConnetTitle.Font.PointSize);
            unableToConnectDesc1.Font = NSFont.FromFontName("HPSimplified-Regular", unableToConnectDesc1.Font.PointSize);
            unableToConnectDec2.Font = NSFont.FromFontName("HPSimplified-Regular", unableToConnectDec2.Font.PointSize);
            unableToConnectDec3.Font = NSFont.FromFontName("HPSimplified-Regular", unableToConnectDec3.Font.PointSize);
		}

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (View.Window != null)
            {
                View.Window.MovableByWindowBackground = true;
                var width = View.Window.Screen.Frame.Size.Width;
                var height = View.Window.Screen.Frame.Size.Height;
                CGRect windowRect;

                // The caller's frame is used only when its origin is non-negative and its far
                // edges stay within the screen's width and height.
                if (WindowFrame.X >= 0
                    && WindowFrame.Y >= 0
                    && WindowFrame.X + WindowFrame.Width <= width
                    && WindowFrame.Y + WindowFrame.Height <= height)
                {
                    // Centres the dialog on the caller's frame. For example, a frame at (100, 200)
                    // sized 800x600 with a 400x300 view gives an origin of (100+400-200,
                    // 200+300-150) = (300, 350).
                    windowRect = new CGRect(WindowFrame.X + WindowFrame.Width / 2 - View.Frame.Width / 2,
                        WindowFrame.Y + WindowFrame.Height / 2 - View.Frame.Height / 2,
                                                   View.Frame.Width,
                                                   View.Frame.Height);
                }
                else
                {
                    // Otherwise the dialog is centred on the screen. A 1440x900 screen and a
                    // 400x300 view give an origin of (720-200, 450-150) = (520, 300).
                    windowRect = new CGRect(width / 2 - View.Frame.Width / 2,
                        height / 2 - View.Frame.Height / 2,
                                                   View.Frame.Width,
                                                   View.Frame.Height);
                }

                View.Window.SetFrame(windowRect, false);
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Removes the overlay whenever the dialog goes away, whichever button closed it.
            RemoveGreyOverlay(_overlay);
        }

        partial void exitSetUpClicked(NSObject sender)
        {
            ExitSetUPEvent(this, EventArgs.Empty);
            View.Window.Close();
        }
        
        /// <summary>
        /// This is the reverse of exitSetUpClicked: the window is closed before TryAgainEvent
        /// handlers run.
        /// </summary>
        partial void tryAgainClicked(NSObject sender)
        {
            View.Window.Close();
            TryAgainEvent(this, EventArgs.Empty);
        }
    }
}
