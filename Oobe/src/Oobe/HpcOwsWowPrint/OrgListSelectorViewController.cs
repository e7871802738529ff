/*
 * Shows a floating popup that lists the view model's orgs and reports the chosen one back to that
 * view model. The presenter sets VM, Overlay, Presentor and WindowFrame before the popup appears.
 * VM must be set by then, or the table is never bound. ViewDidLoad styles the view and creates the
 * data source. ViewDidAppear loads the localized texts, binds OrgsList to the table, centers the
 * window and preselects the org already marked IsSelected. OnContinue resolves the choice, hands
 * it to VM, removes the presenter's grey overlay, closes the window and then awaits VM's done
 * handler.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.OwsContentVm;
using HPResourceInstance.Abstractions;
using System;
using System.Linq;
using CoreGraphics;

namespace Oobe.HpcOwsWowPrint
{
	public partial class OrgListSelectorViewController : BaseViewController
	{
		#region Data
		/// <summary>
		/// Static, so each construction replaces it for every instance; ViewDidAppear reads the
		/// title, subtitle and button texts from it.
		/// </summary>
		private static IResourceInstance _resourceInstanceOwsWebContent;

		/// <summary>
		/// Created in ViewDidLoad and bound to the table in ViewDidAppear, but only when VM is set.
		/// </summary>
		private OrgListTableViewDataSource _dataSource;
		/// <summary>
		/// Set by the presenter before display; supplies OrgsList and receives the selection and
		/// the done call.
		/// </summary>
		public OwsWebContentVm VM;
		/// <summary>
		/// Grey overlay that the presenter placed over its own view; removed here on Continue.
		/// </summary>
		public NSView Overlay;
		private NSViewController _presentor;
		/// <summary>
		/// The presenter's window frame, used in ViewDidAppear to center this window over it.
		/// </summary>
		private CGRect _windowFrame;
		#endregion Data

		#region Methods

		async partial void OnContinue(NSObject sender)
		{
			// SelectedRow is -1 when no row is selected. In that case the org already flagged
			// IsSelected is used, which can be null. Otherwise the row index maps straight into
			// OrgsList, because the data source reports OrgsList.Count rows in the same order.
			var selectedRow = OrgListTableView.SelectedRow;
			UserOrg selectedOrg;
            if (selectedRow == -1)
            {
				selectedOrg = VM.OrgsList.FirstOrDefault(x => x.IsSelected == true);
            }
            else
            {
				var rowIndex = (int)selectedRow;
				selectedOrg = VM.OrgsList.ElementAt(rowIndex);
			}
			// The choice reaches the view model first; the done handler is awaited only after the
			// overlay is removed and the window is closed.
			VM?.OrgSelectionHandler(selectedOrg);
			if(Overlay != null)
			RemoveGreyOverlay(Overlay);
			View.Window.Close();
			await VM?.OrgChooserDoneHandler();
		}

		public OrgListSelectorViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public OrgListSelectorViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		public OrgListSelectorViewController() : base("OrgListSelectorView", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Looks up the registered string resource module that ViewDidAppear reads its texts
			// from.
			_resourceInstanceOwsWebContent = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(
					HPResourceInstance.Abstractions.ResourceModuleId.RESOURCE_MODULE_OWS_WEB_PRINTING_MAC);
		}
		public NSViewController Presentor
		{
			get
			{
				return _presentor;
			}
			set
			{
				_presentor = value;
			}
		}

		public CGRect WindowFrame
		{
			get
			{
				return _windowFrame;
			}
			set
			{
				_windowFrame = value;
			}
		}

		public override void AwakeFromNib()
		{
			// Gives the window a clear, non-opaque background so only the layer's white rounded
			// shape shows, lets it be dragged by its background, and raises it to popup-menu level
			// above the presenter. Window may still be null here, so ViewDidAppear sets the
			// movable flag again.
			base.AwakeFromNib();

			if (View.Window != null)
			{
				View.Window.MovableByWindowBackground = true;
				View.Window.BackgroundColor = NSColor.Clear;
				View.Window.IsOpaque = false;
				View.Window.Level = NSWindowLevel.PopUpMenu;
			}
		}
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// Layer-backed so the white fill, 20-point corners and half-point light grey border
			// can be drawn.
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.White.CGColor;
			View.Layer.CornerRadius = 20;
			View.Layer.MasksToBounds = false;
			View.Layer.BorderWidth = 0.5f;
			View.Layer.BorderColor = NSColor.LightGray.CGColor;
			
			_dataSource = new OrgListTableViewDataSource();
			OrgListTableView.BackgroundColor = NSColor.White;
			OrgListTableView.AllowsColumnReordering = false;
			OrgListTableView.RowHeight = 35;
			// The table draws no selection highlight of its own.
			OrgListTableView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();
			string titleContent = _resourceInstanceOwsWebContent.GetString("OrgHeader1.Text");
			string subtitleContent = _resourceInstanceOwsWebContent.GetString("OrgText1.Text");
			string btnText = _resourceInstanceOwsWebContent.GetString("Continue1.Content");

			Title.StringValue = titleContent;
			Subtitle.StringValue = subtitleContent;

			ContinueBtn.Title = btnText;

			if (VM != null)
			{
				// The data source shares the view model's collection instead of copying it, so the
				// row count follows OrgsList.
				_dataSource._orgsList = VM.OrgsList;
				OrgListTableView.DataSource = _dataSource;
				OrgListTableView.Delegate = new OrgListTableViewDelegate(_dataSource);
			}

			if(View.Window != null)
			{
				View.Window.MovableByWindowBackground = true;
				nfloat width = View.Window.Screen.Frame.Size.Width;
				nfloat height = View.Window.Screen.Frame.Size.Height;

				CGRect newFrame;
				// Centers over the presenter only when the presenter's frame lies wholly within
				// the screen size. For example, a presenter at (100,100) sized 800x600 and a
				// 400x300 view give an origin of (100+400-200, 100+300-150) = (300,250). Otherwise
				// the window is centered on the screen.
				if (WindowFrame.X >= 0 && WindowFrame.Y >= 0 && WindowFrame.X + WindowFrame.Width <= width && WindowFrame.Y + WindowFrame.Height <= height)
				{
					newFrame = new CGRect(
					WindowFrame.X + WindowFrame.Width / 2 - View.Frame.Width / 2,
					WindowFrame.Y + WindowFrame.Height / 2 - View.Frame.Height / 2,
					View.Frame.Width,
					View.Frame.Height);
				}
				else
				{
					newFrame = new CGRect(
					width / 2 - View.Frame.Width / 2,
					height / 2 - View.Frame.Height / 2,
					View.Frame.Width,
					View.Frame.Height);
				}

				View.Window.SetFrame(
					newFrame,
					false);
			}

			// Each org is logged only when there is more than one to choose from.
			if (VM.OrgsList.Count > 1)
			{
				foreach (var item in VM.OrgsList)
				{
					_logHelper?.LogInfo(LogLevel.LL_INFO, () => $"orgName: {item.OrgName}, IsSelected: {item.IsSelected}");
				}
			}

			// The index of the org flagged IsSelected is also its row index, so that row starts
			// out selected.
			UserOrg userOrg = VM.OrgsList.FirstOrDefault(x => x.IsSelected == true);
			if (userOrg != null)
			{
				int userOrgIndex = VM.OrgsList.IndexOf(userOrg);
				OrgListTableView.SelectRow(userOrgIndex, false);
			}
		}

        #endregion Methods
    }
}
