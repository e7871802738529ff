using System;

namespace Chimera.ImageProcessing
{
	/// <summary>
	/// Floating-point rectangle class
	/// </summary>
	public class Rect
	{
		/// <summary>
		/// Rect coordinates in floating-point format. For some dimensions are negative.
		/// As example: Left = -10, Top = -10, Width = 80, Height = 40 for for 100x50 image
		/// </summary>
		public double dLeft, dTop, dWidth, dHeight;

		/// <summary>
		/// Initializes a new default <see cref="Rect"/> class.
		/// </summary>
		public Rect()
		{
			dLeft = 0;
			dTop = 0;
			// The default is a 1x1 rectangle at the origin, not an empty one.
			dWidth = 1;
			dHeight = 1;
		}

		/// <summary>
		/// Initializes a new copy of the <see cref="Rect"/> class.
		/// </summary>
		/// <param name="r">rectangle to copy</param>
		public Rect(Rect r)
		{
			dLeft = r.dLeft;
			dTop = r.dTop;
			dWidth = r.dWidth;
			dHeight = r.dHeight;
		}

		/// <summary>
		/// Constructor for integer values
		/// </summary>
		/// <param name="l">X coordinate of top left corner</param>
		/// <param name="t">Y coordinate of top left corner</param>
		/// <param name="w">width</param>
		/// <param name="h">height</param>
		public Rect(int l, int t, int w, int h)
		{
			Left = l;
			Top = t;
			Width = w;
			Height = h;
		}

		/// <summary>
		/// Compatibility with Rect structs
		/// </summary>
		public int Left
		{
			get { return (int)dLeft; }
			set { dLeft = value; }
		}
		/// <summary>
		/// Compatibility with Rect structs
		/// </summary>
		public int Top
		{
			get { return (int)dTop; }
			set { dTop = value; }
		}
		/// <summary>
		/// Compatibility with Rect structs
		/// </summary>
		public int Width
		{
			get { return (int)dWidth; }
			set { dWidth = value; }
		}
		/// <summary>
		/// Compatibility with Rect structs
		/// </summary>
		public int Height
		{
			get { return (int)dHeight; }
			set { dHeight = value; }
		}
		/// <summary>
		/// Right border coordinate, integer precision.
		/// </summary>
		public int Right
		{
			// The (int) cast truncates toward zero, so dRight 10.9 gives 10 and -10.9 gives -10;
			// it does not round or floor.
			get { return (int)dRight; }
			set { dRight = value; }
		}
		/// <summary>
		/// Bottom border coordinate, integer precision.
		/// </summary>
		public int Bottom
		{
			get { return (int)dBottom; }
			set { dBottom=value; }
		}

		/// <summary>
		/// Constructor for real values
		/// </summary>
		/// <param name="x">X coordinate of top left corner</param>
		/// <param name="y">Y coordinate of top left corner</param>
		/// <param name="w">width</param>
		/// <param name="h">height</param>
		public Rect(double x, double y, double w, double h)
		{
			dLeft = x;
			dTop = y;
			dWidth = w;
			dHeight = h;
		}

		/// <summary>
		/// Right border coordinate, double precision
		/// </summary>
		public double dRight { 
			get {
				return dLeft + dWidth;
			}
			set {
				// Setting the right edge keeps dLeft fixed and changes dWidth, so set Left before
				// Right; setting Left afterwards moves the right edge too.
				dWidth = value - dLeft;
			} 
		}

		/// <summary>
		/// Bottom border coordinate, double precision.
		/// </summary>
		public double dBottom { 
			get {
				return dTop + dHeight;
			}
			set{
				// Keeps dTop fixed and changes dHeight, so set Top before Bottom.
				dHeight = value - dTop;
			}
		}
		/// <summary>
		/// Simple scale, used if image changed
		/// </summary>
		/// <param name="factor">factor to scale all members</param>
		public void Scale(double factor)
		{
			// Scales the origin as well as the size, so the rectangle keeps its relative place
			// when the image is resized; a factor of 2 turns (5, 5, 10, 10) into (10, 10, 20, 20).
			dLeft *= factor;
			dTop *= factor;
			dWidth *= factor;
			dHeight *= factor;
		}

		/// <summary>
		/// Simple compare with accuracy, 0.001
		/// </summary>
		/// <param name="a">number to compare</param>
		/// <param name="b">number to compare</param>
		/// <returns><c>true</c> if the specified a and b are close; otherwise, <c>false</c>.</returns>
		public bool IsClose(double a, double b)
		{
			// The tolerance is absolute, not relative: 0.0005 apart counts as close and exactly
			// 0.001 apart does not, at any magnitude.
			return Math.Abs (a - b) < 0.001;
		}

		/// <summary>
		/// This method is just for trimming purposes (for example, crop around the border)
		/// </summary>
		/// <returns><c>true</c>, if rectangles expected to be crop candidates, <c>false</c> otherwise.</returns>
		/// <param name="r">rectangle to compare</param>
		public bool IsEqual(Rect r)
		{
			// Compares size rather than right and bottom edges; each of the four values may differ
			// by up to 0.001, so two rectangles can match while their right edges differ by almost
			// 0.002.
			return IsClose(dLeft,r.dLeft) &&
				IsClose(dTop,r.dTop) &&
				IsClose(dWidth,r.dWidth) &&
				IsClose(dHeight,r.dHeight);
		}
	}
}
