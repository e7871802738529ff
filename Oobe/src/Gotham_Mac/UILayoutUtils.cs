/*
 * Chooses images and strings by the application's user-interface layout direction, and mirrors an
 * image left to right when the layout is right-to-left. It also reports the running macOS version
 * as one number built from the major and minor parts.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_Mac
{
    public static class UILayoutUtils
    {
        public static NSImage GetLayoutSwappedImage(string LTRImageName, string RTLImageName)
        {
            NSImage theImage = null;

            // A null choice comes back as an empty string, so no image is made and null is
            // returned.
            string imageName = UILayoutUtils.GetLayoutSwappedString(LTRImageName, RTLImageName);
            if (imageName.Length > 0)
            {
                theImage = new NSImage(imageName, false);
            }

            if (theImage == null)
            {
                theImage = null;
            }

            return theImage;
        }

        public static NSImage GetLayoutMirrorableImage(String LTRImageName)
        {
            NSImage theImage = null;

            string imageName = LTRImageName;
            if (imageName.Length > 0)
            {
                theImage = new NSImage(imageName, false);
                // Mirrors a single image for right-to-left layouts, so no second file is needed.
                if (UILayoutUtils.UILayoutIsRTL())
                {
                    theImage = UILayoutUtils.HorizontalMirrorImage(theImage);
                }
            }

            if (theImage == null)
            {
                theImage = null;
            }

            return theImage;
        }

        private static NSImage HorizontalMirrorImage(NSImage inImage)
        {
            NSImage retImage = inImage;

            CGSize beforeSize = retImage.Size;
            CGSize afterSize = new CGSize(beforeSize.Width, beforeSize.Height);

            CGRect imgRect = new CGRect(0, 0, afterSize.Width, afterSize.Height);
            NSImage mirrorImage = new NSImage(afterSize);
            // LockFocus makes the new image the drawing target until UnlockFocus. The input image
            // is left as it is.
            mirrorImage.LockFocus();

            NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;

            NSAffineTransform tformOp = new NSAffineTransform();
            // Translating by the width and then scaling x by -1 maps x to width - x. With width
            // 20, a point at x = 5 is drawn at 15.
            tformOp.Translate(beforeSize.Width, 0);
            tformOp.Scale(-1, (nfloat)1.0f);
            tformOp.Concat();

            retImage.Draw(imgRect);
            mirrorImage.UnlockFocus();

            return mirrorImage;
        }

        public static string GetLayoutSwappedString(string LTRString, string RTLString)
        {
            string retString;

            retString = UILayoutIsRTL() ? RTLString : LTRString;
            if (retString == null)
            {
                retString = "";
            }

            return retString;
        }

        public static bool UILayoutIsRTL()
        {
            return (NSApplication.SharedApplication.UserInterfaceLayoutDirection == NSApplicationLayoutDirection.RightToLeft);
        }

        private static NSProcessInfo gProcessInfo = new NSProcessInfo();

        public static float macOSVersionAsFloat()
        {
            int major = (int)gProcessInfo.OperatingSystemVersion.Major;
            int minor = (int)gProcessInfo.OperatingSystemVersion.Minor;

            // Minor is divided by 100, so 10.15 gives 10.15 and 10.9 gives 10.09, which keeps 10.9
            // below 10.15.
            return major + minor / 100.0f;
        }
    }
}
