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
	[Register("BodyText")]
	public class BodyText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the body font is applied on top.
		/// </summary>
		public BodyText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.BodyTextFont();
		}

		public BodyText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.BodyTextFont();
		}

		[Export("initWithCoder:")]
		public BodyText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.BodyTextFont();
		}
	}
}
