// Stands in for Xamarin.Mac (AppKit): the Core Image filters a view applies to its content; the
// view keeps them, nothing is drawn.
using CoreImage;

namespace AppKit
{
	public partial class NSView
	{
		public virtual CIFilter [] ContentFilters { get; set; }
	}
}
