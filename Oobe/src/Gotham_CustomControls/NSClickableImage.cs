using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Gotham_CustomControls
{
	/// <summary>
	/// Image view that reports a double click by passing its Url to Image_DoubleClick, then calling
	/// HandleDoubleClick.
	/// </summary>
	[Register ("NSClickableImage")]
	public class NSClickableImage : NSImageView
	{
		public delegate void Image_DoubleClickDelegate(NSUrl url);
		public Image_DoubleClickDelegate Image_DoubleClick;

		public NSUrl Url { get; set; }

		public NSClickableImage ()
		{
			Initialize ();
		}

		public NSClickableImage (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public NSClickableImage (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Runs after the Constructor. Handles custom initialization.
		/// </summary>
		public virtual void Initialize ()
		{
			// A second click within the system double-click interval fires this once, rather than
			// once per click.
			NSClickGestureRecognizer clicker = new NSClickGestureRecognizer (() => {
				// Do your action here
				RaiseImage_DoubleClicked ();
			});

			// Only trigger on double click
			clicker.NumberOfClicksRequired = 2;
			// Attach to our instance
			this.AddGestureRecognizer (clicker);
		}

		public void RaiseImage_DoubleClicked ()
		{
			// The delegate is optional; HandleDoubleClick still runs when no delegate is set.
			if (Image_DoubleClick != null)
			{
				Image_DoubleClick (Url); 
			}

			HandleDoubleClick ();
		}

		/// <summary>
		/// Handles the double click.
		/// </summary>
		public virtual void HandleDoubleClick () {
		}
	}
}
