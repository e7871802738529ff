// Stands in for Xamarin.Mac (Foundation.NSAttributedString and AppKit's string attributes): text
// with attribute runs, kept as a string and a list of ranges.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace Foundation
{
	public class NSAttributedString : NSObject
	{
		public static readonly NSString FontAttributeName = new NSString ("NSFont");
		public static readonly NSString ForegroundColorAttributeName = new NSString ("NSColor");
		public static readonly NSString BackgroundColorAttributeName = new NSString ("NSBackgroundColor");
		public static readonly NSString ParagraphStyleAttributeName = new NSString ("NSParagraphStyle");
		public static readonly NSString UnderlineStyleAttributeName = new NSString ("NSUnderline");
		public static readonly NSString UnderlineColorAttributeName = new NSString ("NSUnderlineColor");
		public static readonly NSString BaselineOffsetAttributeName = new NSString ("NSBaselineOffset");
		public static readonly NSString LinkAttributeName = new NSString ("NSLink");
		public static readonly NSString KernAttributeName = new NSString ("NSKern");
		public static readonly NSString StrikethroughStyleAttributeName = new NSString ("NSStrikethrough");

		internal sealed class Run
		{
			public int Start;
			public int Length;
			public NSMutableDictionary Attributes;
		}

		internal string text;
		internal readonly List<Run> runs = new List<Run> ();

		public NSAttributedString () : this (string.Empty) { }

		public NSAttributedString (string str) : this (str, (NSDictionary) null) { }

		public NSAttributedString (string str, NSDictionary attributes)
		{
			text = str ?? throw new ArgumentNullException (nameof (str));
			if (attributes != null && text.Length > 0)
				runs.Add (new Run { Start = 0, Length = text.Length, Attributes = new NSMutableDictionary (attributes) });
		}

		public NSAttributedString (string str, NSStringAttributes attributes) : this (str, attributes?.Dictionary) { }

		/// <summary>
		/// The stroke color and stroke width are ignored here, while Xamarin.Mac stores them as
		/// stroke attributes.
		/// </summary>
		public NSAttributedString (string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null, NSColor strokeColor = null, NSColor underlineColor = null, NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSUnderlineStyle underlineStyle = NSUnderlineStyle.None)
			: this (str, new NSStringAttributes { Font = font, ForegroundColor = foregroundColor, BackgroundColor = backgroundColor, UnderlineColor = underlineColor, ParagraphStyle = paragraphStyle, UnderlineStyle = underlineStyle == NSUnderlineStyle.None ? (int?) null : (int) underlineStyle })
		{
		}

		public NSAttributedString (NSAttributedString other)
		{
			text = other.text;
			runs.AddRange (other.runs.Select (r => new Run { Start = r.Start, Length = r.Length, Attributes = new NSMutableDictionary (r.Attributes) }));
		}

		/// <summary>
		/// Tags are stripped with a regular expression and entities decoded, giving plain text with
		/// no runs and empty document attributes; AppKit instead parses the HTML into styled text
		/// with fonts, links and document attributes.
		/// </summary>
		public static NSAttributedString CreateWithHTML (NSData data, out NSDictionary docAttributes)
		{
			docAttributes = new NSDictionary ();
			var html = data.ToString ();
			return new NSAttributedString (System.Net.WebUtility.HtmlDecode (System.Text.RegularExpressions.Regex.Replace (html, "<[^>]+>", string.Empty)));
		}

		public string Value => text;

		public nint Length => text.Length;

		public override string Description => text;

		public override string ToString () => text;

		public NSDictionary GetAttributes (nint location, out NSRange effectiveRange)
		{
			// A location no run covers gives an empty dictionary and a zero-length range here,
			// even past the end of the text, where AppKit gives the span of unattributed
			// characters and raises a range exception outside the string.
			var r = runs.LastOrDefault (x => location >= x.Start && location < x.Start + x.Length);
			effectiveRange = r == null ? new NSRange (location, 0) : new NSRange (r.Start, r.Length);
			return r?.Attributes ?? new NSDictionary ();
		}

		public NSObject GetAttribute (string attribute, nint location, out NSRange effectiveRange) => GetAttributes (location, out effectiveRange) [attribute];

		public NSAttributedString Substring (nint start, nint len)
		{
			var s = new NSMutableAttributedString (text.Substring ((int) start, (int) len));
			foreach (var r in runs) {
				var a = Math.Max (r.Start, (int) start);
				var b = Math.Min (r.Start + r.Length, (int) (start + len));
				if (b > a)
					s.runs.Add (new Run { Start = a - (int) start, Length = b - a, Attributes = new NSMutableDictionary (r.Attributes) });
			}
			return s;
		}

		/// <summary>
		/// Size is a fixed 7 points per character by 17 high, not measured with the fonts as AppKit
		/// does: 10 characters give 70 by 17.
		/// </summary>
		public CoreGraphics.CGSize Size => new CoreGraphics.CGSize (text.Length * 7, 17);

		/// <summary>
		/// The same fixed metrics with the width capped; options are ignored and wrapping never
		/// adds height.
		/// </summary>
		public CoreGraphics.CGRect BoundingRectWithSize (CoreGraphics.CGSize size, NSStringDrawingOptions options) => new CoreGraphics.CGRect (0, 0, Math.Min ((double) size.Width, text.Length * 7), 17);

		public CoreGraphics.CGRect GetBoundingRect (CoreGraphics.CGSize size, NSStringDrawingOptions options, NSStringDrawingContext context) => BoundingRectWithSize (size, options);

		/// <summary>
		/// Draws nothing in this stub; AppKit draws into the current graphics context.
		/// </summary>
		public void DrawString (CoreGraphics.CGPoint point) { }

		public void DrawString (CoreGraphics.CGRect rect) { }

		/// <summary>
		/// Only the text is compared, so strings with different attributes are equal here, unlike
		/// AppKit, which compares attributes too.
		/// </summary>
		public override bool IsEqual (NSObject anObject) => anObject is NSAttributedString s && s.text == text;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString () { }
		public NSMutableAttributedString (string str) : base (str) { }
		public NSMutableAttributedString (string str, NSDictionary attributes) : base (str, attributes) { }
		public NSMutableAttributedString (string str, NSStringAttributes attributes) : base (str, attributes) { }
		public NSMutableAttributedString (NSAttributedString other) : base (other) { }

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range)
		{
			var d = new NSMutableDictionary ();
			d [attributeName] = value;
			AddAttributes (d, range);
		}

		/// <summary>
		/// A range reaching past the text adds runs beyond its end here rather than raising a range
		/// exception as AppKit does.
		/// </summary>
		public void AddAttributes (NSDictionary attrs, NSRange range)
		{
			Split ((int) range.Location);
			Split ((int) (range.Location + range.Length));
			Cover ((int) range.Location, (int) range.Length);
			foreach (var r in runs.Where (r => r.Start >= range.Location && r.Start + r.Length <= range.Location + range.Length))
				foreach (var kv in attrs)
					r.Attributes [kv.Key] = kv.Value;
		}

		public void AddAttributes (NSStringAttributes attrs, NSRange range) => AddAttributes (attrs.Dictionary, range);

		public void SetAttributes (NSDictionary attrs, NSRange range)
		{
			RemoveAttributes (range);
			AddAttributes (attrs, range);
		}

		public void SetAttributes (NSStringAttributes attrs, NSRange range) => SetAttributes (attrs.Dictionary, range);

		public void RemoveAttribute (string name, NSRange range)
		{
			Split ((int) range.Location);
			Split ((int) (range.Location + range.Length));
			foreach (var r in runs.Where (r => r.Start >= range.Location && r.Start + r.Length <= range.Location + range.Length))
				r.Attributes.Remove (new NSString (name));
		}

		void RemoveAttributes (NSRange range)
		{
			Split ((int) range.Location);
			Split ((int) (range.Location + range.Length));
			runs.RemoveAll (r => r.Start >= range.Location && r.Start + r.Length <= range.Location + range.Length);
		}

		/// <summary>Splits the run that crosses index so that runs start or end there.</summary>
		void Split (int index)
		{
			var r = runs.FirstOrDefault (x => index > x.Start && index < x.Start + x.Length);
			if (r == null)
				return;
			var tail = new Run { Start = index, Length = r.Start + r.Length - index, Attributes = new NSMutableDictionary (r.Attributes) };
			r.Length = index - r.Start;
			runs.Insert (runs.IndexOf (r) + 1, tail);
		}

		/// <summary>Adds empty runs over the parts of the range that no run covers.</summary>
		void Cover (int start, int length)
		{
			var pos = start;
			foreach (var r in runs.OrderBy (x => x.Start).ToList ()) {
				if (r.Start >= start + length)
					break;
				if (r.Start > pos)
					runs.Add (new Run { Start = pos, Length = r.Start - pos, Attributes = new NSMutableDictionary () });
				pos = Math.Max (pos, r.Start + r.Length);
			}
			if (pos < start + length)
				runs.Add (new Run { Start = pos, Length = start + length - pos, Attributes = new NSMutableDictionary () });
			runs.Sort ((a, b) => a.Start.CompareTo (b.Start));
		}

		public void Append (NSAttributedString attrString)
		{
			var offset = text.Length;
			text += attrString.text;
			foreach (var r in attrString.runs)
				runs.Add (new Run { Start = r.Start + offset, Length = r.Length, Attributes = new NSMutableDictionary (r.Attributes) });
		}

		public void Append (NSAttributedString first, params object [] rest)
		{
			Append (first);
			foreach (var o in rest)
				Append (o as NSAttributedString ?? new NSAttributedString (o?.ToString () ?? string.Empty));
		}

		public void Insert (NSAttributedString attrString, nint location)
		{
			var tail = Substring (location, text.Length - location);
			DeleteRange (new NSRange (location, text.Length - location));
			Append (attrString);
			Append (tail);
		}

		public void DeleteRange (NSRange range)
		{
			var start = (int) range.Location;
			var len = (int) range.Length;
			RemoveAttributes (range);
			text = text.Remove (start, len);
			foreach (var r in runs.Where (r => r.Start >= start + len))
				r.Start -= len;
		}

		public void ReplaceCharactersInRange (NSRange range, string str)
		{
			// The new text takes the attributes of the last run left in the list, where AppKit
			// gives it those of the first replaced character.
			var tail = Substring (range.Location + range.Length, text.Length - range.Location - range.Length);
			DeleteRange (new NSRange (range.Location, text.Length - range.Location));
			var attrs = runs.LastOrDefault ()?.Attributes;
			Append (attrs == null ? new NSAttributedString (str) : new NSAttributedString (str, attrs));
			Append (tail);
		}

		public void SetString (NSAttributedString str)
		{
			text = string.Empty;
			runs.Clear ();
			Append (str);
		}

		/// <summary>Makes the fonts in the range bold or not, as NSFontManager converts them.</summary>
		public void ApplyFontTraits (NSFontTraitMask traitMask, NSRange range)
		{
			AddAttributes (new NSDictionary (), range);
			foreach (var r in runs.Where (r => r.Start >= range.Location && r.Start + r.Length <= range.Location + range.Length).ToList ()) {
				var font = r.Attributes [NSStringAttributeKey.Font] as NSFont ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize);
				r.Attributes [NSStringAttributeKey.Font] = NSFontManager.SharedFontManager.ConvertFont (font, traitMask);
			}
		}

		public void BeginEditing () { }

		public void EndEditing () { }
	}
}

