/*
 * Shows a selected device's supply levels in a sheet window titled with the device's name. The
 * caller sets SelectedDevice before presenting. ViewWillAppear locks the window's buttons and
 * resizing, then rebuilds the supplies area in code. That area is a vertical stack: one level bar
 * per supply plus a last-updated note, or else a no-supplies note. When any supply lists supported
 * cartridges, the stack continues with a separator, a heading and rows of color indicators with
 * cartridge names. The stack's fitting height sets a height constraint, and SuppliesClosing is
 * raised whenever the view disappears.
 */
using System;
using AppKit;
using CoreGraphics;
using DevicePickerResources;
using Foundation;
using Gotham_CustomControls;
using IXVEVO.CoreVm;
using HPResourceInstance.Abstractions;

namespace DevicePicker
{
    [Register("PickerSuppliesViewController")]
    public class PickerSuppliesViewController : NSViewController
    {
        #region Member Variables

        /// <summary>
        /// Must be set before ViewWillAppear; the window title and both supply loops read it.
        /// </summary>
        private DeviceVm _selectedDevice;
        /// <summary>
        /// Per-controller resource instances filled in Initialize: the supply-detail module gives
        /// the header, last-connected and no-supplies strings, and the printer-control module gives
        /// the cached-supplies line.
        /// </summary>
        private IResourceInstance _supplyDetailResourceInstance;
        private AppKit.NSViewController _presentor;
        private IResourceInstance _printerControlResourceInstance;
        private IResourceInstance _solutionFinderResourceInstance;
        #endregion

        #region Public Properties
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
        public NSViewController Presentor
        {
            get => _presentor;
            set => _presentor = value;
        }

        #endregion

        // Queue event to raise when this sheet is about to close
        public EventHandler SuppliesClosing = delegate { };

        // Called when created from unmanaged code
        public PickerSuppliesViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PickerSuppliesViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public PickerSuppliesViewController() : base("PickerSuppliesView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            // Each constructor calls this once, so every new controller fetches its own three
            // resource instances; the null checks only skip a field that is already set.
            if (_supplyDetailResourceInstance == null)
            {
                _supplyDetailResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SupplyDetail);
            }

            if (_printerControlResourceInstance == null)
            {
                _printerControlResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl);
            }

