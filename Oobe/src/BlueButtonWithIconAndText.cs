/*
 * Draws a borderless button whose title is an icon character followed by text, coloured by hover
 * and press state. The mouse overrides store the latest event in mouseState and mark the view for
 * redraw only when the state changes. ViewWillDraw then picks the layer background and text colour
 * for that state and rebuilds the attributed title through SetTitle. Each draw pass also replaces
 * the hover tracking area that keeps MouseEntered and MouseExited arriving. SetDefaultColor lets
 * callers grey out the title without touching mouseState.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham;
using Gotham_CustomControls;

	/// <summary>
	/// Button cell whose only override passes highlighting unchanged to NSButtonCell, adding no
	/// drawing of its own.
	/// </summary>
	[Register("BlueButtonWithIconAndTextCell")]
	public class BlueButtonWithIconAndTextCell : NSButtonCell
	{
		public BlueButtonWithIconAndTextCell()
		{
		}

		public BlueButtonWithIconAndTextCell(IntPtr handle)
			:base(handle)
		{
		}

		[Export("initWithCoder:")]
		public BlueButtonWithIconAndTextCell(NSCoder coder) : base(coder)
        {
        }

		public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
		{
			base.Highlight(highlight, withFrame, inView);
		}

	}

	[Register("BlueButtonWithIconAndText")]
	public class BlueButtonWithIconAndText : NSButton
	{
		/// <summary>
		/// Per instance, so each button keeps its own hover and press state.
		/// </summary>
		public MouseState mouseState; 

        public BlueButtonWithIconAndText()
        {
            Initialize();
        }

        public BlueButtonWithIconAndText(CGRect frame)
            : base(frame)
        {
            Initialize();
        }

        public BlueButtonWithIconAndText(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public BlueButtonWithIconAndText(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Area added by the last ViewWillDraw, kept so the next pass can remove it before adding a
        /// new one; null until the first draw.
        /// </summary>
        private NSTrackingArea hoverTrackingArea;

        private void Initialize()
        {   
        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
			// AppKit calls this both when the button is added to a view and when it is removed,
			// and either way the state returns to normal so an old pressed or hovered look is not
			// carried over.
			mouseState = MouseState . MouseNormal; 
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // WantsLayer comes first so a backing layer exists before Layer is read. The
            // background is reset to clear on each pass, and only the pressed and hovered states
            // below give it a colour.
            this.WantsLayer = true;
            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
            Bordered = false;

			// Dark grey fallback, kept only if mouseState matches none of the cases below.
			NSColor textColor = NSColor.FromRgb( 78, 78, 78 ); 

			if ( this.Enabled == true ) 
			{ 
				switch ( mouseState ) 
				{ 
					// Resting look: blue text on the clear background set above.
					case MouseState . MouseNormal: 
						textColor = NSColor . FromRgb( 2, 122, 174 ); 
					break; 

					// Pressed: darker blue fill with white text.
					case MouseState . MouseDown: 
						if (this.Enabled == true)
						{
							this.Layer.BackgroundColor = NSColor.FromRgb(74, 124, 187).CGColor;
						}
						textColor = NSColor . White; 
						break; 

					// Hovered: lighter blue fill with white text.
					case MouseState . MouseEntered: 
						if (this.Enabled == true)
						{
							this.Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
						}
						textColor = NSColor . White; 
						break; 

					// Leaving the button or releasing the mouse returns it to the resting look.
					case MouseState . MouseExited: 
						if (this.Enabled == true)
						{
							this.Layer.BackgroundColor = NSColor.Clear.CGColor;
						}
						textColor = NSColor . FromRgb( 2, 122, 174 ); 
						break; 

					case MouseState . MouseUp: 
						if (this.Enabled == true)
						{
							this.Layer.BackgroundColor = NSColor.Clear.CGColor;
						}
						textColor = NSColor . FromRgb( 2, 122, 174 ); 
						break; 
				} 
			} 
			else 
			{ 
				// Disabled buttons skip the state switch and get light grey text on the clear
				// background, whatever mouseState holds.
				textColor = NSColor . FromRgb( 188, 188, 188 ); 
			} 

			SetTitle( textColor ); 

			// Each draw pass replaces the tracking area added by the previous pass.
			if (hoverTrackingArea != null)
			{
				this.RemoveTrackingArea(hoverTrackingArea);
			}
			// With InVisibleRect, AppKit tracks the view's visible rectangle and ignores the
			// rectangle passed below, so the area follows resizes. ActiveInKeyWindow limits events
			// to when the window is key, and this.Self as owner sends them to the overrides below.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect; 
			NSTrackingArea trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null); 
			this.AddTrackingArea(trackingArea); 
			hoverTrackingArea = trackingArea;
        }

		/// <summary>
		/// Rebuilds the title as an attributed string: the first character in the icon font at 20
		/// points, the rest in the text font at 14, all in textColor, centred and truncated at the
		/// tail. For a 6-character title the icon range is (0,1) and the text range (1,5). A null
		/// or empty Title leaves AttributedTitle as it was.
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
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 20) , iconRange ); 
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 14), textRange );
				attrString . AddAttribute( NSStringAttributeKey.ForegroundColor, textColor, wholeTitleRange );
				var paraStyle = new NSMutableParagraphStyle();
				paraStyle.Alignment = NSTextAlignment.Center;
				paraStyle.LineBreakMode = NSLineBreakMode.ByTruncatingTail;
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

		/// <summary>
		/// Forces a clear background and dark grey text, without changing the mouse state.
		/// The next draw pass reapplies the colours for the current state.
		/// </summary>
		public void SetDefaultColor() {
			this.WantsLayer = true;

			if (this.Layer != null) {
				this.Layer.BackgroundColor = NSColor.Clear.CGColor;
				var textColor = NSColor.FromRgb(78, 78, 78); 
				SetTitle(textColor); 
			}
		}

	}
