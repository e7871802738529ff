/*
 * Extension and static helpers for AppKit views. One paints a banner strip with rounded top
 * corners into a box's content layer, one rebuilds a label's text with fixed line spacing, and one
 * estimates the height that markup content needs in a web view of a given width.
 */
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Foundation;
using Gotham;
using Gotham_CustomControls;
using System;
using System.Text.RegularExpressions;

namespace Gotham.CustomControls
{
	public static class UiHelper
	{

		/// <summary>
		/// Builds a closed path along the top of the box. It starts at the left edge at the
		/// banner's bottom, arcs round the top-left and top-right corners with the box's corner
		/// radius, then runs down the right edge, and closing the path draws the bottom line. For a
		/// box 200 high with a 40-point banner, the strip spans y 160 to 200. A null fill uses the
		/// box's border colour.
		/// </summary>
		public static void AddBannerToBox(this NSBox box, nfloat bannerHeight, NSColor fill=null)
		{
			var boxHeight = box.Frame.Height;
			var boxInnerWidth = box.Frame.Width - 2 * box.BorderWidth;

			var cornerRadius = box.CornerRadius;
			var bannerPath = new CGPath();
			bannerPath.MoveToPoint(0, boxHeight - bannerHeight);
			// draw top left corner         
			bannerPath.AddArcToPoint(0, boxHeight, boxInnerWidth, boxHeight, cornerRadius);
			// draw top right corner
			bannerPath.AddArcToPoint(boxInnerWidth, boxHeight, boxInnerWidth, boxHeight - bannerHeight, cornerRadius);
			// drop down
			bannerPath.AddLineToPoint(boxInnerWidth, boxHeight - bannerHeight);
			// close all three lines
			bannerPath.CloseSubpath();

			var banner = new CAShapeLayer();
			banner.Path = bannerPath;
            banner.FillColor = fill == null ? box.BorderColor.CGColor : fill.CGColor;
			banner.StrokeColor = fill == null ? box.BorderColor.CGColor : fill.CGColor;
			banner.LineWidth = 0;

			var cv = box.ContentView as NSView;
			cv.WantsLayer = true;
		    cv.Layer.AddSublayer(banner);   
		}

		/// <summary>
		/// Replaces the text with an attributed copy that carries the label's current colour and
		/// font, so both must be set before this call. Line height is capped at point size plus 3,
		/// for example 17 for a 14-point font.
		/// </summary>
		public static void SetLineSpacing(this NSTextField label, float lineSpacing)
		{
			//set the Label LineSpacing
			var labelText = label.StringValue;
			var attrString = new NSMutableAttributedString(label.StringValue);
			attrString.AddAttribute(NSStringAttributeKey.ForegroundColor, label.TextColor, new NSRange(0, labelText.Length));
			attrString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(label.Font.FontName, label.Font.PointSize), new NSRange(0, labelText.Length));
			var style = new NSMutableParagraphStyle
			{
				MaximumLineHeight = label.Font.PointSize + 3,
				LineSpacing = lineSpacing
			};
			attrString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, labelText.Length));
			label.AttributedStringValue = attrString;
		}


		/// <summary>
		/// Measures content as plain text in the given font at the web view's width with 4.5-point
		/// line spacing, then adds 15 points for each literal "&lt;br&gt;". A 60-point measurement
		/// with two "&lt;br&gt;" gives 90. Other spellings such as "&lt;BR&gt;" are not counted.
		/// </summary>
		public static nfloat GetNewWebviewHeight(EmbeddedLinksWKWebView webView, string content, string font ="HPSimplified-Light", int size = 15)
		{

			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle(); 
			paragraphStyle . LineSpacing = 4.5f; 

			NSFont myFont = NSFont . FromFontName ( font, size); 

			NSString myStr = ( NSString ) content; 
			var count = Regex.Matches(content, "<br>").Count;

			CGRect boundRect = myStr . GetBoundingRect ( new CGSize ( (nfloat)webView.Frame.Width, nfloat.MaxValue ), NSStringDrawingOptions.UsesLineFragmentOrigin, new NSStringAttributes() { Font = myFont, ParagraphStyle = paragraphStyle }, new NSStringDrawingContext() ); 

			return boundRect.Height + (nfloat)(count*15);
		}

	}
}
