// Stands in for Xamarin.Mac (AppKit): whether a view takes touch events and whether assistive
// technology sees it in front of its siblings; the view keeps both, nothing is drawn.
namespace AppKit
{
	public partial class NSView
	{
		public virtual bool AcceptsTouchEvents { get; set; }

		public virtual bool AccessibilityFrontmost { get; set; }
	}
}
