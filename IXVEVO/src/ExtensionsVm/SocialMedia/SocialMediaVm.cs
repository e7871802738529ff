/*
 * Backs a picker that lists photo sources, signs in to cloud sources, pages through their folders
 * and items, downloads a chosen item into a save folder and keeps a recents list in an XML file.
 * Initialize must be called before each use: it insists the previous session's selections and
 * cancel flag were drained through the GetAndClear and GetAndReset methods, derives the recents
 * file name and rebuilds the source list. Each SocialMediaData entry in SocialMediaList holds its
 * signed-in cloud API once Authenticate succeeds, and GetCloudApi finds it by the media set with
 * SetSelectedSource. Loading methods wrap their work in WaitingForData and only raise
 * DisplayNoInternet when there is no connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using HPCloudPhotos.PCL;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.ScanCapture;

namespace IXVEVO.ExtensionsVm.SocialMedia
{
    /// <summary>
    /// A value type: an element read from SocialMediaList is a copy, so setting CloudApi on it has
    /// no effect until it is written back, as Authenticate does.
    /// </summary>
    public struct SocialMediaData
    {
        public SocialMediaItem Media;
        public string Title;
        public ICloudSource CloudApi;

        public SocialMediaData(SocialMediaItem media, string title)
        {
            Media = media;
            Title = title;
            CloudApi = null;
        }
    }

    public class SocialMediaVm : BindableBase, ISocialMediaVm
    {
        /// <summary>
        /// Static, so every instance shares the picker strings; they are loaded by the first
        /// constructor that finds the field null.
        /// </summary>
        static IResourceInstance _pickerResources;
        SocialMediaContext _context;

        IShellTitleBar _navService;
        IAppStorage _appStorage;
        IConnectionHelper _connectionHelper;
        ILogHelper _logHelper;

        /// <summary>
        /// Upper bound on entries kept in the recents file by HandlePrint.
        /// </summary>
        const int _maxRecents = 15;
        string _savePath;
        /// <summary>
        /// Relative path of the recents file, derived from the save path in Initialize.
        /// </summary>
        string _xmlFile;

        SocialMediaData _selectedSource;
        List<string> _selectedPhotos;
        List<string> _selectedDocuments;
        bool _filePickerCancelled;

        BindableCommand _cancelCommand;
        /// <summary>
        /// Commands are created on first access and reused afterwards.
        /// </summary>
        public BindableCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new BindableCommand(() => Cancel()));
        BindableCommand _deleteRecentsCommand;
        public BindableCommand DeleteRecentsCommand => _deleteRecentsCommand ?? (_deleteRecentsCommand = new BindableCommand(() => DeleteRecents()));

        bool _waitingForData;

        bool _enablePrintButton;

        public CloudContent SelectedCloudItem { get; private set; }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool EnablePrintButton
        {
            get {return _enablePrintButton; }
            set {SetProperty(ref _enablePrintButton, value); }
        }

        /// <summary>
        /// False while the selected source has no cloud API, for example before Authenticate has
        /// succeeded.
        /// </summary>
        public bool HasMoreItems
        {
            get
            {
                ICloudSource cloudApi = GetCloudApi();

                if (cloudApi == null)
                    return false;

                return cloudApi.MoreItems;
            }
        }

        bool _displayNoInternet;
        public bool DisplayNoInternet
        {
            get { return _displayNoInternet; }
            set { SetProperty(ref _displayNoInternet, value); }
        }

        public ObservableCollection<SocialMediaData> SocialMediaList { get; private set; }
        public ObservableCollection<CloudContent> RecentList { get; private set; }
        public ObservableCollection<CloudContent> FolderList { get; private set; }
        public ObservableCollection<CloudContent> ItemList { get; private set; }

        public SocialMediaVm(IAppStorage appStorage, IConnectionHelper connectionHelper, ILogHelper logHelper)
        {
            _appStorage = appStorage;
            _connectionHelper = connectionHelper;
            _logHelper = logHelper;

            if (null == _pickerResources)
            {
                _pickerResources = ResourceModule.GetRegisteredInstance(ResourceModuleId.FilePicker);
            }

            _selectedPhotos = new List<string>();
            _selectedDocuments = new List<string>();

            SocialMediaList = new ObservableCollection<SocialMediaData>();
            RecentList = new ObservableCollection<CloudContent>();
            FolderList = new ObservableCollection<CloudContent>();
            ItemList = new ObservableCollection<CloudContent>();
        }

        public void Initialize(SocialMediaContext context, IShellTitleBar navService, string savePath)
        {
            // These checks run before ResetEverything, so a caller that left photos, documents or
            // the cancel flag unread gets an exception instead of having them silently dropped.
            if (_selectedPhotos.Count > 0)
                throw new Exception("SelectedPhotos collection was not cleared the last time the FilePicker was used.");

            if (_selectedDocuments.Count > 0)
                throw new Exception("SelectedDocuments collection was not cleared the last time the FilePicker was used.");

            if (_filePickerCancelled)
                throw new Exception("FilePickerCancelled was not reset the last time the FilePicker was used.");

            _context = context;
            _navService = navService;

            _savePath = savePath;
            // Takes the last path segment as a directory name: "a/b/Picker" gives "Picker" and so
            // "Picker/RecentPhotos.xml"; with no "/" LastIndexOf returns -1, so the whole save
            // path is used.
            string directory = savePath.Substring(savePath.LastIndexOf("/") + 1);
            _xmlFile = Path.Combine(directory, "RecentPhotos.xml");

            ResetEverything();

            SocialMediaList.Clear();
            RecentList.Clear();
            FolderList.Clear();
            ItemList.Clear();

            // On My Mac is always first; Google Photos is added only in the Storage context. Every
            // entry is new with a null CloudApi, so Initialize drops any earlier sign-in held in
            // the list.
            SocialMediaList.Add(new SocialMediaData(SocialMediaItem.OnMyMac, _pickerResources.GetString("OnMyMac_Source")));

            switch (_context)
            {
                case SocialMediaContext.Storage:
                    SocialMediaList.Add(new SocialMediaData(SocialMediaItem.GooglePhotos, _pickerResources.GetString("GooglePhotos_Source")));
                    break;
            }

            OnPropertyChanged("SocialMediaList");
        }

        public void ResetEverything()
        {
            _selectedPhotos.Clear();
            _selectedDocuments.Clear();
            _filePickerCancelled = false;
        }

        /// <summary>
        /// Appends, so several calls before GetAndClearSelectedPhotos accumulate; documents work
        /// the same way.
        /// </summary>
        public void AddedSelectedPhotos(List<string> photos)
        {
            foreach (string photo in photos)
                _selectedPhotos.Add(photo);
        }

        public void AddedSelectedDocuments(List<string> documents)
        {
            foreach (string document in documents)
                _selectedDocuments.Add(document);
        }

        public void SetCancelledFlag(bool cancelled)
        {
            _filePickerCancelled = cancelled;
        }

        /// <summary>
        /// Hands back a copy and empties the field, so each selection is returned once and the next
        /// Initialize check passes.
        /// </summary>
        public List<string> GetAndClearSelectedPhotos()
        {
            List<string> photos = new List<string>(_selectedPhotos);
            _selectedPhotos.Clear();
            return photos;
        }

        public List<string> GetAndClearSelectedDocuments()
        {
            List<string> documents = new List<string>(_selectedDocuments);
            _selectedDocuments.Clear();
            return documents;
        }

        public bool GetAndResetCancelledFlag()
        {
            bool wasCancelled = _filePickerCancelled;
            _filePickerCancelled = false;
            return wasCancelled;
        }

        public void SetSelectedSource(SocialMediaData source)
        {
            _selectedSource = source;
        }

        public SocialMediaData GetSelectedSource()
        {
            return _selectedSource;
        }

        /// <summary>
        /// Returns true only when a signed-in API results. Offline, it sets DisplayNoInternet and
        /// returns false. If media is not in the list, Find returns a default entry with a null
        /// CloudApi, so sign-in is attempted anyway.
        /// </summary>
        public async Task<bool> Authenticate(SocialMediaItem media, string clientId, string secret, string redirect_uri)
        {
            ICloudSource cloudApi = null;

            if (_connectionHelper.IsInternetAvailable())
            {
                List<SocialMediaData> dataList = SocialMediaList.ToList();
                SocialMediaData data = dataList.Find((obj) => { return (obj.Media == media); });

                if (data.CloudApi != null && data.CloudApi.SignedIn)
                {
                    // Reuse goes through GetCloudApi, which looks up the media set by
                    // SetSelectedSource, not the media argument, so both should refer to the same
                    // source.
                    cloudApi = GetCloudApi();
                }
                else
                {
                    WaitingForData = true;

                    switch (media)
                    {
                        // Facebook, Instagram and OneDrive produce no API here, so Authenticate
                        // returns false for them.
                        case SocialMediaItem.Facebook:
                            cloudApi = null;
                            break;

                        case SocialMediaItem.Instagram:
                            cloudApi = null;
                            break;

                        case SocialMediaItem.OneDrive:
                            cloudApi = null;
                            break;

                        case SocialMediaItem.GooglePhotos:
                        case SocialMediaItem.GoogleDrive:

                            HP_Google.Platform googleApp = media == SocialMediaItem.GooglePhotos ? HP_Google.Platform.Photos : HP_Google.Platform.Drive;
                            cloudApi = new HP_Google(googleApp, _logHelper);
                            await cloudApi.StartAuthentication(clientId, secret, redirect_uri);
                            break;
                    }

                    if (cloudApi != null && cloudApi.SignedIn)
                    {
                        // Writes the updated struct back by index; replacing the element also
                        // raises a replace notification on the collection.
                        var index = dataList.FindIndex((obj) => { return (obj.Media == media); });
                        if (index >= 0)
                        {
                            SocialMediaData mediaData = SocialMediaList[index];
                            mediaData.CloudApi = cloudApi;
                            SocialMediaList[index] = mediaData;
                        }
                    }

                    WaitingForData = false;
                }
            }
            else
            {
                DisplayNoInternet = true;
            }

            return (cloudApi == null) ? false : cloudApi.SignedIn;
        }

        /// <summary>
        /// Expects the selected source to hold an API; the entry keeps it, so SignedIn then depends
        /// on that API's own state.
        /// </summary>
        public void LogoutUser()
        {
            GetCloudApi().LogoutUser();
        }

        public bool SignedIn()
        {
            ICloudSource cloudApi = GetCloudApi();

            if (cloudApi == null)
                return false;

            return cloudApi.SignedIn;
        }

        public void GetRecents()
        {
            // Runs on the UI thread because it changes a bound collection; the task is not
            // awaited, so GetRecents returns before loading ends.
            var task = AsyncUiContext.Default.ExecuteOnUiThread(async () => 
            {
                WaitingForData = true;
                EnablePrintButton = false;
                RecentList.Clear();

                List<RecentPhoto> photos = await _appStorage.Restore<RecentPhoto>(_xmlFile);

                foreach (var photo in photos)
                {
                    try
                    {
                        string path = photo.Path;

                        CloudContent cloud = new CloudContent
                        {
                            Name = String.Empty,
                            Type = ContentType.Photo,
                            BaseUrl = path,
                            IconStream = await ImageObjectUtils.GetThumbnailAsync(new Jarvis.Storage.HPFile(path, _logHelper))
                        };

                        RecentList.Add(cloud);
                    }
                    catch (Exception e)
                    {
                        _logHelper.LogException("Bad recent file", e);
                    }
                }

                WaitingForData = false;
                OnPropertyChanged("RecentList");
            });
        }

        public void GetFolders(int pageSize)
        {
            // Starts the load without waiting for it; the caller gets neither completion nor any
            // exception. GetItems and GetMoreItems do the same.
            GetFoldersAsync(pageSize).ConfigureAwait(false);
        }

        public async Task GetFoldersAsync(int pageSize)
        {
            if (_connectionHelper.IsInternetAvailable())
            {
                WaitingForData = true;
                EnablePrintButton = false;
                ICloudSource cloudApi = GetCloudApi();
                FolderList.Clear();

                // Only permission failures are caught; in that case the list stays empty with no
                // All Photos entry, and the waiting flag is still cleared.
                try
                {
                    var items = await cloudApi.GetContainersAsync(pageSize);
                    foreach (var item in items)
                        FolderList.Add(item);

                    var content = new CloudContent 
                    {
                        Name = _pickerResources.GetString("AllPhotosFolderName"),
                        Type = ContentType.AllPhotos,
                    };
                    // The pseudo-folder goes in front after the real containers are loaded:
                    // containers [A, B] become [All Photos, A, B].
                    FolderList.Insert(0, content);
                }
                catch (UnauthorizedAccessException e)
                {
                    _logHelper.LogException("Insufficient permission.", e);
                }

                WaitingForData = false;
                OnPropertyChanged("FolderList");
            }
            else
            {
                DisplayNoInternet = true;
            }
        }

        public void GetItems(int pageSize, CloudContent selectedContainer = null)
        {
            GetItemsAsync(pageSize, selectedContainer).ConfigureAwait(false);
        }

        public async Task GetItemsAsync(int pageSize, CloudContent selectedContainer = null)
        {
            if (_connectionHelper.IsInternetAvailable())
            {
                WaitingForData = true;
                EnablePrintButton = false;
                ICloudSource cloudApi = GetCloudApi();
                ItemList.Clear();

                // A null container is passed through as it is to the cloud API.
                var items = await cloudApi.GetItemsAsync(pageSize, selectedContainer);
                foreach (var item in items)
                    ItemList.Add(item);

                WaitingForData = false;
                OnPropertyChanged("ItemList");
            }
            else
            {
                DisplayNoInternet = true;
            }
        }

        public void GetMoreItems(bool isFolders)
        {
            GetMoreItemsAsync(isFolders).ConfigureAwait(false);
        }

        /// <summary>
        /// The next page replaces the list rather than extending it; isFolders only chooses which
        /// list receives the same GetMoreItemsAsync result. Unlike the first-page loads, the print
        /// button is left as it was.
        /// </summary>
        public async Task GetMoreItemsAsync(bool isFolders)
        {
            if (_connectionHelper.IsInternetAvailable())
            {
                WaitingForData = true;
                ICloudSource cloudApi = GetCloudApi();

                if (isFolders)
                {
                    FolderList.Clear();

                    var items = await cloudApi.GetMoreItemsAsync();
                    foreach (var item in items)
                        FolderList.Add(item);

                    OnPropertyChanged("FolderList");
                }
                else
                {
                    ItemList.Clear();

                    var items = await cloudApi.GetMoreItemsAsync();
                    foreach (var item in items)
                        ItemList.Add(item);

                    OnPropertyChanged("ItemList");
                }

                WaitingForData = false;
            }
            else
            {
                DisplayNoInternet = true;
            }
        }

        /// <summary>
        /// Returns the saved file path, or an empty string when offline, when the item is not
        /// downloadable, or when the download fails. SelectedCloudItem must already be set by
        /// HandleItemSelected.
        /// </summary>
        public async Task<string> DownloadItemAsync()
        {
            string path = string.Empty;

            if (_connectionHelper.IsInternetAvailable())
            {
                byte[] itemBytes = null;

                try
                {
                    if (SelectedCloudItem.IsDownloadable)
                        itemBytes = await GetCloudApi().DownloadItemAsync(SelectedCloudItem);
                }
                catch (Exception e)
                {
                    _logHelper?.LogException("Exception", e);
                }

                if (itemBytes != null)
                {
                    string fileName = string.Empty;

                    // Facebook, Instagram and unnamed items are saved as JPEG; other items keep
                    // their name's extension. GetRandomFileName already has a dot in it, so
                    // "beach.png" becomes something like "abcdefgh.ijk.png", which still ends in
                    // the original extension.
                    if (_selectedSource.Media == SocialMediaItem.Facebook || _selectedSource.Media == SocialMediaItem.Instagram || string.IsNullOrEmpty(SelectedCloudItem.Name))
                    {
                        fileName = Path.GetRandomFileName() + ".jpg";
                    }
                    else
                    {
                        string extension = Path.GetExtension(SelectedCloudItem.Name);
                        fileName = Path.GetRandomFileName() + extension;
                    }

                    path = Path.Combine(_savePath, fileName);

                    // If the random name already exists, nothing is written but the path is still
                    // returned.
                    if (!File.Exists(path))
                    {
                        using (var file = File.OpenWrite(path))
                        {
                            await file.WriteAsync(itemBytes, 0, itemBytes.Length);
                        }
                    }
                }
            }
            else
            {
                DisplayNoInternet = true;
            }

            return path;
        }

        /// <summary>
        /// For On My Mac, files outside the save folder are copied into it under random names;
        /// files already inside it are neither copied nor recorded, so choosing only such files
        /// leaves recents unchanged. Other sources pass their paths through as they are.
        /// </summary>
        public void HandlePrint(List<string> filePaths)
        {
            List<string> localPaths = new List<string>();

            switch (_selectedSource.Media)
            {
                case SocialMediaItem.OnMyMac:
                    foreach (string path in filePaths)
                    {
                        if (!path.StartsWith(_savePath))
                        {
                            string extension = Path.GetExtension(path);
                            string fileName = Path.GetRandomFileName() + extension;
                            string savePath = Path.Combine(_savePath, fileName);

                            File.Copy(path, savePath);
                            localPaths.Add(savePath);
                        }
                    }
                    break;

                default:
                    localPaths = filePaths;
                    break;
            }

            if (localPaths.Count > 0)
            {
                // Recents are updated on a background task that is not awaited, so navigation back
                // happens straight away.
                Task.Run(async () =>
                {
                    List<RecentPhoto> recents = await _appStorage.Restore<RecentPhoto>(_xmlFile);

                    List<string> list = (_selectedSource.Media == SocialMediaItem.OnMyMac) ? localPaths : filePaths;
                    // Inserting each path at the front reverses their order: recents [R1] with
                    // paths [P1, P2] become [P2, P1, R1].
                    foreach (string path in list)
                        recents.Insert(0, new RecentPhoto(path));

                    // With 17 entries, indexes 15 and 16 are dropped: their files are deleted only
                    // when they lie in the save folder and exist, then RemoveRange(15, 2) trims
                    // the list.
                    if (recents.Count > _maxRecents)
                    {
                        int itemCount = recents.Count;
                        int numberToRemove = itemCount - _maxRecents;

                        for (int idx = _maxRecents; idx < itemCount; ++idx)
                        {
                            if (recents[idx].Path.StartsWith(_savePath) && File.Exists(recents[idx].Path))
                                File.Delete(recents[idx].Path);
                        }

                        recents.RemoveRange(_maxRecents, numberToRemove);
                    }

                    await _appStorage.SaveList<RecentPhoto>(_xmlFile, recents);
                });
            }

            _navService.GoBack();
        }

        public void HandleItemSelected(CloudContent item)
        {
            SelectedCloudItem = item;
            // Choosing an item is what enables printing; every load method turns it off again.
            EnablePrintButton = true;
        }

        public void HandleNoInternetAcknowledged()
        {
            DisplayNoInternet = false;
        }

        void Cancel()
        {
            _navService.GoBack();
        }

        /// <summary>
        /// Deletes every file directly in the save folder and empties RecentList, but does not
        /// rewrite the recents file through _appStorage.
        /// </summary>
        void DeleteRecents()
        {
            if (Directory.Exists(_savePath))
            {
                string[] files = Directory.GetFiles(_savePath);
                foreach(string file in files)
                    File.Delete(file);

                RecentList.Clear();
                OnPropertyChanged("RecentList");
            }
        }

        ICloudSource GetCloudApi()
        {
            List<SocialMediaData> dataList = SocialMediaList.ToList();
            // Matches the first entry with the selected media; no match yields a default entry
            // whose CloudApi is null.
            SocialMediaData data = dataList.Find((obj) => { return (obj.Media == _selectedSource.Media); });
            return data.CloudApi;
        }
    }

    /// <summary>
    /// Only Path is a data member, so each entry in the recents file holds just a file path.
    /// </summary>
    [DataContract]
    public class RecentPhoto
    {
        public RecentPhoto()
        {
        }

        public RecentPhoto(string path)
        {
            Path = path;
        }

        [DataMember]
        public string Path { get; set; }
    }
}
