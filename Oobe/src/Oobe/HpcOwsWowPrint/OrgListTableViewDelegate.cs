/*
 * Supplies the cells for a single-choice list of organizations shown with radio-button images. The
 * cells are drawn from the _orgsList of the data source passed in. Each row shows the
 * organization's display name in black and a checked or unchecked radio image based on the item's
 * IsSelected. On a selection attempt, the radio images of all visible rows are cleared before the
 * chosen row is checked.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.CoreVm;
using Gotham_Common;

namespace Oobe.HpcOwsWowPrint
{
    public class OrgListTableViewDelegate : NSTableViewDelegate
    {
        private const string CellIdentifier = "OrgListCell";
        /// <summary>
        /// Read on every cell request, so rows reflect the list's current contents and IsSelected
        /// flags.
        /// </summary>
        private OrgListTableViewDataSource DataSource;

        public OrgListTableViewDelegate(OrgListTableViewDataSource datasource)
        {
            this.DataSource = datasource;
        }

        /// <summary>
        /// Reuses a view with the "OrgListCell" identifier; if the made view is not an
        /// OrgListCustomCell, null is returned. The row number indexes _orgsList directly, so the
        /// list must match the table's row count.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = tableView.MakeView(CellIdentifier, this) as OrgListCustomCell;
            if (cell != null)
            {
                var item = DataSource._orgsList[(int)row];
                
                var attrStr = new NSMutableAttributedString(item.DisplayName);
                nint length = attrStr.Length;
                // The range spans the whole name, so color and font apply to every character.
                var range = new NSRange(0, length);
                attrStr.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Black, range);
               
                attrStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 13f), range);

                cell.OrgNameNameItem.AttributedStringValue = attrStr;

                // Tagging the label with its row lets code that reads the cell find its position
                // in _orgsList.
                cell.OrgNameNameItem.Tag = row;

                if (item.IsSelected == true)
                {
                    cell.OrgRadioImageItem.Image = NSImage.ImageNamed("Radio_check.png");
                }
                else
                {
                    cell.OrgRadioImageItem.Image = NSImage.ImageNamed("Radio_uncheck.png");
                }
            }
            return cell;
        }  

        /// <summary>
        /// GetRowView is called with false, so only rows that already have views are updated; other
        /// rows get their image from IsSelected when they are next drawn. Returning true always
        /// allows the selection.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            for (int i = 0; i < DataSource._orgsList.Count; i++)
            {
                var rowview = tableView.GetRowView((nint)i, false);
                var cellitem = rowview?.ViewAtColumn(0) as OrgListCustomCell;
                if (cellitem != null)
                {
                    cellitem.OrgRadioImageItem.Image = NSImage.ImageNamed("Radio_uncheck.png");
                }
               
            }
            var rowVw = tableView.GetRowView(row, false);
            var cellItem = rowVw.ViewAtColumn(0) as OrgListCustomCell;
            cellItem.OrgRadioImageItem.Image = NSImage.ImageNamed("Radio_check.png");

            
            return true;
        }
    }
}
