// Stands in for Xamarin.Mac (AppKit): the delegate protocols of windows, text fields and combo
// boxes, as classes with empty virtual methods that the program overrides.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public interface INSWindowDelegate
	{
		bool WindowShouldClose (NSObject sender);
		void WillClose (NSNotification notification);
	}

	/// <summary>
	/// Calling base from an override here returns the shown default or does nothing, whereas
	/// Xamarin.Mac's own delegate model classes throw when an override calls base.
	/// </summary>
	public class NSWindowDelegate : NSObject, INSWindowDelegate
	{
		public NSWindowDelegate () { }
		public NSWindowDelegate (IntPtr handle) : base (handle) { }
		public virtual bool WindowShouldClose (NSObject sender) => true;
		public virtual void WillClose (NSNotification notification) { }
		public virtual void DidMove (NSNotification notification) { }
		public virtual void DidResize (NSNotification notification) { }
		public virtual void WillMiniaturize (NSNotification notification) { }
		public virtual void DidMiniaturize (NSNotification notification) { }
		public virtual void DidDeminiaturize (NSNotification notification) { }
		public virtual void DidBecomeKey (NSNotification notification) { }
		public virtual void DidResignKey (NSNotification notification) { }
		public virtual void DidBecomeMain (NSNotification notification) { }
		public virtual void DidResignMain (NSNotification notification) { }
		public virtual void DidEnterFullScreen (NSNotification notification) { }
		public virtual void DidExitFullScreen (NSNotification notification) { }
		public virtual CGSize WillResize (NSWindow sender, CGSize toFrameSize) => toFrameSize;
		public virtual CGRect WillPositionSheet (NSWindow window, NSWindow sheet, CGRect usingRect) => usingRect;
	}

	public interface INSTextFieldDelegate
	{
		void Changed (NSNotification notification);
		void EditingBegan (NSNotification notification);
		void EditingEnded (NSNotification notification);
	}

	public class NSTextFieldDelegate : NSObject, INSTextFieldDelegate
	{
		public NSTextFieldDelegate () { }
		public NSTextFieldDelegate (IntPtr handle) : base (handle) { }
		public virtual void Changed (NSNotification notification) { }
		public virtual void EditingBegan (NSNotification notification) { }
		public virtual void EditingEnded (NSNotification notification) { }
		public virtual void DidEndEditing (NSNotification notification) => EditingEnded (notification);
		public virtual bool TextShouldBeginEditing (NSControl control, NSText fieldEditor) => true;
		public virtual bool TextShouldEndEditing (NSControl control, NSText fieldEditor) => true;
		public virtual bool DoCommandBySelector (NSControl control, NSTextView textView, Selector commandSelector) => false;
	}

	public class NSComboBoxDelegate : NSTextFieldDelegate
	{
		public NSComboBoxDelegate () { }
		public NSComboBoxDelegate (IntPtr handle) : base (handle) { }
		public virtual void SelectionChanged (NSNotification notification) { }
		public virtual void SelectionIsChanging (NSNotification notification) { }
		public virtual void WillPopUp (NSNotification notification) { }
		public virtual void WillDismiss (NSNotification notification) { }
	}

	public class NSComboBoxDataSource : NSObject
	{
		public NSComboBoxDataSource () { }
		public NSComboBoxDataSource (IntPtr handle) : base (handle) { }
		public virtual nint ItemCount (NSComboBox comboBox) => 0;
		public virtual NSObject ObjectValueForItem (NSComboBox comboBox, nint index) => null;
		public virtual nint IndexOfItem (NSComboBox comboBox, string value) => -1;
		public virtual string CompletedString (NSComboBox comboBox, string uncompletedString) => null;
	}
}