namespace AppKit
{
	public static class NSStringAttributeKey
	{
		public static NSString Font => NSAttributedString.FontAttributeName;
		public static NSString ForegroundColor => NSAttributedString.ForegroundColorAttributeName;
		public static NSString BackgroundColor => NSAttributedString.BackgroundColorAttributeName;
		public static NSString ParagraphStyle => NSAttributedString.ParagraphStyleAttributeName;
		public static NSString UnderlineStyle => NSAttributedString.UnderlineStyleAttributeName;
		public static NSString UnderlineColor => NSAttributedString.UnderlineColorAttributeName;
		public static NSString BaselineOffset => NSAttributedString.BaselineOffsetAttributeName;
		public static NSString Link => NSAttributedString.LinkAttributeName;
		public static NSString KerningAdjustment => NSAttributedString.KernAttributeName;
		public static NSString StrikethroughStyle => NSAttributedString.StrikethroughStyleAttributeName;
	}

	/// <summary>Typed access to a string attribute dictionary.</summary>
	public class NSStringAttributes
	{
		public NSStringAttributes () { Dictionary = new NSMutableDictionary (); }
		public NSStringAttributes (NSDictionary dictionary) { Dictionary = new NSMutableDictionary (dictionary); }

		public NSMutableDictionary Dictionary { get; }

