/*
 * Runs the virtual alerts and supplies shop view models against a PrinterStandIn, reached through
 * the program's own device stack, and a CloudResponder that records each request it receives.
 * ManagerOf builds that device stack and selects a device pointing at the printer; both classes
 * here use it, and so does SystemSettingsTests. In PrinterServiceTests every test gets its own
 * printer, responder and settings folder. RedirectingHttpProvider sends each service call made by
 * the view model to the responder. Each test checks the value returned as well as the recorded
 * requests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionsVm.ShopForSuppliesVm;
using IXVEVO.ExtensionsVm.VirtualAlerts;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using Stubs.Printer;
using Tests.Jarvis.Web;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.ExtDev
{
    /// <summary>
    /// View models that read the selected printer (the printer stand-in, over the program's device
    /// operations) and ask a cloud service about it (a responder on this machine).
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class PrinterServiceTests : IDisposable
    {
        /// <summary>
        /// Started per test instance and stopped in Dispose, so no two tests share a printer.
        /// </summary>
        readonly PrinterStandIn _printer = PrinterStandIn.Start();
        readonly CloudResponder _cloud = new CloudResponder();
        readonly SettingsFixture _settings = new SettingsFixture();
        readonly DeviceManager<SmartAppDeviceDataContract> _deviceManager;

        public PrinterServiceTests()
        {
            // Set in the constructor because it needs _printer, and a field initializer cannot
            // refer to another instance field.
            _deviceManager = ManagerOf(_printer);
        }

        /// <summary>
        /// A device manager over the program's device operations with the printer selected.
        /// </summary>
        internal static DeviceManager<SmartAppDeviceDataContract> ManagerOf(PrinterStandIn printer)
        {
            // This single protocol provider, which makes an HPHttpProvider through its factory, is
            // shared by the service provider and all three handlers below.
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
            // Only the device operation is supplied; every other dependency is passed as null.
            var manager = new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, null, null, null);
            var host = printer.Address.Split(':')[0];
            manager.SelectedItem = new SmartAppDeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = host, IsOnline = true } })
            {
                // These values are set by hand; the registration test later looks for this serial
                // in the request it sends.
                ModelName = "OfficeJet 9000",
                SerialNumber = "SN123",
            };
            return manager;
        }

        public void Dispose()
        {
            _printer.Dispose();
            _cloud.Dispose();
            _settings.Dispose();
        }

        [Fact]
        public async Task UnreadPromotionsAreCountedAfterThePrinterIsRegistered()
        {
            var optIn = new ContentCommonHelper(_settings.AppSettings, "6.2") { AppSettingsXml = "HPSmartSettings.xml" };
            // Promotions are only counted after this opt-in is saved; the last test shows that
            // without it no request is sent.
            Assert.True(await optIn.SaveVirtualAlertsPromoOptinSetting(true));
            _cloud.Answer("/mns/api/v2/events/buildwithreferenceid", body => (200, ""));
            // The count answer depends on the body: 2 when it asks for MessageStatus 3, otherwise
            // 1. The expected total of 3 therefore needs exactly two count calls, one of each
            // kind, which the last assertion also checks.
            _cloud.Answer("/mns/api/v1/messages/count", body =>
                (200, "<CountMessagesResponse><MessagesCount>" + (body.Contains("<MessageStatus>3</MessageStatus>") ? 2 : 1) + "</MessagesCount></CountMessagesResponse>"));
            var vm = new VirtualAlertsViewModel(_deviceManager, new RedirectingHttpProvider(_cloud.BaseUrl), _settings.AppSettings, null, null, new SystemInfo())
            {
                AppSettingsXml = "HPSmartSettings.xml"
            };

            // The view model is expected to sum the two count answers, 2 + 1 = 3.
            Assert.Equal(3, await vm.CheckForPromotions(MessageType.Unread, ActionType.SuppliesSelected, false));

            // The first recorded request must be the registration, so it is sent before any count.
            var build = _cloud.Requests[0];
            Assert.StartsWith("POST /mns/api/v2/events/buildwithreferenceid", build.Request);
            Assert.Contains("SuppliesSelected", build.Body);
            // The body is unescaped before the search, so an encoded serial still matches.
            Assert.Contains("SN123", Uri.UnescapeDataString(build.Body));
            var device = (SmartAppDeviceDataContract)_deviceManager.SelectedItem;
            // MnsReferenceId is read from the selected device after the call, so the view model
            // must have stored the id it sent there.
            Assert.Contains(device.MnsReferenceId, build.Body);
            Assert.Equal(2, _cloud.Requests.Count(r => r.Request.StartsWith("POST /mns/api/v1/messages/count")));
        }

        [Fact]
        public async Task RegistrationSendsThePrinterTreesTheServiceAsksFor()
        {
            var optIn = new ContentCommonHelper(_settings.AppSettings, "6.2") { AppSettingsXml = "HPSmartSettings.xml" };
            Assert.True(await optIn.SaveVirtualAlertsPromoOptinSetting(true));
            // The event manager answers with a list that names one printer tree,
            // DevMgmt/ConsumableConfigDyn.xml, which the registration should then attach.
            _cloud.Answer("/SSEventManager/EventManager", body => (200, "<ROUTE_RESPONSE><ACTION><ACTION_TYPE>LEDMListResponse</ACTION_TYPE><ACTION_PARAMETERS><ACTION_PARAMETER name=\"PayloadData\"><ACTION_PARAMETER_VALUES>"
                + "<ACTION_PARAMETER_VALUE>DevMgmt/ConsumableConfigDyn.xml</ACTION_PARAMETER_VALUE></ACTION_PARAMETER_VALUES></ACTION_PARAMETER></ACTION_PARAMETERS></ACTION></ROUTE_RESPONSE>"));
            _cloud.Answer("/mns/api/v2/events/buildwithreferenceid", body => (200, ""));
            _cloud.Answer("/mns/api/v1/messages/count", body => (200, "<CountMessagesResponse><MessagesCount>1</MessagesCount></CountMessagesResponse>"));
            var vm = new VirtualAlertsViewModel(_deviceManager, new RedirectingHttpProvider(_cloud.BaseUrl), _settings.AppSettings, null, null, new SystemInfo())
            {
                AppSettingsXml = "HPSmartSettings.xml"
            };

            // The count responder always answers 1, and the expected result is 1.
            Assert.Equal(1, await vm.CheckForPromotions(MessageType.New, ActionType.PrinterSelected, true));

            // Single fails if the registration was sent more than once.
            var build = _cloud.Requests.Single(r => r.Request.StartsWith("POST /mns/api/v2/events/buildwithreferenceid"));
            Assert.Contains("Content-ID: DevMgmt/ConsumableConfigDyn.xml", build.Body);
            // "Content-ID: DevMgmt/ConsumableConfigDyn.xml" is 43 characters long, and skipping 40
            // passes the 39 that end with ConsumableConfigDyn. The second match must therefore
            // come later in the body, from the tree content that follows the part header.
            Assert.Contains("ConsumableConfigDyn", build.Body.Substring(build.Body.IndexOf("Content-ID: DevMgmt/ConsumableConfigDyn.xml") + 40));
        }

        [Fact]
        public async Task WithoutPromotionOptInNothingIsAskedAndNothingCounted()
        {
            var vm = new VirtualAlertsViewModel(_deviceManager, new RedirectingHttpProvider(_cloud.BaseUrl), _settings.AppSettings, null, null, new SystemInfo())
            {
                AppSettingsXml = "HPSmartSettings.xml"
            };

            // Without the saved opt-in the call returns 0 and the responder receives no request at
            // all, not even the registration.
            Assert.Equal(0, await vm.CheckForPromotions(MessageType.New, ActionType.PrinterSelected, false));
            Assert.Empty(_cloud.Requests);
        }
    }

    /// <summary>
    /// The supplies shop of the selected printer; the resource registry is static, so this runs
    /// in its collection.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class SuppliesShopTests
    {
        [Fact]
        public async Task SuppliesShopAddressNamesThePrinterModelTheDeviceReports()
        {
            var owner = new object();
            // The registration is removed in finally, even when an assertion fails, so the next
            // test in the collection starts with an empty registry.
            ResourceModule.Register<ShopForSuppliesResources.OSX.ShopForSuppliesResourceModule, Instance>(owner);
            try
            {
                using var printer = PrinterStandIn.Start();
                var deviceManager = PrinterServiceTests.ManagerOf(printer);
                var vm = new ShopForSuppliesVm(deviceManager, new SystemInfo(), new LogHelper(null));

                // Passing "mac" as the platform leads to the gpc_mac app name checked below.
                var uri = await vm.GetShopForSuppliesUri(deviceManager.SelectedItem, "mac");

                Assert.StartsWith("https://supplies.example/SureSupply/?AppName=gpc_mac", uri.AbsoluteUri);
                // Product_Name must equal the escaped PrinterStandIn.MakeAndModel, the name the
                // printer reports, rather than the ModelName set in ManagerOf.
                Assert.Contains("Product_Name=" + Uri.EscapeDataString(PrinterStandIn.MakeAndModel), uri.AbsoluteUri);
                Assert.Contains("&loc=", uri.AbsoluteUri);
                // WaitingForData must be cleared by the time the call returns.
                Assert.False(vm.WaitingForData);
            }
            finally
            {
                ResourceModule.UnregisterAll();
            }
        }

        [Fact]
        public async Task SuppliesShopOpensForAModelNameWithACommaAndNoSeriesName()
        {
            ResourceModule.Register<ShopForSuppliesResources.OSX.ShopForSuppliesResourceModule, Instance>(new object());
            try
            {
                using var printer = PrinterStandIn.Start();
                var vm = new ShopForSuppliesVm(PrinterServiceTests.ManagerOf(printer), new SystemInfo(), new LogHelper(null));

                // A new device is passed here instead of the selected one; its ModelName contains
                // a comma and has no series name.
                var uri = await vm.GetShopForSuppliesUri(new SmartAppDeviceDataContract { ModelName = "ENVY 6000, All-in-One" }, "mac");

                // Product_Name is then empty, yet an address is still built, with loc directly
                // after it.
                Assert.Contains("&Product_Name=&loc=", uri.AbsoluteUri);
                Assert.False(vm.WaitingForData);
            }
            finally
            {
                ResourceModule.UnregisterAll();
            }
        }
    }
}
