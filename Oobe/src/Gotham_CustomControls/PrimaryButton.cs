/*
 * A registered subclass of BlueButtonWithText that adds no behavior of its own; each constructor
 * hands its arguments to the matching base constructor.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register ("PrimaryButton")]
	public class PrimaryButton : BlueButtonWithText
	{
		public PrimaryButton ()
		{
			Initialize ();
		}

		public PrimaryButton (CGRect frame) : base (frame)
		{
			Initialize ();
		}

		public PrimaryButton (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PrimaryButton (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
