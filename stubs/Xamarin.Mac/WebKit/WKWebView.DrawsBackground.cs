// Stands in for Xamarin.Mac (WebKit): the web view's drawsBackground key, which views set through
// key-value coding to clear the page's background; the view keeps the value, nothing is drawn.
using Foundation;

namespace WebKit
{
	public partial class WKWebView
	{
		[Export ("drawsBackground")]
		internal bool DrawsBackground { get; set; } = true;
	}
}
