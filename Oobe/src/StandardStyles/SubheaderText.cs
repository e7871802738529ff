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
	[Register("SubheaderText")]
	public class SubheaderText : BaseNSTextField
	{
		/// <summary>
		/// The base constructor runs Initialize first, then the subheader font is applied on top.
		/// </summary>
		public SubheaderText() {
			// The font is set once at construction, so a font set later in code replaces it.
			this.Font = StandardFonts.SubheaderTextFont();
		}

		public SubheaderText(IntPtr handle) : base (handle){
			this.Font = StandardFonts.SubheaderTextFont();
		}

		[Export("initWithCoder:")]
		public SubheaderText(NSCoder coder) : base (coder){
			this.Font = StandardFonts.SubheaderTextFont();
		}
	}
}
