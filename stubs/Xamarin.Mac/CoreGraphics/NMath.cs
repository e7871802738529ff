// Stands in for Xamarin.Mac (System.NMath): the math functions on nfloat.
namespace System
{
	public static class NMath
	{
		public static readonly nfloat PI = (nfloat) Math.PI;

		public static nfloat Atan2 (nfloat y, nfloat x) => (nfloat) Math.Atan2 (y, x);
		public static nfloat Sin (nfloat a) => (nfloat) Math.Sin (a);
		public static nfloat Cos (nfloat a) => (nfloat) Math.Cos (a);
	}
}
