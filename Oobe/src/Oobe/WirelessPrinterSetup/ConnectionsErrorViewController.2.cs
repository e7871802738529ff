/*
 * Shows a modal error panel whose title, HTML description, button titles and secondary-button
 * visibility the caller sets through public fields before the view appears. Clicks leave the
 * controller only through its three events, and a CheckForUpdate link inside the description
 * raises CheckUpdateclickEvent. A grey overlay is added when the panel appears and the same
 * overlay is removed when it disappears.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Linq;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.ServiceRouting;
using HPResourceInstance.Abstractions;

namespace Oobe.WirelessPrinterSetup
{
    [Register("ConnectionsErrorViewController")]
	public class ConnectionsErrorViewController : BaseViewController
	{
		/// <summary>
		/// Each event starts with an empty delegate, so raising it works without a null check even
		/// when nothing has subscribed.
		/// </summary>
		public event EventHandler<EventArgs> CheckUpdateclickEvent = (sender, clickEvent) => {};
	    private NSView _overlay;
		public event EventHandler<EventArgs> SecondaryButtonclickEvent = (sender, clickEvent) => {};
		public event EventHandler<EventArgs> PrimaryButtonclickEvent = (sender, clickEvent) => {};
        /// <summary>
        /// These fields are read in ViewWillAppear and must be set before then; a null description
        /// text would throw at the Replace call.
        /// </summary>
        public string ConnectionErrorTitleText;
        public string ConnectionErrorWebViewDescText;
        public string SecondaryButtonTitleText;
        public string PrimaryButtonTitleText;
        public bool ShowSecondaryButton;
		public ConnectionsErrorViewController(IntPtr handle) : base(handle)
		{
		    Initialize();
		}

		[Export("initWithCoder:")]
		public ConnectionsErrorViewController(NSCoder coder) : base(coder)
		{
		    Initialize();
		}

	    public ConnectionsErrorViewController() : base("ConnectionsErrorView", NSBundle.MainBundle)
	    {
	        Initialize();
	    }

        private void Initialize()
        {
        }

        #region outlets

        [Outlet]
        private NSStackView ButtonStack { get; set; }

        [Outlet]
        private NSTextField ConnectionErrorTitle { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ConnectionErrorWebViewDesc { get; set; }

        [Outlet]
        private PrimaryButton PrimaryButton { get; set; }

        [Outlet]
        private SecondaryButton SecondaryButton { get; set; }

        /// <summary>
        /// Disposes each outlet that is not null and clears its reference, so a second call does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ButtonStack != null)
            {
                ButtonStack.Dispose();
                ButtonStack = null;
            }

            if (ConnectionErrorTitle != null)
            {
                ConnectionErrorTitle.Dispose();
                ConnectionErrorTitle = null;
            }

            if (ConnectionErrorWebViewDesc != null)
            {
                ConnectionErrorWebViewDesc.Dispose();
                ConnectionErrorWebViewDesc = null;
            }

            if (PrimaryButton != null)
            {
                PrimaryButton.Dispose();
                PrimaryButton = null;
            }

            if (SecondaryButton != null)
            {
                SecondaryButton.Dispose();
                SecondaryButton = null;
            }
        }

        #endregion

        #region View lifecycle

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
		    // The layer exists only after WantsLayer is set, so this line must come before the
		    // background color is assigned.
		    View.WantsLayer = true;
		    View.Layer.BackgroundColor = NSColor.White.CGColor;
		}

		public override void ViewWillAppear()
		{
            base.ViewWillAppear();

            // Taken from the view's frame so a presenter sizes the panel to the layout from the
            // nib.
            PreferredContentSize = View.Frame.Size;

            ConnectionErrorTitle.StringValue = ConnectionErrorTitleText;
            // Turns "NavigateUri='#CheckForUpdate'" into "Id=CheckForUpdate" so the web view
            // reports the click through LinkIdEvent with that id.
            string TempWebViewTitle = ConnectionErrorWebViewDescText.Replace("NavigateUri='#CheckForUpdate'", "Id=CheckForUpdate");
            ConnectionErrorWebViewDesc.SetWebViewContent(TempWebViewTitle, true, true, "HPSimplified-Light", 15, 1.7);
            ConnectionErrorWebViewDesc.LinkIdEvent += (sender, e) =>
			{
				if (e.Id.Equals("CheckForUpdate"))
				{
					CheckUpdateclickEvent(this, EventArgs.Empty);
				    System.Console.WriteLine("Go to Check for Update!");
				}
			};

            SecondaryButton.Title = SecondaryButtonTitleText;
            PrimaryButton.Title = PrimaryButtonTitleText;
		    // The secondary button is removed from both the stack and its superview, so it stays
		    // gone on later appearances even if ShowSecondaryButton becomes true.
		    if (!ShowSecondaryButton)
		    {
		        // FirstOrDefault returns null when no arranged subview has this identifier, such as
		        // after an earlier removal, and the null check below then skips the removal.
		        NSView removeButton = ButtonStack.ArrangedSubviews.FirstOrDefault(btn => btn.Identifier == "SecondaryBtnID");
		        if (removeButton != null)
		        {
		            ButtonStack.RemoveArrangedSubview(removeButton);
		            removeButton.RemoveFromSuperview();
		        }
		    }

		    // The overlay is kept in a field so ViewWillDisappear removes the same instance that
		    // was added here.
		    _overlay = AddGreyOverlay();
		}

		public override void ViewWillDisappear()
		{
            base.ViewWillDisappear();
		    RemoveGreyOverlay(_overlay);
		}

	    #endregion
        
        #region actions

        /// <summary>
        /// These actions are wired from the nib and only forward the click to the matching public
        /// event.
        /// </summary>
        [Action("OnPrimaryButtonclick:")]
        private void OnPrimaryButtonclick(NSObject sender)
        {
            PrimaryButtonclickEvent(this, EventArgs.Empty);
        }
        [Action("OnSecondaryButtonclick:")]
        private void OnSecondaryButtonclick(NSObject sender)
        {
			SecondaryButtonclickEvent(this, EventArgs.Empty);
		}

#endregion
    }
}
