using System;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils;
using Stubs.Printer;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The set-up utilities' network checks of a printer (its network ports and address, read from
    /// its LEDM IO configuration) against the printer stand-in.
    /// </summary>
    public class SetupUtilsTests
    {
        private static (SetupUtils Utils, SmartAppDeviceDataContract Device) Create(PrinterStandIn printer)
        {
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
            var manager = new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, null, null, null);
            var device = new SmartAppDeviceDataContract(new DiscoveredDevice
            {
                Uuid = "uuid:" + printer.Uuid,
                Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = PrinterStandIn.Host, IsOnline = true },
            });
            return (new SetupUtils(manager, new ConnectionHelper(new TcpStreamClient(), null), new HPSystemUtilities(), new LogHelper(null)), device);
        }

        /// <summary>
        /// For example, Adaptor("wireless", "2001:db8::7") yields one connected wireless adaptor
        /// with a single IPv6Config.
        /// </summary>
        private static string Adaptor(string port, params string[] ipv6Addresses)
        {
            string configs = string.Concat(System.Array.ConvertAll(ipv6Addresses, a => $"<IPv6Config><IPv6Address>{a}</IPv6Address></IPv6Config>"));
            return $"<IOConfigDyn><IOAdaptorConfig><NetworkAdaptorConfig><DeviceConnectivityPortType>{port}</DeviceConnectivityPortType><ConnectionState>connected</ConnectionState>"
                + $"<IPVersionConfig><IPVersionSupport>SupportsIPv6</IPVersionSupport>{configs}</IPVersionConfig></NetworkAdaptorConfig></IOAdaptorConfig></IOConfigDyn>";
        }

        [Fact]
        public async Task NetworkPrinter_IsNotUsbOnly_AndGivesItsAddress()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var (utils, device) = Create(printer);
                string address = null;

                Assert.False(await utils.CheckUsbOnlyDevice(device, a => address = a));
                Assert.Equal(PrinterStandIn.Host, address);
                Assert.True(await utils.PrinterHasEthernetPorts(device));
            }
        }

        [Fact]
        public async Task IPv6OnlyPrinter_GivesItsGlobalAddress_ButNeverALinkLocalOne()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var (utils, device) = Create(printer);
                string address = null;

                // The served IO configuration is replaced, so the next check reads a wireless-only
                // printer with one global IPv6 address.
                printer.Resources["/DevMgmt/IOConfigDyn.xml"] = Adaptor("wireless", "2001:db8::7");
                Assert.False(await utils.CheckUsbOnlyDevice(device, a => address = a));
                Assert.Equal("2001:db8::7", address);

                // The address is reset so that a value left from the first check cannot satisfy
                // the null assert below.
                address = null;
                // With only a link-local fe80:: address, the callback must not be called at all.
                printer.Resources["/DevMgmt/IOConfigDyn.xml"] = Adaptor("wireless", "fe80::1");
                Assert.False(await utils.CheckUsbOnlyDevice(device, a => address = a));
                Assert.Null(address);
                Assert.True(await utils.PrinterSupportsWifi(device));
                // The single adaptor is wireless, so Wi-Fi is reported and Ethernet is not.
                Assert.False(await utils.PrinterHasEthernetPorts(device));
            }
        }

        [Fact]
        public async Task InternetDiagnostics_ArePolledUntilThePrinterHasTheResult()
        {
            using (var printer = PrinterStandIn.Start())
            {
                printer.StepTime = TimeSpan.FromSeconds(3);
                var (utils, device) = Create(printer);
                var status = NetworkDiagnosticsStatus.Unknown;

                // The two other callbacks are ignored; only the status reported through the first
                // one is checked.
                Assert.True(await utils.PerformInternetDiagnostics(device, s => status = s, _ => { }, _ => { }));
                Assert.Equal(NetworkDiagnosticsStatus.Pass, status);
            }
        }
    }
}
