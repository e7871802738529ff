/*
 * Supplies row views, cell views and selection rules for a two-column key/value table. Rows are
 * WiFiTableRow instances, and cells are reused borderless text fields filled from the data source
 * according to the column title. Selection is allowed only while AllowSelection is true. Each
 * selection change stores the new index in SelectedRow and raises SelectionChangedEvent.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_Mac.CustomControls;

namespace Gotham_Mac.Oobe.UsbSetupOfWifi
{
    public class KeyValueDataWifiTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// Read each time the table asks SelectionShouldChange, so changing it affects the next
        /// click.
        /// </summary>
        public bool AllowSelection = false;
        /// <summary>
        /// Holds -1 after the table's selection is cleared, because NSTableView reports no
        /// selection as -1.
        /// </summary>
        public int SelectedRow = 0;

        const string CellIdentifier = "KeyValueDataCell";
        KeyValueDataTableDataSource _dataSource;
        BaseViewController _parentController;

		public event EventHandler<EventArgs> SelectionChangedEvent = delegate { };

		public KeyValueDataWifiTableDelegate(KeyValueDataTableDataSource datasource, BaseViewController parentController) : base()
        {
            _dataSource = datasource;
            _parentController = parentController;
        }

        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            // Reuses a row view registered under "row". A newly made WiFiTableRow gets that
            // identifier so later calls can reuse it.
            NSView resultView = tableView.MakeView("row", this);
            if (resultView == null)
            {
                resultView = new WiFiTableRow();
                resultView.Identifier = "row";
            }
            return resultView as NSTableRowView;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // The styling below is applied only when a new cell is made; reused cells keep it and
            // only get their text and colour reset.
            var cellContent = tableView.MakeView(CellIdentifier, this) as NSTextField;
            if (cellContent == null)
            {
                cellContent = new NSTextField();
                cellContent.Identifier = CellIdentifier;
                if(AllowSelection)
                {
                    cellContent.DrawsBackground = false;
                }
                else
                {
                    cellContent.BackgroundColor = NSColor.White;
                }
                cellContent.DrawsBackground = false;
                cellContent.Bordered = false;
                cellContent.Editable = false;
                cellContent.Font = NSFont.FromFontName("HPSimplified-Regular", 14);
            }
            switch (tableColumn.Title)
            {
                case "Key":
                    cellContent.Selectable = false;
                    // Key cells use black text and cannot be selected.
                    cellContent.StringValue = _dataSource.Data[(int)row].Key;
                    cellContent.TextColor = NSColor.Black;
                    cellContent.Alignment = NSTextAlignment.Natural;
                    break;

                case "Value":
                    cellContent.Selectable = true;
                    // A null value shows as an empty cell. Value cells are selectable and drawn in
                    // the parent controller's HpBlue.
                    cellContent.StringValue = (_dataSource.Data[(int)row].Value  == null )? string.Empty : _dataSource.Data[(int)row].Value ;
                    cellContent.TextColor = _parentController.HpBlue;
                    cellContent.Alignment = NSTextAlignment.Natural;
                    break;
            }

            return cellContent;
        }

        public override bool SelectionShouldChange(NSTableView tableView)
        {
            return AllowSelection;
        }

		public override void SelectionDidChange(NSNotification notification)
		{
            var tableView = notification.Object as NSTableView;
            if (tableView != null)
            {
                // The row index is cast from nint to int and stored before subscribers are told.
                SelectedRow = (int)tableView.SelectedRow;
                SelectionChangedEvent(this, EventArgs.Empty);
            }
		}
    }
}
