using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.PrinterSettings
{
    /// <summary>
    /// Cancel page view model
    /// </summary>
    public class CancelPageViewModel : BindableBase
    {
        #region Private data members
        /// <summary>
        /// holds the cancel title text. 
        /// </summary>
        private string _cancelTitleText;

        /// <summary>
        /// Gets or sets a value indicating whether show cancel confirmation.
        /// </summary>
        private bool _showCancelConfirmation;

        /// <summary>
        /// The confirm cancel flag.
        /// </summary>
        private bool _confirmCancel;

        /// <summary>
        /// The max steps in CO (not considering cancel page).
        /// </summary>
        private int _maxSteps;

        /// <summary>
        /// The navigation service.
        /// </summary>
        private INavigationService _navigationService;

        /// <summary>
        /// Public field rather than a bindable property, so assigning it raises no change
        /// notification.
        /// </summary>
        public IShellTitleBar ShellTitleBar;
        #endregion
        
        #region properties
        #region CancelTitleText
        /// <summary>
        /// Gets or sets the cancel title text.
        /// </summary>
        public string CancelTitleText
        {
            get
            {
                return _cancelTitleText;
            }
            set
            {
                SetProperty(ref _cancelTitleText, value);
            }
        }
        #endregion

        public bool ShowCancelConfirmation
        {
            get
            {
                return _showCancelConfirmation;
            }
            set
            {
                SetProperty(ref _showCancelConfirmation, value);
            }
        }

        public bool ConfirmCancel
        {
            get
            {
                return _confirmCancel;
            }
            set
            {
                SetProperty(ref _confirmCancel, value);
            }
        }

        public int MaxSteps
        {
            get
            {
                return _maxSteps;
            }
            set
            {
                SetProperty(ref _maxSteps, value);
            }
        }

        public INavigationService NavigationService
        {
            get
            {
                return _navigationService;
            }
            set
            {
                SetProperty(ref _navigationService, value);
            }
        }
        #endregion

        /// <summary>
        /// Navigates the back to Settings page
        /// </summary>
        public void GoBackToSettingsPage()
        {
            // Without a navigation service this does nothing, so set NavigationService before the
            // cancel page can be confirmed.
            if (NavigationService != null)
            {
                // Pops pages until the printer settings page is on top or the back stack runs out,
                // so it works however many steps deep the cancel page was opened. If the settings
                // page is not in the stack, this ends at the first page.
                while (NavigationService.CanGoBack && NavigationService.CurrentNavPageId != PageId.PrinterSettings)
                {
                    NavigationService.GoBack();
                }
            }
        }
    }
}
