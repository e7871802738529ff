/*
 * Maps the Red, Green and Yellow values to fixed RGB colors and keeps the result in the public
 * _color field.
 */
using AppKit;

namespace Gotham_CustomControls
{
	public class CustomizeColors
	{
		public NSColor _color;

		public CustomizeColors ()
		{
		}

		public NSColor CustomizeRGBColors( CustomColors color){

			switch (color)
			{
				case CustomColors.Red:
					_color = NSColor.FromRgb (224, 13, 13);
					break;

				case CustomColors.Green:
					_color = NSColor.FromRgb (0, 171, 0);
					break;

				case CustomColors.Yellow:
					_color = NSColor.FromRgb (221, 192, 60);
					break;
			}
			// Any other value returns the previous color, or null before the first match.
			return _color;
		}
	}
}
