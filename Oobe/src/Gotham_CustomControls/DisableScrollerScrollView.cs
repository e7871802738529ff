/*
 * Scroll view that handles horizontal scroll gestures itself and passes vertical ones to the next
 * responder, such as an enclosing vertical scroller.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Gotham_Mac;

namespace Gotham_CustomControls
{
	[Register("DisableScrollerScrollView")]
	public class DisableScrollerScrollView : NSScrollView
	{
		private bool currentScrollIsHorizontal;

		public DisableScrollerScrollView(IntPtr handle) : base(handle) 
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public DisableScrollerScrollView(NSCoder coder) : base(coder) 
		{
			Initialize();
		}
		private void Initialize()
		{
            
		}


		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);

		}

		public override void ScrollWheel(NSEvent theEvent)
		{
			// The direction is fixed when a gesture begins, or when both its phase and momentum
			// have ended, so it cannot flip partway through a gesture.
			if (theEvent.Phase == NSEventPhase.Began || (theEvent.Phase == NSEventPhase.Ended && theEvent.MomentumPhase == NSEventPhase.Ended))
			{
				currentScrollIsHorizontal = Math.Abs(theEvent.ScrollingDeltaX) > Math.Abs(theEvent.ScrollingDeltaY);
			}

			if (currentScrollIsHorizontal)
			{
				base.ScrollWheel(theEvent);
			}
			else
			{
				NextResponder.ScrollWheel(theEvent);
			}
		}
	}
}
