/*
 * Builds one printer picker tile through CollectionViewHelper with a single "My Printers" section,
 * the "PrinterPickerViewItem" nib and a flow layout. It adds one device model and reads the shown
 * text fields by reflection. The constructor registers the common UI resource module and Dispose
 * unregisters all modules; the class is in the ResourceModuleRegistry collection because that
 * registry is static. Network, USB and beaconing devices are checked for name, address and status
 * text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using BelleLix;
using Foundation;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.Jarvis.Discovery;
using Oobe.ConnectClient;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.Oobe
{
    /// <summary>
    /// The tiles of the set-up printer pickers (SelectDiscoveredPrinter, SelectBeaconingPrinter):
    /// a discovered printer put into the collection view helper the way those pages build it.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class PrinterPickerTests : IDisposable
    {
        /// <summary>
        /// The status strings checked below, such as "Online", are expected to come from this
        /// registered module.
        /// </summary>
        public PrinterPickerTests() => ResourceModule.Register<CommonUiResources.OSX.CommonUiResourceModule, Instance>(this);

        public void Dispose() => ResourceModule.UnregisterAll();

        private static PrinterPickerViewItem ShowTile(OobeDeviceVm device)
        {
            // A new collection view per tile, so item 0 of section 0 is the device just added.
            var collectionView = new NSCollectionView();
            var section = new PrinterPickerCollectionSection { Title = "My Printers", Items = new List<PrinterPickerDeviceModel>() };
            var helper = new CollectionViewHelper<PrinterPickerCollectionSection, PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel>(
                collectionView, new List<PrinterPickerCollectionSection> { section }, s => s.Items, "PrinterPickerViewItem", false, null,
                itemSize => new NSCollectionViewFlowLayout { ItemSize = itemSize, MinimumInteritemSpacing = 5, MinimumLineSpacing = 5 }, false);

            helper.AddItem(0, new PrinterPickerDeviceModel(device));

            // Reads back the item the helper created for index 0 of section 0.
            return (PrinterPickerViewItem)collectionView.GetItem(NSIndexPath.FromItemSection(0, 0));
        }

        /// <summary>
        /// Outlets may be non-public, hence the NonPublic binding flag; the value read is the text
        /// field's StringValue.
        /// </summary>
        private static string Shown(PrinterPickerViewItem tile, string outlet) =>
            ((NSTextField)typeof(PrinterPickerViewItem).GetProperty(outlet, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(tile)).StringValue;

        [Fact]
        public void NetworkPrinterTileShowsNameAddressAndOnline()
        {
            var found = new DiscoveredDevice { DisplayName = "Office Printer" };
            // An address with IsOnline true is expected to show as the address, with status
            // "Online".
            found.Network.IpAddress = "printer.local";
            found.Network.IsOnline = true;

            var tile = ShowTile(new OobeDeviceVm(new SmartAppDeviceDataContract(found), null));

            Assert.Equal("Office Printer", Shown(tile, "DetailedName"));
            Assert.Equal("printer.local", Shown(tile, "Address"));
            Assert.Equal("Online", Shown(tile, "PrinterStatus"));
        }

        [Fact]
        public void UsbPrinterTileShowsItsPortAndOffline()
        {
            var found = new DiscoveredDevice { DisplayName = "Desk Printer" };
            // The first system device has no port; the tile is expected to show the port of the
            // second, and "Offline" because no network state is set.
            found.SystemDevices.Add(new SystemDevice());
            found.SystemDevices.Add(new SystemDevice { PrinterPort = "usb://Desk/Printer?serial=42" });

            var tile = ShowTile(new OobeDeviceVm(new SmartAppDeviceDataContract(found), null));

            Assert.Equal("usb://Desk/Printer?serial=42", Shown(tile, "Address"));
            Assert.Equal("Offline", Shown(tile, "PrinterStatus"));
        }

        [Fact]
        public void BeaconingPrinterTileShowsNoAddressAndJustSetUp()
        {
            var found = new DiscoveredDevice { DisplayName = "New Printer" };
            // With only a Bluetooth id, the tile is expected to show no address and "Just set up".
            found.Bluetooth.DeviceId = Guid.NewGuid();

            var tile = ShowTile(new OobeDeviceVm(new SmartAppDeviceDataContract(found)));

            Assert.Equal(string.Empty, Shown(tile, "Address"));
            Assert.Equal("Just set up", Shown(tile, "PrinterStatus"));
        }
    }
}
