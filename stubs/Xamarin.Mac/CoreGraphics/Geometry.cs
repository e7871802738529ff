// Stands in for Xamarin.Mac (CoreGraphics): points, sizes and rectangles in nfloat, as AppKit
// uses them.
using System;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint (double x, double y) { X = (nfloat) x; Y = (nfloat) y; }
		public CGPoint (float x, float y) { X = x; Y = y; }

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public bool IsEmpty => X == 0 && Y == 0;

		public static bool operator == (CGPoint l, CGPoint r) => l.X == r.X && l.Y == r.Y;
		public static bool operator != (CGPoint l, CGPoint r) => !(l == r);
		public static CGPoint operator + (CGPoint p, CGSize s) => new CGPoint (p.X + s.Width, p.Y + s.Height);
		public static CGPoint operator - (CGPoint p, CGSize s) => new CGPoint (p.X - s.Width, p.Y - s.Height);
		public bool Equals (CGPoint other) => this == other;
		public override bool Equals (object obj) => obj is CGPoint p && this == p;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) { Width = (nfloat) width; Height = (nfloat) height; }
		public CGSize (float width, float height) { Width = width; Height = height; }
		public CGSize (CGSize size) { Width = size.Width; Height = size.Height; }

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public bool IsEmpty => Width == 0 && Height == 0;

		public static bool operator == (CGSize l, CGSize r) => l.Width == r.Width && l.Height == r.Height;
		public static bool operator != (CGSize l, CGSize r) => !(l == r);
		public static CGSize operator + (CGSize l, CGSize r) => new CGSize (l.Width + r.Width, l.Height + r.Height);
		public static CGSize operator - (CGSize l, CGSize r) => new CGSize (l.Width - r.Width, l.Height - r.Height);
		public bool Equals (CGSize other) => this == other;
		public override bool Equals (object obj) => obj is CGSize s && this == s;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public static readonly CGRect Empty;
		public static readonly CGRect Null = new CGRect (nfloat.PositiveInfinity, nfloat.PositiveInfinity, 0, 0);

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect (double x, double y, double width, double height) : this ((nfloat) x, (nfloat) y, (nfloat) width, (nfloat) height) { }
		public CGRect (float x, float y, float width, float height) : this ((nfloat) x, (nfloat) y, (nfloat) width, (nfloat) height) { }
		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height) { }

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGPoint Location {
			get => new CGPoint (X, Y);
			set { X = value.X; Y = value.Y; }
		}

		public CGSize Size {
			get => new CGSize (Width, Height);
			set { Width = value.Width; Height = value.Height; }
		}

		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public nfloat GetMinX () => X;
		public nfloat GetMidX () => X + Width / 2;
		public nfloat GetMaxX () => X + Width;
		public nfloat GetMinY () => Y;
		public nfloat GetMidY () => Y + Height / 2;
		public nfloat GetMaxY () => Y + Height;

		public static CGRect FromLTRB (nfloat left, nfloat top, nfloat right, nfloat bottom) => new CGRect (left, top, right - left, bottom - top);

		public bool Contains (CGPoint point) => point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;
		public bool Contains (CGRect rect) => rect.X >= X && rect.Right <= Right && rect.Y >= Y && rect.Bottom <= Bottom;
		public bool IntersectsWith (CGRect rect) => rect.X < Right && X < rect.Right && rect.Y < Bottom && Y < rect.Bottom;

		/// <summary>
		/// A negative width or height is kept as it comes out here; Core Graphics returns the null
		/// rectangle when the inset would make either negative.
		/// </summary>
		public CGRect Inset (nfloat dx, nfloat dy) => new CGRect (X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
		public void Offset (nfloat dx, nfloat dy) { X += dx; Y += dy; }

		public void Inflate (nfloat width, nfloat height)
		{
			X -= width;
			Y -= height;
			Width += 2 * width;
			Height += 2 * height;
		}

		public void Inflate (double width, double height) => Inflate ((nfloat) width, (nfloat) height);

		public void Inflate (CGSize size) => Inflate (size.Width, size.Height);

		public void Intersect (CGRect rect) => this = Intersect (this, rect);

		public static CGRect Intersect (CGRect a, CGRect b)
		{
			if (!a.IntersectsWith (b))
				return Empty;
			return FromLTRB ((nfloat) Math.Max (a.X, b.X), (nfloat) Math.Max (a.Y, b.Y), (nfloat) Math.Min (a.Right, b.Right), (nfloat) Math.Min (a.Bottom, b.Bottom));
		}

		public static CGRect Union (CGRect a, CGRect b) => FromLTRB ((nfloat) Math.Min (a.X, b.X), (nfloat) Math.Min (a.Y, b.Y), (nfloat) Math.Max (a.Right, b.Right), (nfloat) Math.Max (a.Bottom, b.Bottom));

		public static bool operator == (CGRect l, CGRect r) => l.X == r.X && l.Y == r.Y && l.Width == r.Width && l.Height == r.Height;
		public static bool operator != (CGRect l, CGRect r) => !(l == r);
		public bool Equals (CGRect other) => this == other;
		public override bool Equals (object obj) => obj is CGRect r && this == r;
		public override int GetHashCode () => HashCode.Combine (X, Y, Width, Height);
		public override string ToString () => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
	}
}
