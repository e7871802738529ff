/*
 * Queries two cloud services for the current printer and uses one of them to switch a TCP listener
 * on or off. GetPrivateJobCount asks a Roam client for the signed-in user's id and then for that
 * user's READY jobs on a printer, and returns the reported total. GetPLSWebServiceInfo looks up a
 * product number in the PLS service and returns its platform identifier. setListenerProperty
 * passes that identifier to _tcpListener, calling Initialize or DeInitialize. Both lookups set up
 * the same way: resolve IHttpProvider from the container, build a client with a 60-second timeout,
 * initialize protocol capability for its base URL, then set a bearer header from the active
 * logon's access code and a user agent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.SwaggerSvcs.Device;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Roam;

namespace IXVEVO.ExtensionsVm.MainPage
{
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        /// <summary>
        /// Returns 0 on every failure path as well as when there are no jobs, so callers cannot
        /// tell an empty queue from a failed lookup.
        /// </summary>
        public async Task<int> GetPrivateJobCount(Jarvis.DeviceSvcs.HpConnected.ConnectedRemotePrinter remotePrinter)
        {
            // A null printer, a null Printer_info or a missing uuid all leave printerId null or
            // empty, and the method returns 0 before any request is made.
            string printerId = remotePrinter?.Printer_info?.Printer_uuid;

            if (string.IsNullOrEmpty(printerId))
            {
                return 0;
            }

            if (_hpSystemUtilities == null)
            {
                return 0;
            }

            // Spaces are stripped from the app name, so "My App" is sent as "MyApp".
            var appname = _hpSystemUtilities.SystemInfo.GetAppName()?.Replace(" ", "");
            var appVersion = _hpSystemUtilities.SystemInfo.GetAppVersion(true);
            var platform = _hpSystemUtilities.SystemInfo.GetPlatform();
            string platformAsString = platform.ToString();
            string platformVersion = await _hpSystemUtilities.SystemInfo.GetOsVersion();

            // A null _theContainer leaves httpProvider null; the client is still built, and the
            // check below then logs and returns 0.
            IHttpProvider httpProvider = _theContainer?.Resolve<IHttpProvider>();
            var roamJobsClient = new IXVEVO.Roam.RoamSwaggerClient(httpProvider)
            {
                BaseUrl = CommonConventionsPerServer.Singleton.ROAM_API_OPITIMIZED_CON_URL,
                Timeout = TimeSpan.FromSeconds(60)
            };

            if (httpProvider == null || roamJobsClient == null)
            {
                _logHelper?.LogInfo(LogLevel.Debug, () => $"httpProvider null is {httpProvider == null}, client null is {roamJobsClient == null}");
                return 0;
            }

            // Capability must be initialized for this base URL before any request is sent; if
            // IsInitialized stays false, no call is made and the method falls through to return 0.
            httpProvider.InitializeProtocolCapability(roamJobsClient.BaseUrl, true);
            if (httpProvider.IsInitialized)
            {
                // With no access code the header is set to a pair of nulls, so the request carries
                // no bearer token.
                roamJobsClient.Client.AuthorizationHeader = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode)
                                                           ? new KeyValuePair<string, string>("Bearer", LogonServiceActive.Instance.AccessCode)
                                                           : new KeyValuePair<string, string>(null, null);

                IHttpClient httpClient = roamJobsClient.Client;
                httpClient.UserAgentHeader = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, _logHelper);

                // Only the network calls are guarded; any exception is logged and the method falls
                // through to return 0.
                try
                {
                // get the user id first
                var userRet = await roamJobsClient.GetUserSelfAsync();

                // The job query needs the user id, so anything other than a 200 from the self
                // lookup skips it.
                if (userRet?.StatusCode== 200)
                {
                    _logHelper?.LogInfo(LogLevel.Debug, $"got GetUserSelfAsync result 200.");
                    var userid = userRet.Result.Id;

                    // The job query is filtered by the user id, the "READY" state and the printer
                    // uuid, and also carries the access code, the platform, the OS version, a
                    // fixed "1.0", the app name and the app version.
                    var response = await roamJobsClient.GetJobCollectionAsync(userid, "READY", 1, 0, null,
                    printerId?? "", LogonServiceActive.Instance.AccessCode, "", "", platformAsString,
                    platformVersion, "1.0", appname,
                    appVersion);

                    if (response != null && response.Result?.Page != null)
                    {
                        var status = response.StatusCode;
                        // The count comes from the page metadata rather than from the items
                        // returned; a page reporting TotalElements 3 gives 3, and a null total
                        // gives 0.
                        var count = response.Result?.Page?.TotalElements?? 0;
                        _logHelper?.LogInfo(LogLevel.Debug, () => $"got count: {count}");                            

                        return count;
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Debug, ()=> $"response null response is null: {response == null},response.Result.Content is null {response?.Result?.Content == null}");
                    }
                   
                }
                else
                {
                    _logHelper?.LogInfo(LogLevel.Debug, "couldn't get user id");
                }
                }
                catch (Exception e)
                {
                    _logHelper?.LogException("Exception", e);
                }

                 
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Debug, "http provider not initialized");
            }

           
            // Reached when the provider is not initialized, the user lookup fails, the response
            // has no page or an exception was caught.
            return 0;
        }

        /// <summary>
        /// The printer must not be null, because ProductNumber is read before any check. The result
        /// is the platform identifier as a string, "NotFound" on a 404, or null on every other
        /// failure.
        /// </summary>
        public async Task<string> GetPLSWebServiceInfo(SmartAppDeviceDataContract printer)
        {
            _logHelper?.LogEnter("");

            string modelNumber = printer.ProductNumber;
            if (string.IsNullOrEmpty(modelNumber))
            {
                _logHelper?.LogExit("modelNumber is null or empty");
                return null;
            }

            IHttpProvider httpProvider = _theContainer?.Resolve<IHttpProvider>();
            var plsSwaggerClient = new PlsSwaggerClient(httpProvider)
            {
                BaseUrl = CommonConventionsPerServer.Singleton.STRATUS_DEVICE_PLS_BASEURL,
                Timeout = TimeSpan.FromSeconds(60)
            };

            // Only a missing provider can trigger this, since the client was just constructed.
            if (httpProvider == null || plsSwaggerClient == null)
            {
                _logHelper?.LogExit(() => $"httpProvider == null is {httpProvider == null} || plsSwaggerClient ==null is {plsSwaggerClient == null}.");
                return null;
            }

            // As with the job count, no request is sent unless the provider reports itself
            // initialized for the PLS base URL.
            httpProvider.InitializeProtocolCapability(plsSwaggerClient.BaseUrl, true);
            if (httpProvider.IsInitialized)
            {
                plsSwaggerClient.Client.AuthorizationHeader = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode)
                                                           ? new KeyValuePair<string, string>("Bearer", LogonServiceActive.Instance.AccessCode)
                                                           : new KeyValuePair<string, string>(null, null);

                IHttpClient httpClient = plsSwaggerClient.Client;
                httpClient.UserAgentHeader = await Utilities.GetUserAgent(_hpSystemUtilities?.SystemInfo, _logHelper);

                try
                {
                    IXVEVO.Jarvis.SwaggerSvcs.Device.SwaggerResponse<ProductDetails> response = await plsSwaggerClient.GetPrinterModelAsync(modelNumber);

                    // A response without a PlatformIdentifier is treated like a failure: it is
                    // logged and the method returns null.
                    if (response != null && response.Result?.PlatformIdentifier != null)
                    {
                        var status = response.StatusCode;
                        var platform = response.Result?.PlatformIdentifier;
                        _logHelper?.LogInfo(LogLevel.Debug, () => $"got platform: {platform}");

                        _logHelper?.LogExit("");
                        return platform?.ToString() ?? "";
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Debug, ()=> $"response null response is null: {response == null},response.Result.PlatformIdentifier is null {response?.Result?.PlatformIdentifier == null}");
                    }
               }
                catch (IXVEVO.Jarvis.SwaggerSvcs.Device.ApiException e)
                {
                    // A 404 is the one API error turned into a value; setListenerProperty matches
                    // "NotFound" against neither accepted identifier, so it deinitializes the
                    // listener.
                    if (e.StatusCode == 404)
                    {
                        _logHelper?.LogInfo(LogLevel.Information, "server responded with 404 - non-yeti printer");
                        _logHelper?.LogExit("NotFound");
                        return "NotFound";
                    }

                    // Any other API status is logged and falls through to the null return.
                    _logHelper?.LogException("ApiException", e);
                }
                catch (Exception e)
                {
                    _logHelper?.LogException("Exception", e);
                }
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Debug, "http provider not initialized");
            }

            _logHelper?.LogExit("");
            return null;
        }

        /// <summary>
        /// Acts only on printers that support the CDM cloud service; for any other printer the
        /// listener is left as it is.
        /// </summary>
        public async Task setListenerProperty(bool forcePLSCall)
        {
            _logHelper.LogInfo(LogLevel.Debug, () => $"forcePLSCall:{forcePLSCall},IsRemotePrinter:{DeviceViewModel?.DeviceModel?.IsRemotePrinter}, isRemote:{isRemote}");
            bool isCdmPrinter = DeviceViewModel?.DeviceModel?.IsCdmCloudServiceSupported ?? false;
            _logHelper.LogInfo(LogLevel.Debug, () => $"IsCdmCloudServiceSupported={DeviceViewModel?.DeviceModel?.IsCdmCloudServiceSupported} isCdmPrinter:{isCdmPrinter}, forcePLSCall:{forcePLSCall}, IsRemotePrinter: {DeviceViewModel?.DeviceModel?.IsRemotePrinter}");
            if (isCdmPrinter)
            {                
                // Example: forcePLSCall false with isRemote true skips the lookup and leaves the
                // listener unchanged, while forcePLSCall true always performs the lookup for a CDM
                // printer.
                if ((forcePLSCall == false) && ((DeviceViewModel?.DeviceModel?.IsRemotePrinter == true) || isRemote == true))
                {
                    //Saw weird behavior with some printer models in which PLS API have been forced to call
                    //In case of Remote printers (sign-in, Proxy, Prism), we do not call PLS API
                    _logHelper.LogInfo(LogLevel.Debug, $" forcePLSCall:{forcePLSCall},IsRemotePrinter:{DeviceViewModel?.DeviceModel?.IsRemotePrinter}, isRemote:{isRemote}, PLSCall not required");
                }
                else
                {
                    // Used only for logging; the lookup below reads ProductNumber from the device
                    // model itself.
                    string productNumber = DeviceViewModel?.DeviceModel?.ProductNumber ?? "";
                    _logHelper?.LogInfo(LogLevel.Information, () => $"Calling PLS api for {productNumber} .");
                    // A null result, a "NotFound" result or a failed lookup all become "" and so
                    // turn the listener off.
                    var result = await GetPLSWebServiceInfo(DeviceViewModel?.DeviceModel) ?? "";
                    _logHelper?.LogInfo(LogLevel.Information, () => $"PLS api result {result} .");

                    // The match ignores case, so "upd_custompdf_v1" also starts the listener. Any
                    // other result, including "" and "NotFound", calls DeInitialize. Initialize is
                    // awaited but DeInitialize is called synchronously.
                    if (result.Equals("UPD_CUSTOMPDF_V2", StringComparison.OrdinalIgnoreCase) || result.Equals("UPD_CUSTOMPDF_V1", StringComparison.OrdinalIgnoreCase))
                        await _tcpListener.Initialize();
                    else
                        _tcpListener.DeInitialize();
                }
            }
        }

    }
}
