/*
 * Runs the device picker's "no printer found" screen on macOS. Initialize loads the shared
 * resource instance once and keeps only navigation and title in the toolbar, and ViewDidLoad fills
 * every label and button from that resource. OnNavigatedTo stores the view model and its title
 * bar, so it must run before ViewDidAppear for title-bar navigation to be forwarded as navigation
 * commands. The Back toolbar action and both buttons hand control to the view model.
 */
using System;
using IXVEVO.CoreVm;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Gotham_Common;
using HPResourceInstance.Abstractions;
using Gotham_CustomControls;
using Gotham_Mac;

namespace DevicePicker
{
    [Register("PickerNoPrinterViewController")]
    public partial class PickerNoPrinterViewController : BaseViewController
    {
        /// <summary>
        /// Set only by OnNavigatedTo, and every handler below dereferences it, so they all assume
        /// navigation has supplied a view model first.
        /// </summary>
        DevicePickerVm _pickerVm;
        /// <summary>
        /// Shared by every instance and loaded on first construction only.
        /// </summary>
        static IResourceInstance _resourceInstance;
        private MacShellTitleBar _shellTitleBar;
        public PickerNoPrinterViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PickerNoPrinterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            // The field is static, so only the first instance constructed loads the resource
            // instance and later ones reuse it.
            if (_resourceInstance == null)
            {
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }
            ToolbarItems = new System.Collections.Generic.List<ToolbarItem>
            {
                ToolbarItem.Navigation,
                ToolbarItem.Title
            };
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            NoPrinterText.StringValue = _resourceInstance.GetString("NoPrinter.Text");
            CenterInfoHeader.StringValue = _resourceInstance.GetString("NoPrinter_subHeader.Text");
            CenterInfoText.StringValue = _resourceInstance.GetString("NoPrinter_bullet1.Text");
            // Each FromFontName call swaps in a named font while keeping the point size the
            // control already had.
            CenterInfoText.Font = NSFont.FromFontName("HPSimplified-Light", CenterInfoText.Font.PointSize);
            CenterInfoText2.StringValue = _resourceInstance.GetString("NoPrinter_bullet2.Text");
            CenterInfoText2.Font = NSFont.FromFontName("HPSimplified-Light", CenterInfoText2.Font.PointSize);
            string searchAgainHelpText = _resourceInstance.GetString("NoPrinter_body.Text");
            SearchAgainText.AttributedStringValue = Gotham_CustomControls.StringHelper.GetBoldedAttributedString(searchAgainHelpText, SearchAgainText.Font.PointSize, false, true);
            IPAddressButton.Title = _resourceInstance.GetString("AddByIP.Content");
            SearchAgainButton.Title = _resourceInstance.GetString("SearchAgain.Content");
        }

        public async override Task<bool> HandleToolbarNavigation(NavDirection direction)
        {
            // Back marks the press as handled by this screen and then waits for discovery to
            // resume; any direction returns true.
            if (direction == NavDirection.Back)
            {
                _pickerVm.BackOverideHandler(new IXVEVO.ExtensionViewModels.CommonUi.BackEventOverrideArgs());
                await _pickerVm.ResumePicking(false);
            }
            return true;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Stays null unless OnNavigatedTo ran before the view appeared, in which case no
            // handler is attached.
            if (_shellTitleBar != null)
            {
                _shellTitleBar.NavigationEvent += VmNavigationHandler;
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // A minimise also triggers this; keeping the handler attached lets title-bar
            // navigation keep working after restore.
            if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                if (_shellTitleBar != null)
                {
                    // Detaching here and attaching in ViewDidAppear pairs the subscription with
                    // the screen being visible.
                    _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                }
            }
        }

        public void OnNavigatedTo(object args)
        {
            if (args != null)
            {
                // Unlike the no-network screen, this one does not listen to view-model property
                // changes.
                _pickerVm = args as DevicePickerVm;
                // The explicit cast throws if the view model's title bar is not a
                // MacShellTitleBar, and this line throws if args was not a DevicePickerVm.
                _shellTitleBar = (MacShellTitleBar)_pickerVm.ShellTitleBar;
            }
        }

        private void VmNavigationHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            // Forwards the page chosen in the title bar, with its parameter, as a navigation
            // command from this screen.
            RaiseNavigationCommandEvent(e.Page, new NavigationCommandArgs(e.Page, param: e.Param));
        }

        #region Toolbar Action
        partial void AddIPAddressButtonClick(SecondaryButton sender)
        {
            // True asks the view model to add a printer by IP address; false, below, starts a new
            // search.
            _pickerVm.NoPrinterContinueHandler(true);
        }

        partial void SearchAgainButtonClick(PrimaryButton sender)
        {
            _pickerVm.NoPrinterContinueHandler(false);
        }
        #endregion
    }
}
