/*
 * Renders one printer tile in a collection view. When a wrapped device model is assigned as the
 * represented object, the tile fills its image, name, address and status fields from that model.
 * SetHighlight draws or clears a selection border. Status strings come from one resource instance
 * that every tile shares. A small section type groups device models under a title.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using BelleLix;
using IXVEVO.CoreVm;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oobe.ConnectClient
{
    public partial class PrinterPickerViewItem : NSCollectionViewItem
    {
        /// <summary>
        /// Static, so the first tile that is constructed fetches it and later tiles reuse it; both
        /// constructors call Initialize, so it is set before RepresentedObject reads it.
        /// </summary>
        static IResourceInstance _resourceInstance;

        /// <summary>
        /// Per-tile flag that stops the status label from moving left again when the tile is reused
        /// for another beaconing printer.
        /// </summary>
        bool _printerStatusShifted;

        #region Constructors

        // Called when created from unmanaged code
        public PrinterPickerViewItem(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PrinterPickerViewItem(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);
            }
        }

        #endregion

        public void SetHighlight(bool selected)
        {
            // Relies on the layer enabled in ViewDidLoad; a selected tile gets a 2-point border in
            // a fixed RGB color, and an unselected one gets a clear, zero-width border.
            View.Layer.BorderColor = selected ? NSColor.FromRgb(16, 89, 160).CGColor : NSColor.Clear.CGColor;
            View.Layer.BorderWidth = selected ? 2 : 0;
        }

        #region Overrides

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.LightGray.CGColor;
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                // A null value or any other model type returns before base is set, so the tile
                // keeps whatever it last showed.
                if (value == null)
                    return;
                if (!(value is ItemViewModel<PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel> model))
                    return;
               
                var device = model.ItemObject;
                DeviceImage.Image = device.DeviceImage;
              
                var discData = device.Device.DiscoveredData;

                // Line Spacing
                NSMutableParagraphStyle style = new NSMutableParagraphStyle();
                // Caps each line of the name at 17 points with 1 point of spacing, applied across
                // the whole string below.
                style.MaximumLineHeight = 17f;
                style.LineSpacing = 1.0f;
                NSMutableParagraphStyle lineSpacing = style;

                // Attributed Strings
                NSMutableAttributedString mutableStringV = new NSMutableAttributedString(device.DisplayName);
                mutableStringV.AddAttribute(NSStringAttributeKey.ParagraphStyle, lineSpacing, new NSRange(0, mutableStringV.Length));
                DetailedName.AttributedStringValue = mutableStringV;

                // Address
                string address = "?.?.?.?";
                // The placeholder stays when no branch replaces it: for example, a connected
                // device with a null Address, or one that is neither connected nor beaconing and
                // has no discovered data, shows ?.?.?.?.
                if (device.IsNetworkConnected)
                {
                    if (device.Address != null)
                    {
                        address = device.Address;
                    }
                }
                else if (device.Device.IsBeaconingPrinter)
                {
                    address = string.Empty;
                }
                else if (discData != null)
                {
                    // Takes the port of the first system device that has a non-empty printer port;
                    // if none has one the result is null, which the next line turns into an empty
                    // label.
                    address = discData.Discovery.SystemDevices.FirstOrDefault(s => { return !string.IsNullOrEmpty(s.PrinterPort); })?.PrinterPort;
                }
                Address.StringValue = !String.IsNullOrEmpty(address) ? address : string.Empty;
                
                // Printer status indicator
                if (device.Device.IsBeaconingPrinter)
                {
                    StatusIcon2.Hidden = true;
                    // Moves the label 15 points left, once per tile, into the space left by the hidden status dot.
                    if (!_printerStatusShifted)
                        PrinterStatus.Frame = new CGRect(PrinterStatus.Frame.X - 15, PrinterStatus.Frame.Y, PrinterStatus.Frame.Width, PrinterStatus.Frame.Height);
                    _printerStatusShifted = true;
                    PrinterStatus.StringValue = _resourceInstance.GetString("JustSetUp.Text");
                    PrinterStatus.TextColor = NSColor.FromRgb(0, 150, 214);
                }
                else
                {
                    bool deviceOnlineStatus = device.IsOnline;
                    // A device with IsOnline true gets a green dot and online text; otherwise it
                    // gets a red dot and offline text.
                    StatusIcon2.FillColor = deviceOnlineStatus ? NSColor.Green : NSColor.Red;
                    PrinterStatus.StringValue = deviceOnlineStatus ? _resourceInstance.GetString("OnlineId.Text") : _resourceInstance.GetString("OfflineId.Text");
                }

                // Not applicable to 'Wifi Direct Setup App'
                InstallationStatus.Hidden = true;
                RecentIndicator.Hidden = true;

                // Stored only after every field is filled; rejected values never reach base.
                base.RepresentedObject = model;
            }
        }

        #endregion
    }

    public class PrinterPickerCollectionSection
    {
        public string Title { get; set; }
        /// <summary>
        /// Starts as an empty list so items can be added to a new section without a null check.
        /// </summary>
        public List<PrinterPickerDeviceModel> Items { get; set; } = new List<PrinterPickerDeviceModel>();
    };
}
