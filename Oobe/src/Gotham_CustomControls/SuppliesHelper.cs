using System;
using System.Collections.Generic;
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

		/// <summary>
		/// Bar colour of a supply by its marker colour (LEDM MarkerColor, such as "Cyan" or
		/// "CyanMagentaYellow"); black for a colour the bars do not have.
		/// </summary>
		public static CustomSupplyView3.Supply GetCustomSupplyColor(string supplyCode)
		{
			switch (supplyCode?.ToLowerInvariant())
			{
				case "cyan": return CustomSupplyView3.Supply.Cyan;
				case "magenta": return CustomSupplyView3.Supply.Magenta;
				case "yellow": return CustomSupplyView3.Supply.Yellow;
				case "cyanmagentayellow": return CustomSupplyView3.Supply.Tricolor;
				case "gray": return CustomSupplyView3.Supply.Gray;
				case "matteblack": return CustomSupplyView3.Supply.MatteBlack;
				default: return CustomSupplyView3.Supply.Black;
			}
		}

		/// <summary>
		/// Badge colour of a cartridge by its marker colour; black for a colour the badges do not
		/// have.
		/// </summary>
		public static IndicatorColor GetCustomIndicatorColor(string supplyCode)
		{
			switch (supplyCode?.ToLowerInvariant())
			{
				case "photoblack": return IndicatorColor.PhotoBlack;
				case "cyan": return IndicatorColor.Cyan;
				case "magenta": return IndicatorColor.Magenta;
				case "yellow": return IndicatorColor.Yellow;
				case "cyanmagentayellow": return IndicatorColor.TriColor;
				case "gray": return IndicatorColor.Gray;
				case "matteblack": return IndicatorColor.MatteBlack;
				default: return IndicatorColor.Black;
			}
		}

		/// <summary>
		/// The cartridges that fit, as one line ("63, 63XL"); empty when none are named.
		/// </summary>
		public static string BuildSupportedCartridgesString(List<string> supportedList)
		{
			return supportedList == null ? string.Empty : string.Join(", ", supportedList);
		}
	}
}
