/*
 * Fetches the list of PaaS objects from the HPC3 API for a bearer token. GetPaaSDeviceDetails
 * builds one PaasSwaggerClient through CreatePaasSwaggerClient on first use, keeps it in a field
 * for later calls on the same instance, and sets the current token as the authorization header on
 * every call before sending the request. Each failure path is logged and ends in an empty list
 * rather than a thrown exception.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.PaaS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.SmartAppVm.PaaS
{
    public class PaaSHelper
    {
        private PaasSwaggerClient _paaSSwaggerClient;

        /// <summary>
        /// Builds a client aimed at the configured HPC3 base URI with a 30-second timeout and the
        /// token as a Bearer header; on any setup failure it disposes what was built and returns
        /// null instead of throwing.
        /// </summary>
        private PaasSwaggerClient CreatePaasSwaggerClient(string authorization, ILogHelper _logHelper)
        {
            _logHelper?.LogEnter();
            PaasSwaggerClient paasSwaggerClient = null;
            try
            {
                var httpProvider = new HPHttpProvider(fileSystem: (IHPFileSystem)null, logHelper: (ILogHelper)null);
                paasSwaggerClient = new PaasSwaggerClient(httpProvider);
                paasSwaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.HPC3_API_BASE_URI;
                // new Uri throws if the base URI is null or malformed, which lands in the catch
                // below and makes this method return null.
                httpProvider.InitializeProtocolCapability(new Uri(paasSwaggerClient.BaseUrl), true);
                paasSwaggerClient.Timeout = TimeSpan.FromSeconds(30);
                paasSwaggerClient.Client.AuthorizationHeader = new System.Collections.Generic.KeyValuePair<string, string>("Bearer", authorization);
            }
            catch (Exception ex)
            {
                _logHelper?.LogException(ex); //don't pass key in https url query throu logs
                // If the failure happened before the client was assigned, the variable is still
                // null and the null-conditional calls skip disposal.
                paasSwaggerClient?.Client?.Dispose();
                paasSwaggerClient = null;
            }

            _logHelper?.LogExit();
            return paasSwaggerClient;
        }

        /// <summary>
        /// Never returns null: a null or empty token, a non-200 status, a null result or any caught
        /// exception all give the empty list created below.
        /// </summary>
        public async Task<List<PaaSObject>> GetPaaSDeviceDetails(string authorization, ILogHelper _logHelper)
        {
            _logHelper?.LogEnter();
            var allPaaSDeviceList = new List<PaaSObject>();
            if (!string.IsNullOrEmpty(authorization))
            {
                try
                {
                    // The client is cached; the token of this call is applied to it each time so a
                    // refreshed or different token is the one sent.
                    _paaSSwaggerClient = _paaSSwaggerClient ?? CreatePaasSwaggerClient(authorization, _logHelper);
                    // If CreatePaasSwaggerClient returned null, reading Client here throws and the
                    // general catch logs it; the field stays null, so the next call tries to build
                    // the client again.
                    _paaSSwaggerClient.Client.AuthorizationHeader = new System.Collections.Generic.KeyValuePair<string, string>("Bearer", authorization);
                    _paaSSwaggerClient.ReadResponseAsString = true;
                    SwaggerResponse<System.Collections.Generic.ICollection<PaaSObject>> responseData = await _paaSSwaggerClient.GetPaaSAsync();
                    // For example a 204, or a 200 whose body came back as a null collection,
                    // leaves the list empty.
                    if (responseData.StatusCode == 200 && responseData.Result != null)
                    {
                        allPaaSDeviceList = responseData.Result.ToList();
                    }
                }
                catch (ApiException swaggerEx)
                { _logHelper?.LogException("Swagger exception while setting printer features from PaaS", swaggerEx); }
                catch (TaskCanceledException taskCancelEx)
                { _logHelper?.LogException("Task canceled while setting printer features from PaaS", taskCancelEx); }
                catch (Exception exception)
                { _logHelper?.LogException("Exception while setting printer features from PaaS", exception); }
            }
            _logHelper?.LogExit();
            return allPaaSDeviceList;
        }
    }
}
