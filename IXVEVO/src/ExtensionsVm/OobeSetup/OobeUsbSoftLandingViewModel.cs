/*
 * Backs the OobeUsbSoftLanding page and picks the next page from the printer's business model.
 * FirstTimeInit stores the shared helper and args and must run before Initialize, which sets up
 * the title bar, and before NextButtonHandler, which chooses the route.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeUsbSoftLandingViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private IOobeSetupHelper _oobeSetupHelper;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// The logger is checked before the device manager, so when both are null the exception
        /// names logger.
        /// </summary>
        public OobeUsbSoftLandingViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeUsbSoftLanding)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            _deviceManager = deviceManager;
            _logger = logger;
        }
        /// <summary>
        /// Throws ArgumentNullException if the args or their helper are null. It then publishes
        /// both to the base class and resolves the resource instance.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartApps); 
        }

        /// <summary>
        /// Does nothing when the helper flags an exit from setup. An E2E printer goes to
        /// OobeForceUsbToNetwork, and a Flex printer goes to OobeFlexUsbToNetwork only when
        /// PrinterBizModelOffer is 1. Every other case goes to OobeUsbToWifiRecommend, including
        /// Flex with an offer of 0.
        /// </summary>
        public void NextButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // Puts the helper back on the args, so whichever page is chosen receives the same
                // helper reference.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.E2E)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
                }
                else if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.Flex
                        && _oobeSetupHelper.PrinterBizModelOffer == 1)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
                }
                else
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                }
            }
        }

        public void Initialize()
        {
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                pageTitle: null,
                backButtonPageId: PageId.OobeInitialize,
                showBack: false,
                showCancel: false,
                cancelListener: null,
                showBackButton: false,
                showHomeButton: true,
                showCancelButton: false,
                showDoneButton: false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            // Hides navigation and the software back button, leaving the home button enabled above
            // and this page's own Next action as the ways out.
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
        }
    }
}
