/*
 * Keeps a detected page quadrilateral as four mutable integer corners with width and height, next
 * to a PageLift quad handle that it can both read from and rebuild. UpdateFromPageLift copies
 * corners out of the handle, and UpdateToPageLift disposes the handle and creates a new one from
 * the current corners. Clear disposes and drops the handle. A Quad from Create always gets a fresh
 * handle, while one from FromPageLiftQuadrilateral holds the passed handle, which a later
 * UpdateToPageLift or Clear will dispose.
 */
using IXVEVO.PageLiftProxy;

namespace IXVEVO.ExtensionsVm.ScanCapture.DataClasses
{
    /// <summary>
    /// A mutable class, so Quad and Contour change corners in place, and two holders of the same
    /// Corner see each other's edits.
    /// </summary>
    public class Corner
    {
        public int x { get; set; }
        public int y { get; set; }
    }

    public class Quad
    {
        public static Quad Empty = new Quad
        {
            PageLiftQuadrilateral = null, 
            Width = 0, 
            Height = 0, 
            UpperLeftCorner = new Corner {x = 0, y = 0},
            UpperRightCorner = new Corner {x = 0, y = 0},
            LowerLeftCorner = new Corner {x = 0, y = 0},
            LowerRightCorner = new Corner {x = 0, y = 0}
        };

        public IXVEVO.PageLiftProxy.PageLift.Quad PageLiftQuadrilateral { get; set; }
        
        public Corner UpperLeftCorner { get; set; }
        public Corner UpperRightCorner { get; set; }
        public Corner LowerLeftCorner { get; set; }
        public Corner LowerRightCorner { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }


        /// <summary>
        /// Leaves the corners as they are when there is no handle; otherwise it reads each
        /// coordinate through the native getters and casts it to int.
        /// </summary>
        public void UpdateFromPageLift()
        {
            if (PageLiftQuadrilateral == null)
            {
                return;
            }

            UpperLeftCorner.x = (int)PageLift.PLQuadGetUpperLeftCorner(PageLiftQuadrilateral.Pointer).x;
            UpperLeftCorner.y = (int)PageLift.PLQuadGetUpperLeftCorner(PageLiftQuadrilateral.Pointer).y;

            LowerLeftCorner.x = (int)PageLift.PLQuadGetLowerLeftCorner(PageLiftQuadrilateral.Pointer).x;
            LowerLeftCorner.y = (int)PageLift.PLQuadGetLowerLeftCorner(PageLiftQuadrilateral.Pointer).y;

            LowerRightCorner.x = (int)PageLift.PLQuadGetLowerRightCorner(PageLiftQuadrilateral.Pointer).x;
            LowerRightCorner.y = (int)PageLift.PLQuadGetLowerRightCorner(PageLiftQuadrilateral.Pointer).y;

            UpperRightCorner.x = (int)PageLift.PLQuadGetUpperRightCorner(PageLiftQuadrilateral.Pointer).x;
            UpperRightCorner.y = (int)PageLift.PLQuadGetUpperRightCorner(PageLiftQuadrilateral.Pointer).y;
        }

        /// <summary>
        /// Call after editing corners or size to keep the handle in step. The old handle is
        /// disposed first, so no other reference to it may be used afterwards; all four corners
        /// must be non-null.
        /// </summary>
        public void UpdateToPageLift()
        {
            if (PageLiftQuadrilateral != null)
            {
                PageLiftQuadrilateral.Dispose();
            }

            // Argument order is upper-left, lower-left, lower-right, upper-right.
            PageLiftQuadrilateral = IXVEVO.PageLiftProxy.PageLift.Quad.Create(
                Width, Height,
                UpperLeftCorner.x, UpperLeftCorner.y,
                LowerLeftCorner.x, LowerLeftCorner.y,
                LowerRightCorner.x, LowerRightCorner.y,
                UpperRightCorner.x, UpperRightCorner.y);
        }

        public void Clear()
        {
            if (PageLiftQuadrilateral != null)
            {
                PageLiftQuadrilateral.Dispose();
            }

            // Nulling after Dispose keeps a second Clear or a later UpdateToPageLift from
            // disposing the same handle again.
            PageLiftQuadrilateral = null;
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
        /// Takes bottom-left, bottom-right, top-left, top-right pairs, like Contour.Create, but
        /// UpdateToPageLift passes them on in the order upper-left, lower-left, lower-right,
        /// upper-right.
        /// </summary>
        public static Quad Create(int width, int height, int blX, int blY, int brX, int brY, int tlX, int tlY, int trX, int trY)
        {
            var q = new Quad { PageLiftQuadrilateral = null, Width= width, Height = height };

            q.UpperLeftCorner = new Corner {x= tlX, y = tlY};
            q.UpperRightCorner = new Corner { x = trX, y = trY };
            q.LowerLeftCorner = new Corner { x = blX, y = blY };
            q.LowerRightCorner = new Corner { x = brX, y = brY };
            q.UpdateToPageLift();

            return q;
        }

        // q created by PageLift
        public static Quad FromPageLiftQuadrilateral(IXVEVO.PageLiftProxy.PageLift.Quad q, int width, int height)
        {
            var quad = new Quad {PageLiftQuadrilateral = q, Width = width, Height = height};
            // Corners must exist before UpdateFromPageLift, which fills them in place; with a null
            // q they stay at zero.
            quad.UpperLeftCorner = new Corner {x = 0, y = 0};
            quad.UpperRightCorner = new Corner {x = 0, y = 0};
            quad.LowerLeftCorner = new Corner {x = 0, y = 0};
            quad.LowerRightCorner = new Corner {x = 0, y = 0};
            quad.UpdateFromPageLift();

            return quad;
        }
    }
}
