using System;
using AppKit;
using ObjCRuntime;
using Foundation;

namespace StandardStyles
{
	/// <summary>
	/// Derived from NSTextField, this class is used as the base class for all
	/// the field styles (e.g. TitleText, SubtileText, BodyText...) so that common features
	/// among all the styles may be implemented once rather than separately
	/// for every style.
	/// </summary>
	public class BaseNSTextField : NSTextField
	{
		public BaseNSTextField()
		{
			Initialize();
		}

		public BaseNSTextField(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public BaseNSTextField(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Shared by every text style: these labels cannot be edited or selected.
		/// </summary>
		private void Initialize()
		{
			this.Editable = false;
			this.Selectable = false;
		}
	}
}
