/*
 * A small label-like text field that shows an integer with a leading plus sign.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	public class NumberLevelTextField : NSTextField
	{
		public NumberLevelTextField (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public NumberLevelTextField (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		void Initialize()
		{

		}

		public NumberLevelTextField():base()
		{
			Initialize ();

		}

		/// <summary>
		/// Builds a borderless, read-only 15 by 10 field with centered text; the other constructors
		/// leave the field's styling as the base gives it.
		/// </summary>
		public NumberLevelTextField(int number)
		{
			Frame = new CGRect (0f, 0f, 15f, 10f);

			Alignment = NSTextAlignment.Center;
			Font = NSFont.FromFontName ("HPSimplified-Regular", 12);

			TextColor = NSColor.Black;
			Bordered = false;
			Editable = false;
			AddValuesToNumberLevelTextField (number);
		}

		public void AddValuesToNumberLevelTextField(int number)
		{
			
			// For example 3 becomes "+3" and -2 becomes "+-2".
			StringValue = "+" + number.ToString ();
		}
	}
}
