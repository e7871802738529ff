/*
 * Backs the OobeUpdateSecurity setup page. FirstTimeInit takes the shared setup helper and args,
 * UpdateButtonHandler turns on the success flag the view binds to, and ContinueButtonHandler
 * leaves the page. FirstTimeInit must run first, because ContinueButtonHandler dereferences the
 * helper and args it stores.
 */
namespace IXVEVO.ExtensionsVm.OobeSetup
{
    using System;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using Abstractions;
    using HPResourceInstance.Abstractions;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Logger;

    public class OobeUpdateSecurityViewModel : CancelPageViewModel
    {
        private OobeExtCommandEventArgs _oobeArgs;
        private IOobeSetupHelper _oobeSetupHelper;
        private IResourceInstance _resourceInstance;
        private readonly ILogHelper _logger;
        private bool _showUpdateSuccess;

       
        public bool ShowUpdateSuccess
        {
            get { return _showUpdateSuccess; }        
            set { SetProperty(ref _showUpdateSuccess, value, "ShowUpdateSuccess"); }        
        }

        public OobeUpdateSecurityViewModel(ILogHelper logger) : base(PageId.OobeUpdateSecurity)
        {
            _logger = logger;
        }
   
        /// <summary>
        /// Throws ArgumentNullException if the args or their helper are null. It then publishes
        /// both to the base class, resolves the resource instance and copies CanCreateOwsSession
        /// onto the helper.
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
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartApps);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        public async Task Initialize()
        {
           await Task.Delay(0);
        }

        /// <summary>
        /// Only sets the bindable flag; nothing in this class clears it again.
        /// </summary>
        public void UpdateButtonHandler()
        {
            ShowUpdateSuccess = true;
        }

        /// <summary>
        /// The helper's NextSeahawkPage picks the destination from this page's id with no sub-id,
        /// so the next page is decided by the helper, not here.
        /// </summary>
        public void ContinueButtonHandler()
        {
            _oobeSetupHelper.GoToPage(
                _oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None),
                _oobeArgs);
        }
    }
}
