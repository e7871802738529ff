/*
 * Supplies the cells of a key/value table whose rows come from the list held by a
 * PrinterInformationTableDataSource, and passes row selection on to listeners. GetViewForItem
 * reuses or creates a borderless, read-only text field and fills it by column title: the row's
 * Label in black for "Key", and its InfoValue in the parent controller's HpBlue for "Value". The
 * table asks SelectionShouldChange before any change, so AllowSelection decides whether rows can
 * be picked. Each accepted change stores the row in SelectedRow before SelectionChangedEvent
 * fires, so listeners can read it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using StandardStyles;

namespace Oobe.SmbOnboarding
{
    public class PrinterInformationTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// Gates user selection in SelectionShouldChange and also picks the background setup of
        /// newly created cells.
        /// </summary>
        public bool AllowSelection;
        /// <summary>
        /// Set from the table on every selection change; -1 when the selection is cleared.
        /// </summary>
        public int SelectedRow;

        private const string CellIdentifier = "KeyValueDataCell";
        private const string InfoCellIdentifier = "InfoDataCell";
        private const string StatusCellIdentifier = "StatusStackDataCell";
        private const string ButtonPadding = "  ";

        private PrinterInformationTableDataSource _dataSource;
        private NetworkSummaryViewController _parentController;
        private string _refreshTooltip;
        /// <summary>
        /// Starts as an empty handler so Invoke in SelectionDidChange needs no null check.
        /// </summary>
        public event EventHandler<EventArgs> SelectionChangedEvent = (c, d) => { };

        /// <summary>
        /// The parameter shares the field's name, so the assignment below must use this. to reach
        /// the field.
        /// </summary>
        public PrinterInformationTableDelegate(PrinterInformationTableDataSource datasource, NetworkSummaryViewController parentController,
            string _refreshTooltip = "")
        {
            _dataSource = datasource;
            _parentController = parentController;
            this._refreshTooltip = _refreshTooltip;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // MakeView hands back a recycled cell with this identifier, or null when none is free;
            // only new cells get the styling below, and recycled ones keep theirs.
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

            // Only the "Key" and "Value" column titles fill the field; any other column gets it
            // back unfilled, so a recycled field still shows its earlier text.
            switch (tableColumn.Title)
            {
                case "Key":
                    view.Selectable = false;
                    // The row index comes from the table and stays below Data.Count, because
                    // GetRowCount reports that count.
                    view.StringValue = _dataSource.Data[(int)row].Label;
                    view.TextColor = NSColor.Black;
                    view.Alignment = NSTextAlignment.Natural;
                    break;
                case "Value":
                    view.Selectable = true;
                    // A null InfoValue is shown as an empty string rather than left unset.
                    view.StringValue = _dataSource.Data[(int)row].InfoValue ?? string.Empty;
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
            // The notification's object is expected to be the table; anything else is ignored and
            // no event fires.
            NSTableView view = notification.Object as NSTableView;

            if (view != null)
            {
                SelectedRow = (int)view.SelectedRow;
                SelectionChangedEvent.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds or refreshes a horizontal stack cell that holds the row's InfoValue text. A new
        /// stack takes in the given text field. A recycled stack ignores that field and updates its
        /// first subview instead, and only when the text differs, so an unchanged value is not
        /// written again.
        /// </summary>
        private NSStackView GetNewInfoStack(NSTableView tableView, NSTextField view, int row)
        {
            NSStackView stackView = (NSStackView)tableView.MakeView(InfoCellIdentifier, this);
            if (stackView == null)
            {
                stackView = new NSStackView();
                stackView.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
                stackView.Identifier = InfoCellIdentifier;
                string val = _dataSource.Data[row].InfoValue ?? string.Empty;
                view.StringValue = val;
                stackView.AddArrangedSubview(view);
            }
            else
            {
                string val = _dataSource.Data[row].InfoValue ?? string.Empty;
                var textField = stackView.Subviews[0] as NSTextField;
                if (textField != null && !val.Equals(textField.StringValue))
                {
                    textField.StringValue = val;
                }
            }

            return stackView;
        }

    }
}
