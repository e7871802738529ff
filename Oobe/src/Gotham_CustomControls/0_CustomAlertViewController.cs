using System;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham.CustomControls;
using System.Collections.Generic;
using System.Linq;

namespace Gotham_CustomControls
{
	/// <summary>
	/// Carries the optional link-click handler for alerts whose text is shown in the web view.
	/// </summary>
	public struct AlertWebView
	{
		/// <summary>
		/// Callback for when user clicks on a webview link.
		/// </summary>
		public Action<CustomAlertViewController, WKLinkIdEventArgs> ClickAction;

		public AlertWebView(Action<CustomAlertViewController, WKLinkIdEventArgs> clickAction = null) {
			ClickAction = clickAction;
		}
	}

	/// <summary>
	/// Describes one alert button. Id must be unique among the alert's buttons, because lookups and
	/// click handling match on it.
	/// </summary>
	public struct AlertButton
	{
		/// <summary>
		///  The style of the button.
		/// </summary>
		public AlertButtonStyle Style;

		/// <summary>
		/// The title of the button
		/// </summary>
		public string Title;

		/// <summary>
		/// The unique identifier of the button.
		/// </summary>
		public int Id;

		/// <summary>
		/// Whether the button is initially enabled or not.
		/// </summary>
		public bool Enabled;

		/// <summary>
		/// Whether the button should dismiss the alert when clicked or not
		/// </summary>
		public bool ShouldDismiss;

		/// <summary>
		/// Callback for when button is clicked.
		/// </summary>
		public Action<CustomAlertViewController> ClickAction;

		public AlertButton(AlertButtonStyle style, string title, int id, bool enabled = true, bool shouldDismiss = true, Action<CustomAlertViewController> clickAction = null) {
			Style = style;
			Title = title;
			Id = id;
			Enabled = enabled;
			ShouldDismiss = shouldDismiss;
			ClickAction = clickAction;
		}
	}

	/// <summary>
	/// Alert dialog that fills icon, title, text and buttons from AlertArgs, which must be set
	/// before the view appears.
	/// </summary>
	[Register ("CustomAlertViewController")]
	public class CustomAlertViewController : NSViewController
	{
		/// <summary>
		/// Notifies other pages of the results of the user's action on the parent page.
		/// </summary>
		public event EventHandler<EventArgs> AlertResultEvent = delegate { };

		/// <summary>
		/// Notifies other pages of results of the user's action on the parent page.
		/// </summary>
		public event EventHandler<EventArgs> AlertWebLinkResultEvent = delegate { };

		/// <summary>
		/// Substrings in the alert text that switch rendering from the text field to the web view.
		/// </summary>
		List<string> _tagsForWebView = new List<string> ();

		// View code runs once when opened/cached
		bool _appeared;
		/// <summary>
		/// Bold markup is written as &lt;Bold&gt; in title and text. Any match selects rich
		/// rendering.
		/// </summary>
		bool _useWebView;

		public AlertArguments AlertArgs;
		/// <summary>
		/// Extra height gained by the title and text after filling them. It is applied to the frame
		/// in ViewDidAppear.
		/// </summary>
		nfloat _delta;

