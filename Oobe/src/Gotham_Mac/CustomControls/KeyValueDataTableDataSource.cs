/*
 * Holds key–value rows in a public list that serves as the table's row source and that
 * KeyValueDataTableDelegate reads by row index.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Collections.Generic;

namespace Gotham_Mac.CustomControls
{
    public class KeyValueData
    {
        /// <summary>
        /// Both default to empty, so a row built with the parameterless constructor never holds
        /// null.
        /// </summary>
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";

        public KeyValueData()
        {

        }

        public KeyValueData(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
    public class KeyValueDataTableDataSource : NSTableViewDataSource
    {
        public List<KeyValueData> Data = new List<KeyValueData>();

        public KeyValueDataTableDataSource()
        {

        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Data.Count;
        }
    }
}
