/*
 * Presents a rounded no-internet panel whose Continue button starts a retry loop that ticks once
 * per second. While the loop runs, the message steps through three spinner texts and the
 * connection is tested every fifth tick. Success raises InternetConnectedSuccessEvent and closes
 * the window. If more than twenty ticks pass without success, the original message and the
 * Continue button return and the timer is stopped, so the user can retry. When the panel appears,
 * its window is centred over WindowFrame if that frame lies on screen, and over the screen
 * otherwise.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;
using System;
using HPResourceInstance.Abstractions;
using System.Threading;
using Gotham_Common;
using Gotham_CustomControls;

namespace Gotham_Mac
{
    [Register("NoInternetModalViewController")]
    public partial class NoInternetModalViewController : BaseViewController
    {
        /// <summary>
        /// Created on each Continue press. Its callbacks run on a thread-pool thread, so Timer_Tick
        /// moves all UI work onto the main thread.
        /// </summary>
        private Timer _dataTimer;
        private TimerCallback _dataTimerDelegate;
        private NSView _overlay;
        /// <summary>
        /// Seconds since Continue was pressed; reset to 0 in OnContinue and incremented by each
        /// tick.
        /// </summary>
        private int _tick;
        /// <summary>
        /// Strings come from the WPC_EWS module; ViewWillAppear also takes some texts from the
        /// Welcome module.
        /// </summary>
        public IResourceInstance _resourceInstance;

        /// <summary>
        /// Initialized with an empty handler so Invoke needs no null check.
        /// </summary>
        public event EventHandler<EventArgs> InternetConnectedSuccessEvent = (c, d) => { };
        private NSViewController _presentor;
        private CGRect _windowFrame;
        /// <summary>
        /// True while a retry is running; the timeout branch clears it, so the reset to the error
        /// state runs once per Continue press.
        /// </summary>
        private bool showContinue = true;
        /// <summary>
        /// Keeps the second description so the timeout branch can restore it after the spinner
        /// texts.
        /// </summary>
        private string _title3 = "";

        #region Constructors

        // Called when created from unmanaged code
        public NoInternetModalViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public NoInternetModalViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public NoInternetModalViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {

            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.WPC_EWS);
            }

        }
        public NSViewController Presentor
        {
            get
            {
                return _presentor;
            }
            set
            {
                _presentor = value;
            }
        }

        /// <summary>
        /// The frame the panel should centre over, in screen coordinates; ViewDidAppear falls back
        /// to the screen centre when this frame does not fit on screen.
        /// </summary>
        public CGRect WindowFrame
        {
            get
            {
                return _windowFrame;
            }
            set
            {
                _windowFrame = value;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The window may not exist yet when the nib wakes; in that case the transparent
            // background is not applied here.
            if (View.Window != null)
            {
                View.Window.BackgroundColor = NSColor.Clear;
                View.Window.IsOpaque = false;
            }
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // A layer-backed view is needed for the white fill, the 20-point corners and the thin
            // grey border; MasksToBounds stays false, so content is not clipped to the corners.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.CornerRadius = 20;
            View.Layer.MasksToBounds = false;
            View.Layer.BorderWidth = 0.5f;
            View.Layer.BorderColor = NSColor.LightGray.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The texts are split across two modules: the title and third line come from WPC_EWS,
            // and the second line and Continue title come from Welcome.
            var fileResources = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
            txtTitle.StringValue = _resourceInstance.GetString("ErrorInternetTitle.Text");
            txtTitle2.StringValue = fileResources.GetString("ErrorInternetDesc.Text");
            _title3 = _resourceInstance.GetString("ErrorInternetDesc2.Text");

            txtWebTitle3.SetWebViewContent(_title3,
                true,
                true,
                "HPSimplified-Light", 15,
                1.7);

            btnContinue.Title = fileResources?.GetString("Continue.Content");

            imgView.Image = NSImage.ImageNamed("Alert_Error");
            // The spinner stays hidden until Continue is pressed.
            SpinnerWebView.Hidden = true;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (View.Window != null)
            {
                View.Window.MovableByWindowBackground = true;

                nfloat screenWidth = View.Window.Screen.Frame.Size.Width;
                nfloat screenHeight = View.Window.Screen.Frame.Size.Height;
                CGRect newWindowPosition;
                // The frame counts as on screen only if its origin is non-negative and its right
                // and top edges fit within the screen width and height.
                var withinBounds = (WindowFrame.X >= 0 && WindowFrame.Y >= 0 &&
                                   (WindowFrame.X + WindowFrame.Width) <= screenWidth &&
                                   (WindowFrame.Y + WindowFrame.Height) <= screenHeight);
                if (withinBounds)
                {
                    // Centres the panel on the frame; for example, frame (100, 100, 800, 600) with
                    // a 400x300 view gives origin (300, 250).
                    var positionX = WindowFrame.X + (WindowFrame.Width / 2) - (View.Frame.Width / 2);
                    var positionY = WindowFrame.Y + (WindowFrame.Height / 2) - (View.Frame.Height / 2);
                    newWindowPosition = new CGRect(positionX, positionY, View.Frame.Width, View.Frame.Height);
                }
                else
                {
                    // Centres the panel on the screen; for example, a 1440x900 screen with a
                    // 400x300 view gives origin (520, 300).
                    var positionX = (screenWidth / 2) - (View.Frame.Width / 2);
                    var positionY = (screenHeight / 2) - (View.Frame.Height / 2);
                    newWindowPosition = new CGRect(positionX, positionY, View.Frame.Width, View.Frame.Height);
                }
                // Only the position changes; the window takes the view's own width and height.
                View.Window.SetFrame(newWindowPosition, false);
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            RemoveGreyOverlay(_overlay);
        }

        partial void OnContinue(NSObject sender)
        {
            // Hides the error image, titles and button and shows the spinner, so only the spinner
            // and its text remain during the retry.
            showContinue = true;
            imgView.Hidden = true;
            SpinnerWebView.Hidden = false;
            txtTitle.Hidden = true;
            txtTitle2.Hidden = true;
            btnContinue.Hidden = true;
            _dataTimerDelegate = new TimerCallback(Timer_Tick);
            // The counter resets so each press gets the full twenty-tick window and the message
            // sequence starts again.
            _tick = 0;
            txtWebTitle3.SetWebViewContent(_resourceInstance.GetString("SpinnerInternet1.Text"),
                true,
                true,
                "HPSimplified-Light", 
                15,
                1.7);
            // The first tick fires immediately (due time 0) and then every 1000 ms, so the first
            // callback raises _tick from 0 to 1.
            _dataTimer = new Timer(_dataTimerDelegate, this, 0, 1000);
        }

        private void Timer_Tick(object state)
        {
            // Counts the seconds since Continue: ticks 2 and 4 change the text, ticks 5, 10, 15
            // and 20 check the connection, and tick 21 ends the retry.
            _tick = _tick + 1;

            InvokeOnMainThread(() =>
            {
                if (_tick == 2)
                {
                    // At tick 2 the second spinner text replaces the first; the third follows at
                    // tick 4.
                    txtWebTitle3.SetWebViewContent(_resourceInstance.GetString("SpinnerInternet2.Text"),
                        true,
                        true,
                        "HPSimplified-Light",
                        15,
                        1.7);
                }
                if (_tick == 4)
                {
                    txtWebTitle3.SetWebViewContent(_resourceInstance.GetString("SpinnerInternet3.Text"),
                        true,
                        true,
                        "HPSimplified-Light", 
                        15, 
                        1.7);
                }
                // The connection is checked only on multiples of five. On success the event fires
                // before the window closes and the timer is disposed.
                if (_tick % 5 == 0 && _deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable(string.Empty))
                {
                    InternetConnectedSuccessEvent.Invoke(this, null);
                    View.Window.Close();
                    _dataTimer.Dispose();
                }
                // Past 20 ticks with no connection found, the panel returns to its original error
                // state.
                if (_tick > 20)
                {
                    if (showContinue)
                    {
                        showContinue = false;
                        imgView.Hidden = false;
                        SpinnerWebView.Hidden = true;
                        txtTitle.Hidden = false;
                        txtTitle2.Hidden = false;

                        txtWebTitle3.SetWebViewContent(_title3,
                            true,
                            true,
                            "HPSimplified-Light", 
                            15, 
                            1.7);
                        btnContinue.Hidden = false;
                        // The timer is stopped and disposed, so no further ticks run until
                        // Continue creates a new one.
                        _dataTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                        _dataTimer?.Dispose();
                    }
                }  
            });
        }
    }
}
