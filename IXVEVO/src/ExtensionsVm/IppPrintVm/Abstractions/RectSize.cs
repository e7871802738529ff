namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    /// <summary>
    /// Integer width and height of a size; the float counterpart is RectSizeF, and the two convert
    /// explicitly in both directions.
    /// </summary>
    public class RectSize
    {
        public uint Width { get; set; }

        public uint Height { get; set; }

        public RectSize(uint width, uint height)
        {
            this.Width = width;
            this.Height = height;
        }
        /// <summary>
        /// Checks if all values are unset.
        /// </summary>
        /// <param name="r">rectangle to check.</param>
        /// <returns>true if rectangle is empty.</returns>
        public static bool IsEmpty(RectSize r)
        {
            // Both values are unsigned, so "<= 0" only matches zero; a size with just one side set
            // does not count as empty.
            return r.Width <= 0 && r.Height <= 0;
        }

        /// <summary>
        /// The cast truncates toward zero, so 12.9 x 3.2 becomes 12 x 3; a negative float has no
        /// defined unsigned result here.
        /// </summary>
        public static explicit operator RectSize(RectSizeF v)
        {
            return new RectSize((uint)v.Width, (uint)v.Height);
        }

        /// <summary>
        /// Return the rectangle dimensions in the form "123x456".
        /// </summary>
        /// <returns>the rectangle dimensions.</returns>
        public override string ToString()
        {
            string toString = string.Empty;

            if (this.Width > 0 || this.Height > 0)
            {
                // The result carries a leading and trailing space, so a 123 by 456 size gives "
                // 123x456 "; callers concatenate it as is.
                toString = string.Format(" {0}x{1} ", this.Width, this.Height);
            }
            return toString;
        }
    }
}
