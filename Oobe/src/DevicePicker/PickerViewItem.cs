/*
 * Draws one device in the picker's collection view. Assigning an ItemViewModel that wraps a
 * PickerDeviceModel to RepresentedObject fills the outlets in one of three layouts: a beaconing
 * printer waiting to be set up, a remote-only printer with online or offline text, or a local USB
 * or network printer with a status icon and an address. Localized strings are loaded once into
 * static fields shared by all items. SetHighlight draws a blue or grey border on the layer that
 * ViewDidLoad enables, and each binding resets it to grey.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using BelleLix;
using System.Timers;
using Gotham_CustomControls;
using HPResourceInstance.Abstractions;

namespace DevicePicker
{
    [Register("PickerViewItem")]
    public partial class PickerViewItem : NSCollectionViewItem
    {
		/// <summary>
		/// Shared by every item; filled by the first item constructed and reused afterwards.
		/// </summary>
		static IResourceInstance _resourceInstance;
		static string _onlineString;
		static string _offlineString;
        static string _notInstalledString;

		public PickerViewItem (IntPtr handle) : base (handle)
        {
			Initialize();
        }

        [Export("initWithCoder:")]
		public PickerViewItem(NSCoder coder) : base(coder)
		{
			Initialize();
		}

        private void Initialize()
		{
			// Only the first instance fetches the resources, because later instances find
			// _resourceInstance already set.
			if (_resourceInstance == null)
			{
				_resourceInstance = ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.DevicePicker);
				_onlineString = _resourceInstance.GetString("OnlineId.Text");
				_offlineString = _resourceInstance.GetString("OfflineId.Text");
                _notInstalledString = _resourceInstance.GetString("NotInstalledID");
			}
		}

		/// <summary>
		/// Draws a 2-point border, blue (16, 89, 160) when selected and grey (138, 138, 138)
		/// otherwise; View.Layer must exist, which ViewDidLoad arranges through WantsLayer.
		/// </summary>
		public void SetHighlight(bool selected)
        {

            View.Layer.BorderColor = selected ? NSColor.FromRgb(16, 89, 160).CGColor : NSColor.FromRgb(138, 138, 138).CGColor;
            View.Layer.BorderWidth = 2; 
        }

        public override void ViewDidLoad()
		{
			base.ViewDidLoad();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
		}

		public override NSObject RepresentedObject
		{
			get
			{
				return base.RepresentedObject;
			}
			set
			{
				// Null and values of any other type are ignored: the base value is not changed and
				// the outlets keep the previous device's content.
				if (value != null)
				{

                    var item = value as ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel>;
                    if (item != null)
                    {
						// Caps the name's line height at the Address font size plus 5, so a
						// 13-point font gives 18 points, with 1 point of spacing, applied to the
						// whole name.
						NSMutableParagraphStyle style = new NSMutableParagraphStyle
						{
							MaximumLineHeight = Address.Font.PointSize + 5,
							LineSpacing = 1
						};
						NSMutableAttributedString attrString = new NSMutableAttributedString(item.ItemObject.DisplayName);
						attrString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, attrString.Length));
						DetailedName.AttributedStringValue = attrString;

						// Beaconing is tested before remote-only, so a device with both flags gets
						// the setup layout.
						if (item.ItemObject.Device.IsBeaconingDevice)
						{
                            var justSetUpText = _resourceInstance.GetString("JustSetUp.Text");

							if (item.ItemObject.Device.BeaconingPrinterIcon != null)
							{
								// Rewinds the icon stream so a repeat read, for example when the
								// item is bound again, starts from the beginning instead of the
								// end.
								item.ItemObject.Device.BeaconingPrinterIcon.Seek(0, System.IO.SeekOrigin.Begin);
                                DeviceImage.Image = NSImage.FromStream(item.ItemObject.Device.BeaconingPrinterIcon);
							}
							else
							{
								DeviceImage.Image = item.ItemObject.DeviceImage;
							}
							// Hides the status, remote and recent pieces, blanks the address, and
							// shows only the "just set up" text in blue.
							StatusIcon.Hidden = true;
							PrinterStatus.Hidden = true;
							RemoteStatusIcon.Hidden = true;
							RemoteStatusString.Hidden = true;
							SetupString.Hidden = false;
							Address.StringValue = string.Empty;
							InstallationStatus.StringValue = string.Empty;
							RecentIndicator.Hidden = true;

							NSMutableAttributedString attrString1 = new NSMutableAttributedString(justSetUpText); ;
							NSRange range = new NSRange(0, attrString1.Length);
							attrString1.BeginEditing();
							attrString1.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.FromRgb(0, 150, 214), range);
							attrString1.EndEditing();
							SetupString.AttributedStringValue = attrString1;

						}
						else if (item.ItemObject.Device.IsRemoteOnlyDevice)
                        {
                            var remoteString = _resourceInstance.GetString("RemoteId.Text");

                            // The small image is fetched from its URL with a blocking
                            // NSData.FromUrl call; if that returns null or the URL is empty, the
                            // large image value goes to the NSImage constructor, and if both are
                            // empty the previous image stays.
                            if (!string.IsNullOrEmpty(item.ItemObject.Device.DeviceImageSmall))
                            {
                                var data = NSData.FromUrl(NSUrl.FromString(item.ItemObject.Device.DeviceImageSmall));
                                if (data != null)
                                {
                                    DeviceImage.Image = NSImage.FromStream(data.AsStream());
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(item.ItemObject.Device.DeviceImageLarge))
                                    {
                                        DeviceImage.Image = new NSImage(item.ItemObject.Device.DeviceImageLarge);
									}
								}
							}
							else if(!string.IsNullOrEmpty(item.ItemObject.Device.DeviceImageLarge))
							{
								DeviceImage.Image = new NSImage(item.ItemObject.Device.DeviceImageLarge);
							}

                            StatusIcon.Hidden = true;
							PrinterStatus.Hidden = true;
                            RemoteStatusIcon.Hidden = false;
                            RemoteStatusString.Hidden = false;
                            SetupString.Hidden = true;
                            Address.StringValue = remoteString;
							InstallationStatus.StringValue = string.Empty;
                            RecentIndicator.Hidden = true;
                            // The remote icon uses a glyph font at its current point size,
                            // coloured green (63, 174, 42) when online and red (220, 65, 40) when
                            // offline.
                            RemoteStatusIcon.Font = NSFont.FromFontName("HPGlyph-Regular", RemoteStatusIcon.Font.PointSize);
                            RemoteStatusIcon.TextColor = item.ItemObject.IsOnline ? NSColor.FromRgb(63, 174, 42) : NSColor.FromRgb(220, 65, 40);
							RemoteStatusString.StringValue = item.ItemObject.IsOnline ? _onlineString : _offlineString;
						}
                        else
						{
                            DeviceImage.Image = item.ItemObject.DeviceImage;
							StatusIcon.Hidden = false;
							PrinterStatus.Hidden = false;
							RemoteStatusIcon.Hidden = true;
							RemoteStatusString.Hidden = true;
							SetupString.Hidden = true;
							// USB wins over network; the address is the first system device with a
							// non-empty PrinterPort, or "USB" if there is none.
							if (item.ItemObject.Device.DeviceModel.IsUsbConnected)
							{
								Address.StringValue = item.ItemObject.Device.DeviceModel.Discovery.SystemDevices.FirstOrDefault(s => !string.IsNullOrEmpty(s.PrinterPort))?.PrinterPort ?? "USB";
							}
							else if (item.ItemObject.Device.DeviceModel.IsNetworkConnected)
							{
								Address.StringValue = item.ItemObject.Address;
							}
							else
							{
								Address.StringValue = string.Empty;
							}
							StatusIcon.Image = item.ItemObject.Icon;
							PrinterStatus.StringValue = item.ItemObject.IsOnline ? _onlineString : _offlineString;
							InstallationStatus.StringValue = string.Empty;
						}

                        // The setter can run before the view has a layer; each binding resets the
                        // border to grey, so a selected look has to be applied again afterwards.
                        if(View?.Layer != null) {
                            SetHighlight(false);
                        }

						// Stored only after the outlets are filled, and only for a matching item
						// type.
						base.RepresentedObject = item;
					}
				}
			}
		}

		[Outlet]
		public NSTextField Address { get; private set; }

		[Outlet]
		NSTextField DetailedName { get; set; }

		[Outlet]
		public NSImageView DeviceImage { get; private set; }

		[Outlet]
		NSTextField InstallationStatus { get; set; }

		[Outlet]
		NSTextField PrinterStatus { get; set; }

		[Outlet]
		NSImageView RecentIndicator { get; set; }

		[Outlet]
		NSTextField RemoteStatusIcon { get; set; }

		[Outlet]
		NSTextField RemoteStatusString { get; set; }

		[Outlet]
		NSTextField SetupString { get; set; }

		[Outlet]
		public NSImageView StatusIcon { get; private set; }

		/// <summary>
		/// Disposes each outlet's managed wrapper and clears the reference; the null checks skip
		/// outlets that were never connected or were already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (Address != null)
			{
				Address.Dispose();
				Address = null;
			}

			if (DetailedName != null)
			{
				DetailedName.Dispose();
				DetailedName = null;
			}

			if (DeviceImage != null)
			{
				DeviceImage.Dispose();
				DeviceImage = null;
			}

			if (InstallationStatus != null)
			{
				InstallationStatus.Dispose();
				InstallationStatus = null;
			}

			if (PrinterStatus != null)
			{
				PrinterStatus.Dispose();
				PrinterStatus = null;
			}

			if (RecentIndicator != null)
			{
				RecentIndicator.Dispose();
				RecentIndicator = null;
			}

			if (SetupString != null)
			{
				SetupString.Dispose();
				SetupString = null;
			}

			if (StatusIcon != null)
			{
				StatusIcon.Dispose();
				StatusIcon = null;
			}

			if (RemoteStatusIcon != null)
			{
				RemoteStatusIcon.Dispose();
				RemoteStatusIcon = null;
			}

			if (RemoteStatusString != null)
			{
				RemoteStatusString.Dispose();
				RemoteStatusString = null;
			}
		}
    }
}
