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
	[Register("HeaderText")]
	public class HeaderText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the header font is applied on top.
		/// </summary>
		public HeaderText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.HeaderTextFont();
		}

		public HeaderText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.HeaderTextFont();
		}

		[Export("initWithCoder:")]
		public HeaderText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.HeaderTextFont();
		}
	}
}