            if (_solutionFinderResourceInstance == null)
            {
                _solutionFinderResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Supplies);
            }
        }

        #region Override

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The view needs a layer before a background color can be set on it; this paints the
            // sheet white.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Hide minimize and zoom buttons and disable resizing on supplies view
            View.Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            // Masks out only the Resizable flag and leaves the other style bits as they were.
            View.Window.StyleMask &= ~NSWindowStyle.Resizable;

            // View.Window is read at will-appear time, when the view belongs to a window, which is
            // why this setup is not in ViewDidLoad.
            View.Window.Title = _selectedDevice.DisplayName;
            SuppliesHeaderText.StringValue = _supplyDetailResourceInstance.GetString("SupplyDetail_PageHeader.Text");
            // Runs on every appearance; the builder first removes whatever an earlier appearance
            // added.
            DisplaySupplyLevelsOnly();

        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Notifies SuppliesClosing subscribers each time the view disappears, including when
            // the sheet is dismissed.
            RaiseSuppliesClosing();
        }

        #endregion

        // This controller's typed view
        public new PickerSuppliesView View
        {
            // Hides the base View with a typed accessor; the cast throws if the loaded root view
            // is not a PickerSuppliesView.
            get { return (PickerSuppliesView)base.View; }
        }

        #region Private Methods

        /// <summary>
        /// Builds the supplies content from scratch into SuppliesCustomView: bars and a date note,
        /// or a no-supplies note, then an optional separator, heading and cartridge list, and
        /// finally sizes the host view to the stack's height.
        /// </summary>
        private void DisplaySupplyLevelsOnly()
        {
            // Removes the previous appearance's stack so content does not pile up when the sheet
            // is shown again.
            foreach (NSView subview in SuppliesCustomView.Subviews)
            {
                subview.RemoveFromSuperview();
            }

            // Heights in points: 13 for each supply bar and 10 for each cartridge indicator; 5 is
            // reused as the spacing inside the label stacks.
            nint verticalPadding = 5;       // Padding top and bottom of supply

            bool hasLabel = false;
            nint supplyHeight = 13;         // These dimensions are for the main supply
            nint subSupplyHeight = 10;      // These values are for the sub-supply indicators

            NSStackView supplyContainer = new NSStackView();
            supplyContainer.Alignment = NSLayoutAttribute.Leading;
            supplyContainer.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            supplyContainer.Distribution = NSStackViewDistribution.EqualSpacing;
            supplyContainer.TranslatesAutoresizingMaskIntoConstraints = false;
            supplyContainer.Spacing = 11;
            supplyContainer.WantsLayer = true;

            // Bars are the custom view's width minus 30; for example, a 400-point view gives
            // 370-point bars.
            nint horizontalPadding = 10 + 20;           // 10 for padding on each side of supply icon + supply indicator

            // Handle case if no supplies available
            if (SelectedDevice.DeviceModel.Supplies.Count > 0)
            {
                // Walks from the last supply to the first, so bars appear in reverse model order.
                // The count comes from DeviceModel.Supplies but each bar's data comes from
                // SuppliesData at the same index, so SuppliesData must hold at least that many
                // entries.
                for (int supplyIndex = SelectedDevice.DeviceModel.Supplies.Count - 1; supplyIndex >= 0; supplyIndex--)
                {
                    var sup = SelectedDevice.SuppliesData[supplyIndex];

                    // Each bar is horizontal, colored by supply code and filled to the level cast
                    // to uint, and it uses the supply's outline flag.
                    var sc = new CustomSupplyView3(
                        new CGRect(0,
                            0, 
                            SuppliesCustomView.Frame.Width - horizontalPadding, 
                            supplyHeight), 
                            CustomSupplyView3.Orientation.Horizontal, 
                            SuppliesHelper.GetCustomSupplyColor(sup.SupplyCode),
                            (uint)sup.SupplyLevel,
                            sup.SupplyOutline,
                            false);

                    supplyContainer.AddArrangedSubview(sc);
                }

                var lastUpdatedLabel = new NSTextField();
                lastUpdatedLabel.Editable = false;
                lastUpdatedLabel.Selectable = false;
                lastUpdatedLabel.Bordered = false;
                lastUpdatedLabel.DrawsBackground = false;
                lastUpdatedLabel.Alignment = NSTextAlignment.Natural;

                // The text is the cached-supplies line, then the last-connected text with
                // LastSupplyDate in the current UI culture's full date/time pattern ("F"), then a
                // trailing newline.
                lastUpdatedLabel.StringValue =
                    _printerControlResourceInstance.GetString("CachedSupplies") + Environment.NewLine;

                lastUpdatedLabel.StringValue += 
                    _supplyDetailResourceInstance.GetString("SupplyDetail_LastConnected.Text") +
                    SelectedDevice.DeviceModel.LastSupplyDate.ToString("F",
                        System.Globalization.CultureInfo.CurrentUICulture);

                lastUpdatedLabel.StringValue += Environment.NewLine;

                supplyContainer.AddArrangedSubview(lastUpdatedLabel);
            }
            else
            {
                // With no supplies only this note is added; the cartridge loop below then runs
                // zero times, so hasLabel stays false and no separator follows.
                var noSuppliesLabel = new NSTextField();
                noSuppliesLabel.Editable = false;
                noSuppliesLabel.Selectable = false;
                noSuppliesLabel.Bordered = false;
                noSuppliesLabel.DrawsBackground = false;
                noSuppliesLabel.Alignment = NSTextAlignment.Natural;
                noSuppliesLabel.StringValue = _supplyDetailResourceInstance.GetString("NoSuppliesText.Text");

                supplyContainer.AddArrangedSubview(noSuppliesLabel);
            }

            // Create color label stack, which is added to supply content if device has supported supplies
            NSStackView colorLabelStack = new NSStackView();

            colorLabelStack.Alignment = NSLayoutAttribute.Leading;
            colorLabelStack.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            colorLabelStack.Distribution = NSStackViewDistribution.EqualSpacing;
            colorLabelStack.TranslatesAutoresizingMaskIntoConstraints = false;
            colorLabelStack.Spacing = verticalPadding;          // Vertical offest between indicators

            // Uses the same reverse order as the bars, so indicator rows follow the same supply
            // order.
            for (int i = SelectedDevice.DeviceModel.Supplies.Count - 1; i >= 0; i--)
            {
                var s = SelectedDevice.DeviceModel.Supplies[i];

                NSStackView horzLabelStack = new NSStackView();

                horzLabelStack.Alignment = NSLayoutAttribute.Leading;
                horzLabelStack.Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
                horzLabelStack.Distribution = NSStackViewDistribution.EqualSpacing;
                horzLabelStack.TranslatesAutoresizingMaskIntoConstraints = false;
                horzLabelStack.Spacing = verticalPadding;       // Horizontal offest between indicator and supported cartridges string

                // Each row starts with a small indicator colored by supply code and showing the
                // supply's label code.
                horzLabelStack.AddArrangedSubview(
                    new CartridgeIndicator(
                        SuppliesHelper.GetCustomIndicatorColor(s.SupplyCode),
                        s.SupplyLabelCode, subSupplyHeight, 
                        false));

                var label = new NSTextField();
                label.Editable = false;
                label.Selectable = false;
                label.Bordered = false;
                label.DrawsBackground = false;
                label.Alignment = NSTextAlignment.Natural;

                // A supply whose supported-cartridges string is empty gets no row; the first
                // non-empty one sets hasLabel, which turns on the separator and heading.
                if (!SuppliesHelper.BuildSupportedCartridgesString(s.SupplySupportedList).Equals(string.Empty))
                {
                    label.StringValue = SuppliesHelper.BuildSupportedCartridgesString(s.SupplySupportedList);
                    horzLabelStack.AddArrangedSubview(label);
                    colorLabelStack.AddArrangedSubview(horzLabelStack);
                    hasLabel = true;
                }
            }

            // Display the separation bar and supported cartridges labels view
            if (hasLabel)
            {
                // Create the black separation bar
                var box = new NSBox(new CGRect(10, 0, SuppliesCustomView.Frame.Width - 2 * 10, 2));
                // The separator is 2 points tall and inset 10 points on each side, so its width is
                // the view width minus 20; a black border and black layer fill make it a solid
                // line.
                box.TitlePosition = NSTitlePosition.NoTitle;
                box.BorderColor = NSColor.Black;
                box.BorderWidth = 1f;
                box.BorderType = NSBorderType.LineBorder;
                box.WantsLayer = true;
                box.Layer.BackgroundColor = NSColor.Black.CGColor;

                // Add seperation bar to the supply container stack
                supplyContainer.AddArrangedSubview(box);

                // Now add the view label at the bottom
                var headerLabel = new NSTextField();
                headerLabel.Editable = false;
                headerLabel.Selectable = false;
                headerLabel.Bordered = false;
                headerLabel.DrawsBackground = false;
                headerLabel.Alignment = NSTextAlignment.Natural;

                // Line breaks before and after the heading space it from the separator and from
                // the list.
                headerLabel.StringValue = "\n" + 
                    _supplyDetailResourceInstance.GetString("SupplyDetail_SplitViewName") +
                    Environment.NewLine;

                supplyContainer.AddArrangedSubview(headerLabel);

                supplyContainer.AddArrangedSubview(colorLabelStack);

            }

            // Have to figure out view side to adjust height constraint
            CustomViewHeightConstraint.Constant = supplyContainer.FittingSize.Height;
            // The height comes from the stack's fitting size, taken before the stack is added to
            // any view; the custom view's constraints are then refreshed for the new constant.
            SuppliesCustomView.UpdateConstraints();

            // Add padding horizontally only supplies
            supplyContainer.SetFrameOrigin(new CGPoint(10 - 2, 0)); 

            // The stack is added last, after its size has already set the height constraint; its
            // origin x of 8 (10 minus 2) gives a small left inset.
            SuppliesCustomView.AddSubview(supplyContainer);

        }

        /// <summary>
        /// The event starts with an empty delegate, so invoking it with no subscribers does nothing
        /// and does not throw.
        /// </summary>
        void RaiseSuppliesClosing()
        {
            SuppliesClosing(this, EventArgs.Empty);
        }
        #endregion

        #region Outlets

        /// <summary>
        /// The height constraint receives the built stack's height, the custom view hosts the
        /// stack, and the header field shows the page title.
        /// </summary>
        [Outlet]
        NSLayoutConstraint CustomViewHeightConstraint { get; set; }

        [Outlet]
        NSView SuppliesCustomView { get; set; }

        [Outlet]
        NSTextField SuppliesHeaderText { get; set; }

        /// <summary>
        /// Disposes each non-null outlet and clears the property, so repeated calls are harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (SuppliesCustomView != null)
            {
                SuppliesCustomView.Dispose();
                SuppliesCustomView = null;
            }

            if (SuppliesHeaderText != null)
            {
                SuppliesHeaderText.Dispose();
                SuppliesHeaderText = null;
            }

            if (CustomViewHeightConstraint != null)
            {
                CustomViewHeightConstraint.Dispose();
                CustomViewHeightConstraint = null;
            }
        }

        #endregion

    }
}
