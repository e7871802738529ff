/*
 * Table data source that only reports the org table's row count from _orgsList; the selector
 * controller replaces that collection with its view model's list before binding.
 */
using System;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OwsContentVm;
using IXVEVO.Jarvis.Logger;
using AppKit;
using Foundation;
using System.Collections.ObjectModel;
using static Gotham_Common.BaseViewController;
using CoreGraphics;

namespace Oobe.HpcOwsWowPrint
{
	public class OrgListTableViewDataSource : NSTableViewDataSource
    {
		#region Properties
		public ObservableCollection<UserOrg> _orgsList = new ObservableCollection<UserOrg>();
        #endregion Data

        #region Methods
        public OrgListTableViewDataSource()
        {

        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return _orgsList.Count;
        }
        #endregion Methods
    }
}
