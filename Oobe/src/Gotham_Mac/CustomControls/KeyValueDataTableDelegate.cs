/*
 * Supplies one NSTextField per table cell from the rows of a KeyValueDataTableDataSource. Key
 * cells are styled as plain black text, and value cells as selectable text in the parent
 * controller's HpBlue. Selection is allowed only while AllowSelection is true, and each change
 * stores the row in SelectedRow and raises SelectionChangedEvent.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;

namespace Gotham_Mac.CustomControls
{
    public class KeyValueDataTableDelegate : NSTableViewDelegate 
    {
        /// <summary>
        /// Read by SelectionShouldChange: while it is false, every attempt to change the selection
        /// is refused.
        /// </summary>
        public bool AllowSelection;
        /// <summary>
        /// The selected row in the table view
        /// </summary>
        public int SelectedRow;
        private KeyValueDataTableDataSource _dataSource;
        private BaseViewController _parentController;
        private const string CellIdentifier = "KeyValueDataCell";

        public KeyValueDataTableDelegate(KeyValueDataTableDataSource datasource, BaseViewController parentController)
        {
            _dataSource = datasource;
            _parentController = parentController;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Reuses a view registered under CellIdentifier when the table has one; only a newly
            // created view gets the styling below.
            NSTextField view = (NSTextField)tableView.MakeView(CellIdentifier, this);
            if (view == null)
            {
                view = new NSTextField();
                view.Identifier = CellIdentifier;
                if (AllowSelection)
                {
                    view.DrawsBackground = false;
                }
                else
                {
                    view.BackgroundColor = NSColor.White;
                }
                view.DrawsBackground = false;
                view.Bordered = false;
                view.Editable = false;
                view.Font = NSFont.FromFontName("HPSimplified-Regular", 14f);
            }

            // Columns are matched by their title. A column with any other title gets the view
            // without new text, so a reused view keeps its old content. row indexes Data directly
            // and must be below Data.Count.
            switch (tableColumn.Title)
            {
                case "Key":
                    view.Selectable = false;
                    view.StringValue = _dataSource.Data[(int)row].Key;
                    view.TextColor = NSColor.Black;
                    view.Alignment = NSTextAlignment.Natural;
                    break;
                case "Value":
                    view.Selectable = true;
                    view.StringValue = _dataSource.Data[(int)row].Value ?? string.Empty;
                    view.TextColor = _parentController.HpBlue;
                    view.Alignment = NSTextAlignment.Natural;
                    break;
            }

            return view;
        }

        public override bool SelectionShouldChange(NSTableView tableView)
        {
            return AllowSelection;
        }

        public override void SelectionDidChange(NSNotification notification)
        {
            var tableView = notification.Object as NSTableView;
            if(tableView !=null)
            {
                // NSTableView reports -1 when no row is selected, and that value is stored as it
                // is.
                SelectedRow = (int)tableView.SelectedRow;
                SelectionChangedEvent.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts with an empty handler, so Invoke in SelectionDidChange has a target even when
        /// there are no subscribers.
        /// </summary>
        public event EventHandler<EventArgs> SelectionChangedEvent = delegate { };
    }
}
