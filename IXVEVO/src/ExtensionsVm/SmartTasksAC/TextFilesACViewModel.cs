/*
 * Backs a page that shows a web view of file statuses and handles the callbacks that page sends.
 * Init needs a logon service instance and a connected device service. When the internet is
 * reachable, it refreshes the access token and points NavigateUri at the file-status base URL with
 * a fresh nonce. When offline, it fills the error texts and shows the error modal instead. The
 * page gets its settings through JsParamScript, and HandleCallbackUrl turns "action" queries into
 * closing, re-authorizing, repository connection or a file download. Downloads go through
 * DownloadFileFromCloud into a picked file or a temporary folder, which GetFileToShare and
 * DeleteTempFolder later read and remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.SwaggerServices;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Auth;
using System.Net.NetworkInformation;
using IXVEVO.ExtensionsVm.SmartTasks;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Http;
using HPResourceInstance.Abstractions;
using Newtonsoft.Json;
using IXVEVO.ExtensionsVm.Conventions;
using Microsoft.IdentityModel.Tokens;

namespace IXVEVO.ExtensionsVm.SmartTasksAC
{
	public class TextFilesACViewModel : BindableBase
	{
		#region Private Members
		/// <summary>
		/// Injected logger used by the file and download methods; the static Logger property is the
		/// one used by Init, NavigateUri and HandleCallbackUrl.
		/// </summary>
		private readonly ILogHelper _logger;
		private readonly IHttpProvider _httpProvider;
		/// <summary>
		/// Handed to the web page as redirectUrl inside JsParamScript.
		/// </summary>
		private const string _redirectURL = "hpsmart://callback";
		private readonly IHPFileSystem _fileSystem;

		/// <summary>
		/// Replaced by a new client on every DownloadFileFromCloud call, so default headers added
		/// there apply to that download only.
		/// </summary>
		private HttpClient _httpClient;
		/// <summary>
		/// Created per download with a timeout of _httpTimout milliseconds, 30000, so the GET is
		/// cancelled after 30 seconds.
		/// </summary>
		private CancellationTokenSource _cts;
		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance = null;
		private readonly int _httpTimout = 30000;
		private string _token;
		/// <summary>
		/// A 32-hex-character Guid in "N" format, regenerated each time NavigateUri is rebuilt so
		/// every URI differs. It is also sent to the page as tenantId.
		/// </summary>
		private string _nonce;
		private string _langId;
		private string _jobId = null;
		private string _windowTitleText = string.Empty;
		private string _errorTitleText = string.Empty;
		private string _errorBodyText = string.Empty;
		private bool _waitingForData = false;
		private bool _showWebView = false;
		private bool _showErrorModal = false;
		private Uri _navigateString = null;
		private ILogonService _logonService = null;
		private string _selectedFileName=string.Empty;
		private List<IHPFile> _filesToShare = new List<IHPFile>();
		private bool _showShareMenu = false;
		private int count = 0;
		private string _jsParamScript = null;
		#endregion Private Members

		/// <summary>
		/// Only deviceManager is checked. When navService is null, Init leaves StVm unset unless it
		/// was already set.
		/// </summary>
		public TextFilesACViewModel(IDeviceManager deviceManager, ILogHelper logHelper, IHPFileSystem fileSystem, INavigationService navService = null)
			: base(PageId.TextFilesActivityCenter, PageId.None)
		{
			if (deviceManager == null)
			{
				throw new ArgumentNullException(nameof(deviceManager));
			}

			this._deviceManager = deviceManager;
			this._fileSystem = fileSystem;
			this.Navigation = navService;
			this._logger = logHelper;
		}

		#region public Props and methods

		/// <summary>
		/// Returns false when there is no logon service instance, no connected service, or the
		/// token refresh fails. It returns true both after navigating and when offline, where the
		/// error modal is shown instead.
		/// </summary>
		public async Task<bool> Init(ICommonUiHelper commonUiHelper, IResourceInstance resourceInstance, object optionalLaunchArg = null)
		{
			if (LogonServiceActive.Instance == null)
			{
				return false;
			}
			this.LogonService = LogonServiceActive.Instance;

			if (_deviceManager == null || _deviceManager.ConnectedService == null)
			{
				return false;
			}

			Logger?.LogEnter();

			this._resourceInstance = resourceInstance;

			if (optionalLaunchArg != null)
			{
				Logger?.LogInfo(LogLevel.Debug, () => "FileStatusViewModel.Init optionalLaunchArg: " + optionalLaunchArg.ToString());
			}
			else
			{
				Logger?.LogInfo(LogLevel.Debug, "FileStatusViewModel.Init optionalLaunchArg: null");
			}

			bool networkAvail = _deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable();
			if (networkAvail)
			{
				ShowErrorModal = false;
				bool loginok = false;
                if (LogonServiceActive.Instance != null)
                {
                    // LogonService was assigned just above, so _logonService is set here; the
                    // refresh uses the current tenancy's organisation id when one exists.
                    loginok = await LogonServiceActive.Instance.RefreshTokenWithTenancy(false,false,_logonService.CurrentTenancy?.OrgId);
                }

				if (loginok)
				{
					// The token is later sent to the page by JsParamScript and used as the bearer
					// header for service downloads.
					_token = LogonServiceActive.Instance?.AccessCode;
					_nonce = System.Guid.NewGuid().ToString("N");
					_langId = this.GetLangId();

					// Setting NavigateUri raises a property change, which a bound web view can
					// follow to load the page.
					this.NavigateUri = new Uri(CommonConventionsPerServer.Singleton.JSS_FILE_STATUS_BASE_URL + "?nonce=" + _nonce);

				}
				else
				{
					Logger?.LogExit("return false");
					return false;
				}

				// Keeps an existing StVm; otherwise it is fetched from navigation, and stays null
				// without it, in which case HandleCallbackUrl skips the ReAuthorize actions.
				this.StVm = StVm ?? Navigation?.GetViewModel(PageId.SmartTasks) as SmartTasksMainViewModel;

			}
			else
			{
				//No internet connection
				this.ErrorBodyText = this.GetLocalizedString("InternetDisconnectedNoRetryMsg");
				this.ErrorTitleText = this.GetLocalizedString("InternetDisconnected_Title");
				this.ShowErrorModal = true;
			}

			Logger?.LogExit("return true");

			return true;
		}

		private string GetLocalizedString(string resourceId)
		{
			// Falls back to the resource id itself when no resource instance or string is
			// available.
			return this._resourceInstance?.GetString(resourceId) ?? resourceId;
		}

		public static ILogHelper Logger { get; set; }

		public bool WaitingForData
		{
			get
			{
				return this._waitingForData;
			}
			set
			{
				this.SetProperty(ref this._waitingForData, value);
			}
		}

		public bool ShowWebView
		{
			get
			{
				return this._showWebView;
			}
			set
			{
				this.SetProperty(ref this._showWebView, value);
			}
		}

		public bool ShowErrorModal
		{
			get
			{
				return this._showErrorModal;
			}
			set
			{
				this.SetProperty(ref this._showErrorModal, value);
			}
		}

		public string WindowTitleText
		{
			get
			{
				return this._windowTitleText;
			}
			set
			{
				this.SetProperty(ref this._windowTitleText, value);
			}
		}

		public string ErrorTitleText
		{
			get
			{
				return this._errorTitleText;
			}
			set
			{
				this.SetProperty(ref this._errorTitleText, value);
			}
		}

		public string ErrorBodyText
		{
			get
			{
				return this._errorBodyText;
			}
			set
			{
				this.SetProperty(ref this._errorBodyText, value);
			}
		}

		public Uri NavigateUri
		{
			get
			{
				return this._navigateString;
			}
			set
			{
				Logger?.LogInfo(LogLevel.Info, () => $"setting NavigateUri:{value}");
				this.SetProperty(ref _navigateString, value);
			}
		}

		public ILogonService LogonService
		{
			get
			{
				return this._logonService;
			}
			private set
			{
				this._logonService = value;
			}
		}

		public bool ShowShareMenu
		{
			get
			{
				return this._showShareMenu;
			}
			set
			{
				this.SetProperty(ref this._showShareMenu, value);
			}
		}

		public string SelectedFileName
		{
			get
			{
				return this._selectedFileName;
			}
			set
			{
				this.SetProperty(ref this._selectedFileName, value);
			}
		}

		public SmartTasksMainViewModel StVm { get; private set; }

#region javascript parameters
		/// <summary>
		/// The getter rebuilds the script on every read from the current token, nonce and language,
		/// so a value assigned through the setter is replaced on the next read. deepLinkJobId is
		/// fixed, and _jobId is cleared on each read.
		/// </summary>
		public string JsParamScript
		{
			get
			{
				var param = new
				{
					authToken = _token,
					tenantId = _nonce,
					culture = _langId,
					redirectUrl = _redirectURL,
					hpsmartApiUrl = CommonConventionsPerServer.Singleton.JEES_BASE_URL,
					signalrUrl = CommonConventionsPerServer.Singleton.JSS_MESSAGE_HUB_URL,
					deepLinkJobId = "alljobswithactions",
				};

				//Reset the Job Id
				_jobId = null;

				_jsParamScript = String.Empty;
				string serializedParam = JsonConvert.SerializeObject(param);
				if (!string.IsNullOrEmpty(serializedParam))
				{
					// The JSON is wrapped in single quotes and passed to setData only when the
					// page defines that function. For example, {"authToken":"t",...} becomes
					// setData ('{"authToken":"t",...}').
					var jsScript = $"if (typeof setData == 'function')\n{{ setData ('{serializedParam}'); }}";
					_jsParamScript = jsScript;
				}

				return _jsParamScript;
			}
			set
			{
				this.SetProperty(ref _jsParamScript, value);
			}
		}
#endregion

		public List<IHPFile> FilesToShare
		{
			get
			{
				return this._filesToShare;
			}
			set
			{
				this.SetProperty(ref this._filesToShare, value);
			}
		}

#endregion
#region Methods
		/// <summary>
		/// Being async void, callers cannot await it. It regenerates the nonce on the UI thread so
		/// the view reloads with a new URI.
		/// </summary>
		public async void RefreshUri()
		{
			await IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(() =>
			{
				this._nonce = System.Guid.NewGuid().ToString("N");

				this.NavigateUri = new Uri(CommonConventionsPerServer.Singleton.JSS_FILE_STATUS_BASE_URL + "?nonce=" + _nonce);
			}).ConfigureAwait(false);
		}

		public bool HandleCallbackUrl(Uri uri)
		{
			Logger?.LogEnter();

			bool close = false;
			// For example, "?action=SaveToLocal&u=AAA&n=BBB" splits into
			// ["action","SaveToLocal","u","AAA","n","BBB"]. That is why the download cases read
			// the encoded URL from parts[3] and the encoded name from parts[5].
			string[] parts = uri.Query.Split(new string[] { "?", "=", "&" }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 1 && parts[0] == "action")
			{
				switch (parts[1])
				{
					// Only this action makes the method return true; every other path returns
					// false.
					case "CloseWV":
						close = true;
						break;
					case "ReAuthorize":
						if (this.StVm != null)
						{
							// Not awaited, so the method returns before re-login finishes. The
							// page is reloaded with a new nonce afterwards.
							IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(async () =>
							{
								Logger?.LogInfo(LogLevel.Info, "reauth");
								await this.StVm.ReloginUser();
								Logger?.LogInfo(LogLevel.Info, "reauth refreshed user cred -- is this needed");

								this._nonce = System.Guid.NewGuid().ToString("N");

								this.NavigateUri = new Uri(CommonConventionsPerServer.Singleton.JSS_FILE_STATUS_BASE_URL + "?nonce=" + _nonce);
							}).ConfigureAwait(false);
						}
						break;
					case "ReAuthorizeCR":
						{
							string repo = string.Empty;
							string jobId = string.Empty;

							// Key/value pairs follow the action at even indexes. For example,
							// "&repo=r1&jobid=j9" gives repo "r1" and jobId "j9", and a missing
							// key leaves its value empty.
							for (int i = 2; i < parts.Length; i += 2)
							{
								if (parts[i] == "repo")
								{
									repo = parts[i + 1];
								}
								else if (parts[i] == "jobid")
								{
									jobId = parts[i + 1];
								}
							}

							if (this.StVm != null)
							{
								IXVEVO.Jarvis.SysUtils.AsyncUiContext.Default.ExecuteOnUiThread(async () =>
								{
									await this.StVm.ConnectRepositoryDestinationAsync(repo);

									// The job id is stored before the reload, and the new nonce
									// forces NavigateUri to change.
									this._jobId = jobId;

                                    //This triggers the javascript parameters to be updated
                                    this._nonce = System.Guid.NewGuid().ToString("N");

									this.NavigateUri = new Uri(CommonConventionsPerServer.Singleton.JSS_FILE_STATUS_BASE_URL + "?nonce=" + _nonce);

								}).ConfigureAwait(false);
							}

						}
						break;
					case "SaveToLocal":
						// true routes the download to a file picker save instead of the temporary
						// sharing folder.
						this.DownloadFileFromCloud(parts[3], parts[5], true);
						break;
					case "ShareToApp":
						// The menu is hidden while downloading and shown again only after the file
						// lands in the temporary folder.
						this.ShowShareMenu = false;
						this.DownloadFileFromCloud(parts[3], parts[5], false);
						break;
				}
			}
			Logger?.LogExit();
			return close;
		}

		/// <summary>
		/// Returns a list holding the SelectedFileName file from the temporary folder. The list is
		/// empty when there is no file system, no folder or no selected name. An exception is
		/// logged and yields null.
		/// </summary>
		public async Task<List<IHPFile>> GetFileToShare()
		{
			_logger.LogEnter("Enter GetFileToShare");
			List<IHPFile> fileToShare = new List<IHPFile>();
			try
			{
				if (_fileSystem != null)
				{
					IHPFolder localFolder = await _fileSystem.GetLocalStorageFolderAsync();
					if (localFolder != null)
					{
						// OpenIfExists creates the folder when it is missing; SaveDataToTempFolder
						// and DeleteTempFolder use the same folder name.
						IHPFolder tempFolder = await localFolder.CreateFolderAsync(".ralmezo", JStorageCreationCollisionOption.OpenIfExists);

						if (tempFolder != null && !string.IsNullOrEmpty(SelectedFileName))
						{
							IHPFile attachedFile = await tempFolder.GetFileAsync(SelectedFileName);
							if (attachedFile != null)
							{
								fileToShare.Add(attachedFile);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.LogException("GetFileToShare: Caught exception", e);
				return null;
			}
			_logger.LogExit("Exit GetFileToShare");
			return fileToShare;
		}

		/// <summary>
		/// Async void, so callers cannot await it or see failures. WaitingForData is true for the
		/// duration, and every exception is caught, logged and clears that flag.
		/// </summary>
		public async void DownloadFileFromCloud(string base64Url, string filename, bool save)
		{
			try
			{
				this._logger?.LogEnter("Enter DownloadFileFromCloud");
				this.WaitingForData = true;
				// Both arguments arrive base64url encoded. SelectedFileName is set here, and
				// GetFileToShare later relies on it.
				string url = Base64UrlEncoder.Decode(base64Url);
				this.SelectedFileName = Base64UrlEncoder.Decode(filename);
				this._cts = new CancellationTokenSource(this._httpTimout);
				this._httpClient = new HttpClient();
				Uri requestUri;
				// The bearer token is attached only when the URL has the same scheme, host and
				// port as one of the service base URLs, so other hosts receive no token.
				if (Uri.TryCreate(url, UriKind.Absolute, out requestUri) && IsServiceUri(requestUri))
				{
					this._httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + this._token);
				}
				this._httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

				// EnsureSuccessStatusCode throws on a non-success status, sending control to the
				// catch. The token cancels the request after the 30-second timeout.
				using (Stream respStream = await (await this._httpClient.GetAsync(url, this._cts.Token)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
				{
					MemoryStream imgStream = new MemoryStream();

					await respStream.CopyToAsync(imgStream);
					// The copy leaves the position at the end, so it is rewound before the length
					// check and the saves.
					imgStream.Seek(0, SeekOrigin.Begin);

					//Save To Device
					using (imgStream)
					{
						// An empty body saves nothing, but WaitingForData is still cleared below.
						if (imgStream != null && imgStream.Length > 0)
						{
							if (save)
							{
								await this.SaveDataFromCloud(imgStream, this.SelectedFileName);
							}
							else
							{
								if (await this.SaveDataToTempFolder(this.SelectedFileName, imgStream))
								{
									this.ShowShareMenu = true;
								}
							}
						}
					}
					this.WaitingForData = false;
					IXVEVO.Jarvis.Logger.Logging.Write("Finished file download from cloud");
				}
			}
			catch (Exception e)
			{
				this.WaitingForData = false;
				this._logger.LogException("Exception DownloadFileFromCloud :", e);
			}
			this._logger?.LogExit("Exit DownloadFileFromCloud");
		}

		/// <summary>
		/// Opening with OpenIfExists creates the folder when it is missing, so the delete always
		/// has a folder to remove. Failures are only logged.
		/// </summary>
		public async Task DeleteTempFolder()
		{
			this._logger?.LogEnter("Enter DeleteTempFolder");
			try
			{
				if (this._fileSystem != null)
				{
					IHPFolder localFolder = await this._fileSystem.GetLocalStorageFolderAsync();
					if (localFolder != null)
					{
						IHPFolder tempFolder = await localFolder.CreateFolderAsync(".ralmezo", JStorageCreationCollisionOption.OpenIfExists);
						if (tempFolder != null)
						{
							await tempFolder.DeleteAsync();
						}
					}
				}
			}
			catch (Exception e)
			{
				this._logger.LogException("DeleteTempFolder: Caught exception", e);
			}
			this._logger.LogExit("Exit DeleteTempFolder");
		}

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Examples: region "US" with language "es" gives "es-US"; "TW" with "zh" gives "zh-Hant".
        /// "TW" with "ja" falls through the switch to the list check and gives "ja", and an
        /// unlisted language gives "en".
        /// </summary>
        private string GetLangId()
		{

			SystemInfo systemInfo = new SystemInfo();
			string langIdCulture = systemInfo.GetCurrentLanguage();
			string regionCode = systemInfo.GetCurrentRegion().ToUpper();

			switch (regionCode)
			{
				case "GB":
					{
						return "en-BR";
					}
				case "US":
				case "BR":
					{
						return $"{langIdCulture}-{regionCode}";
					}
				case "HK":
				case "TW":
				case "MO":
					{
						if (langIdCulture == "zh")
							return $"zh-Hant";
					}
					break;
				case "CN":
				case "SG":
					{
						if (langIdCulture == "zh")
							return $"zh-Hans";
					}
					break;
			}
			if (!SupportedLangCodes.Contains(langIdCulture))
			{
				return "en";
			}

			return langIdCulture;
		}

		/// <summary>
		/// The service base URLs are compared only by origin, and a base URL that is empty or not
		/// absolute never matches.
		/// </summary>
		private static bool IsServiceUri(Uri target)
		{
			return IsSameOrigin(target, Convert.ToString(CommonConventionsPerServer.Singleton.JEES_BASE_URL))
				|| IsSameOrigin(target, Convert.ToString(CommonConventionsPerServer.Singleton.JSS_FILE_STATUS_BASE_URL));
		}

		private static bool IsSameOrigin(Uri target, string baseUrl)
		{
			Uri service;
			if (string.IsNullOrEmpty(baseUrl) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out service))
			{
				return false;
			}
			return string.Equals(target.Scheme, service.Scheme, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(target.Host, service.Host, StringComparison.OrdinalIgnoreCase)
				&& target.Port == service.Port;
		}

		/// <summary>
		/// Without a file name, a timestamp name such as "2024-01-31_142500" is used. Returns false
		/// when the picker yields no file or an exception occurs.
		/// </summary>
		private async Task<bool> SaveDataFromCloud(MemoryStream stream, string fileName)
		{
			this._logger?.LogEnter("Enter SaveDataFromCloud");
			bool saved = false;
			try
			{
#pragma warning disable 0618
	
				var filePicker = _fileSystem.CreateFilePicker("");

				string name;
				if (!string.IsNullOrEmpty(fileName))
				{
					name = fileName;
				}
				else
				{
					name = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
				}
				string ext = System.IO.Path.GetExtension(name);
				if (!string.IsNullOrEmpty(ext))
				{
					// Path.GetExtension keeps the dot, so "report.pdf" gives base name "report"
					// and extension "pdf"; a name without an extension passes an empty string.
					ext = ext.Remove(0, 1);
				}
				string baseName = System.IO.Path.GetFileNameWithoutExtension(name);

				IHPFile saveFile = await filePicker.PickSave(baseName, new List<string> { ext }, FilePickerLocation.Pictures);

				if (saveFile != null)
				{
					using (Stream fileStream = await saveFile.OpenAsync(JStorageFileAccess.Write))
					{
						if (fileStream != null)
						{
							// Truncating first keeps an overwritten longer file from keeping its
							// trailing bytes.
							fileStream.SetLength(0); //truncate file before writing

							stream.Seek(0, SeekOrigin.Begin);
							await stream.CopyToAsync(fileStream);

							saved = true;
						}
					}
				}
#pragma warning restore 0618
				this._logger?.LogExit("SaveDataFromCloud");
			}
			catch (Exception e)
			{
				this._logger.LogException("Exception in SaveDataFromCloud :", e);
			}
			this._logger?.LogExit("Exit SaveDataFromCloud");
			return saved;
		}

		/// <summary>
		/// FilesToShare is cleared first, so it holds at most the latest downloaded file.
		/// ReplaceExisting overwrites a file of the same name.
		/// </summary>
		private async Task<bool> SaveDataToTempFolder(string filename, MemoryStream stream)
		{
			this._logger?.LogEnter("Enter SaveDataToTempFolder");
			bool saved = false;
			try
			{
				this.FilesToShare.Clear();
				IHPFolder localFolder = await this._fileSystem.GetLocalStorageFolderAsync();
				IHPFolder tempFolder = await localFolder.CreateFolderAsync(".ralmezo", JStorageCreationCollisionOption.OpenIfExists);
				IHPFile file = await tempFolder.CreateFileAsync(filename, JStorageCreationCollisionOption.ReplaceExisting);

				this._logger?.LogExit();
				using (Stream outStream = await file.OpenAsync(JStorageFileAccess.Write))
				{
					stream.Seek(0, SeekOrigin.Begin);
					await stream.CopyToAsync(outStream);
					saved = true;
				}
				// The file is added only after the write succeeds; an exception leaves the list
				// empty and returns false.
				this.FilesToShare.Add(file);
			}
			catch (Exception e)
			{
				saved = false;
				this._logger.LogException("Exception in SaveDataToTempFolder :", e);
			}
			this._logger?.LogExit("Exit SaveDataToTempFolder");
			return saved;
		}


		//used with multi lang web portal
		private static string[] SupportedLangCodes =
			{ "ar", "pt", "bg", "ca", "zh", "hr", "cs", "da", "nl", "en", "fi", "fr", "de", "el", "he", "hu", "id", "it", "ja", "ko", "nb", "pl", "ro", "ru", "sk", "sl", "es", "sv", "tr", "th", "et", "lv", "lt" };

		#endregion Private Methods
	}
}
