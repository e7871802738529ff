/*
 * Raises DisplayHiddenFeature when the right mouse button is released with both Control and Shift
 * held; other modifier keys may also be down.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
	// Control+Shift+right mouse click opens the hidden feature
	public class HiddenFeatureGestureRecognizer : NSGestureRecognizer
	{
		/// <summary>
		/// Starts with an empty handler so it can be raised with no subscribers.
		/// </summary>
		public event EventHandler<EventArgs> DisplayHiddenFeature = (sender, e) => { };

		public override void RightMouseUp(NSEvent mouseEvent)
		{
			base.RightMouseUp(mouseEvent);

			var modifiers = mouseEvent.ModifierFlags;
			if (((modifiers & NSEventModifierMask.ControlKeyMask) != 0) 
			    && ((modifiers & NSEventModifierMask.ShiftKeyMask) != 0)) 
			{
				DisplayHiddenFeature(this, EventArgs.Empty);
			}
		}
	}
}
