/*
 * Shows a single opt-in checkbox for personal-data transmission, with localized page text exposed
 * through key-value observing properties that the storyboard binds. The view model is created in
 * ViewDidLoad. On every appearance, the saved setting is read asynchronously and remembered as the
 * original state. On disappearance, the setting is saved only when the checkbox differs from that
 * original state. Each appearance also refreshes the localized strings and sends
 * navigation-control arguments to the host.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Gotham_Common;
using System.Collections.Generic;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac
{
	public partial class PiiViewController : BaseViewController
	{
        // The VM for the PII View
		private DataTransmissionOptInPageViewModel _vm = null;
		/// <summary>
		/// This holds the checkbox state loaded on appearance and is compared on disappearance to
		/// decide whether a save is needed.
		/// </summary>
		private NSCellStateValue _orgOptin;
		private bool _privacyLinkHandlerAttached;

		// Resource system localization instance.
		private IResourceInstance _resourceInstance;
		private string _dataTransmitOptInText;
		private string _dataTransmitOptInTitleText;
		private string _dataTransmitOptInDescText;
		private string _dataTransmissionMoreInfoText;
		private string _welcomeHelpPrivacyText;

		// Matches the name used in Storyboard
		[Export("DataTransmitOptInText")]
		public string DataTransmitOptInText
		{
			get => _dataTransmitOptInText;
			set
			{
				// The Will/DidChangeValue pair notifies bound storyboard controls of the new text.
				WillChangeValue("DataTransmitOptInText");
				_dataTransmitOptInText = value;
				DidChangeValue("DataTransmitOptInText");
			}
		}

		// Matches the name used in Storyboard
		[Export("DataTransmitOptInTitleText")]
		public string DataTransmitOptInTitleText
		{
			get => _dataTransmitOptInTitleText;
			set
			{
				WillChangeValue("DataTransmitOptInTitleText");
				_dataTransmitOptInTitleText = value;
				DidChangeValue("DataTransmitOptInTitleText");
			}
		}

		// Matches the name used in Storyboard
		[Export("DataTransmitOptInDescText")]
		public string DataTransmitOptInDescText
		{
			get => _dataTransmitOptInDescText;
			set
			{
				WillChangeValue("DataTransmitOptInDescText");
				_dataTransmitOptInDescText = value;
				DidChangeValue("DataTransmitOptInDescText");
			}
		}

		// Matches the name used in Storyboard
		[Export("DataTransmissionMoreInfoText")]
		public string DataTransmissionMoreInfoText
		{
			get => _dataTransmissionMoreInfoText;
			set
			{
				WillChangeValue("DataTransmissionMoreInfoText");
				_dataTransmissionMoreInfoText = value;
				DidChangeValue("DataTransmissionMoreInfoText");
			}
		}

		// Matches the name used in Storyboard
		[Export("WelcomeHelpPrivacyText")]
		public string WelcomeHelpPrivacyText
		{
			get => _welcomeHelpPrivacyText;
			set
			{
				WillChangeValue("WelcomeHelpPrivacyText");
				_welcomeHelpPrivacyText = value;
				DidChangeValue("WelcomeHelpPrivacyText");
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public PiiViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PiiViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public PiiViewController() : base("PiiView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
			// This sets the page's fixed toolbar: navigation and home items, Title between two
			// flexible spaces, and three fixed spaces at the end.
			ToolbarItems = new List<ToolbarItem>
			{
				ToolbarItem.Navigation,
				ToolbarItem.Home,
				ToolbarItem.NSToolbarFlexibleSpaceItem,
				ToolbarItem.Title,
				ToolbarItem.NSToolbarFlexibleSpaceItem,
				ToolbarItem.NSToolbarSpaceItem,
				ToolbarItem.NSToolbarSpaceItem,
				ToolbarItem.NSToolbarSpaceItem
			};
        }
        #endregion
 
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// ViewWillAppear uses this resource instance, so it must be fetched here during load.
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

			// Datatransmission VM for POI part
			_vm = new DataTransmissionOptInPageViewModel(_appSettings, _appVersionCurrent, "HPSmartSettings.xml", _logHelper);
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			PiiOptinCheck.Title = _resourceInstance.GetString("DataTransmitOptIn.Text");

		}

		/// <summary>
		/// The override returns void, so it is async void. The checkbox is set only after the
		/// stored setting has been read.
		/// </summary>
		public override async void ViewDidAppear()
		{
			base.ViewDidAppear();

			var settingEnabled = await _vm.IsPiiDataTransmissionOptedIn();
			_orgOptin = settingEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
			PiiOptinCheck.State = _orgOptin; 

			// ViewDidAppear runs on every showing, so without this flag the handlers would stack
			// and one click would open the page several times.
			if (!_privacyLinkHandlerAttached)
			{
				HpPrivacyStatementLink.HyperLink_Click += (sender, e) =>
				{
					NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.vendor.example/us/en/privacy/ww-privacy.html"));
				};
				_privacyLinkHandlerAttached = true;
			}

			//these properties are bound to storyboard
			DataTransmitOptInText = _resourceInstance.GetString("DataTransmitOptIn.Text");
			DataTransmitOptInTitleText = _resourceInstance.GetString("DataTransmitOptInTitle.Text");
			DataTransmitOptInDescText = _resourceInstance.GetString("DataTransmitOptInDesc.Text");
			var DataTransmissionMoreInfoText_String = _resourceInstance.GetString("DataTransmissionMoreInfo_Mac");
			// The localized format string gets AppName in place of its placeholder. For example,
			// "{0} collects..." becomes the app's name followed by the rest of the text.
			DataTransmissionMoreInfoText = String.Format(DataTransmissionMoreInfoText_String, AppName);
			WelcomeHelpPrivacyText = _resourceInstance.GetString("WelcomeHelpPrivacy.Content");

			// The last argument is true only when _forwardStack holds entries. For example, after
			// going back from a later page, the count is 1, so it is true.
			RaiseSubViewCommandEvent(SubViewCommand.SetNavControl, new NavControlArguments(true, true, _forwardStack.Count > 0));

		}

		public override async void ViewWillDisappear()
		{
			base.ViewWillDisappear();

			// A save happens only on change. For example, an original Off that the user checked
			// saves true, and an unchanged box writes nothing. The save is awaited after the base
			// call has returned.
			if (PiiOptinCheck.State != _orgOptin)
				await _vm.SavePiiDataTransmissionOptinSetting(PiiOptinCheck.State == NSCellStateValue.On);
		}

		/// <summary>
		/// This hides the base View with a typed version. It throws if the root view is not a
		/// PiiView.
		/// </summary>
		public new PiiView View {
			get { return (PiiView)base.View; }
		}

	}
}