		T Get<T> (NSString key) where T : NSObject => Dictionary [key] as T;

		void Set (NSString key, NSObject value)
		{
			if (value == null)
				Dictionary.Remove (key);
			else
				Dictionary [key] = value;
		}

		public NSFont Font { get => Get<NSFont> (NSStringAttributeKey.Font); set => Set (NSStringAttributeKey.Font, value); }
		public NSColor ForegroundColor { get => Get<NSColor> (NSStringAttributeKey.ForegroundColor); set => Set (NSStringAttributeKey.ForegroundColor, value); }
		public NSColor BackgroundColor { get => Get<NSColor> (NSStringAttributeKey.BackgroundColor); set => Set (NSStringAttributeKey.BackgroundColor, value); }
		public NSColor UnderlineColor { get => Get<NSColor> (NSStringAttributeKey.UnderlineColor); set => Set (NSStringAttributeKey.UnderlineColor, value); }
		public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle> (NSStringAttributeKey.ParagraphStyle); set => Set (NSStringAttributeKey.ParagraphStyle, value); }
		public NSObject Link { get => Dictionary [NSStringAttributeKey.Link]; set => Set (NSStringAttributeKey.Link, value); }
		public int? UnderlineStyle { get => Get<NSNumber> (NSStringAttributeKey.UnderlineStyle)?.Int32Value; set => Set (NSStringAttributeKey.UnderlineStyle, value.HasValue ? new NSNumber (value.Value) : null); }
		public int? StrikethroughStyle { get => Get<NSNumber> (NSStringAttributeKey.StrikethroughStyle)?.Int32Value; set => Set (NSStringAttributeKey.StrikethroughStyle, value.HasValue ? new NSNumber (value.Value) : null); }
		public float? BaselineOffset { get => Get<NSNumber> (NSStringAttributeKey.BaselineOffset)?.FloatValue; set => Set (NSStringAttributeKey.BaselineOffset, value.HasValue ? new NSNumber (value.Value) : null); }
		public float? KerningAdjustment { get => Get<NSNumber> (NSStringAttributeKey.KerningAdjustment)?.FloatValue; set => Set (NSStringAttributeKey.KerningAdjustment, value.HasValue ? new NSNumber (value.Value) : null); }

