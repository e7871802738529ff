/*
 * Holds a float width and height, converts explicitly from RectSize and formats itself as text.
 */
namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    public class RectSizeF
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public RectSizeF(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Widens uint to float; values above 2^24 may lose precision.
        /// </summary>
        public static explicit operator RectSizeF(RectSize v)
        {
            return new RectSizeF(v.Width, v.Height);
        }

        /// <summary>
        /// Gives " 2.5x3 " with its surrounding spaces when either side is positive. Zero or
        /// negative sizes give an empty string.
        /// </summary>
        public override string ToString()
        {
            string toString = string.Empty;

            if (this.Width > 0 || this.Height > 0)
            {
                toString = string.Format(" {0}x{1} ", this.Width, this.Height);
            }
            return toString;
        }
    }
}
