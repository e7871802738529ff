// Stands in for Xamarin.Mac (AppKit): scroll, tab, table and collection views. Tables and
// collections ask their data source and delegate as AppKit does when they load or reload, and keep
// the items and views they got; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	/// <summary>
	/// Imitates AppKit views as plain managed objects. Scroll and clip views nest the document view
	/// as a subview. The tab view keeps a list of items and swaps the selected item's view in as
	/// its subview. Table and collection views build their rows or items by asking the data source
	/// and delegate on a reload or when first queried, then answer later queries from what they
	/// kept. Selections are held in their own sets and copied into each row's or item's Selected
	/// flag. The pasteboard and dragging types only hold values in memory.
	/// </summary>
	public class NSClipView : NSView
	{
		public NSClipView () { }
		public NSClipView (IntPtr handle) : base (handle) { }
		public NSClipView (NSCoder coder) : base (coder) { }
		protected NSClipView (NSObjectFlag t) : base (t) { }
		public NSClipView (CGRect frameRect) : base (frameRect) { }

		NSView document;
		public virtual NSView DocumentView { get => document; set { document?.RemoveFromSuperview (); document = value; if (value != null) AddSubview (value); } }
		public virtual CGRect DocumentVisibleRect => Bounds;
		public virtual bool DrawsBackground { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual void ScrollToPoint (CGPoint newOrigin) => Bounds = new CGRect (newOrigin, Bounds.Size);
	}

	public class NSScrollView : NSView
	{
		NSClipView content;

		public NSScrollView () { }
		public NSScrollView (IntPtr handle) : base (handle) { }
		public NSScrollView (NSCoder coder) : base (coder) { }
		protected NSScrollView (NSObjectFlag t) : base (t) { }
		public NSScrollView (CGRect frameRect) : base (frameRect) { }

		public virtual NSClipView ContentView {
			get {
				if (content == null) {
					content = new NSClipView (Bounds);
					AddSubview (content);
				}
				return content;
			}
			set {
				content?.RemoveFromSuperview ();
				content = value;
				if (value != null)
					AddSubview (value);
			}
		}

		public virtual NSView DocumentView { get => ContentView.DocumentView; set => ContentView.DocumentView = value; }
		/// <summary>
		/// The whole frame size here; AppKit's content size leaves out the border and any
		/// scrollers.
		/// </summary>
		public virtual CGSize ContentSize => Frame.Size;
		public virtual CGRect DocumentVisibleRect => ContentView.DocumentVisibleRect;
		public virtual NSBorderType BorderType { get; set; }
		public virtual bool HasVerticalScroller { get; set; }
		public virtual bool HasHorizontalScroller { get; set; }
		public virtual bool AutohidesScrollers { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSScrollElasticity VerticalScrollElasticity { get; set; }
		public virtual NSScrollElasticity HorizontalScrollElasticity { get; set; }
		public virtual NSEdgeInsets ContentInsets { get; set; }
		public virtual bool AutomaticallyAdjustsContentInsets { get; set; }
		/// <summary>
		/// Does nothing in this stub; AppKit updates the scrollers to match the clip view's
		/// position.
		/// </summary>
		public virtual void ReflectScrolledClipView (NSClipView cView) { }
		public virtual void FlashScrollers () { }
	}

	public class NSTabViewItem : NSObject
	{
		public NSTabViewItem () { }
		public NSTabViewItem (IntPtr handle) : base (handle) { }
		public NSTabViewItem (NSCoder coder) { }
		public NSTabViewItem (NSObject identifier) { Identifier = identifier; }

		public static NSTabViewItem GetTabViewItem (NSViewController viewController) => new NSTabViewItem { ViewController = viewController, Label = viewController.Title };

		public virtual NSObject Identifier { get; set; }
		public virtual string Label { get; set; } = string.Empty;
		public virtual string ToolTip { get; set; }
		public virtual NSImage Image { get; set; }
		public virtual NSColor Color { get; set; }
		public virtual NSTabView TabView { get; internal set; }
		public virtual NSViewController ViewController { get; set; }

		NSView view;
		public virtual NSView View { get => view ?? ViewController?.View; set => view = value; }
	}

	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();

		public NSTabView () { }
		public NSTabView (IntPtr handle) : base (handle) { }
		public NSTabView (NSCoder coder) : base (coder) { }
		protected NSTabView (NSObjectFlag t) : base (t) { }
		public NSTabView (CGRect frameRect) : base (frameRect) { }

		public virtual NSTabViewItem [] Items { get => items.ToArray (); set { items.Clear (); foreach (var i in value) Add (i); } }
		public virtual nint Count => items.Count;
		public virtual NSTabViewItem Selected { get; private set; }
		public virtual NSTabViewBorderType BorderType { get; set; }
		public virtual NSTabViewType TabViewType { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual NSFont Font { get; set; }
		public virtual NSObject Delegate { get; set; }
		public virtual CGRect ContentRect => Bounds;

		public event EventHandler<NSTabViewItemEventArgs> DidSelect;
		public event EventHandler<NSTabViewItemEventArgs> WillSelect;

		public virtual void Add (NSTabViewItem tabViewItem)
		{
			items.Add (tabViewItem);
			tabViewItem.TabView = this;
			if (Selected == null)
				Select (tabViewItem);
		}

		public virtual void Insert (NSTabViewItem tabViewItem, nint index)
		{
			items.Insert ((int) index, tabViewItem);
			tabViewItem.TabView = this;
		}

		public virtual void Remove (NSTabViewItem tabViewItem)
		{
			items.Remove (tabViewItem);
			if (Selected == tabViewItem)
				Selected = null;
		}

		public virtual nint IndexOf (NSTabViewItem tabViewItem) => items.IndexOf (tabViewItem);

		public virtual nint IndexOf (NSObject identifier) => items.FindIndex (i => Equals (i.Identifier, identifier));

		public virtual void SelectAt (nint index) => Select (items [(int) index]);

		public virtual void Select (NSTabViewItem tabViewItem)
		{
			if (tabViewItem == Selected)
				return;
			WillSelect?.Invoke (this, new NSTabViewItemEventArgs (tabViewItem));
			if (Selected?.View != null)
				Selected.View.RemoveFromSuperview ();
			Selected = tabViewItem;
			if (tabViewItem?.View != null)
				AddSubview (tabViewItem.View);
			DidSelect?.Invoke (this, new NSTabViewItemEventArgs (tabViewItem));
		}

		public virtual void Select (NSObject identifier) => SelectAt (IndexOf (identifier));

		public virtual void SelectFirst (NSObject sender) => SelectAt (0);

		public virtual void SelectNext (NSObject sender) => SelectAt (Math.Min (items.IndexOf (Selected) + 1, items.Count - 1));

		public virtual void SelectPrevious (NSObject sender) => SelectAt (Math.Max (items.IndexOf (Selected) - 1, 0));
	}

	public class NSTabViewItemEventArgs : EventArgs
	{
		public NSTabViewItemEventArgs (NSTabViewItem item) { Item = item; }
		public NSTabViewItem Item { get; }
	}

	public class NSTabViewController : NSViewController
	{
		public NSTabViewController () { }
		public NSTabViewController (IntPtr handle) : base (handle) { }
		public NSTabViewController (NSCoder coder) : base (coder) { }

		public virtual NSTabView TabView { get; set; } = new NSTabView ();
		public virtual NSTabViewItem [] TabViewItems { get => TabView.Items; set => TabView.Items = value; }
		public virtual nint SelectedTabViewItemIndex { get => TabView.IndexOf (TabView.Selected); set => TabView.SelectAt (value); }
		public virtual void AddTabViewItem (NSTabViewItem tabViewItem) => TabView.Add (tabViewItem);
	}

	public class NSSplitViewController : NSViewController
	{
		public NSSplitViewController () { }
		public NSSplitViewController (IntPtr handle) : base (handle) { }
		public NSSplitViewController (NSCoder coder) : base (coder) { }
	}

	#region Table view

	public class NSTableColumn : NSObject
	{
		public NSTableColumn () { }
		public NSTableColumn (IntPtr handle) : base (handle) { }
		public NSTableColumn (NSCoder coder) { }
		public NSTableColumn (string identifier) { Identifier = identifier; }

		public virtual string Identifier { get; set; }
		public virtual string Title { get; set; } = string.Empty;
		public virtual nfloat Width { get; set; } = 100;
		public virtual nfloat MinWidth { get; set; }
		public virtual nfloat MaxWidth { get; set; } = 1000;
		public virtual bool Editable { get; set; }
		public virtual bool Hidden { get; set; }
		public virtual NSTableView TableView { get; internal set; }
	}

	public class NSTableRowView : NSView
	{
		public NSTableRowView () { }
		public NSTableRowView (IntPtr handle) : base (handle) { }
		public NSTableRowView (NSCoder coder) : base (coder) { }
		protected NSTableRowView (NSObjectFlag t) : base (t) { }
		public NSTableRowView (CGRect frameRect) : base (frameRect) { }

		public virtual bool Selected { get; set; }
		public virtual bool Emphasized { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
		public virtual void DrawSelection (CGRect dirtyRect) { }
		public virtual void DrawBackground (CGRect dirtyRect) { }
		public virtual NSView ViewAtColumn (nint column) => column < Subviews.Length ? Subviews [(int) column] : null;
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView () { }
		public NSTableCellView (IntPtr handle) : base (handle) { }
		public NSTableCellView (NSCoder coder) : base (coder) { }
		protected NSTableCellView (NSObjectFlag t) : base (t) { }
		public NSTableCellView (CGRect frameRect) : base (frameRect) { }

		public virtual NSTextField TextField { get; set; }
		public virtual NSImageView ImageView { get; set; }
		public virtual NSObject ObjectValue { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public NSTableViewDataSource () { }
		public NSTableViewDataSource (IntPtr handle) : base (handle) { }
		public virtual nint GetRowCount (NSTableView tableView) => 0;
		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual void SetObjectValue (NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row) { }
	}

	public class NSTableViewDelegate : NSObject
	{
		public NSTableViewDelegate () { }
		public NSTableViewDelegate (IntPtr handle) : base (handle) { }
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual NSTableRowView CoreGetRowView (NSTableView tableView, nint row) => null;
		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) => true;
		public virtual bool SelectionShouldChange (NSTableView tableView) => true;
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual void SelectionIsChanging (NSNotification notification) { }
		public virtual nfloat GetRowHeight (NSTableView tableView, nint row) => tableView.RowHeight;
		public virtual void DidAddRowView (NSTableView tableView, NSTableRowView rowView, nint row) { }
		public virtual void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row) { }
	}

	public class NSTableViewSource : NSTableViewDelegate
	{
		public virtual nint GetRowCount (NSTableView tableView) => 0;
		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSTableView : NSControl
	{
		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		readonly List<NSTableRowView> rows = new List<NSTableRowView> ();
		readonly SortedSet<nuint> selected = new SortedSet<nuint> ();
		readonly Dictionary<string, Type> registered = new Dictionary<string, Type> ();
		bool loaded;

		public NSTableView () { }
		public NSTableView (IntPtr handle) : base (handle) { }
		public NSTableView (NSCoder coder) : base (coder) { }
		protected NSTableView (NSObjectFlag t) : base (t) { }
		public NSTableView (CGRect frameRect) : base (frameRect) { }

		public virtual NSTableViewDataSource DataSource { get; set; }
		public virtual NSTableViewDelegate Delegate { get; set; }
		public virtual NSTableViewSource Source { get => Delegate as NSTableViewSource; set => Delegate = value; }
		public virtual nfloat RowHeight { get; set; } = 17;
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
		public virtual bool AllowsColumnReordering { get; set; } = true;
		public virtual bool AllowsColumnResizing { get; set; } = true;
		public virtual bool AllowsMultipleSelection { get; set; }
		public virtual bool AllowsEmptySelection { get; set; } = true;
		public virtual bool UsesAlternatingRowBackgroundColors { get; set; }
		public virtual NSTableViewGridStyle GridStyleMask { get; set; }
		public virtual NSColor GridColor { get; set; }
		public virtual CGSize IntercellSpacing { get; set; }
		public virtual NSView HeaderView { get; set; }
		public virtual NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }
		public virtual bool UsesAutomaticRowHeights { get; set; }
		public virtual NSTableColumn [] TableColumns () => columns.ToArray ();
		public virtual nint ColumnCount => columns.Count;

		public virtual void AddColumn (NSTableColumn tableColumn)
		{
			columns.Add (tableColumn);
			tableColumn.TableView = this;
		}

		public virtual void RemoveColumn (NSTableColumn tableColumn) => columns.Remove (tableColumn);

		public virtual NSTableColumn FindTableColumn (NSString identifier) => columns.FirstOrDefault (c => c.Identifier == identifier);

		public virtual nint RowCount {
			get {
				EnsureLoaded ();
				return rows.Count;
			}
		}

		void EnsureLoaded ()
		{
			if (!loaded)
				ReloadData ();
		}

		/// <summary>Asks the data source for the row count and the delegate for each row's views.</summary>
		public virtual void ReloadData ()
		{
			loaded = true;
			rows.Clear ();
			var count = DataSource?.GetRowCount (this) ?? Source?.GetRowCount (this) ?? 0;
			// AppKit adds no column by itself; here a table with none gets one named Column, so
			// the delegate is still asked for a view in each row.
			if (columns.Count == 0)
				AddColumn (new NSTableColumn ("Column"));
			// Views are made for every row at once, not only for the visible ones as in AppKit, so
			// the delegate's GetViewForItem runs for all count rows on each reload.
			for (nint r = 0; r < count; r++) {
				var rowView = Delegate?.CoreGetRowView (this, r) ?? new NSTableRowView ();
				foreach (var c in columns) {
					var v = Delegate?.GetViewForItem (this, c, r);
					if (v != null)
						rowView.AddSubview (v);
				}
				rows.Add (rowView);
				Delegate?.DidAddRowView (this, rowView, r);
			}
			selected.RemoveWhere (i => i >= (nuint) rows.Count);
		}

		/// <summary>
		/// Reloads the whole table, where AppKit reloads only the named cells.
		/// </summary>
		public virtual void ReloadData (NSIndexSet rowIndexes, NSIndexSet columnIndexes) => ReloadData ();

		public virtual void NoteNumberOfRowsChanged () => ReloadData ();

		/// <summary>
		/// makeIfNecessary is ignored and any loaded row's view comes back; AppKit with false gives
		/// null for rows it is not displaying.
		/// </summary>
		public virtual NSTableRowView GetRowView (nint row, bool makeIfNecessary)
		{
			EnsureLoaded ();
			return row >= 0 && row < rows.Count ? rows [(int) row] : null;
		}

		public virtual NSView GetView (nint column, nint row, bool makeIfNecessary) => GetRowView (row, makeIfNecessary)?.ViewAtColumn (column);

		/// <summary>
		/// Does nothing here, so MakeView finds no view for this identifier; AppKit would load the
		/// view from the registered nib.
		/// </summary>
		public virtual void RegisterNib (NSNib nib, string identifier) { }

		public virtual void RegisterClassForView (Type type, string identifier) => registered [identifier] = type;

		/// <summary>A view for the identifier from a registered class; null when there is none, so
		/// the caller makes its own.</summary>
		public virtual NSView MakeView (string identifier, NSObject owner)
		{
			// Each call makes a new view; AppKit first reuses a view with this identifier that has
			// gone off screen.
			if (identifier != null && registered.TryGetValue (identifier, out var type)) {
				var v = (NSView) NibLoader.Create (type);
				v.Identifier = identifier;
				return v;
			}
			return null;
		}

		public virtual nint SelectedRow => selected.Count == 0 ? -1 : (nint) selected.Min;

		public virtual nint SelectedRowCount => selected.Count;

		public virtual NSIndexSet SelectedRows => NSIndexSet.FromArray (selected.Select (i => (int) i).ToArray ());

		public virtual bool IsRowSelected (nint row) => selected.Contains ((nuint) row);

		public virtual void SelectRow (nint row, bool byExtendingSelection) => SelectRows (new NSIndexSet (row), byExtendingSelection);

		/// <summary>Selects the rows and posts SelectionDidChange, as AppKit does.</summary>
		public virtual void SelectRows (NSIndexSet indexes, bool byExtendingSelection)
		{
			if (!byExtendingSelection)
				selected.Clear ();
			foreach (var i in indexes)
				selected.Add (i);
			for (int r = 0; r < rows.Count; r++)
				rows [r].Selected = selected.Contains ((nuint) r);
			Delegate?.SelectionDidChange (new NSNotification ("NSTableViewSelectionDidChangeNotification", this, null));
		}

		public virtual void DeselectRow (nint row)
		{
			if (selected.Remove ((nuint) row))
				Delegate?.SelectionDidChange (new NSNotification ("NSTableViewSelectionDidChangeNotification", this, null));
		}

		public virtual void DeselectAll (NSObject sender)
		{
			if (selected.Count == 0)
				return;
			selected.Clear ();
			Delegate?.SelectionDidChange (new NSNotification ("NSTableViewSelectionDidChangeNotification", this, null));
		}

		/// <summary>A click on a row: asks the delegate, then selects it.</summary>
		public void ClickRow (nint row)
		{
			// ClickRow is not an AppKit member. A refusal from either delegate method leaves the
			// selection as it was and sends no action.
			if (Delegate != null && (!Delegate.SelectionShouldChange (this) || !Delegate.ShouldSelectRow (this, row)))
				return;
			SelectRow (row, false);
			SendAction (Action, Target);
		}

		public virtual void ScrollRowToVisible (nint row) { }
		public virtual nint RowForView (NSView view) => rows.FindIndex (r => view != null && view.IsDescendantOf (r));
		/// <summary>
		/// Gives 0 for any view, where AppKit gives the view's column or -1.
		/// </summary>
		public virtual nint ColumnForView (NSView view) => 0;
		/// <summary>
		/// Inserting or removing rows reloads the whole table here; AppKit changes just those rows
		/// and keeps the views of the others.
		/// </summary>
		public virtual void InsertRows (NSIndexSet indexes, NSTableViewAnimation animationOptions) => ReloadData ();
		public virtual void RemoveRows (NSIndexSet indexes, NSTableViewAnimation animationOptions) => ReloadData ();
		public virtual void BeginUpdates () { }
		public virtual void EndUpdates () { }
		public virtual void SizeLastColumnToFit () { }
		/// <summary>
		/// Ignores IntercellSpacing and the delegate's GetRowHeight, which AppKit takes into
		/// account. With RowHeight 17, row 3 starts at y 51.
		/// </summary>
		public virtual CGRect RectForRow (nint row) => new CGRect (0, row * RowHeight, Frame.Width, RowHeight);
	}

	[Flags]
	public enum NSTableViewGridStyle : ulong { None = 0, SolidVerticalLine = 1, SolidHorizontalLine = 2, DashedHorizontalGridLine = 8 }

	[Flags]
	public enum NSTableViewAnimation : ulong { None = 0, Fade = 1, Gap = 2, SlideUp = 16, SlideDown = 32, SlideLeft = 48, SlideRight = 64 }

	public class NSNib : NSObject
	{
		readonly string name;
		public NSNib (string nibName, NSBundle bundle) { name = nibName; }
		/// <summary>
		/// The bundle given to the constructor is not used; the nib is always looked up in the main
		/// bundle.
		/// </summary>
		public bool InstantiateNibWithOwner (NSObject owner, out NSArray topLevelObjects) => NSBundle.MainBundle.LoadNibNamed (name, owner, out topLevelObjects);
	}

	#endregion

	#region Collection view

	public static class NSCollectionElementKind
	{
		public static readonly NSString SectionHeader = new NSString ("UICollectionElementKindSectionHeader");
		public static readonly NSString SectionFooter = new NSString ("UICollectionElementKindSectionFooter");
		public static readonly NSString InterItemGapIndicator = new NSString ("UICollectionElementKindInterItemGapIndicator");
	}

	public enum NSCollectionViewItemHighlightState : long { None = 0, ForSelection, ForDeselection, AsDropTarget }

	public class NSCollectionViewItem : NSViewController
	{
		public NSCollectionViewItem () { }
		public NSCollectionViewItem (IntPtr handle) : base (handle) { }
		public NSCollectionViewItem (NSCoder coder) : base (coder) { }
		protected NSCollectionViewItem (NSObjectFlag t) : base (t) { }
		public NSCollectionViewItem (string nibNameOrNull, NSBundle nibBundleOrNull) : base (nibNameOrNull, nibBundleOrNull) { }

		public virtual NSCollectionView CollectionView { get; internal set; }
		public virtual bool Selected { get; set; }
		public virtual NSCollectionViewItemHighlightState HighlightState { get; set; }
		public virtual NSImageView ImageView { get; set; }
		public virtual NSTextField TextField { get; set; }
		public virtual NSDraggingImageComponent [] DraggingImageComponents => Array.Empty<NSDraggingImageComponent> ();
		public virtual void PrepareForReuse () { }
	}

	public class NSDraggingImageComponent : NSObject
	{
	}

	public class NSCollectionViewLayout : NSObject
	{
		public NSCollectionViewLayout () { }
		public NSCollectionViewLayout (IntPtr handle) : base (handle) { }
		public virtual NSCollectionView CollectionView { get; internal set; }
		public virtual void InvalidateLayout () { }
		/// <summary>
		/// The flow layout inherits this empty size; AppKit's flow layout computes a size from its
		/// items.
		/// </summary>
		public virtual CGSize CollectionViewContentSize => CGSize.Empty;
	}

	public class NSCollectionViewFlowLayout : NSCollectionViewLayout
	{
		public NSCollectionViewFlowLayout () { }
		public NSCollectionViewFlowLayout (IntPtr handle) : base (handle) { }

		public virtual CGSize ItemSize { get; set; } = new CGSize (50, 50);
		public virtual CGSize EstimatedItemSize { get; set; }
		public virtual NSEdgeInsets SectionInset { get; set; }
		public virtual nfloat MinimumInteritemSpacing { get; set; } = 10;
		public virtual nfloat MinimumLineSpacing { get; set; } = 10;
		public virtual CGSize HeaderReferenceSize { get; set; }
		public virtual CGSize FooterReferenceSize { get; set; }
		public virtual NSCollectionViewScrollDirection ScrollDirection { get; set; }
		public virtual bool SectionHeadersPinToVisibleBounds { get; set; }
	}

	public class NSCollectionViewGridLayout : NSCollectionViewLayout
	{
		public virtual CGSize MinimumItemSize { get; set; }
		public virtual CGSize MaximumItemSize { get; set; }
		public virtual nuint MaximumNumberOfColumns { get; set; }
		public virtual nuint MaximumNumberOfRows { get; set; }
	}

	public enum NSCollectionViewScrollDirection : long { Vertical, Horizontal }

	public interface INSPasteboardWriting
	{
	}

	public class NSPasteboardItem : NSObject, INSPasteboardWriting
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string> ();
		public virtual bool SetStringForType (string value, string type) { values [type] = value; return true; }
		public virtual bool SetDataForType (NSData data, string type) { values [type] = Convert.ToBase64String (data.ToArray ()); return true; }
		public virtual string GetStringForType (string type) => values.TryGetValue (type, out var v) ? v : null;
		public virtual NSData GetDataForType (string type) => values.TryGetValue (type, out var v) ? NSData.FromArray (Convert.FromBase64String (v)) : null;
		public virtual string [] Types => values.Keys.ToArray ();
	}

	public class NSPasteboard : NSObject
	{
		public static readonly NSString NSStringType = new NSString ("public.utf8-plain-text");
		public static readonly NSString NSPasteboardTypeString = NSStringType;
		public static readonly NSString NSUrlType = new NSString ("public.url");
		public static readonly NSString NSPasteboardTypeUrl = NSUrlType;

		readonly List<NSPasteboardItem> items = new List<NSPasteboardItem> ();

		/// <summary>
		/// One in-memory pasteboard within the process, not the system pasteboard that AppKit
		/// shares with other applications.
		/// </summary>
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();

		public virtual NSPasteboardItem [] PasteboardItems => items.ToArray ();
		/// <summary>
		/// Returns the emptied item count, 0; AppKit returns the pasteboard's change count.
		/// </summary>
		public virtual nint ClearContents () { items.Clear (); return items.Count; }
		public virtual bool WriteObjects (INSPasteboardWriting [] objects) { items.AddRange (objects.OfType<NSPasteboardItem> ()); return true; }
		/// <summary>
		/// Adds a new item on each call; AppKit writes the string into the pasteboard's existing
		/// contents.
		/// </summary>
		public virtual bool SetStringForType (string str, string dataType)
		{
			var item = new NSPasteboardItem ();
			item.SetStringForType (str, dataType);
			items.Add (item);
			return true;
		}
		public virtual string GetStringForType (string dataType) => items.Select (i => i.GetStringForType (dataType)).FirstOrDefault (s => s != null);
		/// <summary>
		/// Does nothing here; in AppKit, declaring types clears the pasteboard.
		/// </summary>
		public virtual void DeclareTypes (string [] newTypes, NSObject newOwner) { }
	}

	public interface INSDraggingInfo
	{
		NSPasteboard DraggingPasteboard { get; }
		CGPoint DraggingLocation { get; }
		NSObject DraggingSource { get; }
		NSDragOperation DraggingSourceOperationMask { get; }
	}

	/// <summary>What a drop brings: the pasteboard with the dragged items and where they came from.</summary>
	public class NSDraggingInfo : NSObject, INSDraggingInfo
	{
		/// <summary>
		/// AppKit has only the protocol; this class lets a drop be built by hand and passed to
		/// ValidateDropOperation or AcceptDrop.
		/// </summary>
		public NSDraggingInfo () { }
		public NSDraggingInfo (NSPasteboard pasteboard, NSObject source) { DraggingPasteboard = pasteboard; DraggingSource = source; }
		public virtual NSPasteboard DraggingPasteboard { get; set; } = new NSPasteboard ();
		public virtual CGPoint DraggingLocation { get; set; }
		public virtual NSObject DraggingSource { get; set; }
		public virtual NSDragOperation DraggingSourceOperationMask { get; set; } = NSDragOperation.All;
		public virtual NSWindow DraggingDestinationWindow { get; set; }
	}

	public class NSDraggingSession : NSObject
	{
		public virtual NSPasteboard DraggingPasteboard { get; set; } = new NSPasteboard ();
		public virtual bool AnimatesToStartingPositionsOnCancelOrFail { get; set; }
	}

	public class NSCollectionViewDataSource : NSObject
	{
		public NSCollectionViewDataSource () { }
		public NSCollectionViewDataSource (IntPtr handle) : base (handle) { }
		public virtual nint GetNumberOfSections (NSCollectionView collectionView) => 1;
		public virtual nint GetNumberofItems (NSCollectionView collectionView, nint section) => 0;
		public virtual NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath) => null;
		public virtual NSView GetView (NSCollectionView collectionView, NSString kind, NSIndexPath indexPath) => null;
	}

	public class NSCollectionViewDelegate : NSObject
	{
		public NSCollectionViewDelegate () { }
		public NSCollectionViewDelegate (IntPtr handle) : base (handle) { }
		public virtual NSSet ShouldSelectItems (NSCollectionView collectionView, NSSet indexPaths) => indexPaths;
		public virtual NSSet ShouldDeselectItems (NSCollectionView collectionView, NSSet indexPaths) => indexPaths;
		public virtual void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths) { }
		public virtual void ItemsDeselected (NSCollectionView collectionView, NSSet indexPaths) { }
		public virtual bool CanDragItems (NSCollectionView collectionView, NSSet indexPaths, NSEvent theEvent) => false;
		public virtual INSPasteboardWriting PasteboardWriterForItem (NSCollectionView collectionView, nuint index) => null;
		public virtual INSPasteboardWriting GetPasteboardWriter (NSCollectionView collectionView, NSIndexPath indexPath) => PasteboardWriterForItem (collectionView, (nuint) indexPath.Item);
		public virtual void DraggingSessionWillBegin (NSCollectionView collectionView, NSDraggingSession session, CGPoint screenPoint, NSSet indexPaths) { }
		public virtual void DraggingSessionEnded (NSCollectionView collectionView, NSDraggingSession session, CGPoint screenPoint, NSDragOperation dragOperation) { }
		public virtual NSDragOperation ValidateDropOperation (NSCollectionView collectionView, NSDraggingInfo draggingInfo, ref NSIndexPath proposedDropIndexPath, ref NSCollectionViewDropOperation proposedDropOperation) => NSDragOperation.None;
		public virtual bool AcceptDrop (NSCollectionView collectionView, NSDraggingInfo draggingInfo, NSIndexPath indexPath, NSCollectionViewDropOperation dropOperation) => false;
		public virtual void WillDisplayItem (NSCollectionView collectionView, NSCollectionViewItem item, NSIndexPath indexPath) { }
		public virtual void DisplayingItemEnded (NSCollectionView collectionView, NSCollectionViewItem item, NSIndexPath indexPath) { }
	}

	public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
	{
		public NSCollectionViewDelegateFlowLayout () { }
		public NSCollectionViewDelegateFlowLayout (IntPtr handle) : base (handle) { }
		public virtual CGSize SizeForItem (NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) => (collectionViewLayout as NSCollectionViewFlowLayout)?.ItemSize ?? CGSize.Empty;
		public virtual CGSize ReferenceSizeForHeader (NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => (collectionViewLayout as NSCollectionViewFlowLayout)?.HeaderReferenceSize ?? CGSize.Empty;
		public virtual CGSize ReferenceSizeForFooter (NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => CGSize.Empty;
		public virtual NSEdgeInsets InsetForSection (NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => (collectionViewLayout as NSCollectionViewFlowLayout)?.SectionInset ?? default;
	}

	public class NSCollectionView : NSView
	{
		readonly Dictionary<NSIndexPath, NSCollectionViewItem> items = new Dictionary<NSIndexPath, NSCollectionViewItem> ();
		readonly Dictionary<NSIndexPath, NSView> headers = new Dictionary<NSIndexPath, NSView> ();
		readonly Dictionary<string, Type> itemClasses = new Dictionary<string, Type> ();
		readonly Dictionary<string, Type> viewClasses = new Dictionary<string, Type> ();
		NSMutableSet<NSIndexPath> selection = new NSMutableSet<NSIndexPath> ();
		NSCollectionViewLayout layout;
		bool loaded;

		public NSCollectionView () { }
		public NSCollectionView (IntPtr handle) : base (handle) { }
		public NSCollectionView (NSCoder coder) : base (coder) { }
		protected NSCollectionView (NSObjectFlag t) : base (t) { }
		public NSCollectionView (CGRect frameRect) : base (frameRect) { }

		public virtual NSCollectionViewDataSource DataSource { get; set; }
		public virtual NSCollectionViewDelegate Delegate { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual bool AllowsMultipleSelection { get; set; }
		public virtual bool AllowsEmptySelection { get; set; } = true;
		public virtual NSColor [] BackgroundColors { get; set; }
		public virtual NSView BackgroundView { get; set; }
		public virtual NSCollectionViewItem ItemPrototype { get; set; }

		public virtual NSCollectionViewLayout CollectionViewLayout {
			get => layout;
			set {
				layout = value;
				if (value != null)
					value.CollectionView = this;
			}
		}

		public virtual NSSet SelectionIndexPaths {
			get => new NSSet<NSIndexPath> (selection.ToArray ());
			set {
				selection = new NSMutableSet<NSIndexPath> (value?.ToArray<NSIndexPath> () ?? Array.Empty<NSIndexPath> ());
				foreach (var kv in items)
					kv.Value.Selected = selection.Contains (kv.Key);
			}
		}

		public virtual NSIndexSet SelectionIndexes => NSIndexSet.FromArray (selection.ToArray ().Select (p => (int) p.Item).ToArray ());

		public virtual void RegisterClassForItem (Type itemClass, string identifier) => itemClasses [identifier] = itemClass;

		public virtual void RegisterClassForSupplementaryView (Type viewClass, NSString kind, string identifier) => viewClasses [identifier] = viewClass;

		/// <summary>
		/// Does nothing; MakeItem and MakeSupplementaryView find only a nib whose file is named
		/// like the identifier.
		/// </summary>
		public virtual void RegisterNib (NSNib nib, string identifier) { }

		void EnsureLoaded ()
		{
			if (!loaded)
				ReloadData ();
		}

		/// <summary>Asks the data source for every section, item and header, as a full layout does.</summary>
		public virtual void ReloadData ()
		{
			loaded = true;
			var old = items.Values.ToList ();
			items.Clear ();
			headers.Clear ();
			if (DataSource == null)
				return;
			// Headers depend only on the flow layout's HeaderReferenceSize, and a 0 by 0 size asks
			// for none. AppKit also consults the delegate's ReferenceSizeForHeader, which nothing
			// here calls.
			var wantsHeaders = (layout as NSCollectionViewFlowLayout)?.HeaderReferenceSize is CGSize h && (h.Width > 0 || h.Height > 0);
			var sections = DataSource.GetNumberOfSections (this);
			for (nint s = 0; s < sections; s++) {
				if (wantsHeaders) {
					var headerPath = NSIndexPath.FromItemSection (0, s);
					var header = DataSource.GetView (this, NSCollectionElementKind.SectionHeader, headerPath);
					if (header != null)
						headers [headerPath] = header;
				}
				// Every item is made on each reload, not only the visible ones, so WillDisplayItem
				// is sent for all of them.
				var count = DataSource.GetNumberofItems (this, s);
				for (nint i = 0; i < count; i++)
					LoadItem (NSIndexPath.FromItemSection (i, s));
			}
			foreach (var gone in old.Where (o => !items.ContainsValue (o)))
				gone.View.RemoveFromSuperview ();
		}

		void LoadItem (NSIndexPath path)
		{
			var item = DataSource.GetItem (this, path);
			if (item == null)
				return;
			item.CollectionView = this;
			item.Selected = selection.Contains (path);
			items [path] = item;
			if (item.View.Superview != this)
				AddSubview (item.View);
			Delegate?.WillDisplayItem (this, item, path);
		}

		public virtual void ReloadItems (NSSet<NSIndexPath> indexPaths)
		{
			EnsureLoaded ();
			foreach (var p in indexPaths)
				if (DataSource != null)
					LoadItem (p);
		}

		/// <summary>
		/// These reload every section; AppKit updates only the named items or sections.
		/// </summary>
		public virtual void ReloadSections (NSIndexSet sections) => ReloadData ();

		public virtual void InsertItems (NSSet<NSIndexPath> indexPaths) => ReloadData ();

		public virtual void DeleteItems (NSSet<NSIndexPath> indexPaths) => ReloadData ();

		public virtual void MoveItem (NSIndexPath indexPath, NSIndexPath newIndexPath) => ReloadData ();

		public virtual void PerformBatchUpdates (Action updates, Action<bool> completionHandler)
		{
			updates?.Invoke ();
			// The completion runs at once with true; AppKit runs it when the animations end.
			completionHandler?.Invoke (true);
		}

		public virtual nint GetNumberOfSections ()
		{
			EnsureLoaded ();
			return DataSource?.GetNumberOfSections (this) ?? 0;
		}

		public virtual nint GetNumberOfItems (nint section)
		{
			EnsureLoaded ();
			return DataSource?.GetNumberofItems (this, section) ?? 0;
		}

		public virtual NSCollectionViewItem GetItem (NSIndexPath indexPath)
		{
			EnsureLoaded ();
			return indexPath != null && items.TryGetValue (indexPath, out var item) ? item : null;
		}

		public virtual NSCollectionViewItem GetItem (nint index) => GetItem (NSIndexPath.FromItemSection (index, 0));

		public virtual NSIndexPath GetIndexPath (NSCollectionViewItem item)
		{
			EnsureLoaded ();
			return items.FirstOrDefault (kv => kv.Value == item).Key;
		}

		public virtual NSCollectionViewItem [] VisibleItems ()
		{
			EnsureLoaded ();
			return items.Values.ToArray ();
		}

		public virtual NSSet<NSIndexPath> GetIndexPathsForVisibleItems ()
		{
			EnsureLoaded ();
			return new NSSet<NSIndexPath> (items.Keys.ToArray ());
		}

		public virtual NSView [] GetVisibleSupplementaryViews (NSString elementKind)
		{
			EnsureLoaded ();
			return headers.Values.ToArray ();
		}

		/// <summary>A new item for the identifier: the class registered for it, else the first item in
		/// the nib of that name, else the class registered ([Register]) under that name.</summary>
		public virtual NSCollectionViewItem MakeItem (string identifier, NSIndexPath indexPath)
		{
			// A new item is made on each call; AppKit reuses items that have left the view and
			// calls PrepareForReuse on them, which nothing here calls.
			NSCollectionViewItem item = null;
			if (itemClasses.TryGetValue (identifier, out var type))
				item = (NSCollectionViewItem) NibLoader.Create (type);
			else if (NibLoader.Locate (identifier, "xib") != null && NSBundle.MainBundle.LoadNibNamed (identifier, null, out var objects))
				item = objects.OfType<NSCollectionViewItem> ().FirstOrDefault ();
			else if (NibLoader.FindRegisteredType (identifier) is Type t && typeof (NSCollectionViewItem).IsAssignableFrom (t))
				item = (NSCollectionViewItem) NibLoader.Create (t);
			if (item == null)
				throw new InvalidOperationException ($"-[NSCollectionView makeItemWithIdentifier:forIndexPath:] failed to make an item with identifier {identifier}");
			NibLoader.FillOutlets (item);
			item.CollectionView = this;
			return item;
		}

		public virtual NSView MakeSupplementaryView (NSString elementKind, string identifier, NSIndexPath indexPath)
		{
			NSView view = null;
			if (viewClasses.TryGetValue (identifier, out var type))
				view = (NSView) NibLoader.Create (type);
			else if (NibLoader.Locate (identifier, "xib") != null && NSBundle.MainBundle.LoadNibNamed (identifier, null, out var objects))
				view = objects.OfType<NSView> ().FirstOrDefault ();
			else if (NibLoader.FindRegisteredType (identifier) is Type t && typeof (NSView).IsAssignableFrom (t))
				view = (NSView) NibLoader.Create (t);
			if (view != null) {
				NibLoader.FillOutlets (view);
				view.Identifier = identifier;
			}
			return view;
		}

		/// <summary>Selects without asking the delegate, as programmatic selection does in AppKit.</summary>
		public virtual void SelectItems (NSSet<NSIndexPath> indexPaths, NSCollectionViewScrollPosition scrollPosition)
		{
			// The scroll position is ignored; AppKit scrolls the items into view unless the
			// position is None.
			foreach (var p in indexPaths) {
				selection.Add (p);
				if (items.TryGetValue (p, out var item))
					item.Selected = true;
			}
		}

		public virtual void SelectItems (NSSet indexPaths, NSCollectionViewScrollPosition scrollPosition) => SelectItems (new NSSet<NSIndexPath> (indexPaths.ToArray<NSIndexPath> ()), scrollPosition);

		public virtual void DeselectItems (NSSet<NSIndexPath> indexPaths)
		{
			foreach (var p in indexPaths) {
				selection.Remove (p);
				if (items.TryGetValue (p, out var item))
					item.Selected = false;
			}
		}

		public virtual void SelectAll (NSObject sender) => SelectItems (GetIndexPathsForVisibleItems (), NSCollectionViewScrollPosition.None);

		public virtual void DeselectAll (NSObject sender) => DeselectItems (new NSSet<NSIndexPath> (selection.ToArray ()));

		/// <summary>A click on items: the delegate is asked, the items are selected and the delegate is told.</summary>
		public void ClickItems (NSSet<NSIndexPath> indexPaths)
		{
			// ClickItems is not an AppKit member. Unlike a click in AppKit, it does not check
			// Selectable, and it adds to the selection instead of replacing it.
			var allowed = Delegate?.ShouldSelectItems (this, indexPaths) ?? indexPaths;
			var set = new NSSet<NSIndexPath> (allowed.ToArray<NSIndexPath> ());
			SelectItems (set, NSCollectionViewScrollPosition.None);
			Delegate?.ItemsSelected (this, set);
		}

		public virtual void ScrollToItems (NSSet<NSIndexPath> indexPaths, NSCollectionViewScrollPosition scrollPosition) { }

		public virtual CGRect FrameForItemAtIndex (nint index) => GetItem (index)?.View.Frame ?? CGRect.Empty;
	}

	#endregion
}
