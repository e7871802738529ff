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
	[Register("SubtitleText")]
	public class SubtitleText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the subtitle font is applied on top.
		/// </summary>
		public SubtitleText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.SubtitleTextFont();
		}

		public SubtitleText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.SubtitleTextFont();
		}

		[Export("initWithCoder:")]
		public SubtitleText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.SubtitleTextFont();
		}
	}
}
