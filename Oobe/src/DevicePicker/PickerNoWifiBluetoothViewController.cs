/*
 * Shows the device picker's step that asks the user to turn on Wi-Fi and Bluetooth. It fills its
 * labels from the device-picker resource strings and passes the user's choices to a
 * DevicePickerVm. OnNavigatedTo must run before the view appears: it supplies the view model and
 * title bar, clears the view model's error flag and subscribes to the view model's property
 * changes. When that flag turns true, a warning alert offers to try again or to go on without
 * Wi-Fi/Bluetooth, and each answer calls the matching view-model handler. Title-bar navigation is
 * subscribed on appear and dropped on disappear, and an exit-page request is turned into a
 * navigation to the setup page tagged with this screen as its launch source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using DevicePickerResources;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using StandardStyles;

namespace DevicePicker
{
    /// <summary>
    /// Registered under this name with the Objective-C runtime so the designer file can create it
    /// by name; the toolbar for this page shows only navigation and title items.
    /// </summary>
    [Register("PickerNoWifiBluetoothViewController")]
    public class PickerNoWifiBluetoothViewController : BaseViewController
    {
        #region Member Variables

        /// <summary>
        /// Static, so every instance shares it; the first Initialize call fetches it and later
        /// calls reuse it.
        /// </summary>
        private static IResourceInstance _resourceInstance;
        /// <summary>
        /// Null until OnNavigatedTo receives a DevicePickerVm; the disappear handler, the back
        /// handler, the continue action and the property-change handler all dereference it, so
        /// navigation must come first.
        /// </summary>
        public DevicePickerVm _pickerVm = null;

        /// <summary>
        /// Taken from the view model in OnNavigatedTo; its NavigationEvent is attached in
        /// ViewDidAppear and detached in ViewDidDisappear, which is why both places check it for
        /// null.
        /// </summary>
        private MacShellTitleBar _shellTitleBar;

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public PickerNoWifiBluetoothViewController(IntPtr handle) : base(handle)
        {
            // Both native construction paths run the same setup, so the resource instance and
            // toolbar items are ready whichever way the controller is created.
            Initialize();
        }


        [Export("initWithCoder:")]
        public PickerNoWifiBluetoothViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills the static resource instance only if no earlier instance has done so, then
        /// declares the toolbar items the shell shows for this page.
        /// </summary>
        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance =
                    ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }

            this.ToolbarItems = new List<ToolbarItem> { ToolbarItem.Navigation, ToolbarItem.Title };
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Copied from the base class's device manager in ViewDidLoad when one exists; otherwise it
        /// stays unset unless a caller assigns it.
        /// </summary>
        public ILogHelper Logger { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// View did load.
        /// Called when view is loaded
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Apply strings
            HeaderText.StringValue = _resourceInstance.GetString("TurnOnWifiBle.Text");
            // Each text field keeps the point size set in the designer; only the font family is
            // replaced, so sizes are still controlled in the layout file.
            InformationText.Font = NSFont.FromFontName("HPSimplified-Light", InformationText.Font.PointSize);
            InformationText.StringValue = _resourceInstance.GetString("Wifi_BLE_header.Text");

            BoxOneBluetoothHeaderText.Font = NSFont.FromFontName("HPSimplified-Light", 
                BoxOneBluetoothHeaderText.Font.PointSize);

            BoxOneBluetoothHeaderText.StringValue = _resourceInstance.GetString("BLE_header.Text");
            BoxOneBluetoothInfoText.Font = NSFont.FromFontName("HPSimplified-Light", 
                BoxOneBluetoothInfoText.Font.PointSize);
            BoxOneBluetoothInfoText.StringValue = _resourceInstance.GetString("BLE_Description.Text");

            BoxTwoWifiGlyphText.Font = NSFont.FromFontName("HPGlyph-Regular", BoxTwoWifiGlyphText.Font.PointSize);
            // A single character in the glyph font set on the previous line, so the field shows it
            // as an icon and not as text.
            BoxTwoWifiGlyphText.StringValue = "\xE874";
            BoxTwoWifiHeaderText.Font = NSFont.FromFontName("HPSimplified-Light", 
                BoxTwoWifiHeaderText.Font.PointSize);
            BoxTwoWifiHeaderText.StringValue = _resourceInstance.GetString("Wifi_header.Text");
            BoxTwoWifiInfoText.Font = NSFont.FromFontName("HPSimplified-Light", BoxTwoWifiInfoText.Font.PointSize);
            BoxTwoWifiInfoText.StringValue = _resourceInstance.GetString("Wifi_Description_Mac.Text");

            BottomNoteText.Font = NSFont.FromFontName("HPSimplified-Light", BottomNoteText.Font.PointSize);
            BottomNoteText.StringValue = _resourceInstance.GetString("TurnOnWifiBle_note.Text");

            ContinueButton.Title = _resourceInstance.GetString("ContinueButton.Content");


            // The device manager is inherited state; with none present the Logger property is left
            // as it was.
            if (_deviceManager != null)
            {
                this.Logger = _deviceManager.Logger;
            }

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Subscribing here pairs with the unsubscribe in ViewDidDisappear, so one
            // appear/disappear cycle adds and removes the handler once each.
            if (_shellTitleBar != null)
            {
                _shellTitleBar.NavigationEvent += VmNavigationHandler;
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Cleanup is skipped when the last window state is miniaturized, so both subscriptions
            // stay in place across a minimize.
            if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                if (_shellTitleBar != null)
                {
                    _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                }

                // Removes the subscription made in OnNavigatedTo; after this, only a new
                // OnNavigatedTo call reconnects the alert to the view model.
                _pickerVm.PropertyChanged -= PickerNoBLEWifi_PropertyChanged;
            }
        }

        /// <summary>
        /// Handles any back navigation whether that was to call VM handler or raise VC navigation event
        /// </summary>
        /// <param name="direction">navigation direction</param>
        /// <returns>true</returns>
        public override async Task<bool> HandleToolbarNavigation(NavDirection direction)
        {
            // Only Back is acted on: the view model's back-override handler runs, then picking
            // resumes with false. Every direction reports true to the caller.
            if (direction == NavDirection.Back)
            {
                // Call vm back navigation handler
                _pickerVm.BackOverideHandler(new BackEventOverrideArgs());
                await _pickerVm.ResumePicking(false);
            }

            return true;
        }

        /// <summary>
        /// A non-null argument is cast with as and then dereferenced, so the navigation parameter
        /// is expected to be a DevicePickerVm; a null argument leaves all state unchanged.
        /// </summary>
        public void OnNavigatedTo(object args)
        {
            if (args != null)
            {
                _pickerVm = args as DevicePickerVm;
                _shellTitleBar = (MacShellTitleBar)_pickerVm.ShellTitleBar;

                // Cleared before subscribing, so the alert opens only when the flag is set to true
                // after this point.
                _pickerVm.ShowTurnOnWifiBleError = false;
                _pickerVm.PropertyChanged += PickerNoBLEWifi_PropertyChanged;
            }
        }

        #endregion

        #region Private Events Handlers

        /// <summary>
        /// Reacts only when ShowTurnOnWifiBleError changes and is now true; other properties, and a
        /// change back to false, are ignored.
        /// </summary>
        void PickerNoBLEWifi_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowTurnOnWifiBleError" && _pickerVm.ShowTurnOnWifiBleError)
            {
                // The alert is built and shown on the main thread whatever thread raised the
                // change; the async lambda lets the awaited alert result pick the follow-up
                // view-model call.
                InvokeOnMainThread(async () =>
                {
                    // The message is two resource paragraphs with a blank line between them, made
                    // by two newlines.
                    string msg = _resourceInstance.GetString("TurnOnWifiBleModalDisconnectEth.Text");
                    msg += Environment.NewLine + Environment.NewLine;
                    msg += _resourceInstance.GetString("TurnOnWifiBleModalNoWifiBle.Text");

                    var args = new AlertArguments(AlertStyle.Warning,
                        _resourceInstance.GetString("TurnOnWifiBle.Text"), msg);

                    // Button tags are AlertResult values cast to int, and the result is compared
                    // against the same casts below, so tags and comparisons must stay in step.
                    args.AddButton(AlertButtonStyle.Primary,
                        _resourceInstance.GetString("TryAgainButton.Content"),
                        (int)AlertResult.TryAgainButton, true);

                    args.AddButton(AlertButtonStyle.Secondary, 
                        _resourceInstance.GetString("NoWifiBleButton.Content"),
                        (int)AlertResult.NoWifiBleButton, true);

                    var result = await DisplayAlert(args);

                    // Try again reuses the handler that the Continue button also calls; the second
                    // button goes to the error handler; any other result value does nothing.
                    if (result.Value == (int)AlertResult.TryAgainButton)
                    {
                        await _pickerVm.NoWifiOrBtContinueHandler();
                    }
                    else if (result.Value == (int)AlertResult.NoWifiBleButton)
                    {
                        await _pickerVm.NoWifiOrBtErrorHandler();
                    }
                });
            }
        }

        /// <summary>
        /// An exit-page request is redirected to the setup page with launch arguments that name
        /// this screen and carry the event's command args, which are null if Param is not an
        /// OobeExtCommandEventArgs. Any other page is raised again unchanged as a navigation
        /// command.
        /// </summary>
        private void VmNavigationHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            if (e.Page == PageId.MacShellPage_OobePageExit)
            {
                var extCmdArgs = e.Param as OobeExtCommandEventArgs;
                var launchFrom = OobeLaunchFrom.OobeLaunchFromPickerNoWifiBluetooth;

                this.HandleNavigationCommand(PageId.MacShellPage_OobePage, new NavigationCommandArgs(
                    PageId.MacShellPage_OobePage, false, new Oobe.OOBE_LAUNCH_ARGS(launchFrom,
                        extCmdArgs, "")));
            }
            else
            {
                RaiseNavigationCommandEvent(e.Page, new NavigationCommandArgs(e.Page, false, e.Param));
            }
        }

        #endregion

        #region Outlets and Actions

        /// <summary>
        /// Outlets connected by the designer; ViewDidLoad writes fonts and strings into them, and
        /// ReleaseDesignerOutlets disposes each one.
        /// </summary>
        [Outlet]
        NSTextField BottomNoteText { get; set; }

        [Outlet]
        NSTextField BoxOneBluetoothHeaderText { get; set; }

        [Outlet]
        NSImageView BoxOneBluetoothImageView { get; set; }

        [Outlet]
        NSTextField BoxOneBluetoothInfoText { get; set; }

        [Outlet]
        NSTextField BoxTwoWifiGlyphText { get; set; }

        [Outlet]
        NSTextField BoxTwoWifiHeaderText { get; set; }

        [Outlet]
        NSTextField BoxTwoWifiInfoText { get; set; }

        [Outlet]
        PrimaryButton ContinueButton { get; set; }

        [Outlet]
        SubheaderText HeaderText { get; set; }

        [Outlet]
        NSTextField InformationText { get; set; }

        /// <summary>
        /// Runs the same view-model handler as the alert's try-again choice. Because it is async
        /// void, an exception from the handler is not returned to any caller.
        /// </summary>
        [Action("ContinueButtonAction:")]
        async void ContinueButtonAction(PrimaryButton sender)
        {
            await _pickerVm.NoWifiOrBtContinueHandler();
        }

        /// <summary>
        /// Disposes each non-null outlet and then clears the property, so a second call finds
        /// nothing left to release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (HeaderText != null)
            {
                HeaderText.Dispose();
                HeaderText = null;
            }

            if (InformationText != null)
            {
                InformationText.Dispose();
                InformationText = null;
            }

            if (BottomNoteText != null)
            {
                BottomNoteText.Dispose();
                BottomNoteText = null;
            }

            if (BoxOneBluetoothImageView != null)
            {
                BoxOneBluetoothImageView.Dispose();
                BoxOneBluetoothImageView = null;
            }

            if (BoxOneBluetoothHeaderText != null)
            {
                BoxOneBluetoothHeaderText.Dispose();
                BoxOneBluetoothHeaderText = null;
            }

            if (BoxOneBluetoothInfoText != null)
            {
                BoxOneBluetoothInfoText.Dispose();
                BoxOneBluetoothInfoText = null;
            }

            if (BoxTwoWifiGlyphText != null)
            {
                BoxTwoWifiGlyphText.Dispose();
                BoxTwoWifiGlyphText = null;
            }

            if (BoxTwoWifiHeaderText != null)
            {
                BoxTwoWifiHeaderText.Dispose();
                BoxTwoWifiHeaderText = null;
            }

            if (BoxTwoWifiInfoText != null)
            {
                BoxTwoWifiInfoText.Dispose();
                BoxTwoWifiInfoText = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }
        }

        #endregion
    }
}
