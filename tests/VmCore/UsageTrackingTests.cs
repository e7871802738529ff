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
using Tests.Jarvis.Devices;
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

        [Fact]
        public async Task A_Run_UploadsThePrintersThatAnswerLedm_AndWaitsForTheNextInterval()
        {
            var storage = new AppStorage(new HPFileSystem(new DeveloperSettings(), null), null);
            var settings = new AppSettings(storage);
            var pdsmq = Pdsmq.Factory.CreateUniqueInstance();
            var helper = new UsageTrackerHelper(null, settings, pdsmq, "1.0");
            using (var ledmPrinter = new DeviceResponder())
            using (var otherPrinter = new DeviceResponder())
            {
                ledmPrinter.Answer("GET", DeviceResourcePaths.LedmProductConfigDyn, "text/xml", "<ProductConfigDyn><SerialNumber>CN1</SerialNumber></ProductConfigDyn>");
                ledmPrinter.Answer("GET", "/DevMgmt/ProductUsageDyn.xml", "text/xml", "<ProductUsageDyn><PrinterSubunit><TotalImpressions>1234</TotalImpressions></PrinterSubunit></ProductUsageDyn>");
                var manager = Manager(storage);
                manager.AppUserDevices.Add(ledmPrinter.Device());
                manager.AppUserDevices.Add(otherPrinter.Device());
                var tracker = new UsageTracker();
                tracker.Initialize(pdsmq, null);

                await tracker.Start(manager, null, settings, "1.0", true, null, helper);

                Assert.Equal(UsageTrackerStatus.Completed, tracker.Status);
                Assert.True(tracker.EventUsageTrackerCompleted.WaitOne(0));
                Assert.False(await helper.IsTimeToUpload(helper.ComputeHash(ledmPrinter.Device().Uuid)));
                Assert.True(await helper.IsTimeToUpload(helper.ComputeHash(otherPrinter.Device().Uuid)));
            }
        }
    }
}
