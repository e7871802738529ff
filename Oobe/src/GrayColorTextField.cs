/*
 * Read-only, borderless, left-aligned text field that reapplies its 14-point font and dark grey
 * colour at the start of every draw pass, so on each redraw these values replace any set
 * elsewhere.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;


	[Register("GrayColorTextField")]
	public class GrayColorTextField : NSTextField
	{
		public GrayColorTextField(IntPtr handle) : base (handle)
        {
            Initialize();
        }

		[Export("initWithCoder:")] 
        public GrayColorTextField(NSCoder coder) : base (coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

		public GrayColorTextField() {
			Initialize();
        }

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();

			this.Alignment = NSTextAlignment.Left;
			this.Font = NSFont.FromFontName("HPSimplified-Regular", 14);
			TextColor = NSColor.FromRgb( 78, 78, 78 ); 
			this.Bordered = false;
			this.Editable = false;
		}
	}
