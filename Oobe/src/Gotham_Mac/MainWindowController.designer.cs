namespace Gotham_Mac
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Timers;
	using DryIoc;
	using Gotham_Common;
	using Gotham_CustomControls;
	using IXVEVO.CoreVm;
	using IXVEVO.Diagnostics.Abstractions;
	using IXVEVO.ExtensionsVm;
	using IXVEVO.ExtensionsVm.Abstractions;
	using IXVEVO.ExtensionsVm.ActionCenter;
	using IXVEVO.ExtensionsVm.ExtensionBase;
	using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
	using IXVEVO.ExtensionViewModels.CommonUi;
	using IXVEVO.DataCollection;
	using IXVEVO.HpConnected;
	using IXVEVO.Jarvis.Auth;
	using IXVEVO.Jarvis.Discovery;
	using IXVEVO.Jarvis.DeviceSvcs;
	using IXVEVO.Jarvis.DeviceSvcs.Services;
	using IXVEVO.Jarvis.Discovery.Sockets;
	using IXVEVO.Jarvis.Discovery.Wsd;
	using IXVEVO.Jarvis.Discovery.Mdns;
	using IXVEVO.Jarvis.Storage;
	using IXVEVO.OwsCommunication;
	using IXVEVO.OwsCommunication.Abstractions;
	using IXVEVO.Jarvis.SysUtils;
	using IXVEVO.Jarvis.DeviceSvcs.Ledm;
	using IXVEVO.Jarvis.DeviceSvcs.Ipp;
	using IXVEVO.Jarvis.DeviceSvcs.Cdm;
	using IXVEVO.Jarvis.Http;
	using IXVEVO.Jarvis.Storage.Credentials;
	using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
	using IXVEVO.Jarvis.Logger;
	using IXVEVO.Jarvis.DevSettings;
	using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
	using System.IO;
	using IXVEVO.SetupUtils.Abstractions;
	using IXVEVO.SetupUtils;
	using IXVEVO.ExtensionsVm.SmartTasks.Utils;
	using IXVEVO.ExtensionsVm.JWebVms;
	using IXVEVO.ExtensionsVm.SmartTasks;
	using HPDiagnostics.OSX;
	using IXVEVO.ExtensionsVm.SoftFax;
	using AppKit;
	using CoreGraphics;
	using CoreImage;
	using Foundation;
	using ObjCRuntime;
	using HPResourceInstance.Abstractions;
	using IXVEVO.Jarvis.ServiceRouting;
	using IXVEVO.ExtensionsVm.SocialMedia;
	
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController
	{								
	    [Export("NavVisibility")]
	    public bool NavVisibility 
	    {
	        get
	        {
				return this._navVisible;
			}
			set
			{
			    WillChangeValue("NavVisibility");
			    this._navVisible = value;
			    DidChangeValue("NavVisibility");
	        }
	    }
	    
		public Container TheContainer
		{
			get
			{
				if (this._theContainer == null)
				{
					this._theContainer = new Container();
				}
				return this._theContainer;
			}
		}
		
		private DryIoc.Container _theContainer;
		
		public ContentCommonHelper CommonHelper;
		
        ViewController ViewController
        {
            get
            {
                if (_contentViewController == null)
                {
                    _contentViewController = ContentViewController as ViewController;
                }

                return _contentViewController;
            }
        }
        
        private List<NSToolbarItem> _toolBarItems = new List<NSToolbarItem>();
        private IConnectionHelper _connectionHelper;
        private bool _navVisible;
        public static IResourceInstance PrinterControlResourceInstance;
        public static IResourceInstance PickerResourceInstance;
        public static IResourceInstance ShareTargetResourceInstance;
        private ViewController _contentViewController;
        private NSButton _shareButton;
        private bool _1stLaunch = true;
        private nfloat _originalTitleHeight = 0;
        private string _previousSegue;
        private IAppSettings _appSettings;
        private bool _showCoachMark = false;

		#region Outlets

		[Outlet]
		NSButton ActivitiesButton { get; set; }

		[Outlet]
		NSToolbarItem ActivitiesToolbarButton { get; set; }

		[Outlet]
		NSButton AddPrinterButton { get; set; }

		[Outlet]
		NSButton AlertToolbarButton { get; set; }

		[Outlet]
		NSImageView DeviceStatusIcon { get; set; }

		[Outlet]
		NSButton HomeButton { get; set; }

		[Outlet]
		NSToolbarItem LoginToolbarButton { get; set; }

		[Outlet]
		NSButton LogUserButton { get; set; }

		[Outlet]
		NSSegmentedControl NavControl { get; set; }

		[Outlet]
		HyperLinkGreyText QuickRefButton { get; set; }

		[Outlet]
		NSToolbarItem QuickRefToolbarButton { get; set; }

		[Outlet]
		NSToolbarItem TitlebarHpcName { get; set; }

		[Outlet]
		NSToolbarItem TitlebarTitle { get; set; }

		[Outlet]
		NSToolbar Toolbar { get; set; }

		#endregion

		#region Constructors

		// Called when created from unmanaged code
        public MainWindowController(IntPtr handle) : base(handle)
		{
            Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MainWindowController(NSCoder coder)
			: base(coder)
		{
            Initialize();
		}

		// Call to load from the XIB/NIB file
		public MainWindowController()
			: base("MainWindow")
		{
            Initialize();
		}

        void Initialize()
        {
            try
            {
                // Initialize resource instance
                ResourceModule.Register<PrinterControlResources.OSX.PrinterControlResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ActionCenterResources.OSX.ActionCenterResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<DeviceStatusResources.OSX.DeviceStatusResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<PrinterSettingsResources.OSX.PrinterSettingsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<SupplyDetailResources.OSX.SupplyDetailResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ShopForSuppliesResources.OSX.ShopForSuppliesResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ProductMaintenanceResources.OSX.ProductMaintenanceResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<SupportResources.OSX.SupportResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<WelcomeResources.OSX.WelcomeResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<InternalPrintResources.OSX.InternalPrintResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<NetworkInformationResources.OSX.NetworkInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<PelneZo.OSX.HpConnectedResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);				
                ResourceModule.Register<PrinterHomePageEwsResources.PrinterHomePageEwsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ShareTargetResources.OSX.ShareTargetResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<OobeSetupResources.OSX.OobeSetupResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<OwsWebContentResources.OSX.OwsWebContentResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ConnectAnywhereResources.OSX.ConnectAnywhereResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<ActivityCenterResources.OSX.ActivityCenterResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<CustomerFeedbackResources.OSX.CustomerFeedbackResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<CommonUiResources.OSX.CommonUiResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<JWebViewsResources.OSX.JWebViewsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                ResourceModule.Register<HelpResources.OSX.HelpResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
                
                //Initialize all the instances used by the App
                // to simplify we are initializing Singleton instances once within the object graph
                if (DeveloperSettings.Default != null)
                    TheContainer.RegisterInstance(typeof (IDeveloperSettings), DeveloperSettings.Default);
                else
                    TheContainer.Register<IDeveloperSettings, DeveloperSettings>(Reuse.Singleton);
                
                // Registering to DryIoc
                TheContainer.Register<IApplicationCapabilities, SmartApplicationCapabilities>(Reuse.Singleton);
                TheContainer.Register<ICloudDeviceManager, CloudDeviceManager<SmartAppDeviceDataContract>>(Reuse.Singleton);
                TheContainer.Register<IDeviceManager, DeviceManager<SmartAppDeviceDataContract>>(Reuse.Singleton);
                TheContainer.Register<IDeviceDiscoveryService, DeviceDiscoveryService>(Reuse.Singleton);
                TheContainer.Register<IDeviceOperation, DeviceOperation>(Reuse.Singleton);
                TheContainer.Register<IDeviceServiceProvider, DeviceServiceProvider>(Reuse.Singleton);
                TheContainer.Register<IBaseProtocolProvider, BaseProtocolProvider>(Reuse.Singleton);
                TheContainer.Register<ILogHelper, LogHelper>(Reuse.Singleton);
                TheContainer.Register<IHPLauncher, HPLauncher>(Reuse.Singleton);
                TheContainer.Register<IOwsCommunication,OwsCommunications>(Reuse.Singleton);        
                TheContainer.Register<ILogonService, LogonServiceHpid>(Reuse.Singleton);
                TheContainer.Register<IConnectedService, ConnectedService>(Reuse.Singleton);
                TheContainer.Register<ICredentialManager, CredentialManager>(Reuse.Singleton);
                TheContainer.Register<IOAuth2Service, OAuthHpcApi>();
                TheContainer.Register<IOAuthHpcAuthenticatorWrapper, OAuthHpcAuthenticatorWrapper>();
                TheContainer.Register<IHPFileSystem, HPFileSystem>(Reuse.Singleton);
                TheContainer.Register<IConnectionHelper, ConnectionHelper>(Reuse.Singleton);
                TheContainer.Register<IHPTimerService, HPTimerService>(Reuse.Singleton);
                TheContainer.Register<IHPSystemUtilities, HPSystemUtilities>(Reuse.Singleton);
                TheContainer.Register<IAppSettings, AppSettings>(Reuse.Singleton);
                TheContainer.Register<IAppStorage, AppStorage>(Reuse.Singleton);
                TheContainer.Register<ISystemInfo, SystemInfo>(Reuse.Singleton);
                TheContainer.Register<IDeviceWatcher, NullDeviceWatcher>();
                TheContainer.Register<IBackgroundTaskHelper, BackgroundTaskHelper>();
                TheContainer.Register<IHpcInstantInk, HpcInstantInk>(Reuse.Singleton);
                TheContainer.Register<ISetupUtils, SetupUtils>(Reuse.Singleton);
                TheContainer.Register<IJWebPluginManager, JWebPluginManager>(Reuse.Singleton);
                TheContainer.Register<IServiceManager, ServiceManager>(Reuse.Singleton);
                TheContainer.Register<ILedmHandler, HPLedmHandler>();
                TheContainer.Register<IIppProtocol, IppProtocol>();
                TheContainer.Register<ICdmHandler, CdmHandler>();
                TheContainer.Register<IDeviceStatus, DeviceStatus> ();
                TheContainer.Register<ICommonUiHelper, CommonUiHelper>();
                TheContainer.Register<IUdpMulticastClient, UdpMulticastClient>(setup: Setup.With(
                        allowDisposableTransient: true));
                TheContainer.Register<IUdpUnicastClient, UdpUnicastClient>(setup: Setup.With(
                        allowDisposableTransient: true));
                TheContainer.Register<ITcpStreamClient, TcpStreamClient>(setup: Setup.With(
                        allowDisposableTransient: true));
                TheContainer.Register<IHttpProvider, HPHttpProvider>(setup: Setup.With(
                    allowDisposableTransient:true));
                TheContainer.Register<IWsdDiscoveryServer, WsdDiscoveryServer>(setup: Setup.With(
                        allowDisposableTransient: true));
                TheContainer.Register<IBonjourPrintersManager, BonjourPrintersManager>(setup: Setup.With(
                        allowDisposableTransient: true));
                TheContainer.Register<IShortcutsManager, ShortcutsManager>(Reuse.Singleton);
                TheContainer.Register<IHPDiagnostics, HPDiagnostics>(Reuse.Singleton);
                TheContainer.Register<IViewModel,SmartTasksMainViewModel>(Reuse.Singleton);
                TheContainer.Register<IViewModel,SoftFaxMainViewModel>(Reuse.Singleton);
                TheContainer.Register<ISocialMediaVm,SocialMediaVm>(Reuse.Singleton);
                TheContainer.Register<IEntitlements, EntitlementsVm>(Reuse.Singleton);
                TheContainer.Register<IDeviceProvider, BonjourDeviceProvider>(reuse: Reuse.Singleton, made: null, setup: null, ifAlreadyRegistered: null, serviceKey: DeviceProviderId.Bonjour);
                TheContainer.Register<IDeviceProvider, WsdDeviceProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.Wsd);
                TheContainer.Register<IDeviceProvider, ManualDeviceProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.Manual);
                TheContainer.Register<IDeviceProvider, MacAssociatedDeviceProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.Associated);
                TheContainer.Register<IDeviceProvider, MacUsbDiscoveryProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.Usb);
                TheContainer.Register<IDeviceProvider, MacIppUsbDiscoveryProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.IppUsb);
                TheContainer.Register<IDeviceProvider, WifiDeviceProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.WiFiAP);
                TheContainer.Register<IDeviceProvider, IXVEVO.Jarvis.Discovery.Ble.BleProvider>(Reuse.Singleton, null, null, null, DeviceProviderId.BluetoothLe);
                TheContainer.Register<IVirtualAgentVm, ActionCenterViewModel>();
                TheContainer.UseInstance(typeof(IDeviceDataValveClient), DataCollector.Instance);
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("MainWindowController_Initialize Exception {0}", ex.StackTrace);
            }
        }
		#endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            var windowDelegate = new MainWindowDelegate(this.ViewController);
            windowDelegate.AppClosingEvent += (sender, e) =>
            {
                _contentViewController?.CleanupOnShutdown();
            };
            Window.Delegate = windowDelegate;
            Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            Window.BackgroundColor = NSColor.FromRgb(0, 74, 105);
            Window.IsOpaque = false;

            foreach (var toolbarItem in Toolbar.Items)
            {
                if (toolbarItem.Identifier.Equals("Add"))
                {
                    toolbarItem.ToolTip = PickerResourceInstance.GetString("DevicePickerExtensionDisplayNameId");
                }
                _toolBarItems.Add(toolbarItem);
            }

            // Remove all items
            for (var i = Toolbar.Items.GetUpperBound(0); i >= 0; i--)
            {
                Toolbar.RemoveItem(i);
            }

            PrepNavControlUI();
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            if (PrinterControlResourceInstance == null)
            {
                PrinterControlResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl);
            }
            if (PickerResourceInstance == null)
            {
                PickerResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }
            if (ShareTargetResourceInstance == null)
            {
                ShareTargetResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget);
            }
            if (_connectionHelper == null)
            {
                _connectionHelper = TheContainer.Resolve<IConnectionHelper>();
            }

            Toolbar.AllowsUserCustomization = false;

            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Center;

            // Login button glyph
            LogUserButton.Title = "\uE862";
            var logUserTitle = new NSMutableAttributedString(LogUserButton.Title);
            var logUserRange = new NSRange(0, logUserTitle.Length);
            logUserTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", LogUserButton.Font.PointSize), logUserRange);
            logUserTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.SecondaryLabelColor, logUserRange);
            logUserTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, logUserRange);
            LogUserButton.AttributedTitle = logUserTitle;

            // Add printer button glyph
            var addPrinterTitle = new NSMutableAttributedString(AddPrinterButton.Title);
            var addPrinterRange = new NSRange(0, addPrinterTitle.Length);
            addPrinterTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 15), addPrinterRange);
            addPrinterTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.FromRgb(0, 150, 214), addPrinterRange);
            addPrinterTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, addPrinterRange);
            AddPrinterButton.AttributedTitle = addPrinterTitle;

            // Home button glyph
            HomeButton.Title = "\uE10A";
            var homeTitle = new NSMutableAttributedString(HomeButton.Title);
            var homeRange = new NSRange(0, homeTitle.Length);
            homeTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", HomeButton.Font.PointSize), homeRange);
            homeTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.SecondaryLabelColor, homeRange);
            homeTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, homeRange);
            HomeButton.AttributedTitle = homeTitle;

            ActivitiesToolbarButton.MinSize = ActivitiesButton.Frame.Size;
            ActivitiesToolbarButton.MaxSize = ActivitiesButton.Frame.Size;

            QuickRefButton.Title = PrinterControlResourceInstance.GetString("QuickReference.Text");
            QuickRefButton.SizeToFit();
            QuickRefButton.HyperLink_Click += (sender, e) =>
            {
                this.ViewController?.HandleAppCommand(new AppCommandArgs(AppCommand.LaunchQuickRef, null));
            };
            QuickRefToolbarButton.MinSize = QuickRefButton.Frame.Size;
            QuickRefToolbarButton.MaxSize = QuickRefButton.Frame.Size;
        }

        //strongly typed window accessor
        public new MainWindow Window
        {
            get
            {
                return (MainWindow)base.Window;
            }
        }

        public override bool ShouldPerformSegue(string identifier, NSObject sender)
        {
            if (identifier.Equals("ActivitySegue"))
            {
                this._previousSegue = identifier;
                if (_connectionHelper.IsInternetAvailable(""))
                {
                    bool isLoggedIn = Task.Run(() => { return LogonServiceActive.Instance?.IsUserLoggedIn(); }).Result;

                    if (!isLoggedIn)
                    {
                        this.PerformSegue("LoginSegue", this);
                        return false;
                    }
                }
                else
                {
                    this.DisplayNoInternetWarning();
                    return false;
                }

            }
            else if (identifier.Equals("LoginSegue"))
            {

                this._previousSegue = identifier;
                if (_connectionHelper.IsInternetAvailable(""))
                {
                    bool isLoggedIn = Task.Run(() => { return LogonServiceActive.Instance?.IsUserLoggedIn(); }).Result;
                }
                else
                {
                    this.DisplayNoInternetWarning();
                    return false;
                }
            }

            return true;
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
        }

        #region -- Public Methods --
        public void EnableHome(bool bEnable)
        {
            var count = this.SizeOfToolbar(this.Toolbar.Items);

            if (count > 0 && !bEnable)
            {
                if (IsItemInToolbar(Toolbar.Items, ToolbarItem.Home))
                {
                    Toolbar.RemoveItem(0);
                }
            }
            else if (count == 0 && bEnable)
            { 
                Toolbar.InsertItem(ToolbarItem.Home.ToString(), 0);
            }
        }

        public void HandleAppCommand(AppCommandArgs arg)
        {
        }

        public void DisplaySharing(string modelName, NSView buttonView = null)
        {
            var str1 = new NSString(string.Format(ShareTargetResourceInstance.GetString("Invitation.Text"), modelName) + Environment.NewLine + Environment.NewLine);
            var str2 = new NSString(ShareTargetResourceInstance.GetString("InvitationSteps.Text"));

            var subject = ShareTargetResourceInstance.GetString("InvitationSubject.Text");
            subject = string.Format(subject, modelName);
            var shareServicePicker = new NSSharingServicePicker(new NSObject[] {str1, str2})
            {
                Delegate = new SharingServicePickerDelegate(subject)
            };
            shareServicePicker.ShowRelativeToRect(new CGRect(0, 0, 0, 0), buttonView ?? _shareButton,
                ((buttonView != null) ? NSRectEdge.MaxYEdge : NSRectEdge.MinYEdge));
            this.BeginInvokeOnMainThread(async () =>
            {
                await this.ViewController.IncrementJobCount();
            });
        }

        public void PrepNavControlUI()
        {
            var backImageName = "title_back.png";
            var forwardImageName = "title_forward.png";

            var backImage = UILayoutUtils.GetLayoutSwappedImage(backImageName, forwardImageName);
            NavControl.SetImage(backImage, 0);

            var forwardImage = UILayoutUtils.GetLayoutSwappedImage(forwardImageName, backImageName);
            NavControl.SetImage(forwardImage, 1);
        }

        public void SetNavControl(bool visible, bool backEnabled, bool forwardEnabled)
        {
            this.NavVisibility = visible;
            NavControl.SetEnabled(backEnabled, 0);
            NavControl.SetEnabled(forwardEnabled, 1);
        }

        public void SetTitlebar(List<ToolbarItem> items, string title, string hpcName = "")
        {
            if (_originalTitleHeight == 0)
            {
                _originalTitleHeight = TitlebarTitle.View.Frame.Height;
            }

            // Remove all items
            for (var i = Toolbar.Items.GetUpperBound(0); i >= 0; i--)
            {
                Toolbar.RemoveItem(i);
            }

            var text = TitlebarTitle.View as NSTextField;
            text.StringValue = String.Empty;

            // Add
            for (var x = 0; x < items.Count; x++)
            {
                var item = items[x].ToString();
                Toolbar.InsertItem(item, x);
            }

            // Assign ui text

            // Titlebar Title
            if (items.Contains(ToolbarItem.Title))
            {
                text.StringValue = string.IsNullOrEmpty(title) ? string.Empty : title;
                var frame = text.Frame;
                // The 10 pixels here are in addition to the text field frame sizing.
                frame.Width = text.AttributedStringValue.Size.Width + 10;
                TitlebarTitle.MaxSize = new CGSize(frame.Width, _originalTitleHeight);

                text.Font = NSFont.FromFontName("HPSimplified-Regular", text.Font.PointSize);
            }

            // Titlebar HpcName
            if (items.Contains(ToolbarItem.HPCName))
            {
                var hpcNameLabel = TitlebarHpcName.View as NSTextField;
                hpcNameLabel.StringValue = hpcName;
                var frame = hpcNameLabel.Frame;
                // The 10 pixels here are in addition to the text field frame sizing.
                frame.Width = hpcNameLabel.AttributedStringValue.Size.Width + 10;
                TitlebarHpcName.MaxSize = new CGSize(frame.Width, _originalTitleHeight);

                hpcNameLabel.Font = NSFont.FromFontName("HPSimplified-Regular", hpcNameLabel.Font.PointSize);
            }

            foreach (var nSToolbarItem in Toolbar.Items)
            {
                nSToolbarItem.Enabled = true;
            }

            if (items.Contains(ToolbarItem.Title) && SysUtils.GetOsVersion() >= 1014)
            {
                Toolbar.CenteredItemIdentifier = TitlebarTitle.Identifier;   
            }
        }

        public void HandleMouseDown()
        {
           
        }

        public bool ResetSelectedDevice()
        {
            DeviceStatusIcon.Image = null;

            var text = TitlebarTitle.View as NSTextField;
            text.StringValue = string.Empty;
            text.SizeToFit();

            AlertToolbarButton.Image = null;

            string strDirPath = TheContainer.Resolve<IHPFileSystem>().GetLocalStorageFolderPath();

            foreach (var dir in Directory.EnumerateDirectories(strDirPath)) 
            {
                Directory.Delete(dir, true);
            }

            foreach(var file in Directory.EnumerateFiles((strDirPath))) {

                if (!file.Equals(strDirPath + "/LoggingData.xml") && !file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(file);
                }
            }
            ViewController.ResetPersistedDevices();
            return true;
        }
        #endregion


        #region -- Private Methods --

        int GetIndexOfToolbarItem(NSToolbarItem [] items, ToolbarItem item)
        {
            var id = item.ToString();
            return new List<NSToolbarItem>(items).FindIndex(obj => obj.Identifier.Equals(id));
        }

        bool IsItemInToolbar(NSToolbarItem [] items, ToolbarItem item)
        {
            var id = item.ToString();
            var ret = new List<NSToolbarItem>(items).FindIndex(obj => obj.Identifier.Equals(id));
            return ret < 0 ? false : true;
        }

        int SizeOfToolbar(NSToolbarItem[] items)
        {
            return new List<NSToolbarItem>(items).Count;
        }

        private async Task DisplayNoInternetWarning()
        {
            
            IResourceInstance instance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl);
            var title = instance.GetString("LoginUnavailableTitle");
            var content = instance.GetString("LoginUnavailable");
            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, title, content);
            alertArgs.AddButton(Gotham_CustomControls.AlertButtonStyle.Primary, instance.GetString("TryAgainBtn.Content"), 1, true, true, null);
            alertArgs.AddButton(Gotham_CustomControls.AlertButtonStyle.Secondary, instance.GetString("HpcSignOutDialog_CancelBtn.Content"), 2, true, true, null);
            AlertResultCommandArgs result = await ViewController.DisplayAlert(alertArgs);

            if (result != null && result.Value == 1)
            { 
                if (_previousSegue == "LoginSegue" && _connectionHelper.IsInternetAvailable(""))
                {
                    PerformSegue(this._previousSegue, this);
                    return;
                }

                PerformSegue(this._previousSegue, this);
            }
        }

        void ReleaseDesignerOutlets()
        {
            if (ActivitiesToolbarButton != null)
            {
                ActivitiesToolbarButton.Dispose();
                ActivitiesToolbarButton = null;
            }

            if (ActivitiesButton != null)
            {
                ActivitiesButton.Dispose();
                ActivitiesButton = null;
            }

            if (AddPrinterButton != null)
            {
                AddPrinterButton.Dispose();
                AddPrinterButton = null;
            }

            if (AlertToolbarButton != null)
            {
                AlertToolbarButton.Dispose();
                AlertToolbarButton = null;
            }

            if (DeviceStatusIcon != null)
            {
                DeviceStatusIcon.Dispose();
                DeviceStatusIcon = null;
            }

            if (HomeButton != null)
            {
                HomeButton.Dispose();
                HomeButton = null;
            }

            if (LoginToolbarButton != null)
            {
                LoginToolbarButton.Dispose();
                LoginToolbarButton = null;
            }

            if (LogUserButton != null)
            {
                LogUserButton.Dispose();
                LogUserButton = null;
            }

            if (NavControl != null)
            {
                NavControl.Dispose();
                NavControl = null;
            }

            if (QuickRefButton != null)
            {
                QuickRefButton.Dispose();
                QuickRefButton = null;
            }

            if (QuickRefToolbarButton != null)
            {
                QuickRefToolbarButton.Dispose();
                QuickRefToolbarButton = null;
            }

            if (TitlebarHpcName != null)
            {
                TitlebarHpcName.Dispose();
                TitlebarHpcName = null;
            }

            if (TitlebarTitle != null)
            {
                TitlebarTitle.Dispose();
                TitlebarTitle = null;
            }

            if (Toolbar != null)
            {
                Toolbar.Dispose();
                Toolbar = null;
            }
        }

        #endregion
        #region -- UI Interaction --

        [Action("OnNavigation_Click:")]
        async void OnNavigation_Click(NSObject sender)
        {
            var ctrl = sender as NSSegmentedControl;
            await this.ViewController.HandleToolbarNavigation(ctrl.SelectedSegment == 0 ? NavDirection.Back : NavDirection.Forward);
        }

        [Action("OnToolbarItem_Click:")]
        async void OnToolbarItem_Click(NSObject sender)
        {
            bool result = false;
            try
            {
                string id = string.Empty;
                if (sender is NSToolbarItem)
                {
                    var item = sender as NSToolbarItem;
                    id = item.Identifier;
                    result = await ViewController.HandleToolbarCommand(sender, id);
                }
                else if (sender is NSButton)
                {
                    var button = sender as NSButton;
                    id = button.Identifier;
                    result = await ViewController.HandleToolbarCommand(sender, id);
                }

                if (!result)
                {
                    if (id.Equals(ToolbarItem.Share.ToString()))
                    {
                        this._shareButton = sender as NSButton;
                        ViewController.HandleNavigationCommand(this, new NavigationCommandArgs(IXVEVO.ExtensionViewModels.CommonUi.PageId.Share));
                    }
                }                              
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnToolbarItem_Click_Exceptio {0}", ex.StackTrace);
            }
        }
        #endregion
    }
}
