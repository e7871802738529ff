using System;
using System.Globalization;
using AppKit;

namespace Gotham_CustomControls
{
	/// <summary>
	/// Colours of the supply views and indicators.
	/// </summary>
	public static class SuppliesHelper
	{
		/// <summary>
		/// Colour of a "#RRGGBB" string, for example "#0098CE".
		/// </summary>
		public static NSColor GetColorFromString(string hex)
		{
			var rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
			return NSColor.FromRgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
		}
	}
}
