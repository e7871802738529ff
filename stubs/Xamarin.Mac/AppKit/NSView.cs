// Stands in for Xamarin.Mac (AppKit): responders and views kept in memory. A view keeps its frame,
// subviews, layer, constraints, gesture recognizers and tracking areas; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder () { }
		public NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) { }
		protected NSResponder (NSObjectFlag t) : base (t) { }

		public virtual NSResponder NextResponder { get; set; }
		public virtual bool AcceptsFirstResponder () => false;
		public virtual bool BecomeFirstResponder () => true;
		public virtual bool ResignFirstResponder () => true;
		public virtual NSMenu Menu { get; set; }

		public virtual void MouseDown (NSEvent theEvent) { }
		public virtual void MouseUp (NSEvent theEvent) { }
		public virtual void MouseDragged (NSEvent theEvent) { }
		public virtual void MouseMoved (NSEvent theEvent) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
		public virtual void RightMouseDown (NSEvent theEvent) { }
		public virtual void RightMouseUp (NSEvent theEvent) { }
		public virtual void OtherMouseDown (NSEvent theEvent) { }
		public virtual void ScrollWheel (NSEvent theEvent) { }
		public virtual void KeyDown (NSEvent theEvent) { }
		public virtual void KeyUp (NSEvent theEvent) { }
		public virtual void FlagsChanged (NSEvent theEvent) { }
		public virtual void CursorUpdate (NSEvent theEvent) { }
		public virtual void CancelOperation (NSObject sender) { }
		public virtual bool PerformKeyEquivalent (NSEvent theEvent) => false;
	}

	public partial class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint> ();
		readonly List<NSGestureRecognizer> gestures = new List<NSGestureRecognizer> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		CGRect frame;
		CGRect? bounds;
		bool wantsLayer;
		CALayer layer;

		public NSView () { }
		public NSView (IntPtr handle) : base (handle) { }
		public NSView (NSCoder coder) : base (coder) { }
		protected NSView (NSObjectFlag t) : base (t) { }
		public NSView (CGRect frameRect) { frame = frameRect; }

		public virtual CGRect Frame {
			get => frame;
			set {
				frame = value;
				if (bounds.HasValue)
					bounds = new CGRect (bounds.Value.Location, value.Size);
			}
		}

		public virtual CGRect Bounds {
			get => bounds ?? new CGRect (CGPoint.Empty, frame.Size);
			set => bounds = value;
		}

		public virtual CGRect VisibleRect () => Bounds;

		public virtual void SetFrameSize (CGSize newSize) => Frame = new CGRect (frame.Location, newSize);

		public virtual void SetFrameOrigin (CGPoint newOrigin) => Frame = new CGRect (newOrigin, frame.Size);

		public virtual void SetBoundsSize (CGSize newSize) => Bounds = new CGRect (Bounds.Location, newSize);

		public virtual bool Hidden { get; set; }

		public bool IsHiddenOrHasHiddenAncestor => Hidden || (Superview?.IsHiddenOrHasHiddenAncestor ?? false);

		public virtual nfloat AlphaValue { get; set; } = 1;

		public virtual string Identifier { get; set; }

		public virtual string ToolTip { get; set; }

		/// <summary>
		/// Defaults to 0, while AppKit's NSView reports -1, so ViewWithTag (0) matches any view
		/// whose Tag was never set.
		/// </summary>
		public virtual nint Tag { get; set; }

		public virtual bool IsFlipped => false;

		public virtual bool IsOpaque => false;

		public virtual NSView Superview { get; private set; }

		public virtual NSWindow Window => window ?? Superview?.Window;

		internal NSWindow window;

		public virtual NSView [] Subviews {
			get => subviews.ToArray ();
			set {
				foreach (var v in subviews.ToArray ())
					v.RemoveFromSuperview ();
				foreach (var v in value ?? Array.Empty<NSView> ())
					AddSubview (v);
			}
		}

		/// <summary>
		/// Unlike AppKit, ViewWillMoveToSuperview and ViewWillMoveToWindow are never sent here when
		/// a view is added.
		/// </summary>
		public virtual void AddSubview (NSView aView)
		{
			if (aView == null)
				return;
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
			aView.ViewDidMoveToSuperview ();
			if (Window != null)
				aView.ViewDidMoveToWindow ();
			DidAddSubview (aView);
			if (Window?.IsVisible == true)
				aView.ShowControllers (true);
		}

		/// <summary>The controller whose view this is: AppKit shows it when the view enters a shown
		/// window and hides it when the view leaves.</summary>
		internal NSViewController Controller;

		void ShowControllers (bool shown)
		{
			if (shown)
				Controller?.Appear ();
			else
				Controller?.Disappear ();
			foreach (var v in subviews.ToArray ())
				v.ShowControllers (shown);
		}

		public virtual void AddSubview (NSView aView, NSWindowOrderingMode place, NSView otherView)
		{
			AddSubview (aView);
			subviews.Remove (aView);
			var i = otherView == null ? -1 : subviews.IndexOf (otherView);
			if (i < 0)
				i = place == NSWindowOrderingMode.Below ? 0 : subviews.Count;
			else if (place == NSWindowOrderingMode.Above)
				i++;
			subviews.Insert (i, aView);
		}

		public virtual void DidAddSubview (NSView subview) { }

		public virtual void WillRemoveSubview (NSView subview) { }

		/// <summary>
		/// Unlike AppKit, the removed view gets no ViewWillMoveToSuperview call, and no
		/// ViewDidMoveToWindow call when it leaves a window.
		/// </summary>
		public virtual void RemoveFromSuperview ()
		{
			var s = Superview;
			if (s == null)
				return;
			var shown = Window?.IsVisible == true;
			s.WillRemoveSubview (this);
			s.subviews.Remove (this);
			s.constraints.RemoveAll (c => c.FirstItem == this || c.SecondItem == this);
			Superview = null;
			ViewDidMoveToSuperview ();
			if (shown)
				ShowControllers (false);
		}

		public virtual void ReplaceSubviewWith (NSView oldView, NSView newView)
		{
			var i = subviews.IndexOf (oldView);
			if (i < 0)
				return;
			oldView.RemoveFromSuperview ();
			AddSubview (newView);
			subviews.Remove (newView);
			subviews.Insert (i, newView);
		}

		public virtual bool IsDescendantOf (NSView aView) => this == aView || (Superview?.IsDescendantOf (aView) ?? false);

		public virtual NSView ViewWithTag (nint aTag) => Tag == aTag ? this : subviews.Select (v => v.ViewWithTag (aTag)).FirstOrDefault (v => v != null);

		public virtual void ViewDidMoveToSuperview () { }

		public virtual void ViewDidMoveToWindow () { }

		public virtual void ViewWillMoveToWindow (NSWindow newWindow) { }

		public virtual void ViewWillMoveToSuperview (NSView newSuperview) { }

		#region Layer

		public virtual bool WantsLayer {
			get => wantsLayer;
			set {
				wantsLayer = value;
				if (value && layer == null)
					layer = MakeBackingLayer ();
			}
		}

		public virtual CALayer MakeBackingLayer () => new CALayer { Frame = Bounds };

		public virtual CALayer Layer {
			get => layer;
			set => layer = value;
		}

		public virtual bool WantsUpdateLayer => false;

		public virtual void UpdateLayer () { }

		public virtual NSViewLayerContentsRedrawPolicy LayerContentsRedrawPolicy { get; set; }

		public virtual NSShadow Shadow { get; set; }

		public virtual NSAppearance Appearance { get; set; }

		public virtual NSAppearance EffectiveAppearance => Appearance ?? Superview?.EffectiveAppearance ?? NSAppearance.CurrentAppearance;

		#endregion

		#region Display and layout

		public virtual bool NeedsDisplay { get; set; }

		public virtual bool NeedsLayout { get; set; }

		public virtual bool NeedsUpdateConstraints { get; set; }

		public virtual void SetNeedsDisplayInRect (CGRect invalidRect) => NeedsDisplay = true;

		/// <summary>
		/// Only clears the flag: DrawRect and ViewWillDraw are never called, while AppKit's Display
		/// draws the view at once.
		/// </summary>
		public virtual void Display () => NeedsDisplay = false;

		public virtual void DisplayIfNeeded () => NeedsDisplay = false;

		public virtual void DrawRect (CGRect dirtyRect) { }

		public virtual void ViewWillDraw () { }

		/// <summary>
		/// Only clears NeedsLayout; AppKit's Layout also applies the view's constraints to its
		/// subviews' frames, which no code here does.
		/// </summary>
		public virtual void Layout () => NeedsLayout = false;

		public virtual void LayoutSubtreeIfNeeded ()
		{
			foreach (var v in subviews.ToArray ())
				v.LayoutSubtreeIfNeeded ();
			Layout ();
		}

		public virtual void UpdateConstraints () => NeedsUpdateConstraints = false;

		public virtual void UpdateConstraintsForSubtreeIfNeeded ()
		{
			foreach (var v in subviews.ToArray ())
				v.UpdateConstraintsForSubtreeIfNeeded ();
			UpdateConstraints ();
		}

		public virtual nfloat FrameRotation { get; set; }

		public virtual nfloat BoundsRotation { get; set; }

		public virtual void ResizeSubviewsWithOldSize (CGSize oldSize) { }

		public virtual void ResizeWithOldSuperviewSize (CGSize oldSize) { }

		public virtual bool AutoresizesSubviews { get; set; } = true;

		public virtual NSViewResizingMask AutoresizingMask { get; set; }

		public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

		public virtual CGSize IntrinsicContentSize => new CGSize (-1, -1);

		/// <summary>
		/// Returns the current frame size instead of the size that AppKit derives from the view's
		/// constraints.
		/// </summary>
		public virtual CGSize FittingSize => frame.Size;

		public virtual void InvalidateIntrinsicContentSize () { }

		public virtual NSLayoutConstraint [] Constraints => constraints.ToArray ();

		public virtual void AddConstraint (NSLayoutConstraint constraint)
		{
			if (constraint != null && !constraints.Contains (constraint)) {
				constraints.Add (constraint);
				constraint.Active = true;
			}
		}

		public virtual void AddConstraints (NSLayoutConstraint [] constraints)
		{
			foreach (var c in constraints)
				AddConstraint (c);
		}

		public virtual void RemoveConstraint (NSLayoutConstraint constraint)
		{
			if (constraints.Remove (constraint))
				constraint.Active = false;
		}

		public virtual void RemoveConstraints (NSLayoutConstraint [] constraints)
		{
			foreach (var c in constraints)
				RemoveConstraint (c);
		}

		public NSLayoutXAxisAnchor LeadingAnchor => new NSLayoutXAxisAnchor (this, NSLayoutAttribute.Leading);
		public NSLayoutXAxisAnchor TrailingAnchor => new NSLayoutXAxisAnchor (this, NSLayoutAttribute.Trailing);
		public NSLayoutXAxisAnchor LeftAnchor => new NSLayoutXAxisAnchor (this, NSLayoutAttribute.Left);
		public NSLayoutXAxisAnchor RightAnchor => new NSLayoutXAxisAnchor (this, NSLayoutAttribute.Right);
		public NSLayoutXAxisAnchor CenterXAnchor => new NSLayoutXAxisAnchor (this, NSLayoutAttribute.CenterX);
		public NSLayoutYAxisAnchor TopAnchor => new NSLayoutYAxisAnchor (this, NSLayoutAttribute.Top);
		public NSLayoutYAxisAnchor BottomAnchor => new NSLayoutYAxisAnchor (this, NSLayoutAttribute.Bottom);
		public NSLayoutYAxisAnchor CenterYAnchor => new NSLayoutYAxisAnchor (this, NSLayoutAttribute.CenterY);
		public NSLayoutDimension WidthAnchor => new NSLayoutDimension (this, NSLayoutAttribute.Width);
		public NSLayoutDimension HeightAnchor => new NSLayoutDimension (this, NSLayoutAttribute.Height);

		#endregion

		#region Coordinates

		CGPoint OriginInWindow () => Superview == null ? frame.Location : new CGPoint (Superview.OriginInWindow ().X + frame.X, Superview.OriginInWindow ().Y + frame.Y);

		/// <summary>
		/// Offsets sum only frame origins up the superview chain, ignoring bounds origin, IsFlipped
		/// and rotation, which AppKit's conversions take into account; a null view means window
		/// coordinates, as in AppKit.
		/// </summary>
		public virtual CGPoint ConvertPointFromView (CGPoint aPoint, NSView aView)
		{
			var from = aView?.OriginInWindow () ?? CGPoint.Empty;
			var to = OriginInWindow ();
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public virtual CGPoint ConvertPointToView (CGPoint aPoint, NSView aView)
		{
			var from = OriginInWindow ();
			var to = aView?.OriginInWindow () ?? CGPoint.Empty;
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public virtual CGRect ConvertRectFromView (CGRect aRect, NSView aView) => new CGRect (ConvertPointFromView (aRect.Location, aView), aRect.Size);

		public virtual CGRect ConvertRectToView (CGRect aRect, NSView aView) => new CGRect (ConvertPointToView (aRect.Location, aView), aRect.Size);

		public virtual NSView HitTest (CGPoint aPoint)
		{
			if (Hidden || !frame.Contains (aPoint))
				return null;
			var local = new CGPoint (aPoint.X - frame.X, aPoint.Y - frame.Y);
			for (int i = subviews.Count - 1; i >= 0; i--) {
				var hit = subviews [i].HitTest (local);
				if (hit != null)
					return hit;
			}
			return this;
		}

		public virtual bool IsMouseInRect (CGPoint aPoint, CGRect aRect) => aRect.Contains (aPoint);

		public virtual void ScrollPoint (CGPoint aPoint) { }

		/// <summary>
		/// Scrolls nothing yet returns true; AppKit's returns whether any scrolling happened.
		/// </summary>
		public virtual bool ScrollRectToVisible (CGRect aRect) => true;

		public virtual NSScrollView EnclosingScrollView => Superview as NSScrollView ?? Superview?.EnclosingScrollView;

		#endregion

		#region Events

		public virtual NSGestureRecognizer [] GestureRecognizers {
			get => gestures.ToArray ();
			set {
				gestures.Clear ();
				gestures.AddRange (value ?? Array.Empty<NSGestureRecognizer> ());
			}
		}

		public virtual void AddGestureRecognizer (NSGestureRecognizer gestureRecognizer)
		{
			gestures.Add (gestureRecognizer);
			gestureRecognizer.View = this;
		}

		public virtual void RemoveGestureRecognizer (NSGestureRecognizer gestureRecognizer)
		{
			gestures.Remove (gestureRecognizer);
			if (gestureRecognizer.View == this)
				gestureRecognizer.View = null;
		}

		public virtual NSTrackingArea [] TrackingAreas () => trackingAreas.ToArray ();

		public virtual void AddTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Add (trackingArea);

		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Remove (trackingArea);

		public virtual void UpdateTrackingAreas () { }

		public virtual void AddCursorRect (CGRect aRect, NSCursor cursor) { }

		public virtual void ResetCursorRects () { }

		public virtual void DiscardCursorRects () { }

		public virtual bool AcceptsFirstMouse (NSEvent theEvent) => false;

		public virtual NSFocusRingType FocusRingType { get; set; }

		public virtual void RegisterForDraggedTypes (string [] newTypes) { }

		#endregion

		public virtual NSMenu MenuForEvent (NSEvent theEvent) => Menu;

		public virtual void WillOpenMenu (NSMenu menu, NSEvent theEvent) { }

		public virtual void DidCloseMenu (NSMenu menu, NSEvent theEvent) { }

		#region Printing

		public virtual bool KnowsPageRange (ref NSRange range) => false;
		public virtual CGRect RectForPage (nint pageNumber) => Bounds;
		public virtual void BeginPage (CGRect rect, CGPoint placement) { }
		public virtual void EndPage () { }

		#endregion

		/// <summary>
		/// The view itself rather than AppKit's animating proxy, so changes made through it apply
		/// at once.
		/// </summary>
		public NSView Animator => this;
	}
}
