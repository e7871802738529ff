/*
 * Drives the printer set-up pages and their set-up helper end to end against PrinterStandIn, which
 * answers on a local HTTP address and, when asked, on multicast discovery. Page builds one object
 * graph per call: an HTTP protocol provider feeds LEDM, CDM and IPP handlers, a device manager
 * sits over them, and an OobeSetupHelper carries that manager, the set-up utilities and a Wi-Fi
 * adapter into each page through FirstTimeInit. Each page needs FirstTimeInit before Initialize or
 * its button handlers. Shell and navigation calls go through a recording proxy into _shell, so
 * assertions read where set-up went. Other proxies replace the set-up utilities where a test needs
 * a fixed internet check or printer search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Mdns;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils.Abstractions;
using Stubs.Printer;
using Xunit;

namespace Tests.ExtOobe
{
    /// <summary>
    /// The printer set-up pages as the set-up wizard joins them: a set-up helper with the device
    /// services, the set-up utilities and the computer's Wi-Fi adapter, against the printer
    /// stand-in. The shell only records where set-up goes.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class OobeSetupTests
    {
        /// <summary>
        /// The SSID the computer reports as its current network; tests expect it in the profile
        /// sent to the printer and as the network rejoined after set-up.
        /// </summary>
        const string Home = "Home";

        /// <summary>
        /// One logger, built with null, shared by every service and page this instance creates.
        /// </summary>
        readonly LogHelper _logger = new LogHelper(null);
        /// <summary>
        /// Every shell call, as "Name firstArg", in call order; xUnit builds a new test class
        /// instance per test, so each test starts with an empty list.
        /// </summary>
        readonly List<string> _shell = new List<string>();

        /// <summary>
        /// Registration happens per instance and so before every test; the Collection attribute
        /// keeps these tests from running in parallel with others in the same collection, which
        /// share the registry.
        /// </summary>
        public OobeSetupTests()
        {
            // Page view models read their strings through this module, so it must be registered
            // before any page is built.
            ResourceModule.Register<OobeSetupResources.OSX.OobeSetupResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
        }

        /// <summary>
        /// UTF-8 bytes as uppercase hex, e.g. "Home" gives 486F6D65; tests look for SSID and key in
        /// this form inside the profile resource.
        /// </summary>
        static string Hex(string text) => Convert.ToHexString(Encoding.UTF8.GetBytes(text));

        static SmartAppDeviceDataContract Printer(PrinterStandIn p, string ssid = null) =>
            new SmartAppDeviceDataContract(new DiscoveredDevice
            {
                Network = new DiscoveredNetwork { Address = p.Address, IpAddress = PrinterStandIn.Host, IsOnline = true },
                WiFi = new DiscoveredWiFi { Ssid = ssid, Info = ssid == null ? null : new DeviceWifiNetworkInfo { SSID = ssid } }
            }) { ModelName = PrinterStandIn.ModelName };

        (OobeConnectionsViewModel page, OobeSetupHelper helper) Page(IWifiAdapter computerWifi = null, IDeviceDiscoveryService discovery = null)
        {
            // A fresh HPHttpProvider comes from the factory each time the protocol provider asks
            // for one.
            var protocol = new BaseProtocolProvider(_logger, () => new HPHttpProvider());
            // The LEDM, CDM and IPP handlers all send through the same protocol provider.
            var services = new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, _logger), new CdmHandler(protocol, _logger), new IppProtocol(protocol, _logger));
            // discovery may be null; only the Ethernet test passes one.
            var deviceManager = new DeviceManager<SmartAppDeviceDataContract>(_logger, null, new DeviceOperation(services, _logger), services, discovery, null, null);
            var connectionHelper = new ConnectionHelper(new TcpStreamClient(), _logger);
            // The three constructor arguments stay null; everything the pages use is set through
            // properties, and the set-up utilities share this device manager and connection
            // helper.
            var helper = new OobeSetupHelper(null, null, null)
            {
                Logger = _logger,
                DeviceManager = deviceManager,
                ConnectionHelper = connectionHelper,
                WifiAdapter = computerWifi ?? new WifiAdapter { Logger = _logger },
                SetupUtils = new IXVEVO.SetupUtils.SetupUtils(deviceManager, connectionHelper, new HPSystemUtilities(), _logger),
                ShellTitleBar = RecordingShell.Create(_shell),
                ConnectedSsid = Home,
                ConnectedWifiNetworkSecurityKey = "secret12",
                NetworkPrinterDisplayName = PrinterStandIn.ModelName
            };
            // Navigation and title-bar calls go to the same proxy, so _shell holds both in one
            // ordered list.
            helper.NavigationService = helper.ShellTitleBar;
            // The page shares the helper's device manager, so state it sets is what the helper and
            // assertions see.
            return (new OobeConnectionsViewModel(deviceManager, null, null, _logger), helper);
        }

        /// <summary>
        /// Gives the page its helper first and then runs its start-up; an empty LaunchFrom is
        /// passed rather than null.
        /// </summary>
        async Task Run(OobeConnectionsViewModel page, OobeSetupHelper helper)
        {
            page.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty });
            await page.Initialize();
        }

        /// <summary>
        /// Walks the whole Ethernet route page by page, checking the last navigation after each
        /// step.
        /// </summary>
        [Fact]
        public async Task SetUpOnEthernet_FindsThePrinterPluggedIn_AndShowsItConnected()
        {
            // Bonjour queries go only to loopback port 5353, so the only printer found is the one
            // PrinterStandIn announces there.
            var discovery = new DeviceDiscoveryService(new IDeviceProvider[]
            {
                new BonjourDeviceProvider(new BonjourPrintersManager(new UdpMulticastClient(), null, _logger) { MulticastEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 5353) }, _logger)
            }, null, _logger);
            // ComputerWifi keeps the computer on Home without touching the real adapter.
            var (_, helper) = Page(new ComputerWifi(), discovery);
            var dm = helper.DeviceManager;
            // The same arguments, and so the same helper, are handed to every page in turn.
            var args = new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty };

            var choose = new OobeChooseConnectionViewModel(dm, _logger);
            choose.FirstTimeInit(args);
            await choose.Initialize();
            // Choosing Ethernet before Next is what sends set-up to the Ethernet page checked
            // below.
            choose.EthernetSelected = true;
            await choose.NextButtonHandler();
            Assert.Equal("NavigateTo " + PageId.OobeConnectionEthernet, _shell.Last(c => c.StartsWith("NavigateTo")));

            var ethernet = new OobeConnectionEthernetViewModel(dm, _logger);
            ethernet.FirstTimeInit(args);
            // Initialize and NextButtonHandler are called without await here; the next assertion
            // only needs the navigation they record.
            ethernet.Initialize();
            ethernet.NextButtonHandler();
            Assert.Equal("NavigateTo " + PageId.OobeWaitForPrinter, _shell.Last(c => c.StartsWith("NavigateTo")));

            // The printer is plugged in once set-up waits for it.
            using var p = PrinterStandIn.Start(discovery: true);
            // The printer starts announcing only now, so the wait page has to find it through
            // discovery rather than at start-up.
            var wait = new OobeWaitForPrinterViewModel(_logger);
            wait.FirstTimeInit(args);
            await wait.Initialize();
            Assert.Equal("NavigateTo " + PageId.OobeDiscoveredPrinterFound, _shell.Last(c => c.StartsWith("NavigateTo")));

            var found = new OobeDiscoveredPrinterFoundViewModel(dm, _logger);
            found.FirstTimeInit(args);
            found.Initialize();
            found.NextButtonHandler();
            // Polls every 50 ms, at most 100 times (about five seconds), until the last navigation
            // is to OobePrinterConnected; it stops as soon as it gets there, and the assertion
            // below fails if it never does.
            for (int i = 0; i < 100 && _shell.Last(c => c.StartsWith("NavigateTo")) != "NavigateTo " + PageId.OobePrinterConnected; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal("NavigateTo " + PageId.OobePrinterConnected, _shell.Last(c => c.StartsWith("NavigateTo")));
            // Both the chosen connection and the printer's connection kind must show that the
            // printer was already on Ethernet.
            Assert.Equal(ConnectionType.Ethernet, helper.ConnectionTypeSelected);
            Assert.Equal(PrinterConnectionType.AlreadyConnectedEthernet, helper.PrinterConnection);

            // Settings are built with a null storage and default developer settings; the page only
            // needs them to exist here.
            var connected = new OobePrinterConnectedViewModel(dm, new IXVEVO.Jarvis.Storage.AppSettings(null), _logger, new IXVEVO.Jarvis.DevSettings.DeveloperSettings());
            connected.FirstTimeInit(args);
            await connected.Initialize();

            Assert.False(connected.ShowDeviceConnectionError);
            Assert.Equal(OobeProgressStates.AwcCmplt, helper.CurrentState);
            // The device set up and the device manager's selection must be the same object, not
            // two equal copies.
            Assert.Same(helper.CurrentDevice, dm.SelectedItem);
            Assert.Equal(PrinterStandIn.Host, ((SmartAppDeviceDataContract)dm.SelectedItem).IpAddress);
        }

        /// <summary>
        /// USB set-up of Wi-Fi: the helper starts as a temporary USB set-up of a printer with no
        /// front panel.
        /// </summary>
        [Fact]
        public async Task UsbSetUpOfWifi_SendsTheNetworkToThePrinter_AndMovesOnToThePrinterConnectedPage()
        {
            using var p = PrinterStandIn.Start();
            var (page, helper) = Page();
            helper.ConnectionTypeSelected = ConnectionType.TempUsb;
            helper.PrinterConnection = PrinterConnectionType.NoFrontPanelUsb;
            helper.CurrentDevice = helper.PrinterInfo = Printer(p);

            await Run(page, helper);

            // The printer's active Wi-Fi profile as last written; SSID and key appear in it
            // hex-encoded.
            var profile = p.Resources[DeviceResourcePaths.LedmWifiActiveProfile];
            Assert.Contains(Hex(Home), profile);
            Assert.Contains(Hex("secret12"), profile);
            Assert.Equal(Home, helper.ConnectedWifiNetworkInfo.SSID);
            Assert.Equal(OobeProgressStates.AwcCmplt, helper.CurrentState);
            // After the profile is sent, the helper switches to Wi-Fi and marks this as USB set-up
            // of wireless.
            Assert.Equal(PrinterConnectionType.UsbSetupOfWireless, helper.PrinterConnection);
            Assert.Equal(ConnectionType.Wifi, helper.ConnectionTypeSelected);
            Assert.Contains("NavigateTo " + PageId.OobePrinterConnected, _shell);
            // Neither the generic error nor the connect error may be on show.
            Assert.False(page.DisplayError || page.DisplayConnectError);
        }

        /// <summary>
        /// The printer here is known only through its Wi-Fi set-up network, so the computer must
        /// join it, send the profile, then return to Home.
        /// </summary>
        [Fact]
        public async Task SetUpThroughThePrintersSetUpNetwork_JoinsIt_SendsTheProfile_AndGoesBackToTheHomeNetwork()
        {
            using var p = PrinterStandIn.Start();
            var computerWifi = new ComputerWifi();
            var (page, helper) = Page(computerWifi);
            helper.ConnectionTypeSelected = ConnectionType.Wifi;
            // Only PrinterInfo is set; the set-up network's SSID is what leads the page to join
            // it.
            helper.PrinterInfo = Printer(p, "DIRECT-12-IXVEVO Setup");

            await Run(page, helper);

            // Exactly two Wi-Fi calls in this order: join the printer's network, then leave it for
            // Home.
            Assert.Equal(new[] { "join DIRECT-12-IXVEVO Setup", "leave DIRECT-12-IXVEVO Setup for Home" }, computerWifi.Calls);
            Assert.Contains(Hex(Home), p.Resources[DeviceResourcePaths.LedmWifiActiveProfile]);
            Assert.Equal(OobeProgressStates.AwcCmplt, helper.CurrentState);
            Assert.Equal(PrinterConnectionType.BeaconingAwc, helper.PrinterConnection);
            // The model name gains an "IXVEVO " prefix during this flow.
            Assert.Equal("IXVEVO " + PrinterStandIn.ModelName, helper.CurrentDevice.ModelName);
            Assert.Contains("NavigateTo " + PageId.OobePrinterConnected, _shell);
        }

        /// <summary>
        /// Port 1 on loopback is given as the printer's address, and the test expects nothing to
        /// answer there.
        /// </summary>
        [Fact]
        public async Task PrinterThatCannotBeReachedOnItsSetUpNetwork_ShowsTheConnectErrorAndStaysOnTheHomeNetwork()
        {
            var computerWifi = new ComputerWifi();
            var (page, helper) = Page(computerWifi);
            helper.PrinterInfo = new SmartAppDeviceDataContract(new DiscoveredDevice
            {
                Network = new DiscoveredNetwork { Address = "127.0.0.1:1", IpAddress = "127.0.0.1" },
                WiFi = new DiscoveredWiFi { Ssid = "DIRECT-12-IXVEVO Setup", Info = new DeviceWifiNetworkInfo { SSID = "DIRECT-12-IXVEVO Setup" } }
            }) { ModelName = PrinterStandIn.ModelName };

            await Run(page, helper);

            Assert.True(page.DisplayConnectError);
            Assert.Equal(OobeProgressStates.AwcFail, helper.CurrentState);
            Assert.Equal(PrinterConnectionType.BeaconingAwcError, helper.PrinterConnection);
            // The computer must not try to leave for Home when the printer was never reached.
            Assert.DoesNotContain(computerWifi.Calls, c => c.StartsWith("leave"));
            Assert.DoesNotContain("NavigateTo " + PageId.OobePrinterConnected, _shell);
        }

        /// <summary>
        /// The key here is five characters, and the test expects the page to reject it before
        /// sending anything.
        /// </summary>
        [Fact]
        public async Task KeyTooShortForTheNetwork_IsNotSentToThePrinter_AndTheErrorIsShown()
        {
            using var p = PrinterStandIn.Start();
            var (page, helper) = Page();
            helper.ConnectionTypeSelected = ConnectionType.TempUsb;
            helper.CurrentDevice = helper.PrinterInfo = Printer(p);
            helper.ConnectedWifiNetworkSecurityKey = "short";

            await Run(page, helper);

            Assert.True(page.DisplayError);
            Assert.True(page.DisplayGenericErrorText);
            Assert.Equal(OobeProgressStates.AwcFail, helper.CurrentState);
            // No write to the Wi-Fi profile path reached the printer at all, not just none holding
            // this key.
            Assert.DoesNotContain(p.SettingsReceived, s => s.Path == DeviceResourcePaths.LedmWifiActiveProfile);
            Assert.DoesNotContain("NavigateTo " + PageId.OobePrinterConnected, _shell);
        }

        /// <summary>
        /// The same short-key failure, but the printer has the E2E business model and an Ethernet
        /// port.
        /// </summary>
        [Fact]
        public async Task FailedSetUpOfAPrinterSoldWithItsSuppliesService_OffersEthernetInstead()
        {
            using var p = PrinterStandIn.Start();
            var (page, helper) = Page();
            helper.ConnectionTypeSelected = ConnectionType.TempUsb;
            helper.CurrentDevice = helper.PrinterInfo = Printer(p);
            helper.ConnectedWifiNetworkSecurityKey = "short";
            helper.PrinterBizModel = BizModelEnum.E2E;
            helper.PrinterHasEthernetPort = true;

            await Run(page, helper);

            // For such a printer the Ethernet offer replaces the generic error.
            Assert.True(page.ShowTryEthernetError);
            Assert.True(page.ShowTryEthernetButton);
            Assert.False(page.DisplayError);
        }

        /// <summary>
        /// The printer is first made to report that it does not allow internet during set-up, so
        /// choosing internet has to write it back.
        /// </summary>
        [Fact]
        public async Task ChoosingInternetDuringSetUp_IsWrittenToThePrintersSetUpStatus_AndSetUpMovesOn()
        {
            using var p = PrinterStandIn.Start();
            // Edits the JSON text of the printer's set-up status resource in place; the later
            // assertion reads the same resource back.
            p.Resources[DeviceResourcePaths.CdmSetupStatus] = p.Resources[DeviceResourcePaths.CdmSetupStatus].Replace("\"allowsInternetDuringOobe\":true", "\"allowsInternetDuringOobe\":false");
            var (_, helper) = Page();
            helper.CurrentDevice = Printer(p);
            var page = new OobeConnectToInternetViewModel(helper.DeviceManager, _logger);
            page.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper });

            // Initialize is started without await; the loop below waits for its data instead.
            page.Initialize();
            // Waits up to 100 × 50 ms for the page to finish loading before the button is pressed,
            // so the choice is made on loaded data.
            for (int i = 0; i < 100 && page.WaitingForData; i++)
            {
                await Task.Delay(50);
            }
            await page.RightButtonHandler(true);

            // The choice has reached the printer: its set-up status now allows internet during
            // set-up.
            Assert.Contains("\"allowsInternetDuringOobe\":true", p.Resources[DeviceResourcePaths.CdmSetupStatus]);
            Assert.Contains("NavigateTo " + PageId.OobeSetRegionLanguage, _shell);
        }

        /// <summary>
        /// The printer reports client software as active; declining must set the coordination back
        /// to clientNone.
        /// </summary>
        [Fact]
        public async Task DecliningInternetDuringSetUp_HandsTheSetUpBackToThePrinter_AndSkips()
        {
            using var p = PrinterStandIn.Start();
            p.Resources[DeviceResourcePaths.CdmSetupStatus] = p.Resources[DeviceResourcePaths.CdmSetupStatus].Replace("clientNone", "clientSoftwareActive");
            var (_, helper) = Page();
            helper.CurrentDevice = Printer(p);
            var page = new OobeConnectToInternetViewModel(helper.DeviceManager, _logger);
            page.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper });

            // No Initialize here; the handler is pressed straight after FirstTimeInit.
            await page.RightButtonHandler(false);

            Assert.Contains("\"clientCoordination\":\"clientNone\"", p.Resources[DeviceResourcePaths.CdmSetupStatus]);
            Assert.Contains("NavigateTo " + PageId.OobeSetRegionLanguage, _shell);
        }

        /// <summary>
        /// Three networks, the middle one with an empty SSID: [Home, "", Office]. If the nameless
        /// one is left out, the list shows [Home, Office] and index 1 is Office; if it were kept,
        /// index 1 would be the empty name.
        /// </summary>
        [Fact]
        public void NetworkPickedOnTheWifiPage_AfterOneWithNoName_IsTheNetworkSelected()
        {
            var (_, helper) = Page();
            var vm = new OobeSelectWifiPasswordViewModel(helper.DeviceManager, _logger) { HelperObject = helper };
            foreach (var ssid in new[] { Home, string.Empty, "Office" })
            {
                vm.WirelessNetworksSource.Add(new DeviceWifiNetworkInfo { SSID = ssid });
            }
            // Builds the real macOS page from the ConnectClient storyboard, then reaches its
            // private members by reflection.
            var page = (global::Oobe.ConnectClient.SelectWifiPasswordViewController)AppKit.NSStoryboard.FromName("ConnectClient", null).InstantiateControllerWithIdentifier("SelectWifiID");
            var type = page.GetType();
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            // Swaps in the view model above so the page reads these three networks.
            type.GetField("_vm", Private).SetValue(page, vm);
            var list = (AppKit.NSComboBox)type.GetProperty("cmbBox", Private).GetValue(page);

            // The page lists the networks that have a name; the user picks the second one in the list.
            type.GetMethod("LoadWirelessInfo", Private).Invoke(page, null);
            // Index 1 in the combo box, which the assertions expect to be Office.
            list.SelectItem(1);
            // Raises the page's selection handler by hand, since SelectItem here is made in code
            // rather than by the user.
            type.GetMethod("CmbBox_SelectionChanged", Private).Invoke(page, new object[] { list, EventArgs.Empty });

            Assert.Equal("Office", list.SelectedValue.ToString());
            // The handler must copy the picked network into the view model, not just the combo
            // box.
            Assert.Equal("Office", vm.SelectedWifiNetwork.SSID);
        }

        /// <summary>
        /// Same start as the internet test above, but it only checks that the next page is opened
        /// once.
        /// </summary>
        [Fact]
        public async Task ChoosingInternetWhenThePrinterDoesNotAllowItYet_OpensTheNextPageOnce()
        {
            using var p = PrinterStandIn.Start();
            p.Resources[DeviceResourcePaths.CdmSetupStatus] = p.Resources[DeviceResourcePaths.CdmSetupStatus].Replace("\"allowsInternetDuringOobe\":true", "\"allowsInternetDuringOobe\":false");
            var (_, helper) = Page();
            helper.CurrentDevice = Printer(p);
            var page = new OobeConnectToInternetViewModel(helper.DeviceManager, _logger);
            page.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper });

            page.Initialize();
            for (int i = 0; i < 100 && page.WaitingForData; i++)
            {
                await Task.Delay(50);
            }
            await page.RightButtonHandler(true);

            // Exactly one navigation to the region and language page; a second one fails the test.
            Assert.Single(_shell, c => c == "NavigateTo " + PageId.OobeSetRegionLanguage);
        }

        /// <summary>
        /// Removes the model family element from the printer's product configuration before Try
        /// Again is pressed.
        /// </summary>
        [Fact]
        public async Task TryingAgainWithAPrinterThatNamesNoModelFamily_ShowsItConnected()
        {
            using var p = PrinterStandIn.Start();
            // Drops every MakeAndModelFamily element, with or without a namespace prefix and with
            // any attributes, so the printer's answer names no model family.
            p.Resources["/DevMgmt/ProductConfigDyn.xml"] = System.Text.RegularExpressions.Regex.Replace(p.Resources["/DevMgmt/ProductConfigDyn.xml"], @"<(\w+:)?MakeAndModelFamily\b[^>]*>[^<]*</(\w+:)?MakeAndModelFamily>", string.Empty);
            var (_, helper) = Page();
            helper.CurrentDevice = Printer(p);
            var connected = new OobePrinterConnectedViewModel(helper.DeviceManager, new IXVEVO.Jarvis.Storage.AppSettings(null), _logger, new IXVEVO.Jarvis.DevSettings.DeveloperSettings());
            connected.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty });

            // Try Again is pressed without Initialize first; the page has to load the printer on
            // its own.
            await connected.TryAgainButtonHandler();

            Assert.False(connected.ShowDeviceConnectionError);
            Assert.False(connected.ShowUnsupportedMessage);
            Assert.False(connected.WaitingForData);
        }

        /// <summary>
        /// Each of two statuses runs on a fresh page and helper; only a missing internet connection
        /// counts as an internet fault.
        /// </summary>
        [Fact]
        public async Task NetworkSettingsThatCannotBeRead_ShowTheInternetCheckOnlyWhenItFindsAFault()
        {
            // The summary page needs the network information strings as well as the set-up ones.
            ResourceModule.Register<NetworkInformationResources.OSX.NetworkInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            foreach (var (status, internetFault) in new[] { (NetworkDiagnosticsStatus.ResultNoErrors, false), (NetworkDiagnosticsStatus.DeviceNoInternetConnection, true) })
            {
                var (_, helper) = Page();
                // Port 1 on loopback, so reading the printer's network settings is expected to
                // fail.
                helper.CurrentDevice = new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = "127.0.0.1:1", IpAddress = "127.0.0.1" } });
                // The internet check always reports status, whatever the page asks.
                helper.SetupUtils = InternetCheck.Create(status);
                var page = new OobeNetworkSummaryViewModel(helper.DeviceManager, _logger);
                page.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty });

                await page.Initialize();

                // The internet-check failure shows only for the fault status, and the other
                // failure view only for the other, so exactly one of the two is on show each time.
                Assert.Equal(internetFault, page.ShowIccFail);
                Assert.Equal(!internetFault, page.ShowNonIccFail);
            }
        }

        /// <summary>
        /// Cloud-invoked flow: joining the computer's own network fails for a bad key.
        /// </summary>
        [Fact]
        public async Task WrongKeyForTheComputersNetworkInTheCloudInvokedFlow_StopsWaitingAndEnablesContinue()
        {
            // Null constructor arguments; only the Wi-Fi adapter, target network and telemetry
            // holder are given.
            var helper = new IXVEVO.CloudInvokedFlow.CloudInvokedFlowHelper(null, null, null, _logger)
            {
                WifiAdapter = new ComputerWifi { JoinResult = WifiConnectResult.Failed_InvalidCredential },
                ComputerConnectWifiInfo = new DeviceWifiNetworkInfo { SSID = Home },
                SsidTelemetryData = new IXVEVO.CloudInvokedFlow.Abstractions.SsidAnalaticsData()
            };
            // The stored key for Home, which the adapter above rejects.
            helper.WifiPasswordList[Home] = "wrong123";
            var page = new IXVEVO.ExtensionsVm.CloudInvokedFlow.CifPrinterConnectionsViewModel();
            // Labels answers every string id with the id itself; the other services stay null.
            page.FirstTimeInit(new IXVEVO.CloudInvokedFlow.Abstractions.CIFExtCommandEventArgs { CifHelper = helper }, new Labels(), new Labels(), null, null, null, _logger);

            await page.Initialize();

            // After the failed join the page must stop waiting and let the user carry on.
            Assert.False(page.WaitingForData);
            Assert.True(page.EnableContinueButton);
        }

        /// <summary>
        /// A USB printer without SmartClick, never seen on the network, must still end up on the
        /// found-printer page.
        /// </summary>
        [Fact]
        public async Task UsbPrinterWithoutSmartClickNotFoundOnTheNetwork_StopsWaitingAndOpensTheFoundPrinterPage()
        {
            var (_, helper) = Page(new ComputerWifi());
            helper.ConnectionTypeSelected = ConnectionType.Wifi;
            // Starts from the first association check, as if the printer had just been sent the
            // network.
            helper.CurrentState = OobeProgressStates.CheckAssoc1;
            helper.CurrentDevice = new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = "127.0.0.1:1", IpAddress = "127.0.0.1" } }) { IsSmartClickEnabled = false };
            // Another printer is on the network; the one set up never shows up there.
            helper.SetupUtils = PrinterSearch.Create(new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = "127.0.0.2:1", IpAddress = "127.0.0.2" } }));
            // The wait page takes only the logger; the helper comes through FirstTimeInit.
            var wait = new OobeWaitForPrinterViewModel(_logger);
            wait.FirstTimeInit(new OobeExtCommandEventArgs { OobeSetupHelper = helper, LaunchFrom = string.Empty });

            await wait.Initialize();

            // The search found only another printer, yet the page must stop waiting rather than
            // keep searching.
            Assert.False(wait.WaitingForData);
            Assert.Equal("NavigateTo " + PageId.OobeDiscoveredPrinterFound, _shell.Last(c => c.StartsWith("NavigateTo")));
        }

        /// <summary>
        /// The computer's Wi-Fi adapter: joining gives the result set (success unless set otherwise),
        /// leaving a network always works, and each is recorded.
        /// </summary>
        sealed class ComputerWifi : IWifiAdapter
        {
            /// <summary>
            /// Each join and leave, in call order, as "join ssid" or "leave printerSsid for ssid".
            /// </summary>
            public List<string> Calls { get; } = new List<string>();
            /// <summary>
            /// Success unless a test sets another result; leaving ignores it.
            /// </summary>
            public WifiConnectResult JoinResult { get; set; } = WifiConnectResult.Success;
            public ILogHelper Logger { get; set; }

            /// <summary>
            /// The computer is on Home over AES-encrypted Wi-Fi.
            /// </summary>
            public Task<List<INetworkInfo>> GetConnectedProfiles() =>
                Task.FromResult(new List<INetworkInfo> { new ConnectedNetworkInfo { Ssid = Home, IsWifi = true, EncryptionType = WifiEncryptionType.AesCrypt } });

            /// <summary>
            /// No networks are visible, whatever the arguments.
            /// </summary>
            public Task<List<IWifiNetworkInfo>> GetAvailableNetworksAsync(string connectedSsid, bool rescan) => Task.FromResult(new List<IWifiNetworkInfo>());

            public Task<WifiConnectResult> ConnectAsync(string ssid, string securityKey)
            {
                Calls.Add("join " + ssid);
                return Task.FromResult(JoinResult);
            }

            /// <summary>
            /// Forwards only the SSID and key; useSecurityKey is ignored, and a null network is
            /// recorded as joining a null SSID.
            /// </summary>
            public Task<WifiConnectResult> ConnectAsync(IWifiNetworkInfo network, bool useSecurityKey = false, string securityKey = null) => ConnectAsync(network?.SSID, securityKey);

            public Task<WifiConnectResult> DisconnectAsync(string printerSsid, string ssid, string securityKey)
            {
                Calls.Add($"leave {printerSsid} for {ssid}");
                return Task.FromResult(WifiConnectResult.Success);
            }

            /// <summary>
            /// Always reports Home; the encryption callback is never called.
            /// </summary>
            public string GetWifiConnectedSSID(Action<WifiEncryptionType> encryptionType) => Home;
        }

        /// <summary>
        /// Resource strings: each id is answered as its text.
        /// </summary>
        sealed class Labels : IResourceInstance
        {
            /// <summary>
            /// Resource strings answered as their own ids, so pages can be built without a resource
            /// module.
            /// </summary>
            public string AssetsFolder { get; set; }
            public void Initialize(string module, Assembly moduleAssembly, string language = null) { }
            public void Initialize(Assembly assembly, string relativePath, object caller) { }
            /// <summary>
            /// The text for an id is the id itself.
            /// </summary>
            public string GetString(string id) => id;
            /// <summary>
            /// No images.
            /// </summary>
            public Uri GetImageUri(string imageName) => null;
        }

        /// <summary>
        /// The set-up utilities' internet check: it runs and reports the status given.
        /// </summary>
        public class InternetCheck : DispatchProxy
        {
            /// <summary>
            /// Replaces ISetupUtils with a proxy that allows only the internet check and reports a
            /// fixed status.
            /// </summary>
            NetworkDiagnosticsStatus _status;

            /// <summary>
            /// DispatchProxy.Create gives an object of a generated subclass of InternetCheck, so
            /// the cast through object reaches its field to set the status.
            /// </summary>
            public static ISetupUtils Create(NetworkDiagnosticsStatus status)
            {
                var utils = DispatchProxy.Create<ISetupUtils, InternetCheck>();
                ((InternetCheck)(object)utils)._status = status;
                return utils;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Any other call on the set-up utilities fails the test here.
                Assert.Equal(nameof(ISetupUtils.PerformInternetDiagnostics), targetMethod.Name);
                ((Action<NetworkDiagnosticsStatus>)args[1])(_status);
                // The check itself reports true.
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// The set-up utilities' printer search on this computer: each search finds the printers
        /// given.
        /// </summary>
        public class PrinterSearch : DispatchProxy
        {
            /// <summary>
            /// Replaces ISetupUtils with a proxy that answers printer searches and the system
            /// utilities property only.
            /// </summary>
            List<SmartAppDeviceDataContract> _printers;

            /// <summary>
            /// Copies the given printers, so later changes to the argument array do not reach the
            /// proxy.
            /// </summary>
            public static ISetupUtils Create(params SmartAppDeviceDataContract[] printers)
            {
                var utils = DispatchProxy.Create<ISetupUtils, PrinterSearch>();
                ((PrinterSearch)(object)utils)._printers = printers.ToList();
                return utils;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Property reads arrive as calls to their getter methods, hence the "get_" name.
                if (targetMethod.Name == "get_" + nameof(ISetupUtils.SystemUtilities))
                {
                    return new HPSystemUtilities();
                }
                // Any call other than the printer search or that property fails the test.
                Assert.Equal(nameof(ISetupUtils.DiscoverPrinters), targetMethod.Name);
                // A new list each time, so a caller that changes one result cannot change the next
                // search.
                return Task.FromResult(_printers.ToList());
            }
        }

        /// <summary>
        /// The shell's title bar and navigation: each call is recorded as its name and first
        /// argument.
        /// </summary>
        public class RecordingShell : DispatchProxy
        {
            /// <summary>
            /// Replaces IShellTitleBar with a proxy that records each call in the list shared with
            /// the test and returns defaults.
            /// </summary>
            List<string> _calls;

            public static IShellTitleBar Create(List<string> calls)
            {
                // The cast through object reaches the generated proxy's field, as in the proxies
                // above.
                var shell = DispatchProxy.Create<IShellTitleBar, RecordingShell>();
                ((RecordingShell)(object)shell)._calls = calls;
                return shell;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Adds are serialised because pages may navigate from background tasks while
                // others record.
                lock (_calls)
                {
                    // The name, a space and the first argument, trimmed:
                    // NavigateTo(PageId.OobePrinterConnected) is recorded as "NavigateTo " plus
                    // that id, and a call with no arguments as its name alone.
                    _calls.Add((targetMethod.Name + " " + args?.FirstOrDefault()).Trim());
                }
                var type = targetMethod.ReturnType;
                // Awaited calls finish at once.
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }
                // For Task<T> it builds Task.FromResult<T> by reflection and passes default(T): a
                // new zero value for value types, null otherwise.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }
                // Other value returns get their default value; void and reference returns get
                // null.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
