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
	[Register("TitleText")]
	public class TitleText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the title font is applied on top.
		/// </summary>
		public TitleText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.TitleTextFont();
		}

		public TitleText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.TitleTextFont();
		}

		[Export("initWithCoder:")]
		public TitleText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.TitleTextFont();
		}
	}
}
