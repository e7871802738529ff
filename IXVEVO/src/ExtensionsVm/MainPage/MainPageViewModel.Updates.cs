/*
 * Resolves and caches a device's PLS platform, makes sure the signed-in Roam account allows
 * persistent connection profiles, and refreshes device status one caller at a time. UpdatePLSinfo
 * keeps two dictionaries keyed by product number that outlive a single call. _plsresult caches
 * web-service results, and _plsForceCall marks product numbers that have already been handled.
 * SetOptimizedConnectivity reads the user, then the account, and patches the account only when the
 * flag is off. UpdateStatus runs its refresh behind UpdateStatusSemaphore, so overlapping callers
 * wait their turn.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;


using DryIoc;

using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Roam;


using IXVEVO.CoreVm;

using IXVEVO.SmartAppChimera;

using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json;
using IXVEVO.Jarvis.DataCollection;
using System.Resources;
namespace IXVEVO.ExtensionsVm.MainPage
{
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        #region Methods

        /// <summary>
        /// This function updates the PLS information 
        /// </summary>
        /// <returns>The plsinfo.</returns>
        private async Task UpdatePLSinfo()
        {
            _logHelper?.LogEnter();

            // Every later step reads DeviceModel, so without one the method returns before
            // touching either dictionary.
            if (DeviceViewModel?.DeviceModel == null)
            {
                _logHelper?.LogExit("PLS api not called since DeviceModel is null.");
                return;
            }

            // The lookup goes ahead only when a LogonServiceActive instance exists and holds a
            // non-null AccessCode. A missing instance is logged as no network, and a null code as
            // a non-Cdm user.
            if (LogonServiceActive.Instance != null)
            {
                if (LogonServiceActive.Instance.AccessCode == null)
                {
                    _logHelper?.LogExit("PLS api not called since user is not Cdm printer.");
                    return;
                }
            }
            else
            {
                _logHelper?.LogExit("PLS api not called no network");
                return;

            }

            // Both dictionaries are created lazily and kept on the instance, so the cache and the
            // handled marks carry over to later calls.
            if (_plsresult == null)
            {
                _logHelper?.LogInfo(LogLevel.Verbose, "Assign new pls dictionary object.");
                _plsresult = new Dictionary<string, string>();
            }

            if (_plsForceCall == null)
            {
                _logHelper?.LogInfo(LogLevel.Verbose, "Assign new pls force call dictionary object.");
                _plsForceCall = new Dictionary<string, bool>();
            }

            // The lookup runs only for devices without Cdm cloud service whose PlsPlatform is
            // still empty. A device that already has a platform skips straight to the exit log.
            if (DeviceViewModel?.DeviceModel?.IsCdmCloudServiceSupported == false && string.IsNullOrEmpty(DeviceViewModel?.DeviceModel?.PlsPlatform))
            {
                var isRemote = DeviceViewModel?.DeviceModel?.IsRemotePrinter;
                var isCdmPrinter = await _deviceManager.DeviceOperationService.IsCdmServiceSupported<IRemoteAuthHelper>(DeviceViewModel.DeviceModel);
                var forcePLSCall = false;

                //device is cdm printer or device is remote printer, then only call PLS web service
                if (!string.IsNullOrEmpty(DeviceViewModel?.DeviceModel?.ProductNumber)
                    && (!_plsForceCall.ContainsKey(DeviceViewModel.DeviceModel.ProductNumber)))
                {
                    // Forcing applies only to a remote printer whose product number is set and not
                    // yet in _plsForceCall. After a successful lookup adds that number, a remote
                    // printer is no longer forced.
                    forcePLSCall = (DeviceViewModel?.DeviceModel?.IsRemotePrinter == true || isRemote == true);
                    _logHelper?.LogInfo(LogLevel.Verbose, () => $"forcePLSCall is {forcePLSCall}");
                }
                _logHelper?.LogInfo(LogLevel.Verbose, () => $"forcePLSCall is {forcePLSCall}, isCdmPrinter:{isCdmPrinter}");

                if (isCdmPrinter || forcePLSCall)
                {
                    var productnumber = DeviceViewModel?.DeviceModel?.ProductNumber;
                    // On a cache hit, for example product number X mapped to a non-empty platform,
                    // the value is copied with no web call.
                    if ((productnumber != null) && _plsresult.ContainsKey(productnumber)
                        && !string.IsNullOrEmpty(_plsresult[productnumber]))
                    {
                        DeviceViewModel.DeviceModel.PlsPlatform = _plsresult[productnumber];
                        _logHelper?.LogInfo(LogLevel.Verbose, () => $"PlsPlatform={DeviceViewModel.DeviceModel.PlsPlatform}");
                    }
                    else
                    {
                        _logHelper?.LogInfo(LogLevel.Verbose, () => $"productnumber={productnumber}");

                        // The web call runs on a cache miss, and also when the cached value is
                        // empty.
                        string result =
                                await GetPLSWebServiceInfo(DeviceViewModel?.DeviceModel);

                        // A null result, or a missing product number, leaves both dictionaries and
                        // PlsPlatform unchanged.
                        if (result != null && !string.IsNullOrEmpty(productnumber))
                        {
                            try
                            {
                                // Dictionary.Add throws on a duplicate key, so each insert is
                                // guarded by ContainsKey. An empty-string result is stored, but
                                // the cache-hit test at 96 rejects empty values, so the next call
                                // fetches again.
                                if ((productnumber != null) && !_plsresult.ContainsKey(productnumber))
                                {
                                    _plsresult.Add(productnumber, result);
                                }

                                DeviceViewModel.DeviceModel.PlsPlatform = result;

                                //mark the device so that PLS is not force-called again for the same device.
                                if ((productnumber != null) && !_plsForceCall.ContainsKey(productnumber))
                                {
                                    // A successful pass records the number as true here, so the
                                    // check at 132 then finds the key and adds nothing.
                                    _plsForceCall.Add(productnumber, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logHelper?.LogException("catch any exception ", ex);
                            }

                            _logHelper?.LogInfo(LogLevel.Verbose, () => $"PlsPlatform=_{result}_");
                            // This adds false only when the try block did not reach its own
                            // insert, for example after an exception.
                            if ((productnumber != null) && !_plsForceCall.ContainsKey(productnumber))
                            {
                                _plsForceCall.Add(productnumber, false);
                            }
                        }

                        else
                        {
                            _logHelper?.LogInfo(LogLevel.Verbose, "PLS api result is null.");
                        }
                    }

                }
                else
                {
                    _logHelper?.LogInfo(LogLevel.Verbose, "PLS api not called since user is not Cdm printer.");
                }
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Verbose, () => $"IsCdmCloudServiceSupported={DeviceViewModel?.DeviceModel?.IsCdmCloudServiceSupported}");
            }
            _logHelper?.LogExit();
        }

        /// <summary>
        /// Returns true when the account's AllowPersistentConnectionProfile is already true, or
        /// when the patch turning it on returns status 200. It returns false on every other path,
        /// including a null client, a non-200 response or an exception.
        /// </summary>
        private async Task<bool> SetOptimizedConnectivity()
        {
            _logHelper?.LogEnter();
            try
            {
                var httpProvider = _theContainer.Resolve<IHttpProvider>();
                var roamClient = await CreateRoamSwaggerClient(httpProvider);
                if (roamClient != null)
                {
                    var response = await roamClient.GetUserSelfAsync();
                    if (response?.StatusCode == 200)
                    {
                        var accountId = response.Result.AccountId;
                        // A null authorization header value is passed as an empty string.
                        var accountResult = await roamClient.GetAccountAsync(roamClient.Client.AuthorizationHeader.Value ?? "", accountId);

                        if (accountResult?.Result != null && accountResult.StatusCode == 200)
                        {
                            // A null flag counts as false, so the account is patched to true.
                            if (!(accountResult.Result.AllowPersistentConnectionProfile ?? false))
                            {
                                var response1 = await roamClient.PatchAccountAsync(new AccountDetail
                                {
                                    AllowPersistentConnectionProfile = true
                                }, roamClient.Client.AuthorizationHeader.Value ?? "", accountId);

                                _logHelper?.LogInfo(LogLevel.High, () => $"response LastupdatedTIme:{response1?.Result?.LastUpdatedTime} :{response1?.StatusCode}");

                                if (response1?.StatusCode == 200)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                // This branch runs only when the flag is true, so it returns true.
                                return accountResult.Result.AllowPersistentConnectionProfile ?? false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("invalid response", ex);
            }
            finally
            {
                _logHelper?.LogExit();
            }
            // Reached after a missing client, a non-200 user or account response, a failed patch,
            // or an exception caught above.
            return false;
        }
        #endregion

        #region private

        /// <summary>
        /// Function to update the device status
        /// </summary>
        /// <returns>Asynchronous Task</returns>
        private async Task UpdateStatus()
        {
            try
            {
                // Waiting on the semaphore keeps status refreshes from overlapping. The finally
                // block releases it whether the body completes or throws.
                await UpdateStatusSemaphore.WaitAsync();
                if (DeviceViewModel != null)
                {
                    _logHelper?.LogEnter("Start Update Device Status");
                    // Execute returns without awaiting the command, so the status update may still
                    // be running when the Instant Ink check starts.
                    DeviceViewModel?.UpdateDeviceStatusCommand.Execute(null);
                    await DeviceViewModel?.UpdateInstantInkCapability(_currentRegionIInkSupported);
                    // The value joins the capability's ToString text, an underscore and the device
                    // GUID, for example True followed by _ and the GUID.
                    InstantInkAndGuid = DeviceViewModel?.DeviceModel.IsInstantInkCapable.ToString() + "_" + DeviceViewModel?.DeviceModel.DeviceGuid;
                }
            }
            catch (Exception e)
            {
                _logHelper?.LogException($"{nameof(MainPageViewModel)}.UpdateStatus()", e);
            }
            finally
            {
                UpdateStatusSemaphore.Release();
            }
        }

        #endregion
    }
}
