/*
 * Draws a white-backed button whose left-aligned title is an icon character followed by larger
 * text, with no shadow, border or rounding. Mouse events record the latest state in mouseState and
 * request a redraw only on a change. ViewWillDraw sets the background, chooses the text colour for
 * that state and rebuilds the attributed title through SetTitle. Each draw pass also replaces the
 * hover tracking area that keeps enter and exit events arriving.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham;
using Gotham_CustomControls;

	[Register("LongGreyButtonWithIconAndTextWithoutBorder")]
	public class LongGreyButtonWithIconAndTextWithoutBorder : NSButton
	{
		/// <summary>
		/// Per instance, so each button keeps its own hover and press state.
		/// </summary>
		public MouseState mouseState; 

        public LongGreyButtonWithIconAndTextWithoutBorder()
        {
            Initialize();
        }

        public LongGreyButtonWithIconAndTextWithoutBorder(CGRect frame)
            : base(frame)
        {
            Initialize();
        }

        public LongGreyButtonWithIconAndTextWithoutBorder(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LongGreyButtonWithIconAndTextWithoutBorder(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Tracking area from the previous draw pass, removed before a new one is added; null
        /// before the first draw.
        /// </summary>
        private NSTrackingArea trackingArea;

        private void Initialize()
        {   
        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
			// Attaching the button to a view resets its state.
			mouseState = MouseState . MouseNormal; 
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // WantsLayer is set first so a backing layer exists before Layer is read.
            this.WantsLayer = true;
            this.Layer.BackgroundColor = NSColor.White.CGColor;
            Bordered = false;

			// Dark grey fallback, kept if mouseState matches none of the cases below.
			NSColor textColor = NSColor.FromRgb( 78, 78, 78 ); 

			// A press is the only state with a different colour, light grey. Disabled buttons use
			// that light grey too, whatever the state.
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

			// A new tracking area is added on every draw pass, replacing the one added before.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect; 
			// With InVisibleRect the passed rectangle is ignored and the visible rectangle is
			// tracked instead, so resizes need no new geometry. Events arrive only while the
			// window is key.
			if ( trackingArea != null ) 
				this.RemoveTrackingArea(trackingArea); 
			trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null); 
			this.AddTrackingArea(trackingArea); 
        }

		/// <summary>
		/// Sets the first character in the icon font at 20 points and the rest in the text font at
		/// 18, all in textColor and left-aligned. A 7-character title gives ranges (0,1) and (1,6).
		/// Nothing happens when Title is null or empty.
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
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 18), textRange ); 
				attrString . AddAttribute( NSStringAttributeKey.ForegroundColor, textColor, wholeTitleRange ); 
				var paraStyle = new NSMutableParagraphStyle(); 
				paraStyle.Alignment = NSTextAlignment.Left; 
				attrString.AddAttribute( NSStringAttributeKey.ParagraphStyle, paraStyle, wholeTitleRange ); 

				AttributedTitle = attrString; 
			}
		} 

		public override void MouseEntered ( NSEvent theEvent )
		{ 
			// A redraw is requested only when the state changes, and the event is passed on to
			// NSButton afterwards.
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

		public override void MouseUp ( NSEvent theEvent ) 
		{ 
			if ( this . mouseState != MouseState . MouseUp ) 
			{ 
				this . mouseState = MouseState . MouseUp; 
				this . NeedsDisplay = true; 
			} 
			base.MouseUp( theEvent ); 
		} 
	}
