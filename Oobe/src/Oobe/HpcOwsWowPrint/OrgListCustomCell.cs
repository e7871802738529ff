/*
 * Table cell view that exposes its designer-connected name text field and radio image view through
 * read-only properties, so table code can fill them without touching the outlets directly.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Oobe.HpcOwsWowPrint
{
    public partial class OrgListCustomCell : NSTableCellView
	{
		#region Methods


		public OrgListCustomCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public OrgListCustomCell (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
        }

        #endregion Methods
        #region Properties
		public NSTextField OrgNameNameItem
		{
			get
			{
				return OrgListNameItem;
			}
		}

		public NSImageView OrgRadioImageItem
		{
			get
			{
				return OrgListRadioItem;
			}
		}
		#endregion Properties
	}
}
