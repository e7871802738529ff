/*
 * Fetches supplies tile data from the CEC service for a logged-in user and caches the tile's icon
 * image in local storage. GetDynamicSupplyTile wraps GetDynamicSupplyTileInternal. The internal
 * method checks login, posts a JSON body built from the caller's arguments, deserializes the
 * reply, then calls StartDownloadImage to turn the icon URL into a local file path. Both requests
 * reuse one IHttpProvider, so each sets its own timeout and authorization header before sending.
 * Timing for the tile request goes into the shared tracker's LocalContext, which is cleared before
 * and after each request.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using Newtonsoft.Json;
using System.Threading;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Auth;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;

namespace IXVEVO.DynamicSupplyTiles
{
    public class DynamicSupplyTile
    {
        private ILogHelper _logHelper;
        private IHttpProvider _httpProvider;
        private IHPSystemUtilities _hpSystemUtilities;
        private IAppSettings _appSettings;
        private IHPFileSystem _hpFileSystem;
        /// <summary>
        /// Static, so all instances share it and it resets only when the process starts. While it
        /// is true, a cached icon is ignored and downloaded again, so each process refreshes the
        /// file once.
        /// </summary>
        private static bool _firstDownload = true;
        private string _settingsVersion;

        /// <summary>
        /// Leaves _hpSystemUtilities null, so the user agent is later built from a null SystemInfo.
        /// </summary>
        public DynamicSupplyTile(IHttpProvider httpProvider, IHPFileSystem hpFileSystem, ILogHelper logHelper)
        {
          _logHelper = logHelper;
          _httpProvider = httpProvider;
          _hpFileSystem = hpFileSystem;
        }

        public DynamicSupplyTile(IAppSettings appSettings, IHPSystemUtilities hpSystemUtilities, IHttpProvider httpProvider, IHPFileSystem hpFileSystem, ILogHelper logHelper, string settingsVersion)
        {
          _logHelper = logHelper;
          _httpProvider = httpProvider;
          _hpSystemUtilities = hpSystemUtilities;
          _appSettings = appSettings;
          _hpFileSystem = hpFileSystem;
          _settingsVersion = settingsVersion;
        }

        /// <summary>
        /// Make a call to the CEC service to get Images/Text
        /// </summary>
        public async Task<DynamicSupplyTileResponse> GetDynamicSupplyTile(string appInstanceId, string appName, string location, string appVersion, string appCountry, string locale)
        {
            _logHelper?.LogEnter("");
            try
            {
                // Any exception from the internal call is logged and turned into a null result, so
                // callers get either a response or null.
                return await GetDynamicSupplyTileInternal(appInstanceId, appName, location, appVersion, appCountry, locale);
            }
            catch (Exception e)
            {
                _logHelper?.LogException("", e);
            }
            finally
            {
                _logHelper?.LogExit("");
            }
            return null;
        }
        
        private async Task<DynamicSupplyTileResponse> GetDynamicSupplyTileInternal(string appInstanceId, string appName, string location, string appVersion, string appCountry, 
                                                                                    string locale, Action<string> responseResult = null)
        {
            _logHelper?.LogEnter(()=> "locale=" + locale);
            DynamicSupplyTileResponse response = null;

            // A missing logon service and a logged-out user both return null before any request is
            // sent or any tracking is recorded.
            if (LogonServiceActive.Instance != null)
            {
                if (!await LogonServiceActive.Instance.IsUserLoggedIn())
                {
                    _logHelper?.LogExit("user not logged in");
                    return response;
                }
            }
            else
            {
                _logHelper?.LogExit("logonservice is null");
                return response;
            }

            // A null or empty locale skips the request and the tracker entirely, and the method
            // falls through to return null.
            if (!string.IsNullOrEmpty(locale))
            {
                if (TrackerSingleton.Instance != null)
                {
                    // LocalContext is shared singleton state. Clearing it first drops keys left by
                    // other flows, so the timing event carries only this request's values.
                    TrackerSingleton.Instance.LocalContext.Clear();
                    TrackerSingleton.Instance.LocalContext["locale"] = locale ?? "";
                    TrackerSingleton.Instance.LocalContext["Start"] = DateTime.Now.ToString("O") ?? "";
                }

                var requestURI = new Uri(CommonConventionsPerServer.Singleton.CEC_BASE_URL + "api/supplies-tile");

                // The body is built before the try below. A null appCountry makes ToLower throw
                // here, so the exception reaches GetDynamicSupplyTile, which logs it and returns
                // null, and no timing data is sent. Locale and country are lower-cased, for
                // example "en-US" becomes "en-us".
                var request = $@"{{
    ""appInstanceId"":""{appInstanceId}"",
    ""property"":""{appName}"",
    ""locale"":""{locale.ToLower()}"",
    ""appCountry"":""{appCountry.ToLower()}"",
    ""location"":""{location}"",
    ""appVersion"":""{appVersion}""
  }}";
                try
                {
                    // Must run on every call before the headers are set, because
                    // StartDownloadImage reconfigures the same provider with a 300 second timeout
                    // and an empty authorization header.
                    InitializeProvider(requestURI);
                    // Sends a Bearer token when an access code exists; otherwise an empty pair
                    // replaces whatever header an earlier request left.
                    _httpProvider.AuthorizationHeader = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode) ? new System.Collections.Generic.KeyValuePair<string, string>("Bearer", LogonServiceActive.Instance.AccessCode) : new System.Collections.Generic.KeyValuePair<string, string>();

                    _httpProvider.UserAgentHeader = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, _logHelper);
                    var httpContent = _httpProvider.CreateContent(request);

                    httpContent.ContentTypeHeader = "application/json";
                    using (var responseMessage = await _httpProvider.PostAsync(requestURI, httpContent, CancellationToken.None))
                    {
                        if (responseMessage != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Verbose, ()=> "GetDynamicSupplyTile response status = " + responseMessage.StatusCode);
                            // A non-success status throws HttpRequestException, which the catch
                            // below logs; response then stays null.
                            responseMessage.EnsureSuccessStatusCode();

                            //read the raw response string
                            var msgContent = await responseMessage.Content.ReadAsStringAsync();
                            _logHelper?.LogInfo(LogLevel.Verbose, () => "DynamicSupplyTileResponse Response:" + msgContent + " ");
                            response = JsonConvert.DeserializeObject<DynamicSupplyTileResponse>(msgContent);

                            // A reply that deserializes to null or has no Name counts as no tile.
                            // No icon is fetched and null is returned, though the finally block
                            // still sends timing data.
                            if (response?.Name == null)
                            {
                                _logHelper?.LogInfo(LogLevel.Verbose, "Response content is empty");
                                return null;
                            }
                            // Becomes the local file path, or an empty string when the icon could
                            // neither be downloaded nor found in storage.
                            response.LocalIconUrl = await StartDownloadImage(response.IconUrl);
                            response.DynamicSupplyTileJsonString = msgContent;
                            return response;
                        }
                        else
                        {
                            _logHelper?.LogInfo(LogLevel.Verbose, "GetDynamicSupplyTile response is null");
                        }
                    }
                }
                catch (HttpRequestException hre)
                {
                    _logHelper?.LogException("GetDynamicSupplyTile http exception occurred", hre);
                }
                catch (Exception e)
                {
                    _logHelper?.LogException("GetDynamicSupplyTile exception occurred", e);
                }
                finally
                {
                    // Runs after success, failure or an early return inside the try, so each
                    // attempted request yields one timing event whenever the tracker exists.
                    if (TrackerSingleton.Instance != null)
                    {
                        TrackerSingleton.Instance.LocalContext["End"] = DateTime.Now.ToString("O") ?? "";
                        TrackerSingleton.Instance.LocalContext["Response"] = response?.ToString() ?? "";

                        await TrackerSingleton.SendTimingData(TrackerSingleton.Instance.AppFlow, "", "MainPage", "DynamicSupplyTile", TrackerSingleton.Instance.LocalContext, 
                        TrackerSingleton.Instance.AppDeviceModelName, _logHelper);
                        // Cleared again so the next flow starts from an empty context.
                        TrackerSingleton.Instance.LocalContext.Clear();
                    }

                    _logHelper?.LogExit(()=> $"response:{response}");
                }
            }
            return response;
        }

         private void InitializeProvider(Uri requestURI)
         {
            _logHelper?.LogEnter(()=> "InitializeProvider requestUri:" + requestURI.AbsolutePath);

            _httpProvider.InitializeProtocolCapability(requestURI);
            // Port 80 and a 30 second timeout apply to the tile request only; TimeSpan takes
            // hours, minutes and seconds.
            _httpProvider.Port = 80;
            _httpProvider.Timeout = new TimeSpan(0,0,30);
            _httpProvider.ExpectContinueHeader = false;

            _logHelper?.LogExit("InitializeProvider");
         }
        /// <summary>
        /// reach out to CDN to get png for Icon
        /// </summary>
        public async Task<string> StartDownloadImage(string imageUrl)
        {
            _logHelper?.LogEnter(()=>$"Thr:{Environment.CurrentManagedThreadId} imageUrl:{imageUrl} _firstDownload:{_firstDownload}");
            DateTime current = DateTime.Now;
            // Start ticks for the elapsed-time log at the end. Ticks are 100 ns, so a difference
            // of 15,000,000 ticks logs as 1.5 s.
            long local = current.Ticks;

            // The cache file is named after the last URL segment, for example ".../icons/tile.png"
            // gives "tile.png", so different URLs ending in the same name share one file.
            var fileName = Path.GetFileName(imageUrl);
            var localFile = "";

            IHPFolder localFolder = await _hpFileSystem.GetLocalStorageFolderAsync().ConfigureAwait(false);

            //if we already have the file, use it
            var result = await localFolder.CheckExistsAsync(fileName);
            // Uses the cached file only when it exists and a download has already succeeded in
            // this process. On the first call a present tile.png is downloaded again; later calls
            // reuse it without network access.
            if (result == JStorageExistenceCheckResult.FileExists && !_firstDownload)
            {
                localFile = localFolder.FullPath + Path.DirectorySeparatorChar + fileName;
            }
            else
            {
                //download the image
                if (!string.IsNullOrWhiteSpace(imageUrl)
                && !string.IsNullOrWhiteSpace(fileName)
                && string.IsNullOrWhiteSpace(localFile))
                {
                    try
                    {
                        var requestURI = new Uri(imageUrl);
                        _httpProvider.InitializeProtocolCapability(requestURI);
                        // 300 seconds, ten times the tile request's limit. The value stays on the
                        // shared provider until InitializeProvider resets it.
                        _httpProvider.Timeout = new TimeSpan(0, 0, 300);
                        _httpProvider.ExpectContinueHeader = false;
                        // The icon host gets no user token; an empty pair replaces the tile request's header.
                        _httpProvider.AuthorizationHeader = new System.Collections.Generic.KeyValuePair<string, string>();

                        var responseMessage = await _httpProvider.GetAsync(requestURI);
                        if (responseMessage != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, ()=> $"StatusCode {responseMessage.StatusCode}");
                            // Only a 301 is followed, once, to its Location header. Other statuses
                            // go straight to EnsureSuccessStatusCode.
                            if ((int)responseMessage.StatusCode == 301 && responseMessage.Headers != null)
                            {
                                string headers = "";
                                foreach (var header in responseMessage.Headers)
                                {
                                    headers += "Key== " + header.Key + " value== " + header.Value + ", ";
                                }
                                _logHelper?.LogInfo(LogLevel.Info, ()=> "Headers " + headers);

                                if (responseMessage.Headers.ContainsKey("Location"))
                                {
                                    _logHelper?.LogInfo(LogLevel.Info, ()=> "responseMessage.Headers[Location]: " + responseMessage.Headers["Location"]);
                                    responseMessage = await _httpProvider.GetAsync(responseMessage.Headers["Location"]);
                                }
                            }

                            // Throws for a non-success final status. The catch below logs it and
                            // localFile stays empty, so the fallback at the end can still use an
                            // existing file.
                            responseMessage.EnsureSuccessStatusCode();

                            if (responseMessage.Content != null)
                            {
                                var byteArrayResponse = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                                // An empty body writes nothing, so an existing cached copy is not
                                // replaced with zero bytes.
                                if (byteArrayResponse.Length > 0)
                                {
                                    // ReplaceExisting overwrites the copy cached by an earlier run
                                    // or call.
                                    var file = await localFolder
                                      .CreateFileAsync(fileName, JStorageCreationCollisionOption.ReplaceExisting)
                                      .ConfigureAwait(false);

                                    if (file != null)
                                    {
                                        _logHelper?.LogInfo(LogLevel.Info, ()=> "StartDownloadImage: file created " + fileName);
                                        using (var fs = await file.OpenAsync(JStorageFileAccess.ReadWrite).ConfigureAwait(false))
                                        {
                                            if (fs != null)
                                            {
                                                await fs.WriteAsync(byteArrayResponse, 0, byteArrayResponse.Length)
                                                  .ConfigureAwait(false);

                                                await fs.FlushAsync();
                                            }

                                            localFile = file.FullPath;
                                            // Cleared only once the file has been opened, so
                                            // failed downloads keep forcing a fresh attempt on the
                                            // next call.
                                            _firstDownload = false;
                                        }
                                        await file.CloseAsync();
                                        _logHelper?.LogExit(()=> "StartDownloadImage: file written/closed " + file.Path);
                                    }
                                    else
                                    {
                                        _logHelper?.LogError(()=> "StartDownloadImage: failed to create file " + Path.Combine(localFolder.FullPath, fileName));
                                    }
                                }
                                else
                                {
                                    _logHelper?.LogError("StartDownloadImage: response.Length is <= 0");
                                }
                            }
                            else
                            {
                                _logHelper?.LogError("StartDownloadImage: response.Content = null");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logHelper?.LogException("StartDownloadImage exception", e);
                    }
                }
            }

            // Fallback when the file existed but this call produced no path, for example a first
            // call whose download timed out: the older cached file is returned. With no file at
            // all, an empty string is returned.
            if (result == JStorageExistenceCheckResult.FileExists && string.IsNullOrEmpty(localFile))
            {
                localFile = localFolder.FullPath + Path.DirectorySeparatorChar + fileName;
                _logHelper?.LogInfo(LogLevel.Verbose, "Local file exists and download failed so using local file");

            }
            _logHelper?.LogInfo(LogLevel.Off, ()=> $"SendTimingData StartDownloadImage current:{DateTime.Now.ToString("O")} local:{new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");

            _logHelper?.LogExit(()=> $"_firstDownload:{_firstDownload} localFile:{localFile}");
            return localFile;
        }
    }
}
