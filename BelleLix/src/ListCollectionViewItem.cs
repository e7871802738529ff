/*
 * A collection view item whose layer-backed view changes background color as the mouse enters,
 * presses, releases and leaves, using colors shared by all instances. SetHighlight marks an item
 * selected with a blue 5-point border and makes it keep the selected color on hover.
 */
using System;
using AppKit;
using CoreGraphics;

namespace BelleLix
{
	public class ListCollectionViewItem : NSCollectionViewItem
	{
        protected bool _isSelected;

        protected static CGColor _unselectedColor;
        protected static CGColor _selectedColor;
        protected static CGColor _enterColor;
        protected static CGColor _exitColor;
        protected static CGColor _downColor;
        protected static CGColor _upColor;

        public ListCollectionViewItem() : base()
		{ }

		public ListCollectionViewItem (IntPtr handle) : base (handle)
		{ }


        // Called when created from unmanaged code
        [Foundation.Export("initWithCoder:")]
        public ListCollectionViewItem(Foundation.NSCoder coder) : base(coder)
        { }

        /// <summary>
        /// Fills the shared colors the first time it runs. The null check on _unselectedColor makes
        /// later calls, from any instance, leave the colors as they are.
        /// </summary>
        protected virtual void Initialize() 
        {
            if(_unselectedColor == null)
            {
                _unselectedColor = NSColor.White.CGColor;
                _selectedColor = NSColor.FromRgb(213, 235, 245).CGColor;
                _enterColor = NSColor.FromRgb(232, 232, 232).CGColor;
                _exitColor = NSColor.FromRgb(213, 235, 245).CGColor;
                _downColor = NSColor.LightGray.CGColor;
                _upColor = NSColor.FromRgb(232, 232, 232).CGColor;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The lines below set properties on View.Layer, which is only present once the view is
            // layer-backed.
            View.WantsLayer = true;//Background View is now Layer Backed.   
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            View.Layer.BorderWidth = 0;
            View.Layer.BorderColor = NSColor.Black.CGColor;
            var opts = NSTrackingAreaOptions.ActiveInKeyWindow |
                       NSTrackingAreaOptions.MouseEnteredAndExited |
                       NSTrackingAreaOptions.InVisibleRect |
                       NSTrackingAreaOptions.MouseMoved;
            // With InVisibleRect, the area follows the view's visible rect instead of the frame
            // passed in. This item is the owner, so the enter, exit and move events come to the
            // overrides below.
            var tracker = new NSTrackingArea(View.Frame, opts, this.Self, null);
            View.AddTrackingArea(tracker);
        }

        public override void MouseEntered(NSEvent theEvent)// mouse comes into our space, light it up
        {
            base.MouseEntered(theEvent);
            // A selected item keeps its current background when the pointer enters.
            if (!_isSelected)
            {
                View.Layer.BackgroundColor = _enterColor;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            View.Layer.BackgroundColor = _downColor;
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            // On release, a selected item returns to the selected color and any other item to the
            // hover color.
            View.Layer.BackgroundColor = _isSelected ? _selectedColor : _upColor;
        }

        public override void MouseExited(NSEvent theEvent) // mouse leaves our space, go back to normal display
        {
            base.MouseExited(theEvent);

            View.Layer.BackgroundColor = _isSelected ? _selectedColor : _unselectedColor;
        }

        /// <summary>
        /// Changes only the flag and the border; the background picks up the new state on the next
        /// mouse-up or mouse-exit.
        /// </summary>
        public void SetHighlight(bool selected)
        {
            _isSelected = selected;
            View.Layer.BorderWidth = selected ? 5 : 0;
            View.Layer.BorderColor = selected ? NSColor.Blue.CGColor : NSColor.Black.CGColor;
        }
	}
}
