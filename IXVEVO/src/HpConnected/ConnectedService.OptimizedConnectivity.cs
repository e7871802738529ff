/*
 * Two service calls for claimed printers and device identity. CheckOptimizedConnectivity reuses
 * the cached AuthorizedClaimedPrinters list and fills it through GetAuthorizedClaimedPrinters only
 * when it is null or empty and no fetch is flagged as running. It then reports whether any owned,
 * enabled printer still has optimized connectivity turned off. InitiateIdentityBootstraping posts
 * a JOSE body to the IoT server's entities endpoint through the shared _httpProvider, retrying on
 * failure, and returns the response body decoded as UTF-8 text.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.HpConnected
{
    public partial class ConnectedService : IConnectedService
    {
        #region "CheckOptimizedConnectivity"

        /// <summary>
        /// Determines whether [is claimed printer eligible for OC] [the specified logon service].
        /// </summary>
        /// <param name="logonService">The logon service.</param>
        /// <returns><c>true</c> if [is claimed printer eligible for oc] [the specified logon service]; otherwise, <c>false</c>.</returns>
        public async Task<bool> CheckOptimizedConnectivity(ILogonService logonService)
        {
            Logger?.LogEnter("CheckOptimizeConnectivity");
            bool ret = false;
            // A null logonService skips the whole lookup, and the method logs an error and returns
            // false.
            if (logonService != null)
            {
                // The fetch happens only when the cache is null or empty and
                // _gettingClaimedPrinters is not set, so a call made while that flag is set works
                // with whatever the cache holds at that moment.
                if (!_gettingClaimedPrinters && (AuthorizedClaimedPrinters == null || AuthorizedClaimedPrinters.Count < 1))
                {
                    AuthorizedClaimedPrinters = await GetAuthorizedClaimedPrinters(logonService);
                }

                if (AuthorizedClaimedPrinters != null)
                {
                    // The first matching printer ends the scan with true; each printer that does
                    // not match is logged at debug level with the three values that were tested.
                    foreach (var printer in AuthorizedClaimedPrinters)
                    {
                        var role = printer?.GetRole();
                        // All three tests must hold: the caller is Owner, the printer is enabled,
                        // and OptimizedConnectivity is explicitly false. Missing printer info
                        // makes both comparisons fail, so such printers never count.
                        if ((role == AuthorizedRoles.Owner) &&
                            printer?.Printer_info?.Enabled == true &&
                            printer?.Printer_info?.OptimizedConnectivity == false)
                        {
                            ret = true;
                            break;
                        }

                        Logger?.LogInfo(LogLevel.Debug,
                            ()=>$"role:{role}, enabled:{printer?.Printer_info?.Enabled}, optimizedConnectivity:{printer?.Printer_info?.OptimizedConnectivity}");
                    }
                }
                else
                {
                    Logger?.LogInfo(LogLevel.Debug, "AuthorizedClaimedPrinters is null");
                }
            }
            else
            {
                Logger?.LogError($"(logonService = null)!");
            }

            Logger?.LogExit("CheckOptimizeConnectivity");
            return ret;
        }

        #endregion

        #region "InitiateIdentityBootstraping"

        /// <summary>
        /// Posts the specified postcard to the entities endpoint and returns the entity configuration.
        /// </summary>
        /// <param name="postcard">The postcard.</param>
        /// <returns>The entity configuration, or <c>null</c> if all attempts failed.</returns>
        public async Task<string> InitiateIdentityBootstraping(string postcard)
        {
            Logger?.LogEnter("CDMOverUsb:");
            var url = CommonConventionsPerServer.Singleton.IOT_SERVER_URL + "v1/entities";
            var requestUri = new Uri(url);
            InitializeHttpProvider(requestUri, default(KeyValuePair<string, string>));
            string entityConfig = null;
            // retries-- > 0 compares before decrementing, so starting at 5 the body runs at most
            // five times: the values 5, 4, 3, 2 and 1 pass, and 0 stops the loop.
            int retries = 5;
            bool success = false;

            while (!success && retries-- > 0)
            {
                try
                {
                    // Each attempt gets its own 60000 ms (60 s) cancellation window, which is
                    // disposed when that attempt ends.
                    using (var cancellationSource = new CancellationTokenSource(60000))
                    {
                        _httpProvider.InitializeProtocolCapability(requestUri, true);
                        _httpProvider.AddAcceptHeader("application/jose");
                        using (var content = _httpProvider.CreateContent(postcard))
                        {
                            content.ContentTypeHeader = "application/jose";
                            var responseMessage = await _httpProvider.PostAsync(requestUri, content, cancellationSource.Token, default(TimeSpan));
                            // A non-success status throws here, so the catch logs it and the loop
                            // tries again instead of returning an error body.
                            responseMessage.EnsureSuccessStatusCode();
                            var bytes = await responseMessage.Content.ReadAsByteArrayAsync();
                            entityConfig = Encoding.UTF8.GetString(bytes);
                            success = true;
                            Logger?.LogExit(() => $"CDMOverUsb: return success:{entityConfig != null}");
                            return entityConfig;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger?.LogException("CDMOverUsb: caught exception ", e);
                }

                // A 500 ms pause follows every failed attempt, including the last one before the
                // loop gives up.
                await Task.Delay(500);
            }

            Logger?.LogExit(() => $"CDMOverUsb: return success:{entityConfig != null}");
            // This line is reached only after every attempt has failed, so entityConfig is still
            // null.
            return entityConfig;
        }

        #endregion
    }
}
