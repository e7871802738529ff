/*
 * Backs a list of remote print jobs: it loads the stored remote job entries from the file system
 * and turns the visible ones into ActivityViewRec records in ActivityCenterList. It keeps those
 * records current by querying each job's remote IPP status through the device operation service.
 * Init must run first, because it stores the collaborators and creates the job storage that
 * UpdateJobStatus, RemoveExpiredJobs and the per-entry actions use later. UpdateJobStatus,
 * RemoveExpiredJobs, CancelRemoteJob, ClearNotification and SetShowClearGlyph each take one static
 * semaphore before touching the list or the storage. After each rebuild the selection is restored
 * by EntryID, and the LastSelectedIndex setter draws it through display flags on the records.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionsVm.Abstractions;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
    /// <summary>
    /// A bindable page model whose public properties raise change notifications through
    /// SetProperty, so the view follows the list, the selection and the busy flags.
    /// </summary>
    public class RemotePrintACViewModel : BindableBase
    {
        readonly IDeviceManager _deviceManager;
        readonly IHPFileSystem _fileSystem;
        IResourceInstance _resourceInstance;

        ICommonUiHelper _commonUiHelper;
        ISystemInfo _systemInfo;
        ISupportViewModel _supportViewModel;
        IHPLauncher _launcher;

        IConnectedService _connectedService;
        /// <summary>
        /// Replaced with a new instance on every LoadConnectedRemoteJobData call. UpdateJobStatus
        /// reads its Flags before any null check, so it must not be called before Init has loaded
        /// data.
        /// </summary>
        IConnectedRemoteJobStorage _connectedRemoteJobStorage;

        /// <summary>
        /// Static with a count of one, so a single holder at a time across all instances of this
        /// class. It keeps job list changes from overlapping, including changes made while
        /// UpdateJobStatus is enumerating ActivityCenterList across awaits.
        /// </summary>
        static SemaphoreSlim _listLockAccess = new SemaphoreSlim(1,1);
        /// <summary>
        /// Per-instance reentrancy guard for UpdateJobStatus. A call that arrives while one is
        /// running is skipped and returns false rather than waiting.
        /// </summary>
        bool bProcessingJobUpdate;
        /// <summary>
        /// Maps a remote job state to a display status: 3 to 6 give processing, 7 gives cancelled,
        /// 8 gives validating and 9 gives completed. Any other state leaves the record's StatusID
        /// unchanged.
        /// </summary>
        private static Dictionary<int, uint> JobStateToStatusID = new Dictionary<int, uint>
        {
            {3, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING},
            {5, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING},
            {4, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING},
            {6, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING},
            {7, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_CANCELLED},
            {8, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_VALIDATING},
            {9, (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_COMPLETED},
        };
        /// <summary>
        /// Static, unlike bProcessingJobUpdate, so a RemoveExpiredJobs run on any instance makes
        /// concurrent calls on every instance return false at once.
        /// </summary>
        static bool bWithinRemoveExpiredJobs = false;
        bool _waitingForData;
        bool _cancelingRemoteJob;
        string _windowTitleText = string.Empty;
        bool _showNoJobsMessage;
        ObservableCollection<ActivityViewRec> _actionCenterList = new ObservableCollection<ActivityViewRec>();
        ActivityViewRec _lastSelectedItem = new ActivityViewRec();
        /// <summary>
        /// -1 means nothing is selected. The LastSelectedIndex setter depends on this range check
        /// to decide which records get the selected flag.
        /// </summary>
        int _lastSelectedIndex = -1;

        /// <summary>
        /// deviceManager and systemInfo are required and throw ArgumentNullException when null.
        /// fileSystem is stored without a check and is used later for every load and save.
        /// </summary>
        public RemotePrintACViewModel(IDeviceManager deviceManager,
            IHPFileSystem fileSystem,
            ISystemInfo systemInfo, ILogHelper logHelper) : 
            base(PageId.RemotePrintActivityCenter, PageId.None)
        {
            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));
            _deviceManager = deviceManager;

            if (systemInfo == null)
                throw new ArgumentNullException(nameof(systemInfo));
            _systemInfo = systemInfo;

            _fileSystem = fileSystem;

            // Logger is static, so each new instance replaces the logger used by all instances.
            Logger = logHelper;
        }

        public static ILogHelper Logger { get; set; }

        public async Task<bool> Init(ICommonUiHelper commonUiHelper, ISupportViewModel supportViewModel,
            IHPLauncher launcher, IResourceInstance resourceInstance, INavigationService navigationService,
            object optionalLaunchArg = null)
        {
            Logger?.LogEnter();

            // Returns false before any collaborator is stored, so the model stays unusable when no
            // connected service is available.
            if (_deviceManager == null ||
                _deviceManager.ConnectedService == null)
            {
                return false;
            }
            _connectedService = _deviceManager.ConnectedService;

            Navigation = navigationService;
            _resourceInstance = resourceInstance;
            _commonUiHelper = commonUiHelper;
            _supportViewModel = supportViewModel;
            _launcher = launcher;

            // A throwaway record calls InitImageObjects with the UI helper before any list records
            // are built.
            ActivityViewRec test_rec = new ActivityViewRec();
            test_rec.InitImageObjects(commonUiHelper);

            if (optionalLaunchArg != null)
                Logger?.LogInfo(LogLevel.Critical, () => $"RemotePrintACViewModel.Init optionalLaunchArg: {optionalLaunchArg.ToString()}");
            else
                Logger?.LogInfo(LogLevel.Critical, "RemotePrintACViewModel.Init optionalLaunchArg: null");

            bool bLoaded = true;
            // The list is cleared before the index is reset, so the setter finds no record at the
            // old index and changes no display flags.
            ActivityCenterList.Clear();
            LastSelectedIndex = -1;

            // Must come after the collaborators are stored above, because building the records
            // uses _commonUiHelper and _resourceInstance.
            bLoaded = await LoadConnectedRemoteJobData();
            // Both guards are reset after the load so the first UpdateJobStatus call below is not
            // skipped.
            bWithinRemoveExpiredJobs = false;
            bProcessingJobUpdate = false;

            await UpdateJobStatus();

            // If the load found no earlier selection, the first record becomes selected, and the
            // setter marks it with the selected flag.
            if (LastSelectedIndex == -1 &&
                ActivityCenterList.Count > 0)
            {
                LastSelectedIndex = 0;
            }
            Logger?.LogExit();

            return bLoaded;
        }


        /// <summary>
        /// True only when every bit of Bit is set in Mask. For example, Mask 0b0110 with Bit 0b0010
        /// gives true, and with Bit 0b0011 gives false. A Bit of 0 always gives true.
        /// </summary>
        private static bool BIT_SET(UInt32 Mask, UInt32 Bit)
        {
            return ((Mask & Bit) == Bit);
        }

        /// <summary>
        /// Rebuilds ActivityCenterList from the storage entries in storage order. It is called
        /// after load, after a status change with reorder, and after expired jobs are removed.
        /// </summary>
        private async Task CreateViewRecords(ICommonUiHelper commonUiHelper)
        {
            Logger?.LogEnter();
            // Runs first so the static status buttons for the processing status are set before the
            // records are created.
            await UpdateStatusButtonBasedonAPversion();
            _connectedRemoteJobStorage.SetFlagAllEntries(ConnectedRemoteJobStorage.NotificationFlags_ExpiredJob, false);
            ActivityCenterList.Clear();
            foreach (var remoteJob in _connectedRemoteJobStorage.Entries)
            {
                ActivityViewRec Rec = new ActivityViewRec(remoteJob, commonUiHelper, _resourceInstance);
                // Entries whose record gets an EntryID of 0 or less are never shown.
                if (Rec.EntryID > 0)
                {
                    // When the storage has its debug flag set, each record shows its numeric
                    // StatusID as test text.
                    if (_connectedRemoteJobStorage.IsFlagSet(ConnectedRemoteJobStorage.ConnectedRemoteJobStorageFlags_DebugFlag))
                        Rec.TestDisplay = Rec.StatusID.ToString();
                    if (!remoteJob.IsFlagSet(ConnectedRemoteJobStorage.NotificationFlags_HiddenByUser) &&
                        !remoteJob.IsFlagSet(ConnectedRemoteJobStorage.NotificationFlags_ExpiredJob))
                    {
                        // A record is marked unread when the service had already made a
                        // notification for its entry; otherwise its display flags start at 0. Any
                        // selected or mouse-over bit is dropped by this assignment.
                        Rec.DisplayFlags = (
                            (BIT_SET(remoteJob.Flags, ConnectedRemoteJobStorage.NotificationFlags_NotificationPreviouslyMadeByService)) ?
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_FLAGS_UNREAD_NOTIFICATION : 0);
                        ActivityCenterList.Add((Rec));
                    }
                }
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Reloads the storage from disk and rebuilds the list, keeping the previous selection when
        /// its EntryID still exists. It returns true once Load completes; a failing Load or Save
        /// throws to the caller.
        /// </summary>
        private async Task<bool> LoadConnectedRemoteJobData()
        {
            Logger?.LogEnter();
            bool bSuccess = false;
            string funcName = "ActivityCenter.LoadConnectedRremoteJobData: ";
            // The selected EntryID is captured before the list is rebuilt. A value of 0 means
            // there is nothing to restore.
            uint selectedEntryID = (uint)(LastSelectedItem != null ?
                (int)LastSelectedItem.EntryID : 0);
            int selectedIndex = -1;

            WaitingForData = true;
            ShowNoJobsMessage = false;

            _connectedRemoteJobStorage = new ConnectedRemoteJobStorage();
            await _connectedRemoteJobStorage.Load(_fileSystem, false);
            Logger?.LogInfo(LogLevel.Info, () => $"Job data loaded, {_connectedRemoteJobStorage.Entries.Count} entries");
            bSuccess = true;

            if (_connectedRemoteJobStorage != null)
            {
                // Entries are marked as seen before the records are built, and the Save below
                // writes that change together with the flag changes made by CreateViewRecords.
                _connectedRemoteJobStorage.MarkEntriesAsSeenByUser();

                await CreateViewRecords(_commonUiHelper);
                await _connectedRemoteJobStorage.Save(_fileSystem);
                if (ActivityCenterList.Count > 0 &&
                    selectedEntryID != 0)
                {
                    // Linear search by EntryID. If the earlier entry is gone, selectedIndex stays
                    // -1 and the selection falls back to a fresh empty record.
                    for (int i = 0; i < ActivityCenterList.Count; i++)
                    {
                        if (ActivityCenterList[i].EntryID == selectedEntryID)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                }
            }

            Logger.LogInfo(LogLevel.Info, () => $"selectedIndex:{selectedIndex}");

            LastSelectedItem = (selectedIndex >= 0) ? ActivityCenterList[selectedIndex] : new ActivityViewRec();
            LastSelectedIndex = selectedIndex;

            ShowNoJobsMessage = (ActivityCenterList.Count == 0) ? true : false;

            if (ActivityCenterList.Count <= 0)
                Logger.LogInfo(LogLevel.Info, () => $"{funcName}No displayable notifications");


            WaitingForData = false;

            Logger?.LogExit();

            return bSuccess;
        }

        /// <summary>
        /// Refreshes only records whose status is processing or validating. When any of them
        /// changes, it reorders and saves the storage, rebuilds the list, and returns true.
        /// </summary>
        public async Task<bool> UpdateJobStatus()
        {
            bool bChanged = false;
            Logger?.LogEnter();
            // Skipped when another update is running on this instance or while the storage reports
            // that job data is being read. In that case the method returns false without touching
            // the list.
            if (!bProcessingJobUpdate &&
                !BIT_SET(
                    _connectedRemoteJobStorage.Flags,
                    ConnectedRemoteJobStorage.ConnectedRemoteJobStorageFlags_ReadingJobData))
            {
                bProcessingJobUpdate = true;
                try
                {
                    await _listLockAccess.WaitAsync();
                    Logger?.LogInfo(LogLevel.Info, "List Lock Access granted");
                    WaitingForData = true;
                    // Enumerating while GetJobStatus awaits is only valid because the other
                    // list-changing methods wait on the same semaphore.
                    foreach (var notification in ActivityCenterList)
                    {
                        if (notification.StatusID == (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING ||
                            notification.StatusID == (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_VALIDATING)
                        {
                            if (await GetJobStatus(notification))
                            {
                                bChanged = true;
                            }
                        }
                    }
                    if (bChanged)
                    {
                        Logger?.LogInfo(LogLevel.Info, "changed");
                        ActivityViewRec lastSelectedItem = null;
                        // The selected entry is remembered by EntryID because the rebuild below
                        // creates new record objects.
                        uint lastSelectedEntryID = (uint)((LastSelectedItem != null) ?
                            ((int)LastSelectedItem.EntryID) : ((int)0));
                        // The index is set to -1 before the list is cleared, so the setter can
                        // still clear the selected flag on the old record.
                        LastSelectedIndex = -1;
                        LastSelectedItem = null;
                        _connectedRemoteJobStorage.ReorderJobEntries();
                        await _connectedRemoteJobStorage.Save(_fileSystem);
                        ActivityCenterList.Clear();

                        await CreateViewRecords(_commonUiHelper);

                        // Restores the selection by EntryID. For example, if entry 42 was at index
                        // 3 and moves to index 1 after reordering, LastSelectedIndex becomes 1. If
                        // the entry no longer exists, the first record is selected when there is
                        // one.
                        foreach (var rec in ActivityCenterList)
                        {
                            if (rec.EntryID == lastSelectedEntryID)
                            {
                                lastSelectedItem = rec;
                            }
                        }
                        if (lastSelectedItem != null)
                        {
                            LastSelectedItem = lastSelectedItem;
                            LastSelectedIndex = ActivityCenterList.IndexOf(lastSelectedItem);
                        }
                        else
                        {
                            if (ActivityCenterList.Count > 0)
                            {
                                LastSelectedItem = ActivityCenterList[0];
                                LastSelectedIndex = 0;
                            }
                        }
                        Logger.LogInfo(LogLevel.Info, () => $"LastSelectedIndex:{LastSelectedIndex}");
                    }

                    ShowNoJobsMessage = (ActivityCenterList.Count <= 0) ? true : false;
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the caller only sees false or whatever
                    // change was found before the exception.
                    Logger?.LogException("ActivityCenterViewModel.UpdateJobStatus ()", ex);
                }
                finally
                {
                    // Releases the lock and clears the reentrancy guard whether or not an
                    // exception occurred, so later updates are not blocked.
                    WaitingForData = false;
                    _listLockAccess.Release();
                    bProcessingJobUpdate = false;
                }
            }
            Logger?.LogExit();

            return bChanged;
        }


        /// <summary>
        /// Returns true only when the record's StatusID differs afterwards. For example, processing
        /// followed by job state 9 becomes completed and returns true, while job state 5 stays
        /// processing and returns false.
        /// </summary>
        private async Task<bool> GetJobStatus(ActivityViewRec rec)
        {
            bool success;
            uint prevStatusID = rec.StatusID;

            if (LogonServiceActive.Instance == null)
                return false;

            Logger?.LogEnter();

            KeyValuePair<string, string> auth = LogonServiceActive.Instance.GetCurrentAuthorization();
            // A default key-value pair means there is no current authorization. The query is then
            // skipped, and the unchanged status makes the method return false.
            if (!auth.Equals(default(KeyValuePair<string, string>)))
            {
                string remoteIppResourcePath = rec.RemoteJob.RemoteIppResourcePath;
                Logger?.LogInfo(LogLevel.Info, "ippJob Creating remotejobinfo");
                IIppJobInfo ippJob = await _deviceManager.DeviceOperationService
                    .CreateRemoteIppJobInfo(remoteIppResourcePath, auth);
                Logger?.LogInfo(LogLevel.Info, "ippJob Created remotejobinfo");
                if (ippJob != null)
                {
                    // Copies details of the stored remote job into the freshly created IPP job
                    // info before it is passed to the status query.
                    _connectedService.UpdateJobInfoFromRemoteJob(rec.RemoteJob, ippJob);
                }

                Logger?.LogInfo(LogLevel.Info, "ippJob Calling GetRemotePrintJobStatus");

                success = await _deviceManager.DeviceOperationService
                    .GetRemotePrintJobStatus(remoteIppResourcePath, auth, ippJob);
                Logger?.LogInfo(LogLevel.Info, "ippJob returned GetRemotePrintJobStatus");

                if (success)
                {
                    // Job states missing from the map leave StatusID as it was.
                    if (JobStateToStatusID.ContainsKey(ippJob.jobState))
                    {
                        rec.StatusID = JobStateToStatusID[ippJob.jobState];
                    }
                }
                else
                {
                    // On a failed query, a status code of 0x0500 or higher sets the record to the
                    // status mapped from 8, which is validating. Lower codes or a null job info
                    // change nothing.
                    if (ippJob?.StatusCode >= 0x0500)
                        rec.StatusID = JobStateToStatusID[8];
                    Logger?.LogInfo(LogLevel.Info, () => $"ippJob StatusCode: {ippJob?.StatusCode}");
                }
                Logger?.LogInfo(LogLevel.Info, () => $"success: {success}, jobstate: {ippJob?.jobState}, statusID: {rec.StatusID}");
            }

            Logger?.LogExit();
            return (rec.StatusID != prevStatusID);
        }

        /// <summary>
        /// Asks the storage to remove expired entries, passing 7. Only when something was removed
        /// does it save and rebuild the list.
        /// </summary>
        public async Task<bool> RemoveExpiredJobs()
        {
            bool bChanged = false;
            if (!bWithinRemoveExpiredJobs)
            {
                bWithinRemoveExpiredJobs = true;
                try
                {
                    await _listLockAccess.WaitAsync();
                    Logger?.LogInfo(LogLevel.Info, "List Lock Access granted");
                    // Runs under the list lock so the storage is not changed while an update or a
                    // per-entry action is working on it.
                    bChanged = _connectedRemoteJobStorage.RemoveExpiredJobs(7);
                    if (bChanged)
                    {
                        await _connectedRemoteJobStorage.Save(_fileSystem);
                        await CreateViewRecords(_commonUiHelper);
                    }
                }
                finally
                {
                    _listLockAccess.Release();
                    bWithinRemoveExpiredJobs = false;
                }
            }
            return (bChanged);
        }

        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                SetProperty(ref _waitingForData, value);
            }
        }

        public bool CancelingRemoteJob
        {
            get
            {
                return _cancelingRemoteJob;
            }
            set
            {
                SetProperty(ref _cancelingRemoteJob, value);
            }
        }

        public string WindowTitleText
        {
            get { return _windowTitleText; }
            set { SetProperty(ref _windowTitleText, value); }
        }

        public bool ShowNoJobsMessage
        {
            get { return _showNoJobsMessage; }
            set { SetProperty(ref _showNoJobsMessage, value); }
        }

        /// <summary>
        /// Returns the shared status image stream stored for the undefined icon type, for the
        /// empty-list view.
        /// </summary>
        public System.IO.Stream NoJobsImage
        {
            get
            {
                return ActivityViewRec.StatusImageStreams[ActivityViewRec.IconType.eUndefined];
            }
        }

        public ObservableCollection<ActivityViewRec> ActivityCenterList
        {
            get
            {
                return _actionCenterList;
            }
            set
            {
                SetProperty(ref _actionCenterList, value);
            }
        }

        public ActivityViewRec LastSelectedItem
        {
            get
            {
                return _lastSelectedItem;
            }
            set
            {
                SetProperty(ref _lastSelectedItem, value);
            }
        }

        /// <summary>
        /// Moving the selection moves the selected display flag. For example, going from 2 to 0
        /// clears the bit on record 2 and sets it on record 0. Indexes outside the list are
        /// ignored.
        /// </summary>
        public int LastSelectedIndex
        {
            get
            {
                return _lastSelectedIndex;
            }
            set
            {
                int nPrev1 = _lastSelectedIndex;
                // The flag updates run only when the value really changed, so setting the same
                // index twice has no effect.
                if (SetProperty(ref _lastSelectedIndex, value))
                {
                    if (nPrev1 >= 0 && nPrev1 < ActivityCenterList.Count)
                    {
                        ActivityCenterList[nPrev1].DisplayFlags &=
                            ~(uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_FLAGS_SELECTED_NOTIFICATION;
                    }

                    if (_lastSelectedIndex >= 0 && _lastSelectedIndex < ActivityCenterList.Count)
                    {
                        ActivityCenterList[_lastSelectedIndex].DisplayFlags |=
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_FLAGS_SELECTED_NOTIFICATION;
                        // Only the newly selected record is refreshed; the previous record gets
                        // just its flag cleared.
                        ActivityCenterList[_lastSelectedIndex].RefreshUI();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first record with the given EntryID, or null. It reads the list without
        /// taking the lock.
        /// </summary>
        private ActivityViewRec Find(uint entryID)
        {
            foreach (ActivityViewRec rec in ActivityCenterList)
            {
                if (rec.EntryID == entryID)
                    return (rec);
            }
            return null;
        }

        private int FindIndex(uint entryID)
        {
            for (int i = 0; i < ActivityCenterList.Count; i++)
            {
                if (ActivityCenterList[i].EntryID == entryID)
                    return (i);
            }
            return (-1);
        }

        /// <summary>
        /// Looks up the record before taking the lock. It sends a remote cancel only when the
        /// record exists and a non-default authorization is available.
        /// </summary>
        public async Task<bool> CancelRemoteJob(uint entryID)
        {
            bool success;
            bool bOK = false;
            Logger?.LogEnter();
            // CancelingRemoteJob stays true until the finally block, so the view can show that a
            // cancel is in progress.
            CancelingRemoteJob = true;
            ActivityViewRec rec = Find(entryID);
            try
            {
                await _listLockAccess.WaitAsync();
                Logger?.LogInfo(LogLevel.Info, "List Lock Access granted");
                if (rec != null &&
                    LogonServiceActive.Instance != null)
                {
                    KeyValuePair<string, string> auth = LogonServiceActive.Instance.GetCurrentAuthorization();
                    if (!auth.Equals(default(KeyValuePair<string, string>)))
                    {                        
                        string remoteIppResourcePath = rec.RemoteJob.RemoteIppResourcePath;
                        IIppJobInfo ippJob = await _deviceManager.DeviceOperationService
                            .CreateRemoteIppJobInfo(remoteIppResourcePath, auth);
                        if (ippJob != null)
                        {
                            _connectedService.UpdateJobInfoFromRemoteJob(rec.RemoteJob, ippJob);
                        }

                        success = await _deviceManager.DeviceOperationService
                            .CancelRemotePrintJob(remoteIppResourcePath, auth, ippJob);

                        if (success)
                        {
                            // After a successful cancel, the status comes from the returned job
                            // state when it is in the map; otherwise the record keeps its old
                            // status.
                            if (ippJob != null && JobStateToStatusID.ContainsKey(ippJob.jobState))
                            {
                                rec.StatusID = JobStateToStatusID[ippJob.jobState];
                            }
                        }
                        Logger?.LogInfo(LogLevel.Info, () => $"success: {success}, jobstate: {ippJob?.jobState}, statusID: {rec.StatusID}");
                    }
                }
            }
            finally
            {
                _listLockAccess.Release();
                CancelingRemoteJob = false;
            }
            Logger?.LogExit();
            return (bOK);
        }

        /// <summary>
        /// Removes the record from the view, resets the selection, and marks the stored job with
        /// flag 1u. The storage is saved only when that flag actually changed.
        /// </summary>
        public async Task<bool> ClearNotification(uint entryID)
        {
            bool bOK = false;
            ActivityViewRec rec = Find(entryID);
            Logger?.LogEnter();
            try
            {
                await _listLockAccess.WaitAsync();
                Logger?.LogInfo(LogLevel.Info, "List Lock Access granted");
                if (rec != null)
                {
                    // Removing shifts the records after it down by one.
                    ActivityCenterList.Remove(rec);

                    LastSelectedItem = new ActivityViewRec();
                    LastSelectedIndex = -1;

                    bool bFlagChanged = rec.RemoteJob.SetFlag(1u, true);

                    if (bFlagChanged)
                    {
                        await _connectedRemoteJobStorage.Save(_fileSystem);
                    }

                    if (ActivityCenterList.Count <= 0)
                    {
                        ShowNoJobsMessage = true;
                    }
                }
            }
            finally
            {
                _listLockAccess.Release();
            }
            Logger?.LogExit();
            return (bOK);
        }

        /// <summary>
        /// The index is looked up after the lock is taken. This method is async void, so callers
        /// cannot await it.
        /// </summary>
        public async void SetShowClearGlyph(uint entryID, bool state)
        {
            int index;
            Logger?.LogEnter();
            try
            {
                await _listLockAccess.WaitAsync();
                Logger?.LogInfo(LogLevel.Info, "List Lock Access granted");
                // The index is looked up under the lock so that it is still valid when the flags
                // are changed.
                index = FindIndex(entryID);
                if (index >= 0)
                {
                    // The mouse-over flag is added only for records that have a clear glyph. In
                    // every other case it is removed.
                    if (state && ActivityCenterList[index].HasClearNotificationGlyph)
                    {
                        ActivityCenterList[index].DisplayFlags |=
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_FLAGS_MOUSE_OVER;
                    }
                    else
                    { 
                        ActivityCenterList[index].DisplayFlags &=
                            ~(uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_FLAGS_MOUSE_OVER;
                    }
                }
            }
            finally
            {
                _listLockAccess.Release();
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Chooses which status button the processing status shows, based on the major version of
        /// the links returned by the connected service.
        /// </summary>
        async Task<bool> UpdateStatusButtonBasedonAPversion()
        {
            Logger?.LogEnter();
            var links = await _deviceManager?.ConnectedService?.GetApV2Links(IXVEVO.Jarvis.Auth.LogonServiceActive.Instance);
            if (links != null)
            {
                Logger?.LogInfo(LogLevel.Debug, "got links");
                try
                {
                    // A version string that System.Version cannot parse throws here. The catch
                    // below logs it, and the method returns false without setting buttons.
                    System.Version ver = new System.Version(links.version);
                    Logger?.LogInfo(LogLevel.Debug, () => $"got version:{ver?.Major}");
                    // Major 2 or higher shows no button, and major 1 shows a cancel button; both
                    // return true. Major 0 shows no button and falls through to return false.
                    if (ver.Major > 1)
                    {
                        ActivityViewRec.SetStatusButtons(
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING,
                            (uint)ActivityViewRec.StatusButton.eStatusButtonNone);
                        return true;
                    }
                    else if (ver.Major == 1)
                    {
                        ActivityViewRec.SetStatusButtons(
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING,
                            (uint)ActivityViewRec.StatusButton.eStatusButtonCancel);
                        return (true);
                    }
                    else
                    {

                        ActivityViewRec.SetStatusButtons(
                            (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING,
                            (uint)ActivityViewRec.StatusButton.eStatusButtonNone);
                        Logger?.LogInfo(LogLevel.Debug, "should not come here");
                    }
                }
                catch (Exception ex)
                { 
                    Logger?.LogException("", ex);
                }
            }
            else
            {
                // Without links, no button is shown for the processing status.
                ActivityViewRec.SetStatusButtons(
                    (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING,
                    (uint)ActivityViewRec.StatusButton.eStatusButtonNone);
                Logger?.LogInfo(LogLevel.Debug, "didn't got authorized printer version so hiding cancel button");
            }
            Logger?.LogExit();
            return false;
        }
    }
}
