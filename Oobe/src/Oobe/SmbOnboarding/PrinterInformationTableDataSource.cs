/*
 * Backs an NSTableView with a public list of NetworkItem rows and reports the list's count as the
 * table's row count.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;

namespace Oobe.SmbOnboarding
{
    public class PrinterInformationTableDataSource : NSTableViewDataSource
    {
        public List<NetworkItem> Data = new List<NetworkItem>();

        public override nint GetRowCount(NSTableView tableView)
        {
            return Data.Count;
        }
    }
}
