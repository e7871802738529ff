using System;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.CoreVm.Converters;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using Stubs.Printer;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.VmCore
{
    /// <summary>
    /// The printer's status text: its status and its alerts read by the printer view model from
    /// the printer stand-in, and told by the status converter through the alert table (an alert's
    /// string id) and the status texts of the device status resources.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class StatusTextTests : IDisposable
    {
        public StatusTextTests() => ResourceModule.Register<DeviceStatusResources.OSX.DeviceStatusResourceModule, Instance>(this);

        public void Dispose() => ResourceModule.UnregisterAll();

        private static async Task<string> StatusText(string category, params (string Id, string StringId, string Severity)[] alerts)
        {
            using (var printer = PrinterStandIn.Start())
            {
                string table = string.Concat(Array.ConvertAll(alerts, a => $"<Alert><ProductStatusAlertID>{a.Id}</ProductStatusAlertID><StringId>{a.StringId}</StringId>"
                    + $"<Severity>{a.Severity}</Severity><AlertPriority>1</AlertPriority></Alert>"));
                printer.Resources["/DevMgmt/ProductStatusDyn.xml"] = $"<ProductStatusDyn><Status><StatusCategory>{category}</StatusCategory></Status>"
                    + $"<AlertTable><ModificationNumber>2</ModificationNumber>{table}</AlertTable></ProductStatusDyn>";
                var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                var device = new SmartAppDeviceDataContract(new DiscoveredDevice
                {
                    Uuid = "uuid:" + printer.Uuid,
                    Network = new DiscoveredNetwork { Address = printer.Address, IpAddress = PrinterStandIn.Host, IsOnline = true },
                });
                var vm = new DeviceVm(device, new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, null, null, null));
                await vm.UpdateDeviceStatus(false);
                return (string)new StatusToStringConverter().Convert(vm.CompositeStatusVm, typeof(string), null);
            }
        }

        [Fact]
        public async Task PrinterAlert_IsToldByItsStringId()
        {
            // The printer reports a jam; its alert's string id tells that the carriage is stuck.
            Assert.Equal("Carriage stall", await StatusText("mediaJam", ("carriageJam", "65726", "Error")));
        }

        [Fact]
        public async Task AlertTheTableDoesNotHold_OrAWarning_FallsBackToTheStatusText()
        {
            Assert.Equal("Printer jam", await StatusText("mediaJam", ("carriageJam", "12345", "Error")));
            // A warning is no error: the status the printer reports is told, not the warning's text.
            Assert.Equal("Printer jam", await StatusText("mediaJam", ("cartridgeLow", "65557", "Warning")));
        }
    }
}
