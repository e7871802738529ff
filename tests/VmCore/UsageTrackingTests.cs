/*
 * Runs one usage-tracker pass over two user devices on the local host. One device is served by the
 * printer server that answers LEDM; the other is served by a responder that answers nothing a
 * printer would. The pass completes and sets its completion event. The helper then reports that
 * the LEDM printer is not yet due for upload while the other still is, so only the printer that
 * answered was uploaded and timed.
 */
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Storage;
using IXVEVO.UsageTracking;
using IXVEVO.UsageTracking.Abstractions;
using IXVEVO.Jarvis.Discovery;
using Stubs.Printer;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    [Collection("DeveloperSettings.Default")]
    public class UsageTrackingTests
    {
        private static DeviceManager<SmartAppDeviceDataContract> Manager(IAppStorage storage)
        {
            var protocol = new BaseProtocolProvider(null, () => new IXVEVO.Jarvis.Http.HPHttpProvider());
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
            return new DeviceManager<SmartAppDeviceDataContract>(null, storage, operation, null, null, null, null);
        }

        /// <summary>
        /// The uuid is built from the address, so the two devices hash differently.
        /// </summary>
        private static DeviceDataContract Device(string address)
        {
            return new DeviceDataContract(new DiscoveredDevice
            {
                Uuid = "uuid:" + address,
                DisplayName = "Printer " + address,
                Network = new DiscoveredNetwork { Address = address, IpAddress = "127.0.0.1", IsOnline = true },
            });
        }

        [Fact]
        public async Task A_Run_UploadsThePrintersThatAnswerLedm_AndWaitsForTheNextInterval()
        {
            var storage = new AppStorage(new HPFileSystem(new DeveloperSettings(), null), null);
            var settings = new AppSettings(storage);
            var pdsmq = Pdsmq.Factory.CreateUniqueInstance();
            var helper = new UsageTrackerHelper(null, settings, pdsmq, "1.0");
            // The stand-in answers LEDM; the other address answers nothing that a printer would.
            using (var ledmPrinter = PrinterStandIn.Start())
            using (var otherPrinter = new CloudResponder())
            {
                var ledmDevice = Device(ledmPrinter.Address);
                // Strips the scheme so the responder's address has the same bare form as the
                // printer's.
                var otherDevice = Device(otherPrinter.BaseUrl.Replace("http://", ""));
                var manager = Manager(storage);
                manager.AppUserDevices.Add(ledmDevice);
                manager.AppUserDevices.Add(otherDevice);
                var tracker = new UsageTracker();
                tracker.Initialize(pdsmq, null);

                // Awaited through the whole pass, so the status and event below are final.
                await tracker.Start(manager, null, settings, "1.0", true, null, helper);

                Assert.Equal(UsageTrackerStatus.Completed, tracker.Status);
                // WaitOne(0) checks that the event is already set without blocking.
                Assert.True(tracker.EventUsageTrackerCompleted.WaitOne(0));
                // The upload schedule is looked up by the hash of the device uuid.
                Assert.False(await helper.IsTimeToUpload(helper.ComputeHash(ledmDevice.Uuid)));
                Assert.True(await helper.IsTimeToUpload(helper.ComputeHash(otherDevice.Uuid)));
            }
        }
    }
}
