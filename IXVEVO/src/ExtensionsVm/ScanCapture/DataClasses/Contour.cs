/*
 * Holds a page outline as four integer corner points plus the image width and height, optionally
 * backed by a PageLift contour handle. FromPageLiftContour wraps a handle and copies its corners
 * through UpdateFromPageLift, while Create builds one from plain coordinates with no handle.
 * Unlike Quad, nothing here writes corners back to PageLift, and Clear zeroes the values but keeps
 * the handle.
 */
using IXVEVO.PageLiftProxy;

namespace IXVEVO.ExtensionsVm.ScanCapture.DataClasses
{
    public class Contour
    {
        public static Contour Empty = new Contour
        {
            PageLiftContour = null, Width = 0, Height = 0,
            UpperLeftCorner = new Corner { x = 0, y = 0 },
            UpperRightCorner = new Corner { x = 0, y = 0 },
            LowerLeftCorner = new Corner { x = 0, y = 0 },
            LowerRightCorner = new Corner { x = 0, y = 0 }
        };

        public IXVEVO.PageLiftProxy.PageLift.Contour PageLiftContour { get; set; }
        /// <summary>
        /// Static, so one value is shared by every Contour.
        /// </summary>
        public static IXVEVO.PageLiftProxy.PageLift.Contour DetectedPageContour { get; set; }
        public Corner UpperLeftCorner { get; set; }
        public Corner UpperRightCorner { get; set; }
        public Corner LowerLeftCorner { get; set; }
        public Corner LowerRightCorner { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }


        /// <summary>
        /// Returns with the corners unchanged when there is no handle. Each corner getter is called
        /// once for x and once for y, and the results are cast to int. All four Corner objects must
        /// already exist, since values are written into them.
        /// </summary>
        public void UpdateFromPageLift()
        {
            if (PageLiftContour == null)
            {
                return;
            }

            UpperLeftCorner.x = (int)PageLift.PLPageContourGetUpperLeftCorner(PageLiftContour.Pointer).x;
            UpperLeftCorner.y = (int)PageLift.PLPageContourGetUpperLeftCorner(PageLiftContour.Pointer).y;

            LowerLeftCorner.x = (int)PageLift.PLPageContourGetLowerLeftCorner(PageLiftContour.Pointer).x;
            LowerLeftCorner.y = (int)PageLift.PLPageContourGetLowerLeftCorner(PageLiftContour.Pointer).y;

            LowerRightCorner.x = (int)PageLift.PLPageContourGetLowerRightCorner(PageLiftContour.Pointer).x;
            LowerRightCorner.y = (int)PageLift.PLPageContourGetLowerRightCorner(PageLiftContour.Pointer).y;

            UpperRightCorner.x = (int)PageLift.PLPageContourGetUpperRightCorner(PageLiftContour.Pointer).x;
            UpperRightCorner.y = (int)PageLift.PLPageContourGetUpperRightCorner(PageLiftContour.Pointer).y;
        }

        public void Clear()
        {
            Width = 0;
            Height = 0;
            UpperLeftCorner.x = 0;
            UpperLeftCorner.y = 0;
            UpperRightCorner.x = 0;
            UpperRightCorner.y = 0;
            LowerLeftCorner.x = 0;
            LowerLeftCorner.y = 0;
            LowerRightCorner.x = 0;
            LowerRightCorner.y = 0;
        }

        /// <summary>
        /// Arguments run lower-left, lower-right, upper-left, upper-right: Create(100, 200, 0, 200,
        /// 100, 200, 0, 0, 100, 0) gives LowerLeft (0,200), LowerRight (100,200), UpperLeft (0,0),
        /// UpperRight (100,0).
        /// </summary>
        public static Contour Create(int width, int height, int blX, int blY, int brX, int brY, int tlX, int tlY, int trX,int trY)
        {
            return new Contour
            {
                PageLiftContour = null, Width = width, Height = height,
                UpperLeftCorner = new Corner {x = tlX, y = tlY}, UpperRightCorner = new Corner {x = trX, y = trY},
                LowerLeftCorner = new Corner {x = blX, y = blY}, LowerRightCorner = new Corner {x = brX, y = brY}
            };
        }

        // c created by PageLift
        public static Contour FromPageLiftContour(IXVEVO.PageLiftProxy.PageLift.Contour c, int width, int height)
        {
            var cont = new Contour { PageLiftContour = c, Width = width, Height = height };
            // The zeroed corners must exist before UpdateFromPageLift, which writes into them
            // rather than creating new ones; with a null c they stay at zero.
            cont.UpperLeftCorner = new Corner { x = 0, y = 0 };
            cont.UpperRightCorner = new Corner { x = 0, y = 0 };
            cont.LowerLeftCorner = new Corner { x = 0, y = 0 };
            cont.LowerRightCorner = new Corner { x = 0, y = 0 };
            cont.UpdateFromPageLift();

            return cont;
        }
    }
}