		public static implicit operator NSDictionary (NSStringAttributes attributes) => attributes?.Dictionary;
	}

	public class NSParagraphStyle : NSObject
	{
		public static NSParagraphStyle Default => new NSParagraphStyle ();
		public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual nfloat LineSpacing { get; set; }
		public virtual nfloat ParagraphSpacing { get; set; }
		public virtual nfloat ParagraphSpacingBefore { get; set; }
		public virtual nfloat FirstLineHeadIndent { get; set; }
		public virtual nfloat HeadIndent { get; set; }
		public virtual nfloat TailIndent { get; set; }
		public virtual nfloat MinimumLineHeight { get; set; }
		public virtual nfloat MaximumLineHeight { get; set; }
		public virtual nfloat LineHeightMultiple { get; set; }
		public virtual nfloat DefaultTabInterval { get; set; }
		public virtual NSWritingDirection BaseWritingDirection { get; set; }
	}

	public class NSMutableParagraphStyle : NSParagraphStyle
	{
		/// <summary>
		/// Only alignment, line break mode and line spacing are copied, while AppKit copies every
		/// paragraph setting.
		/// </summary>
		public virtual void SetParagraphStyle (NSParagraphStyle obj)
		{
			Alignment = obj.Alignment;
			LineBreakMode = obj.LineBreakMode;
			LineSpacing = obj.LineSpacing;
		}
	}

	public enum NSWritingDirection : long { Natural = -1, LeftToRight = 0, RightToLeft = 1 }

	public class NSStringDrawingContext : NSObject
	{
		public virtual nfloat MinimumScaleFactor { get; set; }
	}
}