		public CustomAlertViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public CustomAlertViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public CustomAlertViewController() : base ("NSView", NSBundle.MainBundle) {
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void ViewDidLoad () {
			base.ViewDidLoad ();

			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.White.CGColor;

			View.AutoresizingMask = NSViewResizingMask.HeightSizable;
		}

		public override void ViewWillAppear() {
			base.ViewWillAppear ();

			// This runs on every appearance, so the tag list gains duplicate entries. Any() still
			// gives the same result.
			AddTagsForWebView ();

			if (!_appeared) {
				_appeared = true;

				// add image to alert
				if (AlertArgs.Icon != null) {
					// if custom icon provided
					IconView.Image = AlertArgs.Icon;
				} else if (AlertArgs.Style == AlertStyle.Information) {
					IconView.Image = NSImage.ImageNamed ("Alert_Info");
				} else if (AlertArgs.Style == AlertStyle.Warning) {
					IconView.Image = NSImage.ImageNamed ("Alert_Warning");
				} else if (AlertArgs.Style == AlertStyle.Error) {
					IconView.Image = NSImage.ImageNamed ("Alert_Error");
				} else if (AlertArgs.Style == AlertStyle.Question) {
					IconView.Image = NSImage.ImageNamed ("Alert_Help");
				} else if (AlertArgs.Style == AlertStyle.Success) {
					IconView.Image = NSImage.ImageNamed ("green_check");
				}

				// Height before content is set. It is compared afterwards to grow the dialog for
				// multi-line text.
				nfloat oldHeight = TitleView.Frame.Height + TextView.Frame.Height;

				// add title
				string title = AlertArgs.Title;
				// Title and Text must not be null, or Contains throws.
				if (title.Contains ("<Bold>", StringComparison.OrdinalIgnoreCase) == true) {
					TitleView.AttributedStringValue = StringHelper.GetBoldedAttributedString (title, TitleView.Font.PointSize, false, false);
				} else {
					TitleView.StringValue = title;
					TitleView.Font = NSFont.FromFontName ("HPSimplified-Regular", TitleView.Font.PointSize);
				}

				TitleView.LayoutSubtreeIfNeeded ();

				// add text
				string textStr = AlertArgs.Text;

				// check string for keywords to see if webview should be used
				_useWebView = _tagsForWebView.Any (w => textStr.Contains (w));

				// In web view mode _delta stays 0. The web view height is set via its constraint
				// instead.
				if (_useWebView) {
					WebView.Hidden = false;
					TextView.Hidden = true;

					// Wrapping in a body that cancels the context menu stops the default
					// right-click menu inside the alert.
					string userProfileTitle = "<body oncontextmenu =\"return false; \">";
					userProfileTitle += textStr;
					userProfileTitle += "</body>";

					WebViewHeight.Constant = UiHelper.GetNewWebviewHeight (WebView, AlertArgs.Text, "HPSimplified-Light", 15);
					WebView.UpdateConstraints ();

					WebView.SetWebViewContent (userProfileTitle, true, false, "HPSimplified-Light", 15, 1.7);
					WebView.AutoresizingMask = NSViewResizingMask.HeightSizable;
					WebView.TranslatesAutoresizingMaskIntoConstraints = false;
					// The handler is attached only on first appearance, guarded by _appeared, so
					// links are not reported twice.
					WebView.LinkIdEvent += delegate (object sender, WKLinkIdEventArgs e) {
						AlertWebLinkResultEvent(this, new AlertResultCommandArgs(e, AlertArgs.WebView));
					};
			
				} else {
					TextView.Hidden = false;
					WebView.Hidden = true;

					if (textStr.Contains ("<Bold>", StringComparison.OrdinalIgnoreCase) == true) {
						TextView.AttributedStringValue = StringHelper.GetBoldedAttributedString (textStr, TextView.Font.PointSize, false, true);
					} else {
						TextView.StringValue = textStr;
						TextView.Font = NSFont.FromFontName ("HPSimplified-Light", TextView.Font.PointSize);
					}

					TextView.LayoutSubtreeIfNeeded ();

					nfloat newHeight = TitleView.Frame.Height + TextView.Frame.Height;

					_delta = newHeight - oldHeight;
				}

				// need to do this in reverse order because StackView adds them from right to left
				AlertArgs.Buttons.Reverse ();

				// add buttons for alert
				foreach (AlertButton btn in AlertArgs.Buttons) {
					// Copied to a local because the foreach variable is read-only. Fields are
					// taken from this copy.
					AlertButton button = btn;

					bool isButton = false;
					NSButton alertBtn = null;
					HyperLinkText hyperLink = null;

					// Any style other than Primary or Secondary is rendered as a hyperlink.
					if (button.Style == AlertButtonStyle.Primary) {
						isButton = true;
						alertBtn = new PrimaryButton ();
						alertBtn.Cell = new PrimaryButtonCell ();
					} else if (button.Style == AlertButtonStyle.Secondary) {
						isButton = true;
						alertBtn = new SecondaryButton ();
						alertBtn.Cell = new SecondaryButtonCell ();
					} else {
						hyperLink = new HyperLinkText ();
						hyperLink.HyperLink_Click += (sender, arg) => {
							Button_Activated (sender, arg);
						};
					}

					if (isButton && alertBtn != null) {
						alertBtn.SetButtonType (NSButtonType.MomentaryPushIn);
						alertBtn.BezelStyle = NSBezelStyle.RoundRect;
						alertBtn.Font = NSFont.FromFontName ("IXVEVO Simplified", 15);
						alertBtn.Title = button.Title;

						// id of the button for easier lookup
						alertBtn.Identifier = button.Id.ToString ();
						alertBtn.Enabled = button.Enabled;

						// do not set inside the Cell property because it will not set the width / height properly
						alertBtn.AddConstraint (NSLayoutConstraint.Create (alertBtn, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, 1, 100));
						// Every button is forced to the stack's current height. The stack needs
						// its height laid out by this point.
						alertBtn.AddConstraint (NSLayoutConstraint.Create (alertBtn, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, ButtonStack.Frame.Height));
						alertBtn.Activated += Button_Activated;
						ButtonStack.AddArrangedSubview (alertBtn);
					
					} else if (hyperLink != null) {
						hyperLink.SetButtonType (NSButtonType.MomentaryPushIn);
						hyperLink.Font = NSFont.FromFontName ("IXVEVO Simplified", 15);
						hyperLink.Title = button.Title;

						hyperLink.Identifier = button.Id.ToString ();
						hyperLink.Enabled = button.Enabled;
						hyperLink.AddConstraint (NSLayoutConstraint.Create (hyperLink, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual, 1, 100));
						hyperLink.AddConstraint (NSLayoutConstraint.Create (hyperLink, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, ButtonStack.Frame.Height));
						ButtonStack.AddArrangedSubview (hyperLink);
					}
				}
			}
		}

		public override void ViewDidAppear() {
			base.ViewDidAppear ();

			// resize dialog box if title or text was larger than one line
			if (_delta > 0) {
				View.Frame = new CoreGraphics.CGRect (View.Frame.X, View.Frame.Y, View.Frame.Width, View.Frame.Height + _delta);
				_delta = 0;
			}

			PreferredContentSize = View.Frame.Size;
			View.LayoutSubtreeIfNeeded ();
		}

		/// <summary>
		/// Allows other controllers to enable or disable certain buttons
		/// </summary>
		/// <param name="id">Identifier of the button.</param>
		/// <param name="enable">Whether to enable the button or not.</param>
		public void EnableButton(int id, bool enable) {
			// Only NSButton subviews can be returned. A non-button match or an unknown id yields
			// null and does nothing.
			NSButton button = ButtonStack.ArrangedSubviews.ToList ().Find (btn => btn.Identifier.Equals (id.ToString ())) as NSButton;
			if (button != null) {
				button.Enabled = enable;
			}
		}

		public NSButton GetButton(int id) {
			return ButtonStack.ArrangedSubviews.ToList ().Find (btn => btn.Identifier.Equals (id.ToString ())) as NSButton;
		}

		/// <summary>
		/// Dismissal happens before AlertResultEvent fires, so listeners run after the alert is
		/// closed. An unknown id gives a default AlertButton, whose ShouldDismiss is false.
		/// </summary>
		void Button_Activated(object sender, EventArgs e) {
			NSButton button = sender as NSButton;
			if (button != null) {
				int id = int.Parse (button.Identifier);

				AlertButton alertButton = AlertArgs.Buttons.Find (btn => btn.Id == id);

				if (alertButton.ShouldDismiss == true) {
					PresentingViewController.DismissViewController (this);
				}
				AlertResultEvent (this, new AlertResultCommandArgs(id, alertButton, AlertArgs.OptionalArg));
			}
		}

		void AddTagsForWebView() {
			_tagsForWebView.Add ("StaticResource HPGlyph");
			_tagsForWebView.Add ("hpsupport");
		}

		[Outlet]
		NSStackView ButtonStack { get; set; }

		[Outlet]
		NSImageView IconView { get; set; }

		[Outlet]
		NSTextField TextView { get; set; }

		[Outlet]
		NSTextField TitleView { get; set; }

		[Outlet]
		EmbeddedLinksWKWebView WebView { get; set; }

		[Outlet]
		NSLayoutConstraint WebViewHeight { get; set; }

		/// <summary>
		/// Disposes each outlet once and nulls it, so repeated calls do nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (ButtonStack != null) {
				ButtonStack.Dispose ();
				ButtonStack = null;
			}

			if (IconView != null) {
				IconView.Dispose ();
				IconView = null;
			}

			if (TextView != null) {
				TextView.Dispose ();
				TextView = null;
			}

			if (TitleView != null) {
				TitleView.Dispose ();
				TitleView = null;
			}

			if (WebView != null) {
				WebView.Dispose ();
				WebView = null;
			}

			if (WebViewHeight != null) {
				WebViewHeight.Dispose ();
				WebViewHeight = null;
			}
		}
	}
}
