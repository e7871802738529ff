/*
 * Button that resizes to fit its title and content each time it is about to draw, so it needs no
 * manual width updates.
 */
using System;
using Foundation;
using AppKit;

namespace Gotham_CustomControls
{
	[Register("DynamicSizeButton")]
	public class DynamicSizeButton : NSButton
	{
		#region Constructors
		public DynamicSizeButton()
		{
		}

		public DynamicSizeButton(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public DynamicSizeButton(NSCoder coder) : base(coder)
		{
		}
		#endregion

		#region Private Methods
		void Initialize()
		{
		}
		#endregion

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			SizeToFit();
		}

	}
}
