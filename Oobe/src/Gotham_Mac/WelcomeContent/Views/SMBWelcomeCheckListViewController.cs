/*
 * Shows a checklist before printer setup and gates its Continue button on location access.
 * ViewDidLoad fills the nib's labels with localised strings. ViewDidAppear reads the OS version
 * and, from 1400 upward, checks location authorisation. That check also makes this controller the
 * location manager's delegate. ContinueButton.Enabled is the shared state: the first check turns
 * it off, and either AuthorizationChanged or the OpenAppSettings polling loop turns it back on. A
 * denied status leads to an alert that opens the Privacy settings pane or quits the app. Continue
 * itself raises navigation to the printer selection page.
 */
using AppKit;
using CoreFoundation;
using CoreLocation;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System;
using System.Threading.Tasks;

namespace Gotham_Mac.WelcomeContent.Views
{
    /// <summary>
    /// A checklist shown before printer setup. Continue stays disabled until location access is
    /// granted, on OS version 1400 and later.
    /// </summary>
    [Register("SMBWelcomeCheckListViewController")]
    public class SMBWelcomeCheckListViewController : BaseViewController, ICLLocationManagerDelegate
    {
        /// <summary>
        /// Static fields, so every instance shares them. _logHelper is never assigned in this
        /// class, so every log call is null-conditional.
        /// </summary>
        protected static IResourceInstance _resourceInstance;
        /// <summary>
        /// Used only for the Exit button text in the location denied alert. Every other string
        /// comes from the common resource instance.
        /// </summary>
        protected static IResourceInstance _resourceInstanceProduct;
        protected static ILogHelper _logHelper;
        /// <summary>
        /// Created by the field initialiser, before any constructor body runs, so each instance has
        /// its own manager. It receives no callbacks until IsLocationAccessGranted sets its
        /// delegate.
        /// </summary>
        private CLLocationManager locationManager = new CLLocationManager();

        public SMBWelcomeCheckListViewController (IntPtr handle) : base (handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
        public SMBWelcomeCheckListViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SMBWelcomeCheckListViewController() : base("SMBWelcomeCheckListView", NSBundle.MainBundle)
        {   
            Initialize();
        }
        /// <summary>
        /// All three constructors call this, so the resource instances, Name and toolbar are ready
        /// however the controller is created. The two resource lookups run only while their static
        /// field is still null, so they happen once per process. The title item sits between two
        /// flexible spaces, so the toolbar shows Name centred.
        /// </summary>
        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.GOTHAM_COMMON);
            }

