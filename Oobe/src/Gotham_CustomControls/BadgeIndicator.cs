/*
 * Draws a filled circle with an optional click callback and a count label inside. The
 * parameterized constructor sets up the rounded layer. Only when a callback is given does it add a
 * click recognizer and the tracking area that lets the hover handlers fire. SetCount adds the
 * label on first use, and the mouse handlers swap the fill, restoring the constructor's color on
 * release or exit.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("BadgeIndicator")]
	public class BadgeIndicator : NSView
	{
		public BadgeIndicator()
		{
		}
		public BadgeIndicator(IntPtr handle) : base(handle)
		{
		}
		[Export("initWithCoder:")]
		public BadgeIndicator(NSCoder coder) : base(coder)
		{
		}		

		NSColor _defaultColor;
		nfloat _radius;
		NSTextField _label;

		/// <summary>
		/// The frame is a square of side 2 × radius at the origin, so radius 8 gives a 16×16 view
		/// whose corner radius of 8 makes it a circle.
		/// </summary>
		public BadgeIndicator(NSColor color, nfloat radius, Action clickAction = null)
		{
			WantsLayer = true;

			_defaultColor = color;
			_radius = radius;

			Frame = new CGRect(0, 0, 2 * radius, 2 * radius);
			Layer.CornerRadius = radius;
			Layer.BackgroundColor = color.CGColor;
			Layer.MasksToBounds = true;

			if (clickAction != null)
			{
				AddGestureRecognizer(new NSClickGestureRecognizer((obj) =>
				{
					clickAction();
				}));

				NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | 
												NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;	
				// InVisibleRect makes AppKit track the view's visible rect, so the Frame passed
				// here does not limit the tracked area.
				NSTrackingArea trackingArea = new NSTrackingArea(Frame, options, Self, null);
				this.AddTrackingArea(trackingArea);
			}
		}

		/// <summary>
		/// Counts above 99 show "99+" (150 gives "99+"). The label, its font (0.65 × radius) and
		/// its text color are set only on the first call; later calls change just the text.
		/// </summary>
		public void SetCount(int count, NSColor color)
		{
			string countString = count <= 99 ? count.ToString() : "99+";

			if (_label == null)
			{
				_label = new NSTextField(new CGRect(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height * .75f));
				_label.Bordered = false;
				_label.DrawsBackground = false;
				_label.Selectable = false;
				_label.Editable = false;

				_label.Alignment = NSTextAlignment.Center;
				_label.Font = NSFont.FromFontName("HPSimplified-Regular", 0.65f*_radius);
				_label.TextColor = color;

				AddSubview(_label);
			}

			_label.StringValue = countString;
		}

		#region Mouse Events

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			Layer.BackgroundColor = NSColor.LightGray.CGColor;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			Layer.BackgroundColor = NSColor.Gray.CGColor;
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);
			Layer.BackgroundColor = _defaultColor.CGColor;
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			Layer.BackgroundColor = _defaultColor.CGColor;
		}


		#endregion
	}
}
