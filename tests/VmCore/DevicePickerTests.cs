using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Discovery.Wsd;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SysUtils;
using Tests.Jarvis.Discovery;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The device picker lists what discovery finds; a WS-Discovery answer on 127.0.0.1 stands in
    /// for a printer on the network.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class DevicePickerTests
    {
        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds at most, and checks before the first
        /// wait. When time runs out it returns without error, so the assertions that follow report
        /// the failure.
        /// </summary>
        private static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task PrinterThatDiscoveryFinds_IsListed_AndShownAsFoundWhenTheSearchStops()
        {
            // Registered before the picker exists, and removed in finally even when an assertion
            // fails.
            ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            try
            {
                // The responder answers with id 1111-2222, a device address on port 8631 and a
                // 1284-style id string. Its MFG and MDL parts, joined by a space, become the
                // listed model name.
                using (var printer = Responder.Wsd("1111-2222", "http://127.0.0.1:8631/1111-2222", "MFG:IXVEVO;MDL:OfficeJet 9000;"))
                {
                    // Multicast probes are sent to the responder's end point, so discovery hears
                    // from it alone.
                    var wsd = new WsdDiscoveryServer(new UdpMulticastClient(), new UdpUnicastClient(), null, null) { MulticastEndPoint = printer.EndPoint };
                    // Only a WSD provider, so the one printer listed can come only from the
                    // responder.
                    var discovery = new DeviceDiscoveryService(new IDeviceProvider[] { new WsdDeviceProvider(wsd, null) }, null, null);
                    var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                    var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                    var settings = new DeveloperSettings();
                    // A unique settings name gives this test its own local storage folder.
                    await settings.Initialize("DevicePickerTests-" + Guid.NewGuid().ToString("N"));
                    // Unlike the core view model tests, this manager also gets storage and the
                    // discovery service.
                    var manager = new DeviceManager<SmartAppDeviceDataContract>(null, new AppStorage(new HPFileSystem(settings, null), null), operation, null, discovery, null, null);
                    DeviceManagerActive.Register(manager);
                    var picker = new DevicePickerVm(manager, new ConnectionHelper(new TcpStreamClient(), null), null, null, null, null, null,
                        includeRecents: true, trickleDevices: false, platform: HP_Platform.MacOS);

                    await picker.LoadDevicesAsync();
                    // LoadDevicesAsync can return before anything is listed, hence the poll.
                    await Until(() => picker.DeviceVmList.Any());

                    var listed = picker.DeviceVmList.Single();
                    Assert.Equal("IXVEVO OfficeJet 9000", listed.ModelName);
                    Assert.Equal("127.0.0.1", listed.AddressString);
                    // The search is still running when the printer appears, so the picker is still
                    // busy.
                    Assert.True(picker.IsBusy);

                    // Stopping the search with one printer found moves the picker to
                    // DpFoundPrinters. The same view model object is then in the active and group
                    // lists, and busy is cleared.
                    picker.StopCommand.Execute(null);
                    await Until(() => picker.CurrentState == DevicePickerVm.DpState.DpFoundPrinters);

                    Assert.Equal(DevicePickerVm.DpState.DpFoundPrinters, picker.CurrentState);
                    Assert.Same(listed, picker.ActiveDeviceVmList.Single());
                    Assert.Contains(listed, picker.GroupDevices);
                    Assert.False(picker.ShowNoPrintersMessage);
                    Assert.False(picker.IsBusy);
                    // Removed inside the using, once the assertions have passed.
                    System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
                }
            }
            finally
            {
                ResourceModule.Unregister(ResourceModuleId.DevicePicker);
                ResourceModule.Unregister(ResourceModuleId.PrinterInformation);
            }
        }

        [Fact]
        public async Task WithDebugLogging_TheSearchThatStops_StillShowsThePrinterAsFound()
        {
            ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            // Created outside try so that finally can reach its folder.
            var settings = new DeveloperSettings();
            try
            {
                using (var printer = Responder.Wsd("1111-3333", "http://127.0.0.1:8631/1111-3333", "MFG:IXVEVO;MDL:OfficeJet 9010;"))
                {
                    var wsd = new WsdDiscoveryServer(new UdpMulticastClient(), new UdpUnicastClient(), null, null) { MulticastEndPoint = printer.EndPoint };
                    var discovery = new DeviceDiscoveryService(new IDeviceProvider[] { new WsdDeviceProvider(wsd, null) }, null, null);
                    var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                    var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                    await settings.Initialize("DevicePickerTests-" + Guid.NewGuid().ToString("N"));
                    // Logging takes method entries and exits too.
                    await settings.UpdateMaxLogLevelValue((int)LogLevel.MethodEntryExit);
                    var manager = new DeviceManager<SmartAppDeviceDataContract>(null, new AppStorage(new HPFileSystem(settings, null), null), operation, null, discovery, null, null);
                    DeviceManagerActive.Register(manager);
                    // A LogHelper reading these settings, so the search runs with method entry and
                    // exit logging switched on.
                    var picker = new DevicePickerVm(manager, new ConnectionHelper(new TcpStreamClient(), null), null, null, null, null, new LogHelper(settings),
                        includeRecents: true, trickleDevices: false, platform: HP_Platform.MacOS);

                    await picker.LoadDevicesAsync();
                    await Until(() => picker.DeviceVmList.Any());
                    picker.StopCommand.Execute(null);
                    await Until(() => picker.CurrentState == DevicePickerVm.DpState.DpFoundPrinters);

                    Assert.Equal(DevicePickerVm.DpState.DpFoundPrinters, picker.CurrentState);
                    Assert.Contains(picker.DeviceVmList.Single(), picker.GroupDevices);
                }
            }
            finally
            {
                // Clears the active manager so that later tests do not reach this one.
                DeviceManagerActive.Register(null);
                ResourceModule.Unregister(ResourceModuleId.DevicePicker);
                ResourceModule.Unregister(ResourceModuleId.PrinterInformation);
                // The folder might not exist if the test stopped before Initialize, so it is
                // checked first.
                if (System.IO.Directory.Exists(settings.GetLocalStorageFolder()))
                {
                    System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
                }
            }
        }

        /// <summary>
        /// The picker signed in to the cloud, whose authorized printers the responder on 127.0.0.1
        /// answers with <paramref name="printers"/> (the JSON array of the portal's records); once the
        /// search is refreshed, <paramref name="check"/> runs on the picker.
        /// </summary>
        private async Task WithCloudPrinters(string printers, Func<DevicePickerVm, Task> check)
        {
            ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            var settings = new DeveloperSettings();
            try
            {
                using (var cloud = new CloudResponder())
                {
                    await settings.Initialize("DevicePickerTests-" + Guid.NewGuid().ToString("N"));
                    // Same order as CloudAt: the base URL is stored, then Init reads it, then the
                    // HTTP provider is set.
                    await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                    CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                    CommonConventionsPerServer.Singleton.SetHttpProvider(new HPHttpProvider());
                    // The given array is wrapped in the version envelope of the
                    // authorized-printers answer.
                    cloud.Answer("/hpc3/api/api/3/helper/print-anywhere/authorized-printers", _ => (200, "{\"version\":\"1.0\",\"printers\":" + printers + "}"));
                    // Encodes a JSON part as base64url without padding; the token joins an
                    // unsigned header, a subject claim and a literal signature text.
                    string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    var credentials = new MemoryCredentials(Part("{\"alg\":\"none\"}") + "." + Part("{\"sub\":\"user-1\"}") + ".sig");
                    // The expiry is stored as UTC ticks one hour ahead of now.
                    credentials.StoreCredential(new UserCredential(CredentialType.UserAccount, "AccessTokenExpiresAt", DateTime.UtcNow.AddHours(1).Ticks.ToString()));
                    var logonService = new LogonServiceHpid(null, credentials);
                    // The user signed in before opening the picker.
                    Assert.True(await logonService.FetchToken(new System.Collections.Generic.List<TokenLifetimeRequirement>(), false, null));
                    LogonServiceActive.Register(logonService);
                    // No device operation and a discovery service with no providers, so
                    // ConnectedService is the only source of printers.
                    var manager = new DeviceManager<SmartAppDeviceDataContract>(null, new AppStorage(new HPFileSystem(settings, null), null), null, null,
                        new DeviceDiscoveryService(new IDeviceProvider[0], null, null), null, null)
                    {
                        ConnectedService = new ConnectedService(new HPHttpProvider(), new HPFileSystem(settings, null), settings, new LogHelper(settings))
                    };
                    DeviceManagerActive.Register(manager);
                    var picker = new DevicePickerVm(manager, new ConnectionHelper(new TcpStreamClient(), null), null, null, null, null, null,
                        includeRecents: true, trickleDevices: false, platform: HP_Platform.MacOS);

                    // Starts the search; check runs right after it returns, so each check polls
                    // until its printers appear.
                    picker.RefreshDiscoveryCommand.Execute(null);
                    await check(picker);
                }
            }
            finally
            {
                // Active registrations are cleared first, then the modules and the settings
                // folder.
                DeviceManagerActive.Register(null);
                LogonServiceActive.Register(null);
                ResourceModule.Unregister(ResourceModuleId.DevicePicker);
                ResourceModule.Unregister(ResourceModuleId.PrinterInformation);
                if (System.IO.Directory.Exists(settings.GetLocalStorageFolder()))
                {
                    System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
                }
            }
        }

        /// <summary>The links of a cloud printer's record that lead to its print settings, status and IPP end point.</summary>
        private const string Links = "[{\"rel\":\"print_info\",\"href\":\"http://127.0.0.1/info\"},{\"rel\":\"device_status\",\"href\":\"http://127.0.0.1/status\"},{\"rel\":\"ipp_endpoint\",\"href\":\"ipp://127.0.0.1/ipp\"}]";

        [Fact]
        public async Task CloudPrinterWithoutMakeAndModel_IsListedUnderItsOwnershipName()
        {
            // The record has an ownership name but no make_and_model, so the display name falls
            // back to "Office printer".
            await WithCloudPrinters("[{\"roles\":[\"manages\"],\"ownership\":{\"id\":\"o-1\",\"name\":\"Office printer\"},\"printer_info\":{\"printer_id\":\"p-1\",\"serial_number\":\"SN-1\",\"links\":" + Links + "}}]", async picker =>
            {
                await Until(() => picker.ConnectedDeviceVmList.Any());

                var listed = Assert.Single(picker.ConnectedDeviceVmList);
                Assert.Equal("Office printer", listed.DisplayName);
                // RemotePrinter keeps the portal record as it was read, printer id included.
                Assert.Equal("p-1", listed.RemotePrinter.Printer_info.Printer_id);
            });
        }

        [Fact]
        public async Task CloudPrinterAfterOneWithoutPrinterId_IsListedToo()
        {
            // The first printer offers no remote printing, so its record has no printer id and no links.
            await WithCloudPrinters("[{\"roles\":[\"manages\"],\"ownership\":{\"id\":\"o-1\",\"name\":\"Home printer\"},\"printer_info\":{\"serial_number\":\"SN-1\",\"make_and_model\":\"DeskJet 1\",\"solutions\":[]}},"
                + "{\"roles\":[\"manages\"],\"ownership\":{\"id\":\"o-2\",\"name\":\"Office printer\"},\"printer_info\":{\"printer_id\":\"p-2\",\"serial_number\":\"SN-2\",\"make_and_model\":\"OfficeJet 2\",\"links\":" + Links + "}}]", async picker =>
            {
                // Both records must be listed, the first of which has no printer_id and no links.
                await Until(() => picker.ConnectedDeviceVmList.Count == 2);

                // Serial numbers tell the two apart, since the first has no printer id; they stay
                // in the order of the answer.
                Assert.Equal(new[] { "SN-1", "SN-2" }, picker.ConnectedDeviceVmList.Select(d => d.RemotePrinter.Printer_info.Serial_number));
            });
        }
    }
}
