using AppKit;
using CoreGraphics;

namespace Gotham_Mac.Oobe.UsbSetupOfWifi
{
    /// <summary>
    /// Draws a table row's selection as a flat fill and stroke in one fixed RGB colour, unless the
    /// table's highlight style is None.
    /// </summary>
    public class WiFiTableRow : NSTableRowView
    {
		public override void DrawSelection(CGRect dirtyRect)
        {            
            if (this.SelectionHighlightStyle == NSTableViewSelectionHighlightStyle.None)
            {
                return;
            }

            NSColor.FromRgb(138, 221, 255).SetStroke();
            NSColor.FromRgb(138, 221, 255).SetFill();
            // Zero corner radii make this a plain rectangle covering only the dirty area.
            NSBezierPath selectionPath = NSBezierPath.FromRoundedRect(dirtyRect, 0, 0);
            selectionPath.Fill();
            selectionPath.Stroke();
        }
    }
}
