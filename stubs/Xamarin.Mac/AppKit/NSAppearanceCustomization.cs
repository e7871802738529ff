// Stands in for Xamarin.Mac (AppKit): SetAppearance, which AppKit gives every view through the
// appearance customization protocol; the view keeps the appearance, nothing is drawn.
namespace AppKit
{
	public static class NSAppearanceCustomization_Extensions
	{
		public static void SetAppearance (this NSView This, NSAppearance appearance)
		{
			This.Appearance = appearance;
		}
	}
}
