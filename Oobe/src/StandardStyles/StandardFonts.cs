/*
 * Provides the app's text styles as static factory methods. Each role method returns a font from
 * one of two named faces at a fixed size, ranging from 36 points for headers down to 13 for
 * captions. The regular face serves the header, subheader, title and caption roles, and the light
 * face the subtitle and body roles.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace StandardStyles
{
    public static class StandardFonts
    {
        // Font Family Names
        const string HPSimplifiedRegularFontName = "HPSimplified-Regular";
        const string HPSimplifiedLightFontName = "HPSimplified-Light";
        const string HPSimplifiedItalicFontName = "HPSimplified-Italic";


        public static NSFont HeaderTextFont()		
        {
            return HPSimplifiedRegularFontAtPointSize(36);
        }
        public static NSFont SubheaderTextFont()
        {
			return HPSimplifiedRegularFontAtPointSize(30);
        }
		public static NSFont TitleTextFont()		
        {
			return HPSimplifiedRegularFontAtPointSize(22);
        }
		public static NSFont SubtitleTextFont()		
        {
			return HPSimplifiedLightFontAtPointSize(18);
        }
        public static NSFont BodyTextFont()
        {
			return HPSimplifiedLightFontAtPointSize(15);
        }
		public static NSFont CaptionTextFont()		
        {
			return HPSimplifiedRegularFontAtPointSize(13);
        }

        /*
         * Private Functions to make life easier
         */

        static NSFont HPSimplifiedRegularFontAtPointSize(int PointSize)
        {
            // NSFont.FromFontName returns null when the named font is not installed, so every
            // public method above can return null.
            return NSFont.FromFontName(HPSimplifiedRegularFontName, PointSize);
        }

        static NSFont HPSimplifiedLightFontAtPointSize(int PointSize)
        {
            return NSFont.FromFontName(HPSimplifiedLightFontName, PointSize);
        }

        static NSFont HPSimplifiedItalicFontAtPointSize(int PointSize)
        {
            return NSFont.FromFontName(HPSimplifiedItalicFontName, PointSize);
        }

    }
}
