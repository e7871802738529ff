/*
 * Builds the home page view model as the main controller does and checks what it shows for a
 * printer reached over HTTP. It covers status and supplies, a firmware update the printer holds,
 * the offline state with supplies kept from an earlier read, and a job count of zero when the
 * print service fails. Manager, MainPage and Device put together the device-services stack, a view
 * model with mostly null services and a device contract for the PrinterStandIn's address. The last
 * test points the server conventions at a local responder and registers a logon, which it clears
 * in finally.
 */
using System;
using System.Threading.Tasks;
using DryIoc;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.MainPage;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using Stubs.Printer;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.ExtDev
{
    /// <summary>
    /// The home page as the main controller opens it: constructed and initialized, it shows the
    /// selected printer, read through the device services from the printer stand-in.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class MainPageTests
    {
        private static DeviceManager<SmartAppDeviceDataContract> Manager()
        {
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
            // No discovery provider: a printer that does not answer stays offline when refreshed.
            var discovery = new DeviceDiscoveryService(new IDeviceProvider[0], null, null);
            return new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, discovery, null, null);
        }

        private static MainPageViewModel MainPage(IDeviceManager manager)
        {
            // Only the logger, the settings file name, the version and a start time in ticks are
            // given; every other service is null.
            return new MainPageViewModel(manager, null, null, null, null, null, null, "HPSmartSettings.xml", false, null, null, null, null,
                new LogHelper(null), "1.0", null, DateTime.Now.Ticks);
        }

        private static async Task UntilRead(DeviceVm device)
        {
            // Polls every 100 ms up to 100 times, about 10 seconds, until no update is running and
            // supplies are present; it returns either way, so a read that never finishes shows up
            // in the asserts.
            for (var i = 0; i < 100 && (device.DeviceUpdateInProgress || device.SuppliesData == null || device.SuppliesData.Count == 0); i++)
            {
                await Task.Delay(100);
            }
        }

        private static SmartAppDeviceDataContract Device(PrinterStandIn printer)
        {
            return new SmartAppDeviceDataContract(new DiscoveredDevice
            {
                Uuid = "uuid:" + printer.Address,
                DisplayName = "Printer " + printer.Address,
                Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = "127.0.0.1", IsOnline = true, DnsHostName = PrinterStandIn.HostName },
            });
        }

        [Fact]
        public async Task MainPage_ShowsTheSelectedPrintersStatusAndSupplies()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var manager = Manager();
                manager.SelectedItem = Device(printer);
                var page = MainPage(manager);

                await page.Initialize(null, null, null);
                await UntilRead(page.DeviceViewModel);

                Assert.Same(manager.SelectedItem, page.DeviceViewModel.DeviceModel);
                Assert.True(page.CarouselViewModel.IsSelectedItem);
                Assert.Equal(StatusType.Ready, page.DeviceViewModel.CompositeStatusVm.PrinterStatus);
                Assert.Equal(4, page.DeviceViewModel.SuppliesData.Count);
                Assert.False(page.ShowFWUpdatePending);
            }
        }

        [Fact]
        public async Task MainPage_PrinterHoldingAnUpdate_ShowsThePendingUpdateAndNotTheUpdateScreen()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var path = "/FirmwareUpdate/WebFWUpdate/State";
                // Turns the firmware update state the printer reports from idle to pending.
                printer.Resources[path] = printer.Resources[path].Replace(">idle<", ">pending<");
                var manager = Manager();
                manager.SelectedItem = Device(printer);
                var page = MainPage(manager);

                // No UntilRead here: the pending flag must already be set once Initialize returns.
                await page.Initialize(null, null, null);

                Assert.True(page.ShowFWUpdatePending);
                Assert.False(page.ShowFWUpdateScreen);
                Assert.False(page.ShowFwUpdateProgressBar);
            }
        }

        [Fact]
        public async Task MainPage_PrinterThatNoLongerAnswers_ShowsItOfflineWithItsKeptSupplies()
        {
            var manager = Manager();
            SmartAppDeviceDataContract device;
            using (var printer = PrinterStandIn.Start())
            {
                device = Device(printer);
                manager.SelectedItem = device;
                // This first page reads status and supplies while the printer still answers.
                var first = MainPage(manager);
                await first.Initialize(null, null, null);
                await UntilRead(first.DeviceViewModel);
            }
            // The PrinterStandIn is disposed and the device is marked offline; a second page over
            // the same manager and device must still show the four supplies read before.
            device.Discovery.Network.IsOnline = false;
            var page = MainPage(manager);

            await page.Initialize(null, null, null);
            await UntilRead(page.DeviceViewModel);

            Assert.False(page.DeviceViewModel.IsOnline);
            Assert.Equal(4, page.DeviceViewModel.SuppliesData.Count);
            Assert.Equal(StatusType.PrinterOffline, page.DeviceViewModel.CompositeStatusVm.PrinterStatus);
            Assert.False(page.ShowSetupButton);
        }

        [Fact]
        public async Task MainPage_PrintServiceFailingTheJobCount_CountsNoJobsWaiting()
        {
            using (var cloud = new CloudResponder())
            {
                // The user endpoint answers 500, so the service gives no job count.
                cloud.Answer("/roam/optimized/users/self", body => (500, "{\"error\":\"unavailable\"}"));
                var settings = new DeveloperSettings();
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                // Logs on with a fixed token, which the request must carry as a bearer
                // authorization.
                LogonServiceActive.Register(new LogonServiceHpid(null, new MemoryCredentials("token-1")));
                try
                {
                    var container = new Container();
                    // The container handed to the view model holds an HTTP provider.
                    container.RegisterInstance(typeof(IHttpProvider), new HPHttpProvider());
                    var page = new MainPageViewModel(Manager(), null, null, null, null, null, null, "HPSmartSettings.xml", false, null, null, null, null,
                        new LogHelper(null), "1.0", container, DateTime.Now.Ticks);
                    await page.Initialize(null, null, new HPSystemUtilities());
                    var printer = new ConnectedRemotePrinter(new AuthorizedPrinter { Printer_info = new ClaimedPrinterInfo { Printer_uuid = "uuid:r" } });

                    // A failed count is taken as no jobs waiting, and exactly one Authorization
                    // header was recorded, carrying the token.
                    Assert.Equal(0, await page.GetPrivateJobCount(printer));
                    Assert.Equal("Bearer token-1", Assert.Single(cloud.Authorizations));
                }
                finally
                {
                    // LogonServiceActive.Instance is shared, so the logon is cleared even when an
                    // assert fails.
                    LogonServiceActive.Register(null);
                }
            }
        }
    }
}
