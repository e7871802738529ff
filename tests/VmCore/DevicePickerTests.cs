using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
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
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Tests.Jarvis.Discovery;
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
        /// Polls up to 100 times at 100 ms, so about 10 s at most. On timeout it returns quietly,
        /// and the assertion that follows is what fails.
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
            // The registry is process-wide, so these modules are removed in the finally block. The
            // collection keeps other tests that use the registry from running alongside this one.
            ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            try
            {
                using (var printer = Responder.Wsd("1111-2222", "http://127.0.0.1:8631/1111-2222", "MFG:IXVEVO;MDL:OfficeJet 9000;"))
                {
                    // The probe is sent to the local responder's end point instead of the
                    // multicast group.
                    var wsd = new WsdDiscoveryServer(new UdpMulticastClient(), new UdpUnicastClient(), null, null) { MulticastEndPoint = printer.EndPoint };
                    var discovery = new DeviceDiscoveryService(new IDeviceProvider[] { new WsdDeviceProvider(wsd, null) }, null, null);
                    var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
                    var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
                    var settings = new DeveloperSettings();
                    // A fresh storage folder per run keeps devices stored by other runs out of the
                    // list.
                    await settings.Initialize("DevicePickerTests-" + Guid.NewGuid().ToString("N"));
                    var manager = new DeviceManager<SmartAppDeviceDataContract>(null, new AppStorage(new HPFileSystem(settings, null), null), operation, null, discovery, null, null);
                    DeviceManagerActive.Register(manager);
                    var picker = new DevicePickerVm(manager, new ConnectionHelper(new TcpStreamClient(), null), null, null, null, null, null,
                        includeRecents: true, trickleDevices: false, platform: HP_Platform.MacOS);

                    await picker.LoadDevicesAsync();
                    // Discovery answers after LoadDevicesAsync returns, so the list is polled.
                    await Until(() => picker.DeviceVmList.Any());

                    var listed = picker.DeviceVmList.Single();
                    // The manufacturer and model fields, joined by a space.
                    Assert.Equal("IXVEVO OfficeJet 9000", listed.ModelName);
                    Assert.Equal("127.0.0.1", listed.AddressString);
                    // The search keeps running after the first printer is found, until it is
                    // stopped.
                    Assert.True(picker.IsBusy);

                    picker.StopCommand.Execute(null);
                    await Until(() => picker.CurrentState == DevicePickerVm.DpState.DpFoundPrinters);

                    Assert.Equal(DevicePickerVm.DpState.DpFoundPrinters, picker.CurrentState);
                    // The active list holds the same view model, not a copy.
                    Assert.Same(listed, picker.ActiveDeviceVmList.Single());
                    Assert.Contains(listed, picker.GroupDevices);
                    Assert.False(picker.ShowNoPrintersMessage);
                    Assert.False(picker.IsBusy);
                    System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
                }
            }
            finally
            {
                ResourceModule.Unregister(ResourceModuleId.DevicePicker);
                ResourceModule.Unregister(ResourceModuleId.PrinterInformation);
            }
        }
    }
}
