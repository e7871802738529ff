/*
 * Error sheet for wireless printer setup. The caller fills the public text fields and the
 * visibility flag, then presents the sheet. On each appearance the sheet copies those values into
 * its outlets and renders the description as web content whose check-for-update link raises
 * CheckUpdateclickEvent. It also drops the secondary button when the flag is off and dims the
 * background with a grey overlay that is removed on disappearance. Nib button actions are
 * forwarded as plain events.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using System;
using System.Linq;

namespace Oobe.WirelessPrinterSetup
{

	[Register ("ConnectionsErrorViewController")]
	public partial class ConnectionsErrorViewController : BaseViewController
	{
		/// <summary>
		/// Read in ViewWillAppear, so these must be set before the view appears; the description
		/// text must be non-null because Replace is called on it.
		/// </summary>
		public string ConnectionErrorTitleText;
		public string ConnectionErrorWebViewDescText;
		public string SecondaryButtonTitleText;
		public string PrimaryButtonTitleText;
		/// <summary>
		/// False by default, which removes the secondary button from the stack when the view
		/// appears.
		/// </summary>
		public bool ShowSecondaryButton = false;

		/// <summary>
		/// Starting with empty delegates means raising these events needs no null check when nobody
		/// has subscribed.
		/// </summary>
		public event EventHandler<EventArgs> CheckUpdateclickEvent = delegate {};
		public event EventHandler<EventArgs> SecondaryButtonclickEvent = delegate {};
		public event EventHandler<EventArgs> PrimaryButtonclickEvent = delegate {};
		NSView _overlay;

		#region Constructors

		public ConnectionsErrorViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ConnectionsErrorViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public ConnectionsErrorViewController () : base ("ConnectionsErrorView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion

		#region Custom Actions

		partial void OnPrimaryButtonclick (Foundation.NSObject sender)
		{
			PrimaryButtonclickEvent (this, EventArgs.Empty);
		}

		partial void OnSecondaryButtonclick (Foundation.NSObject sender)
		{
			SecondaryButtonclickEvent (this, EventArgs.Empty);
		}

		#endregion

		#region ViewController lifecycle

		public override void ViewDidLoad()
		{
			base.ViewDidLoad ();

			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.White.CGColor;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear ();

			PreferredContentSize = View.Frame.Size;

			ConnectionErrorTitle.StringValue = ConnectionErrorTitleText;
			// The resource link is rewritten to Id form so the web view reports it through
			// LinkIdEvent with the Id CheckForUpdate, which the handler below matches exactly.
			var webText = ConnectionErrorWebViewDescText.Replace("NavigateUri='#CheckForUpdate'", "Id=CheckForUpdate");

			ConnectionErrorWebViewDesc.SetWebViewContent(webText, true, true, @"HPSimplified-Light", 15, 1.7);

			ConnectionErrorWebViewDesc.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
			{
				if (e.Id.Equals ("CheckForUpdate")) {
					CheckUpdateclickEvent.Invoke (this, EventArgs.Empty);
					Console.WriteLine ("Go to Check for Update!");
				}

			};
			SecondaryButton.Title = SecondaryButtonTitleText;
			PrimaryButton.Title = PrimaryButtonTitleText;
			if(!this.ShowSecondaryButton)
			{
                // The button is found by its identifier rather than through the outlet, and it is
                // taken out of both the arrangement and the view tree so it is no longer shown.
                var foundView = ButtonStack.ArrangedSubviews.FirstOrDefault(btn => btn.Identifier == "SecondaryBtnID");
				if (foundView is not null)
				{
	                ButtonStack.RemoveArrangedSubview (foundView);
    	            foundView.RemoveFromSuperview ();
				}
			}

			// The overlay reference is kept so that ViewWillDisappear removes the same view.
			_overlay = AddGreyOverlay ();
		}

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear ();
			RemoveGreyOverlay (_overlay);
		}

		#endregion
	}

	/// <summary>
	/// Registered for the nib; it adds no behavior of its own.
	/// </summary>
	[Register ("ConnectionsView")]
	public class ConnectionsView : NSView
	{
		#region Constructors

		public ConnectionsView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ConnectionsView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion
	}
}
