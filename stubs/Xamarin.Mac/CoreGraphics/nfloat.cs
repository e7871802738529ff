// Stands in for Xamarin.Mac (System.nfloat): the native-width float of the Xamarin.Mac API, 64-bit
// here. Conversions follow Xamarin.Mac: implicit from the integer types and float, explicit from
// double, implicit to double.
using System.Globalization;

namespace System
{
	[Serializable]
	public readonly struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;

		public nfloat (float v) { this.v = v; }
		public nfloat (double v) { this.v = v; }

		public static readonly nfloat MaxValue = new nfloat (double.MaxValue);
		public static readonly nfloat MinValue = new nfloat (double.MinValue);
		public static readonly nfloat Epsilon = new nfloat (double.Epsilon);
		public static readonly nfloat NaN = new nfloat (double.NaN);
		public static readonly nfloat PositiveInfinity = new nfloat (double.PositiveInfinity);
		public static readonly nfloat NegativeInfinity = new nfloat (double.NegativeInfinity);
		public static readonly int Size = 8;

		public static implicit operator nfloat (sbyte v) => new nfloat ((double) v);
		public static implicit operator nfloat (byte v) => new nfloat ((double) v);
		public static implicit operator nfloat (short v) => new nfloat ((double) v);
		public static implicit operator nfloat (ushort v) => new nfloat ((double) v);
		public static implicit operator nfloat (int v) => new nfloat ((double) v);
		public static implicit operator nfloat (uint v) => new nfloat ((double) v);
		public static implicit operator nfloat (long v) => new nfloat ((double) v);
		public static implicit operator nfloat (ulong v) => new nfloat ((double) v);
		public static implicit operator nfloat (nint v) => new nfloat ((double) v);
		public static implicit operator nfloat (nuint v) => new nfloat ((double) v);
		public static implicit operator nfloat (float v) => new nfloat (v);
		public static explicit operator nfloat (double v) => new nfloat (v);
		public static explicit operator nfloat (decimal v) => new nfloat ((double) v);
		public static implicit operator double (nfloat v) => v.v;
		public static explicit operator float (nfloat v) => (float) v.v;
		public static explicit operator sbyte (nfloat v) => (sbyte) v.v;
		public static explicit operator byte (nfloat v) => (byte) v.v;
		public static explicit operator short (nfloat v) => (short) v.v;
		public static explicit operator ushort (nfloat v) => (ushort) v.v;
		public static explicit operator int (nfloat v) => (int) v.v;
		public static explicit operator uint (nfloat v) => (uint) v.v;
		public static explicit operator long (nfloat v) => (long) v.v;
		public static explicit operator ulong (nfloat v) => (ulong) v.v;
		public static explicit operator nint (nfloat v) => (nint) v.v;
		public static explicit operator nuint (nfloat v) => (nuint) v.v;
		public static explicit operator decimal (nfloat v) => (decimal) v.v;

		public static nfloat operator + (nfloat v) => v;
		public static nfloat operator - (nfloat v) => new nfloat (-v.v);
		public static nfloat operator ++ (nfloat v) => new nfloat (v.v + 1);
		public static nfloat operator -- (nfloat v) => new nfloat (v.v - 1);
		public static nfloat operator + (nfloat l, nfloat r) => new nfloat (l.v + r.v);
		public static nfloat operator - (nfloat l, nfloat r) => new nfloat (l.v - r.v);
		public static nfloat operator * (nfloat l, nfloat r) => new nfloat (l.v * r.v);
		public static nfloat operator / (nfloat l, nfloat r) => new nfloat (l.v / r.v);
		public static nfloat operator % (nfloat l, nfloat r) => new nfloat (l.v % r.v);
		public static bool operator == (nfloat l, nfloat r) => l.v == r.v;
		public static bool operator != (nfloat l, nfloat r) => l.v != r.v;
		public static bool operator < (nfloat l, nfloat r) => l.v < r.v;
		public static bool operator > (nfloat l, nfloat r) => l.v > r.v;
		public static bool operator <= (nfloat l, nfloat r) => l.v <= r.v;
		public static bool operator >= (nfloat l, nfloat r) => l.v >= r.v;

		public static bool IsNaN (nfloat f) => double.IsNaN (f.v);
		public static bool IsInfinity (nfloat f) => double.IsInfinity (f.v);
		/// <summary>
		/// This stub always parses with the invariant culture, so only a dot is read as the decimal
		/// separator; Xamarin.Mac's Parse(string) follows the current culture, as double.Parse
		/// does.
		/// </summary>
		public static nfloat Parse (string s) => new nfloat (double.Parse (s, CultureInfo.InvariantCulture));

		/// <summary>
		/// In this stub any argument that is not an nfloat gives 1, null included; Xamarin.Mac's
		/// nfloat throws ArgumentException for an unrelated type such as a string, as
		/// double.CompareTo does.
		/// </summary>
		public int CompareTo (object value) => value is nfloat f ? v.CompareTo (f.v) : 1;
		public int CompareTo (nfloat value) => v.CompareTo (value.v);
		public bool Equals (nfloat obj) => v.Equals (obj.v);
		public override bool Equals (object obj) => obj is nfloat f && v.Equals (f.v);
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString ();
		public string ToString (string format) => v.ToString (format);
		public string ToString (IFormatProvider provider) => v.ToString (provider);
		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}
}
