using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.SmartTasks.Utils;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SmartTasks;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
    /// <summary>
    /// View model of the Smart Tasks page: the smart task chosen (in the shortcuts web page), the
    /// job it runs on the job service, and the repositories that tasks can save to.
    /// </summary>
    public class SmartTasksMainViewModel : BindableBase
    {
        private readonly ILogHelper _logger;
        private readonly ISmartTaskHelper _smartTaskHelper;
        private readonly SmartTaskJobManager _jobManager;
        private readonly ObservableCollection<SupportedRepositoryCapability> _tenzingCapabilities = new ObservableCollection<SupportedRepositoryCapability>();
        private SmartTask _selectedSmartTask;
        private SmartTaskJobViewModel _currentJob;

        public SmartTasksMainViewModel(IHPSystemUtilities sysUtils, IHPFileSystem fileSystem, ILogHelper logHelper)
            : base(PageId.SmartTasks, PageId.None)
        {
            _logger = logHelper;
            _smartTaskHelper = new SmartTaskHelper(new HPHttpProvider(), new HPHttpProvider(), new HPHttpProvider(), new HPHttpProvider(), sysUtils, fileSystem, logHelper);
            _jobManager = new SmartTaskJobManager(_smartTaskHelper.TenzingSwaggerClient, _smartTaskHelper.TenzingSwaggerClientV3, SmartTaskHelper.TENZING_VERSION, logHelper);
            Repositories = new ObservableCollection<CloudDestinationType>();
            SmartTaskVm = new SmartTaskViewModel(this);
        }

        #region Properties

        /// <summary>
        /// The repositories of the job service, one entry per repository type.
        /// </summary>
        public ObservableCollection<CloudDestinationType> Repositories { get; }

        public SmartTaskViewModel SmartTaskVm { get; }

        public SmartTask SelectedSmartTask
        {
            get { return _selectedSmartTask; }
            set { SetProperty(ref _selectedSmartTask, value); }
        }

        public bool IsExecutedFromSmartTaskPage { get; set; }

        /// <summary>
        /// The job created by the last StartSmartTaskAsync; null when none was created.
        /// </summary>
        public SmartTaskJobViewModel CurrentJob
        {
            get { return _currentJob; }
            set { SetProperty(ref _currentJob, value); }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The shortcuts web page hands the shortcut to run; its smartTask becomes the selected
        /// task. Data without one leaves no task selected.
        /// </summary>
        public Task SetSelectedSmartTaskFromWebAPP(JObject data)
        {
            _logger?.LogEnter();
            var shortcut = data?.ToObject<Shortcut>();
            SelectedSmartTask = (shortcut?.SmartTask as JToken)?.ToObject<SmartTask>();
            _logger?.LogExit(() => "SelectedSmartTask:" + (SelectedSmartTask?.FileName ?? "null"));
            return Task.CompletedTask;
        }

        public void SetSelectedSmartTaskProperties(SmartTask smartTask)
        {
            SmartTaskVm.SmartTask = smartTask;
        }

        /// <summary>
        /// Creates the job of the selected task on the job service, named after the task's file
        /// name; the job then waits for its scanned pages.
        /// </summary>
        public async Task StartSmartTaskAsync()
        {
            _logger?.LogEnter();
            try
            {
                CurrentJob = await _jobManager.CreateSmartTaskWebAppJob(LogonServiceActive.Instance, SmartTaskVm.SmartTask, SmartTaskVm.SmartTask?.FileName, false);
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(StartSmartTaskAsync), e);
                CurrentJob = null;
            }
            _logger?.LogExit(() => "CurrentJob:" + CurrentJob);
        }

        /// <summary>
        /// Signs the user in again, letting the sign-in screen show.
        /// </summary>
        public async Task ReloginUser()
        {
            var logonService = LogonServiceActive.Instance;
            if (logonService != null)
            {
                await logonService.FetchToken(new List<TokenLifetimeRequirement>(), true, logonService.CurrentTenancy?.OrgId);
            }
        }

        /// <summary>
        /// After the user connected a repository (on the web page), reads the job service's
        /// repositories again; returns whether repo is now authorized.
        /// </summary>
        public async Task<bool> ConnectRepositoryDestinationAsync(string repo)
        {
            _logger?.LogEnter(repo);
            _tenzingCapabilities.Clear();
            await _smartTaskHelper.GetTenzingCapabilitiesFromDiscoveryService(LogonServiceActive.Instance, _tenzingCapabilities);
            foreach (var capability in _tenzingCapabilities)
            {
                if (!Repositories.Any(r => r.Destination == capability.Type))
                {
                    Repositories.Add(new CloudDestinationType(this) { Destination = capability.Type, DisplayName = capability.Type });
                }
            }
            var authorized = _tenzingCapabilities.Any(c => c.Type == repo && c.IsAuthorized == true);
            _logger?.LogExit(() => repo + " authorized:" + authorized);
            return authorized;
        }

        #endregion
    }
}
