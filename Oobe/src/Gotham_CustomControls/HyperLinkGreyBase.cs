/*
 * Grey counterpart of the hover-aware link base. It keeps pressed and hovered flags, restyles the
 * title through the empty virtual SetDefaultLook hook, and raises HyperLink_Click when a press is
 * released inside the button. ViewWillDraw re-derives the look from the flags, so a redraw never
 * loses the pressed or hovered colour. ViewWillDraw also sizes the button to its title, recentres
 * it when the title is centre-aligned, and swaps the tracking area that drives MouseEntered and
 * MouseExited.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreFoundation;
using Foundation;

namespace Gotham_CustomControls
{
    public class HyperLinkGreyBase : NSButton
    {
        #region member variables

        bool _mouseDown;
        bool _mouseEntered;
        NSTrackingArea _trackingArea;
        #endregion

        #region member events

        /// <summary>
        /// This is a public delegate field rather than an event, and its no-op default is always
        /// safe to invoke. Using = replaces it, while += chains onto it.
        /// </summary>
        public EventHandler<EventArgs> HyperLink_Click = (c, d) => { };

        #endregion

        #region constructors

        public HyperLinkGreyBase()
        {

        }

        public HyperLinkGreyBase(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperLinkGreyBase(NSCoder coder) : base(coder)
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
            // This frame is kept from before SizeToFit. It is the reference rectangle that the
            // shrunk button is recentred inside.
            var frame = this.Frame;
            this.Bordered = false;
            this.SizeToFit();

            // For example, if a 40-high frame shrinks to 20, deltaY is 20 and the origin moves up
            // by 10.
            if (alignment == NSTextAlignment.Center)
            {
                //Position the button at the center of parent's rect
                var deltaX = frame.Width - this.Frame.Width;
                var deltaY = frame.Height - this.Frame.Height;
                this.Frame = new CGRect(this.Frame.X + deltaX / 2, this.Frame.Y + deltaY / 2, this.Frame.Width, this.Frame.Height);
            }

            // Pressed takes priority over hovered; with neither flag set, null asks the subclass
            // for its resting colour.
            if (_mouseDown == true)
            {
                this.SetDefaultLook(NSColor.FromRgb(22, 22, 22));
            }
            else if (_mouseEntered == true)
            {
                this.SetDefaultLook(NSColor.FromRgb(78, 78, 78));
            }
            else
            {
                this.SetDefaultLook(null);
            }
            NSTrackingAreaOptions trackingAreaOption = NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            // The old area is removed before a new one is added, so repeated draw passes never
            // stack tracking areas.
            if (_trackingArea != null)
            {
                this.RemoveTrackingArea(_trackingArea);
            }
            // The area uses the layer's frame, so the view must already have a layer.
            NSTrackingArea myTrackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), trackingAreaOption, this.Self, null);
            this.AddTrackingArea(myTrackingArea);
            _trackingArea = myTrackingArea;

        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Repeated press events before MouseUp do not restyle again.
            if (_mouseDown == false)
            {
                _mouseDown = true;
                this.SetDefaultLook(NSColor.FromRgb(22, 22, 22));
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            _mouseDown = false;
            this.SetDefaultLook(null); //black look

            CGPoint mouseLoc = theEvent.LocationInWindow;
            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var window = NSApplication.SharedApplication.KeyWindow;
                NSView parent = window.ContentView;
                // The frame is converted into the content view so that it shares coordinates with
                // the window-based event location. With no key window, the release is ignored.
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
                this.SetDefaultLook(NSColor.FromRgb(78, 78, 78));
                this.NeedsDisplay = true;
            }
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (_mouseEntered == true)
            {
                _mouseEntered = false;
                // Leaving uses the same grey as hovering, so the exit look matches hover until the
                // next draw pass applies the resting default.
                this.SetDefaultLook(NSColor.FromRgb(78, 78, 78)); //black look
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


        private void RaiseHyperLink_Clicked()
        {
            HyperLink_Click(this, EventArgs.Empty);
        }

        #endregion

    }
}
