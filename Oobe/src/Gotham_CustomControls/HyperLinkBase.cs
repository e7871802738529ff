/*
 * Base class for borderless link-style buttons that react to hover and press by restyling their
 * title through SetDefaultLook, which is left empty here for subclasses to fill in. Two flags
 * record whether the pointer is pressed or inside the button. The mouse handlers flip these flags
 * and restyle at once, and ViewWillDraw restyles again from the same flags so that a redraw keeps
 * the current look. ViewWillDraw also shrinks the button to fit its title, recentres it when the
 * title is centre-aligned, and replaces the hover tracking area. MouseUp raises HyperLink_Click
 * only when the release lands inside the button.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreFoundation;
using Foundation;

namespace Gotham_CustomControls
{
    public class HyperLinkBase : NSButton
    {
        #region member variables

        bool _mouseDown;
        bool _mouseEntered;
        NSTrackingArea _trackingArea;
        /// <summary>
        /// Static, so it applies to every instance at once. When true, both ViewWillDraw and
        /// MouseEntered use the darker of the two hover blues.
        /// </summary>
        public static bool IsVeneerBlueNeeded;
        #endregion

        #region member events

        /// <summary>
        /// This is a public delegate field, not an event. The no-op default lets it be invoked
        /// without a null check. Using += chains a handler onto it, while = replaces it.
        /// </summary>
        public EventHandler<EventArgs> HyperLink_Click = (c, d) => { };

        #endregion

        #region constructors

        public HyperLinkBase()
        {

        }

        public HyperLinkBase(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperLinkBase(NSCoder coder) : base(coder)
        {
        }
        #endregion

        #region overrides and event handlers

        public override void ResetCursorRects()
        {
            this.AddCursorRect(this.Bounds, NSCursor.PointingHandCursor);
        }
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            var alignment = this.Alignment;
            // The frame is captured before SizeToFit so that the size lost by shrinking can be
            // split evenly on both sides.
            var frame = this.Frame;
            this.Bordered = false;

            this.SizeToFit();

            // For example, if a 200-wide frame shrinks to 80, deltaX is 120 and the origin moves
            // right by 60, which keeps the text centred where the wider frame was.
            if (alignment == NSTextAlignment.Center)
            {
                //Position the button at the center of parent's rect
                var deltaX = frame.Width - this.Frame.Width;
                var deltaY = frame.Height - this.Frame.Height;
                this.Frame = new CGRect(this.Frame.X + deltaX / 2, this.Frame.Y + deltaY / 2, this.Frame.Width, this.Frame.Height);
            }

            // The look is picked in the order pressed, hovered, resting, so a press wins over
            // hover.
            if (_mouseDown == true)
            {
                this.SetDefaultLook(NSColor.FromRgb(74, 124, 187)); //bluish look
            }
            else if (_mouseEntered == true)
            {
                if (IsVeneerBlueNeeded)
                    this.SetDefaultLook(NSColor.FromRgb(0, 102, 145));
                else
                    this.SetDefaultLook(NSColor.FromRgb(0, 179, 227));
            }
            else
            {
                this.SetDefaultLook(null);
            }
            NSTrackingAreaOptions trackingAreaOption = NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            // The area is built from the layer's frame, so the view must be layer-backed by this
            // point. The previous area is removed before the new one is stored, so repeated draw
            // passes leave only one tracking area.
            NSTrackingArea myTrackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), trackingAreaOption, this.Self, null);
            if (_trackingArea != null)
                this.RemoveTrackingArea(_trackingArea);
            _trackingArea = myTrackingArea;
            this.AddTrackingArea(myTrackingArea);

        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The guard restyles only on the first press; the flag stays set until MouseUp clears
            // it.
            if (_mouseDown == false)
            {
                _mouseDown = true;
                this.SetDefaultLook(NSColor.FromRgb(74, 124, 187)); //bluish look
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            _mouseDown = false;
            this.SetDefaultLook(null);

            CGPoint mouseLoc = theEvent.LocationInWindow;

            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var window = NSApplication.SharedApplication.KeyWindow;
                NSView parent = window.ContentView;
                // The release point is in window coordinates, so the frame is converted from the
                // superview into the content view before the hit test. If there is no key window,
                // no click is raised.
                CGRect tRect = Superview.ConvertRectToView(Frame, parent);
                if (this.IsMouseInRect(mouseLoc, tRect))
                {
                    RaiseHyperLink_Clicked();
                }
            }



        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (_mouseEntered == false)
            {
                _mouseEntered = true;
                if (IsVeneerBlueNeeded)
                    this.SetDefaultLook(NSColor.FromRgb(0, 102, 145));
                else
                    this.SetDefaultLook(NSColor.FromRgb(0, 179, 227));
                this.NeedsDisplay = true;
            }
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (_mouseEntered == true)
            {
                _mouseEntered = false;
                // Leaving applies an explicit blue instead of null, so that colour stays until the
                // next draw pass applies the subclass's resting look.
                this.SetDefaultLook(NSColor.FromRgb(0, 150, 214));
                this.NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        #endregion

        #region methods

        /// <summary>
        /// default look of a hyperlink
        /// </summary>
        public virtual void SetDefaultLook(NSColor color = null)
        {
        }


        /// <summary>
        /// This is only reached from MouseUp after the hit test succeeds.
        /// </summary>
        private void RaiseHyperLink_Clicked()
        {
            HyperLink_Click(this, EventArgs.Empty);
        }

        #endregion

    }
}
