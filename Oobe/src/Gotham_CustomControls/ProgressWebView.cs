using System;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;


namespace Gotham_CustomControls
{
	[Register ("ProgressWebView")]
	public class ProgressWebView : WebView
	{
		public ProgressWebView ()
		{
		}

		public ProgressWebView (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public ProgressWebView (NSCoder coder) : base (coder)
		{
		}

		private CGSize? loadedSize;

		/// <summary>
		/// Reloads the page before a draw when the view's size has changed, sizing the spinner 16
		/// points smaller than the view in each direction.
		/// </summary>
		public override void ViewWillDraw ()
		{
			base.ViewWillDraw ();

			if (loadedSize.HasValue && loadedSize.Value == Frame.Size)
				return;
			loadedSize = Frame.Size;

			var icon = 16;
			nfloat iconWidth = Frame.Width - icon;
			nfloat iconHeight = Frame.Height - icon;

			var htmlData = "<html><body><img src=\"" + @"spinner.gif" + "\"";
			htmlData = htmlData + " width=\"" + iconWidth + "\"";
			htmlData = htmlData + " height=\"" + iconHeight + "\"";
			htmlData += " /></body></html>";

			MainFrame.FrameView.AllowsScrolling = false;
			// The bundle's resource folder is the base URL, so the relative "spinner.gif" path
			// loads from the app bundle.
			MainFrame.LoadHtmlString (htmlData, NSBundle.MainBundle.ResourceUrl);
		}
	}
}
