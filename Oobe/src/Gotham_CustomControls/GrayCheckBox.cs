/*
 * Pairs a plain button cell subclass with a button that restyles its own title before each draw.
 * When Title is non-empty, ViewWillDraw rebuilds AttributedTitle over the whole string with unbold
 * traits, the named 14-point font, dark gray RGB(78,78,78) and left alignment.
 */
using System;

using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register("CheckBoxWithTextCell")]
	public class CheckBoxWithTextCell : NSButtonCell
	{
		public CheckBoxWithTextCell() : base()
		{
		}

		public CheckBoxWithTextCell(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public CheckBoxWithTextCell(NSCoder coder) : base(coder)
		{
		}
	}

	[Register("CheckBoxWithText")]
	public class CheckBoxWithText : NSButton
	{
		public CheckBoxWithText() : base()
		{
			Initialize();
		}

		public CheckBoxWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}

		public CheckBoxWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public CheckBoxWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			// A null or empty title leaves AttributedTitle as it is, so no zero-length range is
			// ever built.
			if (!String.IsNullOrEmpty(Title))
			{
				NSMutableAttributedString attributedstring = new NSMutableAttributedString(Title);
				nint attrTextLength = attributedstring.Length;
				NSRange range = new NSRange(0, attrTextLength);
				attributedstring.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", 14), range);
				attributedstring.AddAttribute(NSAttributedString.ForegroundColorAttributeName, NSColor.FromRgb(78, 78, 78), range);

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
				paragraph.Alignment = NSTextAlignment.Left;
				attributedstring.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraph, range);
				// Since this runs on every ViewWillDraw, an AttributedTitle set elsewhere is
				// replaced by one built from the plain Title.
				AttributedTitle = attributedstring;
			}
		}
	}
}
