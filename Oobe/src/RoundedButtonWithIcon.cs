/*
 * Draws a round white button with an offset shadow. Its whole title is rendered in the icon font
 * at the button's own point size, always in dark grey. ViewWillDraw restyles the layer, rebuilds
 * the title through SetTitle and replaces the hover tracking area on each pass.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham;
using Gotham_CustomControls;

	[Register("RoundedButtonWithIcon")]
	public class RoundedButtonWithIcon : NSButton
	{
		/// <summary>
		/// Static, so one value is shared by every RoundedButtonWithIcon, and any instance that
		/// moves to a superview resets it for all of them.
		/// </summary>
		public static MouseState mouseState; 

        public RoundedButtonWithIcon()
        {
            Initialize();
        }

        public RoundedButtonWithIcon(CGRect frame)
            : base(frame)
        {
            Initialize();
        }

        public RoundedButtonWithIcon(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public RoundedButtonWithIcon(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private NSTrackingArea trackingArea;

        private void Initialize()
        {   
        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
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
			// Offsets the shadow 10 points on each axis, with a 25-point blur radius.
			Layer.ShadowOffset = new CGSize ( 10.0f, -10.0f ); 
			Layer.ShadowRadius = 25; 
			Layer.BorderColor = NSColor . FromRgb ( 250, 245, 245 ).CGColor;
			Layer.BorderWidth = 2; 
			// A corner radius of half the width turns a square button into a circle; for example,
			// a button 48 wide gets radius 24.
			Layer.CornerRadius = this.Frame.Width / 2; 

					textColor = NSColor . FromRgb( 78, 78, 78 ); 


			SetTitle( textColor ); 

			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect; 
			// The tracking area added by the previous draw is replaced.
			if ( trackingArea != null ) 
				this.RemoveTrackingArea(trackingArea); 
			// With InVisibleRect the passed rectangle is ignored, and AppKit tracks the visible
			// rectangle instead.
			trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null); 
			this.AddTrackingArea(trackingArea); 
        }

		/// <summary>
		/// Unlike the other buttons, every character uses the icon font, sized from the current
		/// Font so the button's point size is kept. A null or empty title is left as it is.
		/// </summary>
		private void SetTitle ( NSColor textColor ) 
		{ 
			if (string.IsNullOrEmpty(Title) == false)
			{
				var attrString = new NSMutableAttributedString( Title ); 
				nint titleLength = attrString.Length; 
				var wholeTitleRange = new NSRange( 0, titleLength ); 

				attrString . ApplyFontTraits( NSFontTraitMask . Unbold, wholeTitleRange ); 
				attrString . AddAttribute( NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", Font.PointSize), wholeTitleRange ); 
				attrString . AddAttribute( NSStringAttributeKey.ForegroundColor, textColor, wholeTitleRange ); 
				var paraStyle = new NSMutableParagraphStyle(); 
				paraStyle.Alignment = NSTextAlignment.Center; 
				attrString.AddAttribute( NSStringAttributeKey.ParagraphStyle, paraStyle, wholeTitleRange ); 

				AttributedTitle = attrString; 
			}
		} 
	}
