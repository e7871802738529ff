/*
 * Restyles the button on every draw pass. The frame height sets the corner radius and title font
 * size, the fill follows the enabled flag and the last mouse event, and the width is recomputed
 * from the measured title. The mouse handlers only record a new mouse state and request a redraw,
 * so all color changes happen in ViewWillDraw. Each pass also replaces the tracking area that
 * delivers those events, and IntrinsicContentSize reports the resulting frame to layout.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using StandardStyles;

namespace Gotham_CustomControls
{
	[Register("BlueButtonWithText")]
	public class BlueButtonWithText : NSButton
	{
		#region Properties		

		string _identifier = "view";
		int fontSize= 13;
		NSTrackingArea trackingArea;

		/// <summary>
		/// Key-value observers are notified around each change because the property is exported to
		/// Objective-C.
		/// </summary>
		[Export("TrackAreaIdentifier")]
		public string TrackAreaIdentifier
		{
			get { return _identifier; }
			set
			{
				WillChangeValue("TrackAreaIdentifier");
				_identifier = value;
				DidChangeValue("TrackAreaIdentifier");
			}
		}

		#endregion

		#region Constructors

		public BlueButtonWithText()
		{
			Initialize();
		}

		public BlueButtonWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}
		public BlueButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		[Export("initWithCoder:")]
		public BlueButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}
	
		void Initialize()
		{
		}

		#endregion

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();

			WantsLayer = true;
			// A height of 35 or more gives radius 12 and the large font, and above 25 gives radius
			// 8 and the medium font (height 30 gives 8). A height of 25 or less gives radius 5 and
			// the small font.
			if (Frame.Height >= 35)
			{
				Layer.CornerRadius = 12;
				fontSize = ButtonData.LargeFont;
			}
			else if (Frame.Height > 25)
			{
				Layer.CornerRadius = 8;
				fontSize = ButtonData.MediumFont;
			}
			else
			{
				Layer.CornerRadius = 5;
				fontSize = ButtonData.SmallFont;
			}
				

			this.Bordered = false;
			NSColor color = NSColor.White;

			// Disabled buttons get a different fill and text color and ignore the mouse state. For
			// enabled buttons, the fill chosen by the switch below replaces the one set here.
			if (Enabled)
			{
				this.Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
				this.Layer.Opacity = 1;
			}
			else
			{
				this.Layer.BackgroundColor = NSColor.FromRgb(242, 242, 242).CGColor;
				color = NSColor.FromRgb(138, 138, 138);
			}

			if(Enabled)
			{
				switch(mouseState)
				{
					case MouseState.MouseNormal:
						Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
						break;
					case MouseState.MouseDown:
						Layer.BackgroundColor = NSColor.FromRgb(0, 79, 116).CGColor;
						break;
					case MouseState.MouseEntered:
						Layer.BackgroundColor = NSColor.FromRgb(0, 102, 145).CGColor;
						break;
					case MouseState.MouseExited:
						Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
						break;
					case MouseState.MouseUp:
						Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
						break;
				}
			}
				
			Layer.MasksToBounds = false;

			if (!string.IsNullOrEmpty(this.Title))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(this.Title);
				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", fontSize), range);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

				var style = new NSMutableParagraphStyle();
				style.Alignment = NSTextAlignment.Center;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);

				// The width is the title width plus 14, with a minimum of 100: a 60-point title
				// gives 100, and a 120-point title gives 134.
				var stringSize = attrTitle.Size;
				nfloat widthDelta = stringSize.Width + 14;
				widthDelta = widthDelta < 100 ? 100 : widthDelta;

				// When the reported OS version equals 1013, the button only grows and keeps its
				// current width if that is wider. Otherwise the width is set to the computed
				// value, even if that shrinks it.
				if (Gotham_Mac.SysUtils.GetOsVersion() == 1013)
				{
					widthDelta = this.Frame.Width < widthDelta ? widthDelta : this.Frame.Width;
				}

				// Keeps the layer's origin and height and applies only the new width.
				this.Frame = new CGRect(this.Layer.Frame.Location, new CGSize( widthDelta , this.Layer.Frame.Height));

				AttributedTitle = attrTitle;
			}

			// Each draw pass replaces the previously added tracking area with a new one.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | 
											NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;				
			if (trackingArea != null)
				this.RemoveTrackingArea(trackingArea);
			trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, Self, null);
			this.AddTrackingArea(trackingArea);
		}

		#region Mouse Events

		MouseState mouseState;

		/// <summary>
		/// Each handler sets NeedsDisplay only when the state actually changes, so repeated events
		/// of the same kind cause no extra draw passes.
		/// </summary>
		public override void MouseEntered(NSEvent theEvent)
		{
			if (mouseState != MouseState.MouseEntered)
			{
				mouseState = MouseState.MouseEntered;
				NeedsDisplay = true;
			}
			base.MouseEntered(theEvent);

		}

		public override void MouseExited(NSEvent theEvent)
		{
			if (mouseState != MouseState.MouseExited)
			{
				mouseState = MouseState.MouseExited;
				NeedsDisplay = true;
			}
			base.MouseExited(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			if (mouseState != MouseState.MouseDown)
			{
				mouseState = MouseState.MouseDown;
				NeedsDisplay = true;
			}
			base.MouseDown(theEvent);
		}

		public override void MouseUp(NSEvent theEvent)
		{
			if (mouseState != MouseState.MouseUp)
			{
				mouseState = MouseState.MouseUp;
				NeedsDisplay = true;
			}
			base.MouseUp(theEvent);
		}

		/// <summary>
		/// Reports the frame computed in ViewWillDraw, so layout uses the title-based width.
		/// Returns an empty size while the view has no layer.
		/// </summary>
		public override CGSize IntrinsicContentSize
		{
			get
			{
				if (Layer != null)
				{
					return new CGSize(Frame.Width, Frame.Height);
				}
				else
				{
					return CGSize.Empty;
				}			
			}
		}

		#endregion
	}
}
