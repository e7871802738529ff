// Stands in for Xamarin.Mac (AppKit string drawing): the rectangle a string takes when drawn with
// the given attributes, measured as the attributed string of the same text.
using Foundation;

namespace AppKit
{
	public static class NSStringDrawing_NSString
	{
		public static CoreGraphics.CGRect GetBoundingRect (this NSString This, CoreGraphics.CGSize size, NSStringDrawingOptions options, NSStringAttributes attributes, NSStringDrawingContext context)
		{
			return new NSAttributedString (This.ToString (), attributes).GetBoundingRect (size, options, context);
		}
	}
}
