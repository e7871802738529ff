/*
 * Combo box that, on each draw pass, makes itself layer-backed and gives its layer a thin rounded
 * border in half-transparent gray.
 */
using System;
using AppKit;

namespace Gotham_CustomControls
{
	[Foundation.Register ("ComboBoxWithBorder")]
	public class ComboBoxWithBorder : NSComboBox
	{
		public ComboBoxWithBorder (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Foundation.Export ("initWithCoder:")]
		public ComboBoxWithBorder (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{

		}

		/// <summary>
		/// The same values are assigned on every pass, so repeated draws leave the border
		/// unchanged.
		/// </summary>
		public override void ViewWillDraw ()
		{
			WantsLayer = true;
			this.Layer.BorderWidth = 1;
			this.Layer.CornerRadius = 3;
			this.Layer.BorderColor = NSColor.FromRgb (128, 128, 128).ColorWithAlphaComponent (0.5f).CGColor;
		}
	}
}
