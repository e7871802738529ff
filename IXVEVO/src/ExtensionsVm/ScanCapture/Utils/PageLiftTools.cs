/*
 * Checks the corners found for a document page, given either as a Quad or as a Contour with the
 * same logic for each. A frame is valid when the horizontal extent of its top and bottom edges and
 * the vertical extent of its left and right edges are each at least 75, and its corners, taken in
 * order around the outline, form a convex shape. A frame is empty when it is null, equals the
 * type's Empty value or has all four corners at one point. A NullReferenceException inside the
 * checks counts as invalid and as empty.
 */
using System;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;

namespace IXVEVO.ExtensionsVm.ScanCapture.Utils
{
    public class PageLiftTools
    {
        /// <summary>
        /// Shortest allowed extent for each side, in the corners' own coordinate units.
        /// </summary>
        private const double MinLineLength = 75d;

        public static bool IsAreaFrameValid(Quad docFrame)
        {
            if (docFrame == Quad.Empty)
            {
                return false;
            }
            bool isValid = false;
            Func<Quad, bool> activity = (f) =>
            { 
                // make sure that all rectangle's sides are not shorter than min size.
                Func<bool> lineLengthOk = () =>
                {
                    // Lower corners must have a larger y than upper ones. For example, UL (0,0),
                    // UR (100,0), LR (100,50), LL (0,50) fails because the left edge spans only
                    // 50.
                    return !(f.UpperRightCorner.x - f.UpperLeftCorner.x < MinLineLength) &&
                           !(f.LowerRightCorner.x - f.LowerLeftCorner.x < MinLineLength) &&
                           !(f.LowerLeftCorner.y - f.UpperLeftCorner.y < MinLineLength) &&
                           !(f.LowerRightCorner.y - f.UpperRightCorner.y < MinLineLength);
                };
                
                return lineLengthOk() && PolygonIsConvex(f);
            };

            try
            {
                isValid = activity(docFrame);
            }
            catch (NullReferenceException)
            {
            }

            return isValid;
        }
        public static bool IsAreaFrameEmpty(Quad docFrame)
        {
            if (docFrame == null || docFrame == Quad.Empty)
            {
                return true;
            }

            bool ret = false;
            Func<Quad, bool> action = (docQuad) =>
            {
                // The eight equalities together force every x and every y to match, so a frame
                // with any one corner apart is not empty.
                return (docQuad.UpperRightCorner.x - docQuad.UpperLeftCorner.x == 0 &&
                    docQuad.LowerRightCorner.x - docQuad.LowerLeftCorner.x == 0 &&
                    docQuad.LowerLeftCorner.y - docQuad.UpperLeftCorner.y == 0 &&
                    docQuad.LowerRightCorner.y - docQuad.UpperRightCorner.y == 0 &&
                    docQuad.UpperRightCorner.x - docQuad.LowerLeftCorner.x == 0 &&
                    docQuad.LowerRightCorner.x - docQuad.UpperLeftCorner.x == 0 &&
                    docQuad.LowerLeftCorner.y - docQuad.UpperRightCorner.y == 0 &&
                    docQuad.LowerRightCorner.y - docQuad.UpperLeftCorner.y == 0);
            };

            try
            {
                ret = action(docFrame);
            }
            catch (NullReferenceException)
            {
                ret = true;
            }

            return ret;
        }
        /// <summary>
        /// Walks the corners in outline order UL, UR, LR, LL, wrapping round, and takes the turn at
        /// each middle corner. The shape counts as convex when all non-zero turns share one sign,
        /// so collinear corners with a zero cross product do not count against it.
        /// </summary>
        private static bool PolygonIsConvex(Quad docFrame)
        {
            if (docFrame == null) { return false; };
            var corners = new Corner[4];
            corners[0] = docFrame.UpperLeftCorner;
            corners[1] = docFrame.UpperRightCorner;
            corners[2] = docFrame.LowerRightCorner;
            corners[3] = docFrame.LowerLeftCorner;

            {
                bool posFlag = false, negFlag = false;
                for (int i = 0; i < corners.Length; ++i)
                {
                    int j = (i + 1) % corners.Length;
                    int k = (j + 1) % corners.Length;
                    float cross = CrossProductLength(corners[i].x, corners[i].y, corners[j].x, corners[j].y, corners[k].x, corners[k].y);
                    if (cross < 0f) { negFlag = true; }
                    else if (cross > 0f) { posFlag = true; }
                    if (posFlag && negFlag) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same tests as IsAreaFrameValid to a Contour. Here only null is rejected up
        /// front, not Contour.Empty.
        /// </summary>
        public static bool IsContourAreaFrameValid(Contour contour)
        {
            if (contour == null)
            {
                return false;
            }
            bool isValid = false;
            Func<Contour, bool> activity = (f) =>
            { 
                // make sure that all rectangle's sides are not shorter than min size.
                Func<bool> lineLengthOk = () =>
                {
                    return !(f.UpperRightCorner.x - f.UpperLeftCorner.x < MinLineLength) &&
                           !(f.LowerRightCorner.x - f.LowerLeftCorner.x < MinLineLength) &&
                           !(f.LowerLeftCorner.y - f.UpperLeftCorner.y < MinLineLength) &&
                           !(f.LowerRightCorner.y - f.UpperRightCorner.y < MinLineLength);
                };
                
                return lineLengthOk() && PolygonIsConvex(f);
            };

            try
            {
                isValid = activity(contour);
            }
            catch (NullReferenceException)
            {
            }

            return isValid;
        }
        public static bool IsContourAreaFrameEmpty(Contour contourFrame)
        {
            if (contourFrame == null || contourFrame == Contour.Empty)
            {
                return true;
            }

            bool ret = false;
            Func<Contour, bool> action = (docContour) =>
            {
                return (docContour.UpperRightCorner.x - docContour.UpperLeftCorner.x == 0 &&
                    docContour.LowerRightCorner.x - docContour.LowerLeftCorner.x == 0 &&
                    docContour.LowerLeftCorner.y - docContour.UpperLeftCorner.y == 0 &&
                    docContour.LowerRightCorner.y - docContour.UpperRightCorner.y == 0 &&
                    docContour.UpperRightCorner.x - docContour.LowerLeftCorner.x == 0 &&
                    docContour.LowerRightCorner.x - docContour.UpperLeftCorner.x == 0 &&
                    docContour.LowerLeftCorner.y - docContour.UpperRightCorner.y == 0 &&
                    docContour.LowerRightCorner.y - docContour.UpperLeftCorner.y == 0);
            };

            try
            {
                ret = action(contourFrame);
            }
            catch (NullReferenceException)
            {
                ret = true;
            }

            return ret;
        }
        private static bool PolygonIsConvex(Contour contourFrame)
        {
            if (contourFrame == null) { return false; };
            var corners = new Corner[4];
            corners[0] = contourFrame.UpperLeftCorner;
            corners[1] = contourFrame.UpperRightCorner;
            corners[2] = contourFrame.LowerRightCorner;
            corners[3] = contourFrame.LowerLeftCorner;

            {
                bool posFlag = false, negFlag = false;
                for (int i = 0; i < corners.Length; ++i)
                {
                    int j = (i + 1) % corners.Length;
                    int k = (j + 1) % corners.Length;
                    float cross = CrossProductLength(corners[i].x, corners[i].y, corners[j].x, corners[j].y, corners[k].x, corners[k].y);
                    if (cross < 0f) { negFlag = true; }
                    else if (cross > 0f) { posFlag = true; }
                    if (posFlag && negFlag) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the z part of (A - B) x (C - B), whose sign tells which way the outline turns at
        /// B. For A (0,0), B (10,0), C (10,10): (-10)(10) - (0)(0) = -100.
        /// </summary>
        private static float CrossProductLength(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Get the vectors's coordinates.
            float BAx = Ax - Bx;
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;

            // Calculate the Z coordinate of the cross product.
            return (BAx * BCy - BAy * BCx);
        }
    }
}
