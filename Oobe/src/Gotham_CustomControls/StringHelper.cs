using System;
using AppKit;
using Foundation;
using HPResourceInstance.Abstractions;

namespace Gotham_CustomControls
{
	/// <summary>
	/// Attributed text for labels whose resource strings mark words with &lt;Bold&gt;.
	/// </summary>
	public static class StringHelper
	{
		/// <summary>
		/// Text in the light or regular face, with the &lt;Bold&gt; runs in the bold face and the
		/// tags dropped; center aligns the paragraph in the middle.
		/// </summary>
		public static NSAttributedString GetBoldedAttributedString(this string text, nfloat fontSize, bool center = false, bool light = false)
		{
			var regular = new NSStringAttributes { Font = NSFont.FromFontName(light ? "HPSimplified-Light" : "HPSimplified-Regular", fontSize) };
			var bold = new NSStringAttributes { Font = NSFont.FromFontName("HPSimplified-Bold", fontSize) };

			var result = new NSMutableAttributedString(string.Empty);
			foreach (var run in TextFormatHelper.FormatString(text ?? string.Empty))
			{
				result.Append(new NSAttributedString(run.RunValue, run.RunType == TextFormatHelper.RunTypeEnum.Bold ? bold : regular));
			}

			if (center)
			{
				var style = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };
				result.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, result.Length));
			}
			return result;
		}
	}
}