            if (_resourceInstanceProduct == null)
            {
                _resourceInstanceProduct = ResourceModule.GetRegisteredInstance(ResourceModuleId.GOTHAM_PRODUCTCONFIG);
            }
            Name = SystemInfoStatic.GetAppName();
            ToolbarItems = new System.Collections.Generic.List<ToolbarItem>()
            {
                ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem
            };
        }

        /// <summary>
        /// Outlets are connected by the time this runs, which is why all label text and fonts are
        /// set here and not in Initialize.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.HeaderTextLabel.StringValue = _resourceInstance.GetString("ChecklistTitle.Text");
            this.SubHeaderPrinterLabel.StringValue = _resourceInstance.GetString("ChecklistSubTitle.Text");
            // Point size is kept from the nib, and only the font face is replaced.
            this.SubHeaderPrinterLabel.Font = NSFont.FromFontName("HPSimplified-Regular",this.SubHeaderPrinterLabel.Font.PointSize);

            // The bullet labels and the Continue button use the Light face. The header and the two
            // subheaders use Regular.
            this.BoxOneFirstLabel.StringValue = _resourceInstance.GetString("ChecklistBulletOneText.Text");
            this.BoxOneFirstLabel.Font = NSFont.FromFontName("HPSimplified-Light", this.BoxOneFirstLabel.Font.PointSize);

            this.BoxOneSecondLabel.StringValue = _resourceInstance.GetString("ChecklistBulletTwoText.Text");
            this.BoxOneSecondLabel.Font = NSFont.FromFontName("HPSimplified-Light", this.BoxOneSecondLabel.Font.PointSize);

            this.SubheaderComputerLabel.StringValue = _resourceInstance.GetString("ChecklistSubTitle2.Text");
            this.SubheaderComputerLabel.Font = NSFont.FromFontName("HPSimplified-Regular", this.SubheaderComputerLabel.Font.PointSize);

            this.BoxTwoFirstLabel.StringValue = _resourceInstance.GetString("ChecklistBulletThreeText.Text");
            this.BoxTwoFirstLabel.Font = NSFont.FromFontName("HPSimplified-Light", this.BoxTwoFirstLabel.Font.PointSize);

            this.BoxTwoSecondLabel.StringValue = _resourceInstance.GetString("ChecklistBulletFourText.Text");
            this.BoxTwoSecondLabel.Font = NSFont.FromFontName("HPSimplified-Light", this.BoxTwoSecondLabel.Font.PointSize);

            // The note label gets attributed text from the same point size. Its font is left as
            // the nib sets it.
            this.NotetextLabel.AttributedStringValue = _resourceInstance.GetString("ChecklistNote.Text").GetBoldedAttributedString(this.NotetextLabel.Font.PointSize,false,true);
            
            this.ContinueButton.Title = _resourceInstance.GetString("ContinueBtn.Content.Text");
            this.ContinueButton.Font= NSFont.FromFontName("HPSimplified-Light", this.ContinueButton.Font.PointSize);

        }

        /// <summary>
        /// This runs on every appearance, not once, so coming back to this view checks location
        /// again and can show the denied alert again.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // For example, 1399 skips the location check and never sets the delegate, while 1400
            // runs both.
            int osVersion = SysUtils.GetOsVersion();
            _logHelper?.LogInfo(LogLevel.DEBUG, () => "osVersion is " + osVersion.ToString(), true);
            // The check runs only at version 1400 and above. On older systems Continue keeps its
            // nib state.
            if (osVersion >= 1400 && !IsLocationAccessGranted())
            {
                _logHelper?.LogInfo(LogLevel.DEBUG,"Location Access is not granted, disabling the Continue Button");
                ContinueButton.Enabled = false;
            }
        }

        /// <summary>
        /// Returns true only when access is already authorised. For undetermined or denied access
        /// it starts a request or shows the denied alert and returns false, and the answer later
        /// arrives through AuthorizationChanged.
        /// </summary>
        private bool IsLocationAccessGranted()
        {
            // The delegate must be set before the request, or the authorisation change callback is
            // never received.
            locationManager.Delegate = this;
            // This is the class-wide status read at call time, not a value held by this manager.
            // Restricted, and any status not matched below, falls through to return false with no
            // prompt and no alert. Continue then stays disabled until AuthorizationChanged reports
            // an authorised status.
            var authStatus = CLLocationManager.Status;
            if (authStatus == CLAuthorizationStatus.NotDetermined)
            {
                // The prompt is requested one second after the view appears, on the main queue.
                DispatchQueue.MainQueue.DispatchAfter(new DispatchTime(DispatchTime.Now,TimeSpan.FromSeconds(1)),()=>
                {
                    locationManager.RequestWhenInUseAuthorization();
                    _logHelper?.LogInfo(LogLevel.DEBUG, "RequestWhenInUseAuthorization");
                });
            }
            else if (authStatus == CLAuthorizationStatus.Denied)
            {
                ShowLocationAccessDeniedMessage();
                _logHelper?.LogInfo(LogLevel.DEBUG, "CLAuthorizationStatus.Denied");
            }
            else if (authStatus == CLAuthorizationStatus.Authorized || authStatus == CLAuthorizationStatus.AuthorizedAlways)
            {
                // Updates start only when access is already granted, which is the one branch that
                // returns true.
                locationManager.StartUpdatingLocation();
                _logHelper?.LogInfo(LogLevel.DEBUG, "StartUpdatingLocation");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Button ids: 1 = open Privacy settings and poll, 2 = quit the app. Closing the alert any
        /// other way leaves Continue disabled.
        /// </summary>
        private async void ShowLocationAccessDeniedMessage()
        {
            _logHelper?.LogInfo(LogLevel.DEBUG, "ShowLocationAccessDeniedMessage");
            string desc1 = _resourceInstance.GetString("LocationAccessDescOne.Content");
            string desc2 = _resourceInstance.GetString("LocationAccessDescTwo.Content");
            string desc3 = _resourceInstance.GetString("LocationAccessDescThree.Content");
            // The three description strings become three paragraphs, each separated by a blank
            // line.
            string message = desc1 + "\n\n" + desc2 + "\n\n" + desc3 ;
            AlertArguments arg = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("LocationAccessHead.Content"), message);
            arg.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("PrivacySettings"), 1, shouldDismiss: true);
            arg.AddButton(AlertButtonStyle.Secondary, _resourceInstanceProduct.GetString("Exit"), 2, shouldDismiss: true);
            // The method is async void, so IsLocationAccessGranted has already returned false and
            // the view has appeared before the user answers.
            var result = await DisplayAlert(arg);
            if (result != null && result.Value is int)
            {
                int buttonResult = result.Value;

                // The alert buttons are set to dismiss, so the alert is closed before the settings
                // pane opens or the app ends.
                if (buttonResult == 1)
                {
                    OpenAppSettings();
                    _logHelper?.LogInfo(LogLevel.DEBUG, "calling OpenAppSettings");
                }
                else
                if (buttonResult == 2)
                {
                    _logHelper?.LogInfo(LogLevel.DEBUG, "Exiting app , Location access denied");
                    // Ends the whole application, not only this view.
                    NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                }
            }           
        }

        /// <summary>
        /// Polls every 2 seconds until Continue is enabled, either here or by AuthorizationChanged.
        /// The loop has no timeout while access stays denied.
        /// </summary>
        private async void OpenAppSettings()
        {   
            _logHelper?.LogInfo(LogLevel.DEBUG, "waiting for location access change");
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.PrivacyLocation);
            // The condition is read again after each delay. If AuthorizationChanged enables
            // Continue while this loop waits, the loop ends at its next check without reading the
            // status again. Example: access is granted 3 seconds after the pane opens. The check
            // at 4 seconds sees Authorized, enables Continue, and the loop stops.
            while (!ContinueButton.Enabled)
            {
                await Task.Delay(2000);
                var authStatus = CLLocationManager.Status;
                _logHelper?.LogInfo(LogLevel.DEBUG, () => "authStatus is : " + authStatus.ToString(), true);
                if (authStatus == CLAuthorizationStatus.AuthorizedAlways || authStatus == CLAuthorizationStatus.Authorized)
                {
                    _logHelper?.LogInfo(LogLevel.DEBUG, "Enabling the Continue button");

                    ContinueButton.Enabled = true;
                    break;
                }
            }
        }
        /// <summary>
        /// CoreLocation calls this through the selector on the delegate that
        /// IsLocationAccessGranted set. It is the only path that enables Continue without the
        /// polling loop.
        /// </summary>
        [Export("locationManager:didChangeAuthorizationStatus:")]
        public void AuthorizationChanged(CLLocationManager manager, CLAuthorizationStatus status)
        {
            _logHelper?.LogInfo(LogLevel.DEBUG, () => "Received didChangeAuthorizationStatus : " + status.ToString(), true);
            // Denied disables Continue and shows the alert again. Other statuses leave the button
            // unchanged.
            if (status == CLAuthorizationStatus.AuthorizedAlways || status == CLAuthorizationStatus.Authorized)
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, "Enabling the Continue button");
                ContinueButton.Enabled = true;
            }
            else if(status == CLAuthorizationStatus.Denied)
            {
                _logHelper?.LogInfo(LogLevel.DEBUG, "Disabling the Continue button");
                ContinueButton.Enabled = false;
                ShowLocationAccessDeniedMessage();
            }
        }
        #region Action Events
        [Outlet]
        AppKit.NSTextField BoxOneFirstLabel { get; set; }

        [Outlet]
        AppKit.NSTextField BoxOneSecondLabel { get; set; }

        [Outlet]
        AppKit.NSTextField BoxTwoFirstLabel { get; set; }

        [Outlet]
        AppKit.NSTextField BoxTwoSecondLabel { get; set; }

        [Outlet]
        AppKit.NSButton ContinueButton { get; set; }

        [Outlet]
        StandardStyles.HeaderText HeaderTextLabel { get; set; }

        /// <summary>
        /// None of the four image views is set in code, so they show only what the nib gives them.
        /// </summary>
        [Outlet]
        AppKit.NSImageView NetworkImage { get; set; }

        [Outlet]
        AppKit.NSTextField NotetextLabel { get; set; }

        [Outlet]
        AppKit.NSImageView PlugImage { get; set; }

        [Outlet]
        StandardStyles.SubtitleText SubheaderComputerLabel { get; set; }

        [Outlet]
        StandardStyles.SubtitleText SubHeaderPrinterLabel { get; set; }

        [Outlet]
        AppKit.NSImageView VPNImage { get; set; }

        [Outlet]
        AppKit.NSImageView WifiImage { get; set; }

        /// <summary>
        /// Wired to the nib's Continue button. Clicks reach it only while the button is enabled,
        /// which on version 1400 and later means after location access has been granted.
        /// </summary>
        [Action("ContinueButtonClick:")]
        void ContinueButtonClick (Foundation.NSObject sender)
        {
            // The printer selection page id is passed twice: once as the navigation target and
            // once inside the arguments object.
            RaiseNavigationCommandEvent(PageId.MODAL_PRINTER_SELECTION, new NavigationCommandArgs(PageId.MODAL_PRINTER_SELECTION));
        }
        #endregion

        /// <summary>
        /// Each outlet is disposed and set to null, so calling this twice is harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            // Each outlet here is disposed and cleared, including the image views, which are never
            // used elsewhere in this class.
            if (BoxOneFirstLabel != null) {
                BoxOneFirstLabel.Dispose ();
                BoxOneFirstLabel = null;
            }

            if (BoxOneSecondLabel != null) {
                BoxOneSecondLabel.Dispose ();
                BoxOneSecondLabel = null;
            }

            if (BoxTwoFirstLabel != null) {
                BoxTwoFirstLabel.Dispose ();
                BoxTwoFirstLabel = null;
            }

            if (BoxTwoSecondLabel != null) {
                BoxTwoSecondLabel.Dispose ();
                BoxTwoSecondLabel = null;
            }

            if (ContinueButton != null) {
                ContinueButton.Dispose ();
                ContinueButton = null;
            }

            if (HeaderTextLabel != null) {
                HeaderTextLabel.Dispose ();
                HeaderTextLabel = null;
            }

            if (PlugImage != null) {
                PlugImage.Dispose ();
                PlugImage = null;
            }

            if (NetworkImage != null) {
                NetworkImage.Dispose ();
                NetworkImage = null;
            }

            if (WifiImage != null) {
                WifiImage.Dispose ();
                WifiImage = null;
            }

            if (VPNImage != null) {
                VPNImage.Dispose ();
                VPNImage = null;
            }

            if (SubHeaderPrinterLabel != null) {
                SubHeaderPrinterLabel.Dispose ();
                SubHeaderPrinterLabel = null;
            }

            if (SubheaderComputerLabel != null) {
                SubheaderComputerLabel.Dispose ();
                SubheaderComputerLabel = null;
            }

            if (NotetextLabel != null) {
                NotetextLabel.Dispose ();
                NotetextLabel = null;
            }
        }
    }
}
