/*
 * Builds one device picker tile for a cloud-only printer. A PickerDeviceVm is made from a record
 * marked remote only and remote online, then added through CollectionViewHelper into a "Connected"
 * section with the "PickerViewItem" nib. The tile's text fields are then read by reflection. Each
 * test registers the device picker resource module and afterwards unregisters only that id. The
 * class shares the ResourceModuleRegistry collection with the other registry users.
 */
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using BelleLix;
using DevicePicker;
using Foundation;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Discovery;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.Ui
{
    /// <summary>
    /// The device picker's tiles, put into the collection view helper the way the picker page
    /// builds its sections (PickerViewItem.xib).
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class DevicePickerTileTests : System.IDisposable
    {
        public DevicePickerTileTests() => ResourceModule.Register<DevicePickerResources.OSX.DevicePickerResourceModule, Instance>(this);

        public void Dispose() => ResourceModule.Unregister(ResourceModuleId.DevicePicker);

        [Fact]
        public void CloudOnlyPrinter_ShowsAsRemote_OnlineAsItsCloudRecordSays()
        {
            // The cloud record says remote only and online, and the view model's own remote-only
            // flag is set as well.
            var record = new SmartAppDeviceDataContract(new DiscoveredDevice { DisplayName = "Home Printer" }) { IsRemoteOnly = true, IsRemoteOnline = true };
            var device = PickerDeviceVm.GetNewDevice(record, null);
            device.IsRemoteOnlyDevice = true;

            var collectionView = new NSCollectionView();
            var section = new Section { Title = "Connected" };
            var helper = new CollectionViewHelper<Section, PickerDeviceModel, PickerCollectionViewItemViewModel>(
                collectionView, new List<Section> { section }, s => s.Items, "PickerViewItem", false, null,
                itemSize => new NSCollectionViewFlowLayout { ItemSize = itemSize }, false);
            helper.AddItem(0, new PickerDeviceModel(device));
            var tile = (PickerViewItem)collectionView.GetItem(NSIndexPath.FromItemSection(0, 0));

            // Reads a text field outlet, public or not, by reflection.
            string Shown(string outlet) => ((NSTextField)typeof(PickerViewItem).GetProperty(outlet, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(tile)).StringValue;
            Assert.Equal("Home Printer", Shown("DetailedName"));
            // A remote-only device is expected to show "Remote" in place of an address, and its
            // online state in RemoteStatusString.
            Assert.Equal("Remote", Shown("Address"));
            Assert.Equal("Online", Shown("RemoteStatusString"));
        }
    }
}
