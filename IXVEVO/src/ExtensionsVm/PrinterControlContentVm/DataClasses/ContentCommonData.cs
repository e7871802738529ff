/*
 * Holds the view state shared by content pages: the shell title bar, plus flags for the back
 * button and for the visibility and on/off state of the app-usage and virtual-alerts promo opt-in
 * items. The properties only read and write their backing fields and raise no change notification.
 */
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses
{
    public class ContentCommonData
    {
        #region Public variables

        public IShellTitleBar ShellTitleBar { get; set; }

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Every flag starts true, so the items are shown and switched on until a caller sets them
        /// otherwise.
        /// </summary>
        private bool _isAppUsageOptInItemVisible = true;
        private bool _isVirtualAlertsPromoOptInItemVisible = true;
        private bool _isAppUsageOptInOn = true;
        private bool _isVirtualAlertsPromoOptInOn = true;
        private bool _isBackButtonVisible = true;
        #endregion
        #region Public properties

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => _isBackButtonVisible = value;
        }


        public bool IsAppUsageOptInItemVisible
        {
            get => _isAppUsageOptInItemVisible;
            set => _isAppUsageOptInItemVisible = value;
        }

        public bool IsVirtualAlertsPromoOptInItemVisible
        {
            get => _isVirtualAlertsPromoOptInItemVisible;
            set => _isVirtualAlertsPromoOptInItemVisible = value;
        }

        public bool IsAppUsageOptInOn
        {
            get => _isAppUsageOptInOn;
            set => _isAppUsageOptInOn = value;
        }

        public bool IsVirtualAlertsPromoOptInOn
        {
            get => _isVirtualAlertsPromoOptInOn;
            set => _isVirtualAlertsPromoOptInOn = value;
        }
        #endregion
    }

}
