/*
 * Custom NSView registered with the Objective-C runtime as AboutView, so interface files can
 * create it; both constructors call an empty Initialize.
 */
using System;
using AppKit;
using Foundation;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using Gotham_Common;

namespace Gotham_Mac.About
{
	[Register ("AboutView")]
	public class AboutView : NSView
	{
		public AboutView(IntPtr handle) : base(handle)
		{
			Initialize();
        }

		[Export("initWithCoder:")]
		public AboutView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
	}
}
