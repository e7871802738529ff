using System;
using Newtonsoft.Json;
namespace IXVEVO.ExtensionsVm.ScanCapture.DataClasses
{
    /// <summary>
    ///   Usually used for crop
    /// </summary>
    public struct Bounds
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    /// <summary>
    /// Maps between a four-corner frame and its axis-aligned bounding box.
    /// </summary>
    public class QuadToBoundsConverter
    {
        /// <summary>
        /// Convert a arbitrary rectangle to a regular circumscribed rectangle that sides are paralleling to x,y axis.
        /// Like:
        /// LU_____RU             LU____RU
        ///  |//\\\        ->       |  |
        ///  |\\//|                 |  |
        /// LL\\\//RL              LL|__|RL 
        /// </summary>
        /// <param name="quadrilateral">an arbitrary rectangle</param>
        /// <returns>a regular circumscribed rectangle</returns>
        public static Bounds Convert(Quad quadrilateral)
        {
            Bounds b = new Bounds();
            int minX = Math.Min(quadrilateral.UpperLeftCorner.x,
                Math.Min(quadrilateral.LowerLeftCorner.x,
                    Math.Min(quadrilateral.UpperRightCorner.x, quadrilateral.LowerRightCorner.x)));
            int minY = Math.Min(quadrilateral.UpperLeftCorner.y,
                Math.Min(quadrilateral.LowerLeftCorner.y,
                    Math.Min(quadrilateral.UpperRightCorner.y, quadrilateral.LowerRightCorner.y)));
            int maxX = Math.Max(quadrilateral.UpperLeftCorner.x,
                Math.Max(quadrilateral.LowerLeftCorner.x,
                    Math.Max(quadrilateral.UpperRightCorner.x, quadrilateral.LowerRightCorner.x)));
            int maxY = Math.Max(quadrilateral.UpperLeftCorner.y,
                Math.Max(quadrilateral.LowerLeftCorner.y,
                    Math.Max(quadrilateral.UpperRightCorner.y, quadrilateral.LowerRightCorner.y)));
            b.X = minX;
            b.Y = minY;
            // Width and height are corner spans without adding one; corners at x 10 and 110 give
            // width 100.
            b.Width = maxX - minX;
            b.Height = maxY - minY;

            return b;
        }

        /// <summary>
        /// Convert a rectangle to arbitrary rectangle.
        /// It's an opposite operation to method Convert(Quad).
        /// </summary>
        /// <param name="bounds">a rectangle that sides are paralleling to x,y axis.</param>
        /// <returns>an arbitrary rectangle.</returns>
        public static Quad ConvertBack(Bounds bounds)
        {
            // Y grows upward here: the upper corners use Y + Height, the lower ones Y. A box X=0,
            // Y=0, W=100, H=50 gives UL (0,50) and LL (0,0).
            return Quad.Create(
                bounds.Width,
                bounds.Height,
                bounds.X, //LU.x
                bounds.Y + bounds.Height, //LU.y
                bounds.X + bounds.Width, //RU.x
                bounds.Y + bounds.Height, //RU.y
                bounds.X, //LL.x
                bounds.Y, //LL.y
                bounds.X + bounds.Width, //RL.x
                bounds.Y //RL.y
            );
        }
    }
}
