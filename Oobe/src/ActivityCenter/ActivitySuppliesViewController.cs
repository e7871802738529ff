/*
 * Shows a device's supply levels in a fixed-size window. When the view appears, the window is made
 * non-resizable and titled with the device name. Any cached supplies from the device model are
 * drawn at once. The controller then subscribes to the device's PropertyChanged and starts a
 * supplies refresh. When the device reports new "SuppliesData", the panel is rebuilt on the main
 * thread. Both render methods clear SuppliesCustomView and stack colour bars, a divider, a caption
 * and one row per cartridge, pinned to the top. Disappearing unsubscribes and raises
 * SuppliesClosing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.CoreVm;
using HPResourceInstance.Abstractions;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ActivityCenter
{
    [Register("ActivitySuppliesViewController")]
    public class ActivitySuppliesViewController : NSViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public ActivitySuppliesViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ActivitySuppliesViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Static, so every instance shares these strings. Each new controller's Initialize
        /// overwrites them with the same resource values.
        /// </summary>
        private static string _estimatedLevels = string.Empty;
        private static string _lastConnected = string.Empty;

        public DeviceVm SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
            }
        }
        private DeviceVm _selectedDevice;

        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }
        private NSViewController _presentor = null;

        /// <summary>
        /// A public field holding an empty delegate, so RaiseSuppliesClosing can invoke it without
        /// a null check.
        /// </summary>
        public EventHandler SuppliesClosing = delegate { };

        public ActivitySuppliesViewController()
             : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }
        
        void Initialize()
        {
            // Runs from every constructor. The null check loads the resource instance and the two
            // header strings once per controller.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.MfeDevicesFeatures);
                _estimatedLevels = _resourceInstance.GetString("SupplyDetail_PageHeader.Text");
                _lastConnected = _resourceInstance.GetString("SupplyDetail_LastConnected.Text");
            }
        }

        /// <summary>
        /// SelectedDevice must be assigned before the view appears. It is dereferenced here without
        /// a null check.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            View.Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            // Clears only the Resizable bit and leaves the other style flags as they are.
            View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            View.Window.Title = _selectedDevice.DisplayName;

            // The cached rendering only runs when the device model already holds supplies.
            // Otherwise the panel stays empty until the refresh reports data.
            SuppliesTitle.StringValue = _estimatedLevels;
            
            //Device Supply info wasn't present when first connected - no status for Earl AIOs
            if (SelectedDevice.DeviceModel.Supplies.Any())
                DisplayCachedSupplyLevelsOnly();

            // The handler is attached before the refresh starts, so a refresh that finishes early
            // still reaches Device_PropertyChanged. The task is not awaited, and new data shows up
            // only through that handler.
            SelectedDevice.PropertyChanged += Device_PropertyChanged;
            SelectedDevice.UpdateDeviceSupplies().ConfigureAwait(false);
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Matches the subscription in ViewWillAppear. Each appear/disappear cycle adds and
            // removes exactly one handler.
            SelectedDevice.PropertyChanged -= Device_PropertyChanged;
            RaiseSuppliesClosing();
        }

        /// <summary>
        /// May run on whatever thread the device raises it from. That is why the rebuild is sent to
        /// the main thread, where AppKit views must be changed. Every other property name is
        /// ignored.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SuppliesData":
                    InvokeOnMainThread(() =>  {
                        DisplaySupplyLevelsOnly();
                            });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the whole panel from SelectedDevice.SuppliesData. Unlike the cached variant, it
        /// adds no last-connected line.
        /// </summary>
        private void DisplaySupplyLevelsOnly()
        {
            // Clearing first stops repeated updates from piling one stack on top of another.
            foreach (var subView in SuppliesCustomView.Subviews)       
                subView.RemoveFromSuperview();

           int customBarHeight = 13;
           NSStackView mainStackView = new NSStackView
            {
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.EqualSpacing,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 11,
                WantsLayer = true,
            };

            int ajustSizeDelta = 30;

            // Bars are added from the last supply to the first, so supplies [A, B, C] show bars C,
            // B, A. The cartridge rows below stay in A, B, C order.
            for (var ndx = SelectedDevice.SuppliesData.Count - 1; ndx >= 0; ndx--)
            {
                SupplyDataVm model = SelectedDevice.SuppliesData[ndx];
                #region Supplies Status Bars in the Activity Center
                // Each bar is 13 points tall and 30 points narrower than the container, so a
                // 300-point view gives 270-point bars. The level is cast to uint.
                CustomSupplyView3 supplyView = new CustomSupplyView3(new CGRect(0, 0, SuppliesCustomView.Frame.Width - ajustSizeDelta, customBarHeight), CustomSupplyView3.Orientation.Horizontal,
                       SuppliesHelper.GetCustomSupplyColor(model.SupplyCode), (uint)model.SupplyLevel, SupplyStatusOutlineEnum.Normal, false);
                #endregion
                mainStackView.AddArrangedSubview(supplyView);
            }

            #region Black line above Supported Cartridges label
            // The divider starts at x = 10 and is 20 narrower than the container, leaving 10
            // points on each side (width 300 gives 280).
            NSBox blackLine = new NSBox(new CGRect(10, 0, SuppliesCustomView.Frame.Width - 20, 2))
            {
                TitlePosition = NSTitlePosition.NoTitle,
                BorderColor = NSColor.Black,
                BorderWidth = 1,
                BorderType = NSBorderType.LineBorder,
                WantsLayer = true
            };
            // The box is layer-backed, so filling its layer paints the two-point strip solid
            // black.
            blackLine.Layer.BackgroundColor = NSColor.Black.CGColor;

            mainStackView.AddArrangedSubview(blackLine);
            #endregion

            #region Supported Cartridges label
            // The newlines before and after the localized caption add vertical space around it
            // inside the stack.
            NSTextField cartige = new NSTextField()
            {
                Editable = false,
                Selectable = false,
                Bordered = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Natural,
                StringValue = Environment.NewLine + _resourceInstance.GetString("SupplyDetail_SplitViewName") + Environment.NewLine
            };

            mainStackView.AddArrangedSubview(cartige);
            #endregion

            #region Supported Cartridges label
            var supportedLabelStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.EqualSpacing,
                Alignment = NSLayoutAttribute.Leading,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 5,
            };

            // One horizontal row per supply: a coloured indicator carrying the supply's label
            // code, then the text listing its supported cartridges.
            foreach (var currentSupplyDevice in SelectedDevice.SuppliesData)
            {
                NSStackView stackView = new NSStackView
                {
                    Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                    Distribution = NSStackViewDistribution.EqualSpacing,
                    Alignment = NSLayoutAttribute.Leading,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Spacing = 5
                };
                stackView.AddArrangedSubview(new CartridgeIndicator(SuppliesHelper.GetCustomIndicatorColor(currentSupplyDevice.SupplyCode), currentSupplyDevice.SupplyLabelCode, 10, false));

                NSTextField labelCartridge = new NSTextField()
                {
                    Editable = false,
                    Selectable = false,
                    Bordered = false,
                    DrawsBackground = false,
                    Alignment = NSTextAlignment.Natural,
                    StringValue = SuppliesHelper.BuildSupportedCartridgesString(currentSupplyDevice.SupplySupportedList)
                };

                stackView.AddArrangedSubview(labelCartridge);
                                
                supportedLabelStackView.AddArrangedSubview(stackView);
            }
            #endregion

            mainStackView.AddArrangedSubview(supportedLabelStackView);
            // AppKit measures y from the bottom, so subtracting the stack's fitting height pins it
            // to the top. A 200-point view and a 150-point stack give an origin y of 50.
            mainStackView.SetFrameOrigin(new CGPoint(8, SuppliesCustomView.Frame.Height - mainStackView.FittingSize.Height));
            SuppliesCustomView.AddSubview(mainStackView);
        }

        /// <summary>
        /// Same layout as DisplaySupplyLevelsOnly, but it reads DeviceModel.Supplies and adds a
        /// last-connected timestamp at the bottom. It is only called from ViewWillAppear, and only
        /// when that list is non-empty.
        /// </summary>
        private void DisplayCachedSupplyLevelsOnly()
        {
            foreach (var subView in SuppliesCustomView.Subviews)
                subView.RemoveFromSuperview();

            int customBarHeight = 13;
            NSStackView mainStackView = new NSStackView
            {
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.EqualSpacing,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 11,
                WantsLayer = true,
            };

            int ajustSizeDelta = 30;

            // The same reverse order as the live rendering, so the bars match once fresh data
            // arrives.
            for (var ndx = SelectedDevice.DeviceModel.Supplies.Count - 1; ndx >= 0; ndx--)
            {
                var model = SelectedDevice.DeviceModel.Supplies[ndx];
                #region Supplies Status Bars in the Activity Center
                CustomSupplyView3 supplyView = new CustomSupplyView3(new CGRect(0, 0, SuppliesCustomView.Frame.Width - ajustSizeDelta, customBarHeight), CustomSupplyView3.Orientation.Horizontal,
                       SuppliesHelper.GetCustomSupplyColor(model.SupplyCode), (uint)model.SupplyLevel, SupplyStatusOutlineEnum.Normal, false);
                #endregion
                mainStackView.AddArrangedSubview(supplyView);
            }

            #region Black line above Supported Cartridges label
            NSBox blackLine = new NSBox(new CGRect(10, 0, SuppliesCustomView.Frame.Width - 20, 2))
            {
                TitlePosition = NSTitlePosition.NoTitle,
                BorderColor = NSColor.Black,
                BorderWidth = 1,
                BorderType = NSBorderType.LineBorder,
                WantsLayer = true
            };
            blackLine.Layer.BackgroundColor = NSColor.Black.CGColor;

            mainStackView.AddArrangedSubview(blackLine);
            #endregion

            #region Supported Cartridges label
            NSTextField cartige = new NSTextField()
            {
                Editable = false,
                Selectable = false,
                Bordered = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Natural,
                StringValue = Environment.NewLine + _resourceInstance.GetString("SupplyDetail_SplitViewName") + Environment.NewLine
            };

            mainStackView.AddArrangedSubview(cartige);
            #endregion

            #region Supported Cartridges label
            var supportedLabelStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Distribution = NSStackViewDistribution.EqualSpacing,
                Alignment = NSLayoutAttribute.Leading,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 5,
            };

            foreach (var currentSupplyDevice in SelectedDevice.DeviceModel.Supplies)
            {
                NSStackView stackView = new NSStackView
                {
                    Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                    Distribution = NSStackViewDistribution.EqualSpacing,
                    Alignment = NSLayoutAttribute.Leading,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Spacing = 5
                };
                stackView.AddArrangedSubview(new CartridgeIndicator(SuppliesHelper.GetCustomIndicatorColor(currentSupplyDevice.SupplyCode), currentSupplyDevice.SupplyLabelCode, 10, false));

                NSTextField labelCartridge = new NSTextField()
                {
                    Editable = false,
                    Selectable = false,
                    Bordered = false,
                    DrawsBackground = false,
                    Alignment = NSTextAlignment.Natural,
                    StringValue = SuppliesHelper.BuildSupportedCartridgesString(currentSupplyDevice.SupplySupportedList)
                };

                stackView.AddArrangedSubview(labelCartridge);

                supportedLabelStackView.AddArrangedSubview(stackView);
            }
            #endregion

            mainStackView.AddArrangedSubview(supportedLabelStackView);

            #region Last Connect
            NSTextField labelConnected = new NSTextField()
            {
                Bordered = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Left,
                Editable = false
            };
            // Swaps the font family but keeps the default point size the field was created with.
            labelConnected.Font = NSFont.FromFontName("HPSimplified-Regular", labelConnected.Font.PointSize);
            // "F" is the full date and long time pattern of the current UI culture. It is appended
            // to the localized prefix after a single space.
            labelConnected.StringValue = _lastConnected + " " + SelectedDevice.DeviceModel.LastSupplyDate.ToString("F", CultureInfo.CurrentUICulture);
            mainStackView.AddArrangedSubview(labelConnected);
            #endregion

            // Top-aligns the stack the same way as the live rendering. It is taller here by the
            // last-connected line.
            mainStackView.SetFrameOrigin(new CGPoint(8, SuppliesCustomView.Frame.Height - mainStackView.FittingSize.Height));
            SuppliesCustomView.AddSubview(mainStackView);
        }

        private void RaiseSuppliesClosing()
        {
            // Raised with this controller as the sender, after the view has disappeared and the
            // device handler has been removed.
            SuppliesClosing(this, EventArgs.Empty);
        }

        #region Designer Outlets

        [Outlet]
        NSView SuppliesCustomView { get; set; }

        [Outlet]
        NSTextField SuppliesTitle { get; set; }

        #endregion

        /// <summary>
        /// Disposes each outlet and nulls it. The null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (SuppliesCustomView != null)
            {
                SuppliesCustomView.Dispose();
                SuppliesCustomView = null;
            }

            if (SuppliesTitle != null)
            {
                SuppliesTitle.Dispose();
                SuppliesTitle = null;
            }
        }


    }
}
