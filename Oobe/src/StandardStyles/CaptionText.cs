using System;
using AppKit;
using ObjCRuntime;
using Foundation;

namespace StandardStyles
{
	/// <summary>
	/// This class models itself after BaseNSTextField but has its own predefined
	/// font style (defined in StandardFonts).
	/// </summary>
	[Register("CaptionText")]
	public class CaptionText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the caption font is applied on top.
		/// </summary>
		public CaptionText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.CaptionTextFont();
		}

		public CaptionText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.CaptionTextFont();
		}

		[Export("initWithCoder:")]
		public CaptionText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.CaptionTextFont();
		}
	}
}
