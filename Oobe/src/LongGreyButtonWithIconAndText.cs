/*
 * Draws a white, rounded, shadowed button whose title is an icon character followed by text. Mouse
 * events store the latest state in mouseState and request a redraw only when it changes.
 * ViewWillDraw then restyles the layer, picks a text colour for that state and rebuilds the
 * attributed title through SetTitle. Each draw pass also replaces the hover tracking area that
 * keeps MouseEntered and MouseExited coming. The cell class alongside only passes highlighting
 * through to NSButtonCell.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham;
using Gotham_CustomControls;

	[Register("LongGreyButtonWithIconAndTextCell")]
	public class LongGreyButtonWithIconAndTextCell : NSButtonCell
	{
		public LongGreyButtonWithIconAndTextCell()
		{
		}

		public LongGreyButtonWithIconAndTextCell(IntPtr handle)
			:base(handle)
		{
		}

		[Export("initWithCoder:")]
		public LongGreyButtonWithIconAndTextCell(NSCoder coder) : base(coder)
        {
        }

		public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
		{
			base.Highlight(highlight, withFrame, inView);
		}

	}

	[Register("LongGreyButtonWithIconAndText")]
	public class LongGreyButtonWithIconAndText : NSButton
	{
		/// <summary>
		/// Per instance, so each button keeps its own hover and press state.
		/// </summary>
		public MouseState mouseState; 

		/// <summary>
		/// Area added by the last draw pass, null until the first one. It is removed before the
		/// next one is added, so draw passes do not stack areas.
		/// </summary>
		private NSTrackingArea trackingArea;

        public LongGreyButtonWithIconAndText()
        {
            Initialize();
        }

        public LongGreyButtonWithIconAndText(CGRect frame)
            : base(frame)
        {
            Initialize();
        }

        public LongGreyButtonWithIconAndText(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LongGreyButtonWithIconAndText(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {   
        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
			// Each time the button is placed in a view, its state returns to normal.
			mouseState = MouseState . MouseNormal; 
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // WantsLayer is set first so a backing layer exists before Layer is read.
            this.WantsLayer = true;
            this.Layer.BackgroundColor = NSColor.White.CGColor;
            Bordered = false;

			NSColor textColor = NSColor.FromRgb( 78, 78, 78 ); 


			// add shadow
			Layer.ShadowColor = NSColor . LightGray . CGColor; 
			Layer.ShadowOpacity = 0.9f; 
			Layer.ShadowOffset = new CGSize ( 0.0f, 0.0f ); 
			Layer.ShadowRadius = 14; 
			Layer.BorderColor = NSColor . FromRgb ( 250, 245, 245 ).CGColor;
			Layer.BorderWidth = 1; 
			Layer.CornerRadius = 20; 

			// Only a press changes the colour: MouseDown gives light grey text and every other
			// state dark grey. Disabled buttons get the same light grey, whatever the state.
			if ( this.Enabled == true ) 
			{ 
				switch ( mouseState ) 
				{ 
					case MouseState . MouseNormal: 
						textColor = NSColor . FromRgb( 78, 78, 78 ); 
						break; 

					case MouseState . MouseDown: 
						textColor = NSColor . FromRgb( 188, 188, 188 ); 
						break; 

					case MouseState . MouseEntered: 
						textColor = NSColor . FromRgb( 78, 78, 78 ); 
						break; 

					case MouseState . MouseExited: 
						textColor = NSColor . FromRgb( 78, 78, 78 ); 
						break; 

					case MouseState . MouseUp: 
						textColor = NSColor . FromRgb( 78, 78, 78 ); 
						break; 
				} 
			} 
			else 
			{ 
				textColor = NSColor . FromRgb( 188, 188, 188 ); 
			} 

			SetTitle( textColor ); 

			// The previous tracking area is replaced by a new one on every ViewWillDraw.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect; 
			// With InVisibleRect, AppKit tracks the visible rectangle and ignores the one passed
			// in. ActiveInKeyWindow limits tracking to when the window is key.
			if ( trackingArea != null ) 
				this.RemoveTrackingArea(trackingArea); 
			trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null); 
			this.AddTrackingArea(trackingArea); 
        }

		/// <summary>
		/// Sets the first character in the icon font at 14 points and the rest in the text font at
		/// 15, all in textColor and centred. For a 10-character title the ranges are (0,1) and
		/// (1,9). A null or empty Title leaves AttributedTitle unchanged.
		/// </summary>
		private void SetTitle ( NSColor textColor ) 
		{ 
			if (string.IsNullOrEmpty(Title) == false)
			{
				var attrString = new NSMutableAttributedString( Title ); 
				nint titleLength = attrString.Length; 
				var wholeTitleRange = new NSRange( 0, titleLength ); 
				var iconRange = new NSRange( 0, 1 ); 
				var textRange = new NSRange( 1, titleLength - 1 ); 

				attrString . ApplyFontTraits( NSFontTraitMask . Unbold, wholeTitleRange ); 
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 14) , iconRange ); 
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 15), textRange ); 
				attrString . AddAttribute( NSStringAttributeKey.ForegroundColor, textColor, wholeTitleRange ); 
				var paraStyle = new NSMutableParagraphStyle(); 
				paraStyle.Alignment = NSTextAlignment.Center; 
				attrString.AddAttribute( NSStringAttributeKey.ParagraphStyle, paraStyle, wholeTitleRange ); 

				AttributedTitle = attrString; 
			}
		} 

		public override void MouseEntered ( NSEvent theEvent )
		{ 
			// Every mouse override follows this pattern: store the new state, request a redraw
			// only if it changed, then pass the event on to NSButton.
			if ( this . mouseState != MouseState . MouseEntered ) 
			{ 
				this . mouseState = MouseState . MouseEntered; 
				this . NeedsDisplay = true;
			} 

			base.MouseEntered( theEvent ); 
		} 

		public override void MouseExited ( NSEvent theEvent ) 
		{ 
			if ( this . mouseState != MouseState . MouseExited ) 
			{ 
				this . mouseState = MouseState . MouseExited; 
				this . NeedsDisplay = true;
			} 

			base.MouseExited( theEvent );
		} 

		public override void MouseDown ( NSEvent theEvent ) 
		{ 
			if ( this . mouseState != MouseState . MouseDown ) 
			{ 
				this . mouseState = MouseState . MouseDown; 
				this . NeedsDisplay = true; 
			} 

			base.MouseDown( theEvent ); 
		} 

		public override void MouseUp ( NSEvent theEvent ) { 
			if ( this . mouseState != MouseState . MouseUp ) { 
				this . mouseState = MouseState . MouseUp; 
				this . NeedsDisplay = true; 
			}

			base.MouseUp( theEvent ); 
		} 
	}
