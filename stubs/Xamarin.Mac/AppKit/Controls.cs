// Stands in for Xamarin.Mac (AppKit): cells and controls. Each keeps what it is given (title,
// string, state, image, selection) and raises its events when the program performs the action.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSCell : NSObject
	{
		NSObject value;

		public NSCell () { }
		public NSCell (IntPtr handle) : base (handle) { }
		public NSCell (NSCoder coder) { }
		protected NSCell (NSObjectFlag t) : base (t) { }
		public NSCell (string aString) { StringValue = aString; }
		public NSCell (NSImage image) { Image = image; }

		public virtual string Title { get => StringValue; set => StringValue = value; }
		public virtual NSObject ObjectValue { get => value; set => this.value = value; }
		public virtual string StringValue { get => value?.ToString () ?? string.Empty; set => this.value = value == null ? null : new NSString (value); }
		public virtual NSAttributedString AttributedStringValue { get => value as NSAttributedString ?? new NSAttributedString (StringValue); set => this.value = value; }
		public virtual NSImage Image { get; set; }
		public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize (NSFont.SystemFontSize);
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Highlighted { get; set; }
		public virtual bool Bordered { get; set; }
		public virtual bool Bezeled { get; set; }
		public virtual bool Editable { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual bool Scrollable { get; set; }
		public virtual bool Wraps { get; set; }
		public virtual bool TruncatesLastVisibleLine { get; set; }
		public virtual bool UsesSingleLineMode { get; set; }
		public virtual nint State { get; set; }
		public virtual nint Tag { get; set; }
		public virtual NSControlSize ControlSize { get; set; }
		public virtual NSFocusRingType FocusRingType { get; set; }
		public virtual NSView ControlView { get; set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual string PlaceholderString { get; set; }
		public virtual NSAttributedString PlaceholderAttributedString { get; set; }
		/// <summary>
		/// Size is a fixed estimate of 7 points per character by 17 points high, unlike AppKit,
		/// which measures the cell's actual content, font and borders.
		/// </summary>
		public virtual CGSize CellSize => new CGSize (StringValue.Length * 7, 17);

		/// <summary>
		/// The rectangle comes back unchanged, unlike AppKit, which insets it for the cell's border
		/// and bezel.
		/// </summary>
		public virtual CGRect DrawingRectForBounds (CGRect theRect) => theRect;
		public virtual CGRect TitleRectForBounds (CGRect theRect) => theRect;
		public virtual CGRect ImageRectForBounds (CGRect theRect) => theRect;
		public virtual CGSize CellSizeForBounds (CGRect bounds) => bounds.Size;
		public virtual void DrawWithFrame (CGRect cellFrame, NSView inView) => DrawInteriorWithFrame (cellFrame, inView);
		/// <summary>
		/// Nothing is drawn here, unlike AppKit, which draws the cell's text or image into the
		/// frame.
		/// </summary>
		public virtual void DrawInteriorWithFrame (CGRect cellFrame, NSView inView) { }
		public virtual void Highlight (bool flag, CGRect withFrame, NSView inView) => Highlighted = flag;
		public virtual void SelectWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) { }
		public virtual void EditWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) { }
		public virtual NSText FieldEditorForView (NSView aControlView) => null;
	}

	public class NSActionCell : NSCell
	{
		public NSActionCell () { }
		public NSActionCell (IntPtr handle) : base (handle) { }
		public NSActionCell (NSCoder coder) : base (coder) { }
		protected NSActionCell (NSObjectFlag t) : base (t) { }
		public NSActionCell (string aString) : base (aString) { }

		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
	}

	public class NSButtonCell : NSActionCell
	{
		public NSButtonCell () { }
		public NSButtonCell (IntPtr handle) : base (handle) { }
		public NSButtonCell (NSCoder coder) : base (coder) { }
		protected NSButtonCell (NSObjectFlag t) : base (t) { }
		public NSButtonCell (string aString) : base (aString) { }

		public virtual NSAttributedString AttributedTitle { get => AttributedStringValue; set => AttributedStringValue = value; }
		public virtual NSBezelStyle BezelStyle { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSImage AlternateImage { get; set; }
		public virtual string AlternateTitle { get; set; }
		public virtual NSCellImagePosition ImagePosition { get; set; }
		public virtual NSImageScale ImageScale { get; set; }
		public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }
		public virtual bool ImageDimsWhenDisabled { get; set; }
		/// <summary>
		/// The type is ignored and the cell's settings stay as they were, unlike AppKit, which
		/// reconfigures the cell for the chosen button type.
		/// </summary>
		public virtual void SetButtonType (NSButtonType aType) { }
		public virtual CGRect DrawTitle (NSAttributedString title, CGRect frame, NSView controlView) => frame;
		public virtual void DrawImage (NSImage image, CGRect frame, NSView controlView) { }
		public virtual void DrawBezelWithFrame (CGRect frame, NSView controlView) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
	}

	public class NSTextFieldCell : NSActionCell
	{
		public NSTextFieldCell () { }
		public NSTextFieldCell (IntPtr handle) : base (handle) { }
		public NSTextFieldCell (NSCoder coder) : base (coder) { }
		protected NSTextFieldCell (NSObjectFlag t) : base (t) { }
		public NSTextFieldCell (string aString) : base (aString) { }

		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
	}

	public class NSSecureTextFieldCell : NSTextFieldCell
	{
		public virtual bool EchosBullets { get; set; } = true;
	}

	public class NSSearchFieldCell : NSTextFieldCell
	{
	}

	public class NSSegmentedCell : NSActionCell
	{
		public NSSegmentedCell () { }
		public NSSegmentedCell (IntPtr handle) : base (handle) { }
		public NSSegmentedCell (NSCoder coder) : base (coder) { }
		protected NSSegmentedCell (NSObjectFlag t) : base (t) { }

		internal NSSegmentedControl Control;
		public virtual nint SegmentCount { get => Control?.SegmentCount ?? 0; set { if (Control != null) Control.SegmentCount = value; } }
		public virtual nint SelectedSegment { get => Control?.SelectedSegment ?? -1; set { if (Control != null) Control.SelectedSegment = value; } }
		public virtual string GetLabel (nint forSegment) => Control?.GetLabel (forSegment);
		public virtual NSImage GetImage (nint forSegment) => Control?.GetImage (forSegment);
		public virtual nfloat GetWidth (nint forSegment) => Control?.GetWidth (forSegment) ?? 0;
		public virtual bool IsSelected (nint forSegment) => Control?.IsSelectedForSegment (forSegment) ?? false;
		public virtual void DrawSegment (nint segment, CGRect frame, NSView controlView) { }
	}

	public class NSPopUpButtonCell : NSButtonCell
	{
		public NSPopUpButtonCell () { }
		public NSPopUpButtonCell (IntPtr handle) : base (handle) { }
		public NSPopUpButtonCell (NSCoder coder) : base (coder) { }
		protected NSPopUpButtonCell (NSObjectFlag t) : base (t) { }
		public NSPopUpButtonCell (string stringValue, bool pullDown) : base (stringValue) { PullsDown = pullDown; }

		public virtual bool PullsDown { get; set; }
		public virtual NSMenu Menu { get; set; } = new NSMenu ();
	}

	public class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (IntPtr handle) : base (handle) { }
		public NSButton (NSCoder coder) : base (coder) { }
		protected NSButton (NSObjectFlag t) : base (t) { }
		public NSButton (CGRect frameRect) : base (frameRect) { }

		internal override NSCell CreateDefaultCell () => new NSButtonCell ();

		public static NSButton CreateButton (string title, Action action) { var b = new NSButton { Title = title }; b.Activated += (s, e) => action (); return b; }
		public static NSButton CreateButton (string title, NSImage image, Action action) { var b = CreateButton (title, action); b.Image = image; return b; }
		public static NSButton CreateCheckbox (string title, Action action) { var b = CreateButton (title, action); b.SetButtonType (NSButtonType.Switch); return b; }

		public virtual string Title { get => Cell.Title; set => Cell.Title = value; }
		public virtual NSAttributedString AttributedTitle { get => Cell.AttributedStringValue; set => Cell.AttributedStringValue = value; }
		public virtual string AlternateTitle { get; set; }
		public virtual NSAttributedString AttributedAlternateTitle { get; set; }
		public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }
		public virtual NSImage AlternateImage { get; set; }
		public virtual NSCellImagePosition ImagePosition { get; set; }
		public virtual NSImageScale ImageScaling { get; set; }
		public virtual bool ImageHugsTitle { get; set; }
		public virtual NSBezelStyle BezelStyle { get; set; }
		public virtual NSColor BezelColor { get; set; }
		public virtual NSColor ContentTintColor { get; set; }
		public virtual bool Bordered { get; set; } = true;
		public virtual bool Transparent { get; set; }
		public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }
		public virtual string KeyEquivalent { get; set; } = string.Empty;
		public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
		public virtual bool AllowsMixedState { get; set; }
		public NSButtonType ButtonType { get; private set; }

		public virtual NSCellStateValue State {
			get => (NSCellStateValue) (long) Cell.State;
			set => Cell.State = (nint) (long) value;
		}

		/// <summary>
		/// The type is only recorded on the button and the cell is left alone, unlike AppKit, which
		/// passes it to the cell and changes its behaviour and look.
		/// </summary>
		public virtual void SetButtonType (NSButtonType aType) => ButtonType = aType;

		public override string StringValue { get => Title; set => Title = value; }

		public virtual void Highlight (bool flag) => Highlighted = flag;

		/// <summary>A click: toggles the state of switch, radio and on/off buttons, then sends the action.</summary>
		public override void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			// A toggling click switches strictly between On and Off, so AllowsMixedState has no
			// effect here, unlike AppKit, which also steps through the mixed state when mixed
			// state is allowed.
			if (ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.PushOnPushOff || ButtonType == NSButtonType.Toggle || ButtonType == NSButtonType.OnOff)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			else if (ButtonType == NSButtonType.Radio)
				State = NSCellStateValue.On;
			base.PerformClick (sender);
		}
	}

	public class NSPopUpButton : NSButton
	{
		public NSPopUpButton () { }
		public NSPopUpButton (IntPtr handle) : base (handle) { }
		public NSPopUpButton (NSCoder coder) : base (coder) { }
		protected NSPopUpButton (NSObjectFlag t) : base (t) { }
		public NSPopUpButton (CGRect frameRect) : base (frameRect) { }
		public NSPopUpButton (CGRect buttonFrame, bool pullsDown) : base (buttonFrame) { PullsDown = pullsDown; }

		public override NSMenu Menu { get; set; } = new NSMenu ();
		public virtual bool PullsDown { get; set; }
		public virtual nint IndexOfSelectedItem { get; private set; } = -1;
		public virtual NSMenuItem SelectedItem => Menu.ItemAt (IndexOfSelectedItem);
		public virtual string TitleOfSelectedItem => SelectedItem?.Title;
		public virtual nint ItemCount => Menu.Count;
		public virtual NSMenuItem [] Items () => Menu.Items;
		public virtual string [] ItemTitles => Menu.Items.Select (i => i.Title).ToArray ();
		public virtual NSMenuItem LastItem => Menu.Items.LastOrDefault ();

		/// <summary>Adds an item; choosing it in the menu selects it and sends the button's action.</summary>
		public virtual void AddItem (string title)
		{
			Menu.AddItem (new NSMenuItem (title, (item, e) => { SelectItem ((NSMenuItem) item); SendAction (Action, Target); }));
			if (IndexOfSelectedItem < 0)
				IndexOfSelectedItem = 0;
		}

		public virtual void AddItems (string [] itemTitles)
		{
			foreach (var t in itemTitles)
				AddItem (t);
		}

		/// <summary>
		/// Unlike items made by AddItem, an item made here gets no handler, so choosing it in the
		/// menu neither selects it nor sends the button's action, and an empty button gets no
		/// selection from it; in AppKit every item behaves the same.
		/// </summary>
		public virtual void InsertItem (string title, nint index) => Menu.InsertItem (new NSMenuItem (title), index);
		public virtual void RemoveItem (string title) => Menu.RemoveItem (Menu.ItemWithTitle (title));
		public virtual void RemoveItem (nint index) => Menu.RemoveItemAt (index);
		public virtual void RemoveAllItems () { Menu.RemoveAllItems (); IndexOfSelectedItem = -1; }
		public virtual NSMenuItem ItemAtIndex (nint index) => Menu.ItemAt (index);
		public virtual NSMenuItem ItemWithTitle (string title) => Menu.ItemWithTitle (title);
		public virtual nint IndexOfItem (string title) => Menu.Items.ToList ().FindIndex (i => i.Title == title);
		public virtual void SelectItem (nint index) => IndexOfSelectedItem = index;
		public virtual void SelectItem (NSMenuItem item) => IndexOfSelectedItem = Menu.IndexOf (item);
		public virtual void SelectItem (string title) => IndexOfSelectedItem = IndexOfItem (title);
		public virtual bool SelectItemWithTag (nint tag) { IndexOfSelectedItem = Menu.IndexOfItem (tag); return IndexOfSelectedItem >= 0; }
		public override string Title { get => TitleOfSelectedItem ?? string.Empty; set => SelectItem (value); }
	}

	public class NSTextField : NSControl
	{
		public NSTextField () { }
		public NSTextField (IntPtr handle) : base (handle) { }
		public NSTextField (NSCoder coder) : base (coder) { }
		protected NSTextField (NSObjectFlag t) : base (t) { }
		public NSTextField (CGRect frameRect) : base (frameRect) { Editable = true; Selectable = true; }

		internal override NSCell CreateDefaultCell () => new NSTextFieldCell ();

		public static NSTextField CreateLabel (string stringValue) => new NSTextField { StringValue = stringValue, Editable = false, Bezeled = false, DrawsBackground = false, Selectable = false };
		/// <summary>
		/// This gives the same single-line label as CreateLabel, unlike AppKit, which returns a
		/// label that wraps its text over several lines.
		/// </summary>
		public static NSTextField CreateWrappingLabel (string stringValue) => CreateLabel (stringValue);
		public static NSTextField CreateTextField (string stringValue) => new NSTextField { StringValue = stringValue, Editable = true, Selectable = true };

		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual bool Bezeled { get; set; }
		public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
		public virtual bool Bordered { get; set; }
		public virtual string PlaceholderString { get; set; }
		public virtual NSAttributedString PlaceholderAttributedString { get; set; }
		public virtual nfloat PreferredMaxLayoutWidth { get; set; }
		public virtual nint MaximumNumberOfLines { get; set; }
		public virtual bool AllowsEditingTextAttributes { get; set; }
		public virtual INSTextFieldDelegate Delegate { get; set; }
		public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSTextFieldDelegate; }

		public event EventHandler Changed;
		public event EventHandler EditingBegan;
		public event EventHandler EditingEnded;

		public virtual void SelectText (NSObject sender) { }

		/// <summary>Typing: the new string, then the delegate's and the Changed notifications.</summary>
		public virtual void TextDidChange (NSNotification notification)
		{
			Delegate?.Changed (notification);
			Changed?.Invoke (this, EventArgs.Empty);
		}

		public virtual void TextDidBeginEditing (NSNotification notification)
		{
			Delegate?.EditingBegan (notification);
			EditingBegan?.Invoke (this, EventArgs.Empty);
		}

		public virtual void TextDidEndEditing (NSNotification notification)
		{
			Delegate?.EditingEnded (notification);
			EditingEnded?.Invoke (this, EventArgs.Empty);
			DidEndEditing (notification);
		}

		public virtual void DidEndEditing (NSNotification notification) { }

		public virtual void DidBeginEditing (NSNotification notification) { }

		public virtual void DidChange (NSNotification notification) { }
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
		public NSSecureTextField (NSCoder coder) : base (coder) { }
		protected NSSecureTextField (NSObjectFlag t) : base (t) { }
		public NSSecureTextField (CGRect frameRect) : base (frameRect) { }
	}

	public class NSSearchField : NSTextField
	{
		public NSSearchField () { }
		public NSSearchField (IntPtr handle) : base (handle) { }
		public NSSearchField (NSCoder coder) : base (coder) { }
		protected NSSearchField (NSObjectFlag t) : base (t) { }
		public NSSearchField (CGRect frameRect) : base (frameRect) { }

		public virtual bool SendsSearchStringImmediately { get; set; }
		public virtual bool SendsWholeSearchString { get; set; }
		public event EventHandler SearchingStarted;
		public event EventHandler SearchingEnded;
		internal void OnSearching (bool started) => (started ? SearchingStarted : SearchingEnded)?.Invoke (this, EventArgs.Empty);
	}

	public class NSComboBox : NSTextField
	{
		readonly List<NSObject> items = new List<NSObject> ();

		public NSComboBox () { }
		public NSComboBox (IntPtr handle) : base (handle) { }
		public NSComboBox (NSCoder coder) : base (coder) { }
		protected NSComboBox (NSObjectFlag t) : base (t) { }
		public NSComboBox (CGRect frameRect) : base (frameRect) { }

		public virtual bool UsesDataSource { get; set; }
		public virtual NSComboBoxDataSource DataSource { get; set; }
		public new virtual NSComboBoxDelegate Delegate { get; set; }
		public virtual bool Completes { get; set; }
		public virtual bool HasVerticalScroller { get; set; }
		public virtual nint VisibleItems { get; set; } = 5;
		public virtual nfloat ItemHeight { get; set; }
		public virtual nint SelectedIndex { get; private set; } = -1;

		public virtual nint Count => UsesDataSource ? DataSource?.ItemCount (this) ?? 0 : items.Count;
		public virtual NSObject [] Values => items.ToArray ();

		public virtual NSObject GetItemObject (nint index) => UsesDataSource ? DataSource?.ObjectValueForItem (this, index) : items [(int) index];
		public virtual NSObject SelectedValue => SelectedIndex < 0 ? null : GetItemObject (SelectedIndex);

		public virtual void Add (NSObject [] items) => this.items.AddRange (items);
		public virtual void Add (NSObject item) => items.Add (item);
		public virtual void Insert (NSObject obj, nint index) => items.Insert ((int) index, obj);
		public virtual void Remove (NSObject obj) => items.Remove (obj);
		public virtual void RemoveAt (nint index) => items.RemoveAt ((int) index);
		public virtual void RemoveAll () { items.Clear (); SelectedIndex = -1; }
		public virtual nint IndexOf (NSObject obj) => items.FindIndex (i => i.Equals (obj));
		public virtual void ReloadData () { }
		public virtual void NoteNumberOfItemsChanged () { }
		public virtual void ScrollItemAtIndexToTop (nint scrollItemIndex) { }
		public virtual void ScrollItemAtIndexToVisible (nint scrollItemIndex) { }

		public event EventHandler SelectionChanged;

		/// <summary>Choosing an entry: the text, the selection, then the delegate and the event.</summary>
		public virtual void SelectItem (nint index)
		{
			SelectedIndex = index;
			if (index >= 0)
				StringValue = GetItemObject (index)?.ToString () ?? string.Empty;
			var n = new NSNotification ("NSComboBoxSelectionDidChangeNotification", this, null);
			Delegate?.SelectionChanged (n);
			SelectionChanged?.Invoke (this, EventArgs.Empty);
		}

		public virtual void DeselectItem (nint index)
		{
			if (SelectedIndex == index)
				SelectedIndex = -1;
		}
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (IntPtr handle) : base (handle) { }
		public NSImageView (NSCoder coder) : base (coder) { }
		protected NSImageView (NSObjectFlag t) : base (t) { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }

		public static NSImageView FromImage (NSImage image) => new NSImageView { Image = image };

		public virtual NSImage Image { get; set; }
		public virtual NSImageScale ImageScaling { get; set; }
		public virtual NSImageAlignment ImageAlignment { get; set; }
		public virtual NSImageFrameStyle ImageFrameStyle { get; set; }
		public virtual bool Animates { get; set; }
		public virtual bool AllowsCutCopyPaste { get; set; }
		public virtual NSColor ContentTintColor { get; set; }
	}

	public class NSSegmentedControl : NSControl
	{
		sealed class Segment
		{
			public string Label;
			public NSImage Image;
			public nfloat Width;
			public bool Selected;
			public bool Enabled = true;
			public string ToolTip;
			public nint Tag;
		}

		readonly List<Segment> segments = new List<Segment> ();

		public NSSegmentedControl () { }
		public NSSegmentedControl (IntPtr handle) : base (handle) { }
		public NSSegmentedControl (NSCoder coder) : base (coder) { }
		protected NSSegmentedControl (NSObjectFlag t) : base (t) { }
		public NSSegmentedControl (CGRect frameRect) : base (frameRect) { }

		internal override NSCell CreateDefaultCell () => new NSSegmentedCell { Control = this };

		public virtual NSSegmentSwitchTracking TrackingMode { get; set; }
		public virtual NSSegmentStyle SegmentStyle { get; set; }
		public virtual NSSegmentDistribution SegmentDistribution { get; set; }

		public virtual nint SegmentCount {
			get => segments.Count;
			set {
				while (segments.Count < value)
					segments.Add (new Segment ());
				while (segments.Count > value)
					segments.RemoveAt (segments.Count - 1);
			}
		}

		Segment At (nint i) => segments [(int) i];

		public virtual nint SelectedSegment {
			get => segments.FindIndex (s => s.Selected);
			set {
				for (int i = 0; i < segments.Count; i++)
					segments [i].Selected = i == value;
			}
		}

		public virtual void SetLabel (string label, nint forSegment) => At (forSegment).Label = label;
		public virtual string GetLabel (nint forSegment) => At (forSegment).Label;
		public virtual void SetImage (NSImage image, nint forSegment) => At (forSegment).Image = image;
		public virtual NSImage GetImage (nint forSegment) => At (forSegment).Image;
		public virtual void SetWidth (nfloat width, nint forSegment) => At (forSegment).Width = width;
		public virtual nfloat GetWidth (nint forSegment) => At (forSegment).Width;
		public virtual void SetEnabled (bool enabled, nint forSegment) => At (forSegment).Enabled = enabled;
		public virtual bool IsEnabled (nint forSegment) => At (forSegment).Enabled;
		public virtual void SetToolTip (string toolTip, nint forSegment) => At (forSegment).ToolTip = toolTip;
		public virtual void SetTag (nint tag, nint forSegment) => At (forSegment).Tag = tag;
		public virtual bool IsSelectedForSegment (nint segment) => At (segment).Selected;
		public virtual void SetSelected (bool selected, nint forSegment)
		{
			if (selected && TrackingMode == NSSegmentSwitchTracking.SelectOne)
				SelectedSegment = forSegment;
			else
				At (forSegment).Selected = selected;
		}
		public virtual bool SelectSegment (nint tag)
		{
			var i = segments.FindIndex (s => s.Tag == tag);
			if (i >= 0)
				SelectedSegment = i;
			return i >= 0;
		}
		public virtual void UnselectAllSegments () => SelectedSegment = -1;
	}

	public enum NSSegmentStyle : long { Automatic = 0, Rounded = 1, TexturedRounded = 2, RoundRect = 3, TexturedSquare = 4, Capsule = 5, SmallSquare = 6, Separated = 8 }

	public enum NSSegmentDistribution : long { Fit = 0, Fill, FillEqually, FillProportionally }

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }
		public NSProgressIndicator (IntPtr handle) : base (handle) { }
		public NSProgressIndicator (NSCoder coder) : base (coder) { }
		protected NSProgressIndicator (NSObjectFlag t) : base (t) { }
		public NSProgressIndicator (CGRect frameRect) : base (frameRect) { }

		public virtual double DoubleValue { get; set; }
		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 100;
		public virtual bool Indeterminate { get; set; } = true;
		public virtual bool IsDisplayedWhenStopped { get; set; } = true;
		public virtual bool UsesThreadedAnimation { get; set; }
		public virtual NSProgressIndicatorStyle Style { get; set; }
		public virtual NSControlSize ControlSize { get; set; }
		public bool Animating { get; private set; }
		public virtual void StartAnimation (NSObject sender) => Animating = true;
		public virtual void StopAnimation (NSObject sender) => Animating = false;
		public virtual void IncrementBy (double delta) => DoubleValue += delta;
	}

	public class NSBox : NSView
	{
		NSView contentView;

		public NSBox () { }
		public NSBox (IntPtr handle) : base (handle) { }
		public NSBox (NSCoder coder) : base (coder) { }
		protected NSBox (NSObjectFlag t) : base (t) { }
		public NSBox (CGRect frameRect) : base (frameRect) { }

		public virtual NSBoxType BoxType { get; set; }
		public virtual NSBorderType BorderType { get; set; }
		public virtual string Title { get; set; } = string.Empty;
		public virtual NSTitlePosition TitlePosition { get; set; }
		public virtual NSFont TitleFont { get; set; }
		public virtual NSColor FillColor { get; set; }
		public virtual NSColor BorderColor { get; set; }
		public virtual nfloat BorderWidth { get; set; }
		public virtual nfloat CornerRadius { get; set; }
		public virtual bool Transparent { get; set; }
		public virtual CGSize ContentViewMargins { get; set; }

		public virtual NSView ContentView {
			get {
				if (contentView == null) {
					contentView = new NSView (Bounds);
					AddSubview (contentView);
				}
				return contentView;
			}
			set {
				contentView?.RemoveFromSuperview ();
				contentView = value;
				if (value != null)
					AddSubview (value);
			}
		}
	}

	public class NSStackView : NSView
	{
		readonly List<NSView> arranged = new List<NSView> ();

		public NSStackView () { }
		public NSStackView (IntPtr handle) : base (handle) { }
		public NSStackView (NSCoder coder) : base (coder) { }
		protected NSStackView (NSObjectFlag t) : base (t) { }
		public NSStackView (CGRect frameRect) : base (frameRect) { }

		public static NSStackView FromViews (NSView [] views)
		{
			var s = new NSStackView ();
			foreach (var v in views)
				s.AddArrangedSubview (v);
			return s;
		}

		public virtual NSUserInterfaceLayoutOrientation Orientation { get; set; }
		public virtual NSStackViewDistribution Distribution { get; set; }
		public virtual NSLayoutAttribute Alignment { get; set; }
		public virtual nfloat Spacing { get; set; } = 8;
		public virtual NSEdgeInsets EdgeInsets { get; set; }
		public virtual bool DetachesHiddenViews { get; set; } = true;
		public virtual NSView [] ArrangedSubviews => arranged.ToArray ();
		public virtual NSView [] Views => arranged.ToArray ();

		public virtual void AddArrangedSubview (NSView view)
		{
			arranged.Remove (view);
			arranged.Add (view);
			AddSubview (view);
		}

		public virtual void InsertArrangedSubview (NSView view, nint index)
		{
			arranged.Remove (view);
			arranged.Insert ((int) index, view);
			AddSubview (view);
		}

		public virtual void RemoveArrangedSubview (NSView view) => arranged.Remove (view);

		public virtual void AddView (NSView view, NSStackViewGravity gravity) => AddArrangedSubview (view);

		public virtual void InsertView (NSView view, nuint index, NSStackViewGravity gravity) => InsertArrangedSubview (view, (nint) index);

		public virtual void RemoveView (NSView view)
		{
			arranged.Remove (view);
			view.RemoveFromSuperview ();
		}

		/// <summary>
		/// The spacing is ignored, unlike AppKit, which keeps it for the gap after the given view.
		/// </summary>
		public virtual void SetCustomSpacing (nfloat spacing, NSView afterView) { }

		/// <summary>
		/// The priority is ignored, unlike AppKit, which keeps it for layout.
		/// </summary>
		public virtual void SetHuggingPriority (float priority, NSLayoutConstraintOrientation orientation) { }

		public override void WillRemoveSubview (NSView subview) => arranged.Remove (subview);
	}

	public class NSText : NSView
	{
		public NSText () { }
		public NSText (IntPtr handle) : base (handle) { }
		public NSText (NSCoder coder) : base (coder) { }
		protected NSText (NSObjectFlag t) : base (t) { }
		public NSText (CGRect frameRect) : base (frameRect) { }

		public virtual string Value { get; set; } = string.Empty;
		public virtual NSFont Font { get; set; }
		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual bool Editable { get; set; } = true;
		public virtual bool Selectable { get; set; } = true;
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual NSRange SelectedRange { get; set; }
		public virtual bool VerticallyResizable { get; set; }
		public virtual bool HorizontallyResizable { get; set; }
		public virtual CGSize MinSize { get; set; }
		public virtual CGSize MaxSize { get; set; }
		public virtual NSObject Delegate { get; set; }
		public virtual void SelectAll (NSObject sender) => SelectedRange = new NSRange (0, Value.Length);
		public virtual void Replace (NSRange range, string aString) => Value = Value.Remove ((int) range.Location, (int) range.Length).Insert ((int) range.Location, aString);
		public virtual void InsertText (NSObject insertString) => Value += insertString?.ToString ();
	}

	public class NSTextView : NSText
	{
		NSMutableAttributedString storage = new NSMutableAttributedString ();

		public NSTextView () { }
		public NSTextView (IntPtr handle) : base (handle) { }
		public NSTextView (NSCoder coder) : base (coder) { }
		protected NSTextView (NSObjectFlag t) : base (t) { }
		public NSTextView (CGRect frameRect) : base (frameRect) { }

		public override string Value {
			get => storage.Value;
			set => storage = new NSMutableAttributedString (value ?? string.Empty);
		}

		public virtual NSMutableAttributedString TextStorage => storage;
		public virtual NSAttributedString AttributedString => storage;
		public virtual NSDictionary LinkTextAttributes { get; set; }
		public virtual NSDictionary TypingAttributes { get; set; }
		public virtual bool AutomaticLinkDetectionEnabled { get; set; }
		public virtual bool RichText { get; set; } = true;
		public virtual CGSize TextContainerInset { get; set; }
		public virtual NSTextContainer TextContainer { get; set; } = new NSTextContainer ();
		public virtual NSLayoutManager LayoutManager { get; set; } = new NSLayoutManager ();
		public virtual bool DisplaysLinkToolTips { get; set; }
		public virtual bool UsesFindBar { get; set; }
		public virtual void InsertText (NSObject insertString, NSRange replacementRange) => storage.ReplaceCharactersInRange (replacementRange, insertString?.ToString () ?? string.Empty);
	}

	public class NSTextContainer : NSObject
	{
		public virtual CGSize ContainerSize { get; set; }
		public virtual bool WidthTracksTextView { get; set; }
		public virtual bool HeightTracksTextView { get; set; }
		public virtual nfloat LineFragmentPadding { get; set; } = 5;
	}

	public class NSLayoutManager : NSObject
	{
		/// <summary>
		/// The result is the container's whole size, whatever the text, unlike AppKit, which
		/// returns only the area that the laid-out text actually uses.
		/// </summary>
		public virtual CGRect GetUsedRect (NSTextContainer container) => new CGRect (CGPoint.Empty, container.ContainerSize);
		/// <summary>
		/// The range is always empty, unlike AppKit, which returns the glyphs laid out in the
		/// container.
		/// </summary>
		public virtual NSRange GetGlyphRange (NSTextContainer container) => new NSRange (0, 0);
		public virtual void EnsureLayoutForTextContainer (NSTextContainer container) { }
	}
}
