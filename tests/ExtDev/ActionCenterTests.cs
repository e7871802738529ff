/*
 * Checks that an alert added to the PrinterStandIn's LEDM status document reaches the action
 * center's badge count and its list. Each test builds the same device-services stack over HTTP and
 * reads the status once through DeviceStatus. It then passes that object to the static badge check
 * and, in the first test, to the view model as well. A DeveloperSettings with a unique name
 * provides the local storage, and its folder is deleted at the end. The constructor registers the
 * device status resource module and Dispose unregisters it by id, inside a collection whose tests
 * do not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.ActionCenter;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Stubs.Printer;
using Xunit;

namespace Tests.ExtDev
{
    [Collection("ResourceModuleRegistry")]
    public class ActionCenterTests : IDisposable
    {
        public ActionCenterTests()
        {
            HPResourceInstance.Abstractions.ResourceModule.Register<DeviceStatusResources.OSX.DeviceStatusResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
        }

        public void Dispose() => HPResourceInstance.Abstractions.ResourceModule.Unregister(HPResourceInstance.Abstractions.ResourceModuleId.DeviceStatus);

        [Fact]
        public async Task ActionCenter_ListsTheAlertThePrinterReports()
        {
            using (var settings = new SettingsFixture())
            using (var printer = PrinterStandIn.Start())
            {
                // The printer reports an empty paper tray (alert string id 65583).
                var path = "/DevMgmt/ProductStatusDyn.xml";
                var doc = XDocument.Parse(printer.Resources[path]);
                // The alert table is found by local name alone, whatever namespace the document
                // gives it.
                var table = doc.Descendants().First(e => e.Name.LocalName == "AlertTable");
                // Taken from the table's first existing child, so the new alert's detail elements
                // share the namespace of the alerts already there, while its ID element uses the
                // table's own namespace.
                var dd = table.Elements().First().Name.Namespace;
                table.Add(new XElement(table.Name.Namespace + "Alert",
                    new XElement(table.Name.Namespace + "ProductStatusAlertID", "mediaEmpty"),
                    new XElement(dd + "StringId", "65583"),
                    new XElement(dd + "Severity", "Error"),
                    new XElement(dd + "AlertPriority", "1"),
                    new XElement(dd + "SequenceNum", "7")));
                // Writes the changed document back, so the printer serves it at this path from now
                // on.
                printer.Resources[path] = doc.ToString();

                // The LEDM, CDM and IPP handlers all share one protocol provider, which makes HTTP
                // providers through the factory given.
                var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                // Discovery with no providers, since the device below is given directly by
                // address.
                var manager = new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, new DeviceDiscoveryService(new IDeviceProvider[0], null, null), null, null);
                var device = new SmartAppDeviceDataContract(new DiscoveredDevice
                {
                    Uuid = "uuid:" + printer.Address,
                    DisplayName = "Printer " + printer.Address,
                    Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = "127.0.0.1", IsOnline = true, DnsHostName = PrinterStandIn.HostName },
                });
                manager.SelectedItem = device;
                var devSettings = new DeveloperSettings();
                // A GUID in the name gives each run its own local storage folder.
                await devSettings.Initialize("ActionCenterTests-" + Guid.NewGuid().ToString("N"));
                var fileSystem = new HPFileSystem(devSettings, null);
                var deviceStatus = new DeviceStatus(operation);
                try
                {
                    // The status must be read over LEDM first; both the badge check and the view
                    // model are then handed this DeviceStatus.
                    Assert.True(await deviceStatus.GetDeviceStatus(device, ProtocolType.Ledm));

                    // The badge count, as the home page asks for it, then the list itself.
                    var count = await ActionCenterViewModel.CheckActionCenterNotification(device, deviceStatus, fileSystem);
                    var actionCenter = new ActionCenterViewModel(manager, deviceStatus, new ConnectionHelper(null, null), fileSystem, new SystemInfo(), settings.AppSettings, new LogHelper(null));
                    await actionCenter.Init(null, new CommonUiHelper(), null, null, null, null, null, null);

                    Assert.Equal(1, count);
                    // The single entry's IORef is the StringId put into the alert, as an unsigned
                    // number.
                    Assert.Equal(65583u, actionCenter.ActionCenterList.Single().IORef);
                }
                finally
                {
                    // Removes the storage folder only if the run created it.
                    if (Directory.Exists(devSettings.GetLocalStorageFolder()))
                    {
                        Directory.Delete(devSettings.GetLocalStorageFolder(), true);
                    }
                }
            }
        }

        [Fact]
        public async Task ActionCenter_BadgeIsCountedAgainAfterACheckThatFailed()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var path = "/DevMgmt/ProductStatusDyn.xml";
                var doc = XDocument.Parse(printer.Resources[path]);
                var table = doc.Descendants().First(e => e.Name.LocalName == "AlertTable");
                var dd = table.Elements().First().Name.Namespace;
                table.Add(new XElement(table.Name.Namespace + "Alert",
                    new XElement(table.Name.Namespace + "ProductStatusAlertID", "mediaEmpty"),
                    new XElement(dd + "StringId", "65583"),
                    new XElement(dd + "Severity", "Error"),
                    new XElement(dd + "AlertPriority", "1"),
                    new XElement(dd + "SequenceNum", "7")));
                printer.Resources[path] = doc.ToString();

                var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                var device = new SmartAppDeviceDataContract(new DiscoveredDevice
                {
                    Uuid = "uuid:" + printer.Address,
                    DisplayName = "Printer " + printer.Address,
                    Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = "127.0.0.1", IsOnline = true, DnsHostName = PrinterStandIn.HostName },
                });
                var devSettings = new DeveloperSettings();
                await devSettings.Initialize("ActionCenterTests-" + Guid.NewGuid().ToString("N"));
                var deviceStatus = new DeviceStatus(operation);
                try
                {
                    Assert.True(await deviceStatus.GetDeviceStatus(device, ProtocolType.Ledm));

                    // A check whose storage cannot be saved fails; the next one still counts.
                    await Assert.ThrowsAnyAsync<Exception>(() => ActionCenterViewModel.CheckActionCenterNotification(device, deviceStatus, null));
                    // Real storage this time, and the one alert is still counted, so the failed
                    // check left nothing behind that hides it.
                    var count = await ActionCenterViewModel.CheckActionCenterNotification(device, deviceStatus, new HPFileSystem(devSettings, null));

                    Assert.Equal(1, count);
                }
                finally
                {
                    if (Directory.Exists(devSettings.GetLocalStorageFolder()))
                    {
                        Directory.Delete(devSettings.GetLocalStorageFolder(), true);
                    }
                }
            }
        }
    }
}
