/*
 * Satisfies IHPDiagnostics on macOS without touching printers, drivers or services: each method
 * ignores its arguments and hands back a constant, with the async ones completing before they
 * return. No call order is needed and no state links the methods; IsPsdrInstalling is the only
 * value kept between calls. CheckIfDeviceIsAssociated is the one member whose result depends on
 * its input.
 */
using IXVEVO.Diagnostics.Abstractions;
using HPDiagnostics;
using HPDiagnostics.OSX;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace HPDiagnostics.OSX
{
    /// <summary>
    /// Placeholder implementation. Every member returns a fixed value or null and does no work.
    /// Task-returning methods return a completed Task, which may carry a null result.
    /// </summary>
    public class HPDiagnostics : IHPDiagnostics
    {
        /// <summary>
        /// Takes no dependencies and sets nothing up, so an instance is usable as soon as it is
        /// constructed.
        /// </summary>
        public HPDiagnostics()
        {
        }

        /// <summary>
        /// Returns false whatever the machine state, with no checks made first.
        /// </summary>
        public bool CanRunDiagnostics()
        {
            return false;
        }

        /// <summary>
        /// Nothing in this class reads or writes it, so it holds false until a caller assigns it
        /// and then keeps that value.
        /// </summary>
        public bool IsPsdrInstalling { get; set; } = false;

        public async Task<bool> Init(bool force = false)
        {
            // Task.Delay(0) yields an already completed task, so the await continues synchronously
            // and the returned task is finished; force has no effect and the result is true.
            await Task.Delay(0);
            return true;
        }


        public async Task<InstallPrinterResponse> InstallDriver(string ipAddress, string uuid, string launchFrom = "")
        {
            await Task.Delay(0);
            // The completed result is null, so any caller must handle a null
            // InstallPrinterResponse.
            return null;
        }

        public event EventHandler<HPPsdrResult> PsdrDriverInstalled;

        public async Task<InstallPrinterResponse> AutoInstallDriver(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract currentDevice, string launchFrom = "")
        {
            // currentDevice is never read here, so a null device does not throw, unlike
            // CheckIfDeviceIsAssociated.
            await Task.Delay(0);
            return null;
        }


        /// <summary>
        /// Returns the device only when it is associated, otherwise null. Throws if currentDevice
        /// is null.
        /// </summary>
        public async Task<IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract> CheckIfDeviceIsAssociated(IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract currentDevice)
        {
            await Task.Delay(0);
            IXVEVO.Jarvis.DeviceSvcs.DeviceDataContract outData = null;
            // For example, a device with IsAssociated true comes back as the same reference, and
            // one with false yields null.
            if (currentDevice.IsAssociated)
            {
                outData = currentDevice;
            }
            return outData;
        }

        public Task<IList<DiagnoseResponse>> RunAllTests(string printQueueName, Action<int> Progress)
        {
            // Task.FromResult returns a completed task without an async state machine, and
            // Progress is never invoked.
            return Task.FromResult<IList<DiagnoseResponse>>(null);
        }

        public Task<IList<DiagnoseResponse>> RunAllTests(string printQueueName, Action<int> Progress, CancellationToken cancellationToken)
        {
            // The token is not observed, so even an already cancelled token yields a null result
            // rather than a cancelled task.
            return Task.FromResult<IList<DiagnoseResponse>>(null);
        }

        public Task<IList<DiagnoseResponse>> RunJustInstalledTests(string printQueueName)
        {
            return Task.FromResult<IList<DiagnoseResponse>>(null);
        }

        public async Task<DiagnoseResponse> RunSingleTest(string printQueueName, TestIdentifer id, Action<int> Progress)
        {
            await Task.Delay(0);
            // Progress is not called and id is ignored.
            return null;
        }

        public async Task<WifiPassphraseResponse> GetWirelessPassPhrase()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<GetNwCategoryResponse> GetNetworkCategory()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<bool> IsRoamQueueInstalled()
        {
            await Task.Delay(0);
            return false;
        }

        public async Task<bool> SetDefaultPrintQueue(string printQueueName)
        {
            await Task.Delay(0);
            return false;
        }

        public async Task<bool> DeletePrintQueue(string printQueueName)
        {
            await Task.Delay(0);
            return false;
        }

        public async Task<HPPsdrResponse> RegisterMonitorService()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<HPPsdrResponse> UnregisterMonitorService()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<InstallPrinterResponse> InstallSmartDriver(bool installDirectly = false)
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<string> ExecuteQPBFunction(string functionName, string parameters)
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<bool> InstallRoamDriverAndMonitoringService(bool installDirectly, string launchfrom = "", CancellationToken token = default(CancellationToken))
        {
            await Task.Delay(0);
            // Reports success although no install runs, and the token is not checked.
            return true;
        }

        public async Task<bool> IsPsdrServiceRunning()
        {
            await Task.Delay(0);
            return false;
        }

        public async Task<RoamSmartDriverPackageInfo> DownloadSmartDriverPackageInfo()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<DownloadSmartDriverResponse> DownloadSmartDriver(bool checkRoamQueueExistsBeforeDownload = true)
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<InstallPrinterResponse> InstallSmartDriver(RoamSmartDriverPackageInfo driverPackageInfo = null)
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<InstallPrinterResponse> UpgradeSmartDriver()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<bool> DeleteRoamQueue()
        {
            await Task.Delay(0);
            return false;
        }

        public async Task<InstallPrinterResponse> InstallDownloadedSmartDriver()
        {
            await Task.Delay(0);
            return null;
        }

        public bool GetSmartDriverInstallFlag()
        {
            // Stays false even after SetSmartDriverInstallFlag(true), since that method stores
            // nothing.
            return false;
        }

        /// <summary>
        /// The flag value is discarded.
        /// </summary>
        public void SetSmartDriverInstallFlag(bool bSet = false)
        {
        }

        public async Task<bool> SetUserType(HPUserType userType)
        {
            await Task.Delay(0);
            return false;
        }
        public async Task<HPPsdrResult> StartPSDrNTService()
        {
            await Task.Delay(0);
            // Unlike most members here, this reports an explicit failure value rather than null or
            // false.
            return HPPsdrResult.FailedInternalError;
        }

        public async Task<List<string>> GetInstalledPrintQueues()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<List<PSDrSystemPrintQueue>> GetInstalledSystemPrintQueues(bool includeStandaradOSPrintQueues = true)
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<bool> PerformCloudTriggeredSelfHealing(string payload)
        {
            await Task.Delay(0);
            // The payload is ignored and the result is true.
            return true;
        }

        public bool IsPrinterAssociatedWithPrintQueue(string printerName)
        {
            // printerName is ignored.
            return false;
        }

        /// <summary>
        /// The result string is not kept anywhere.
        /// </summary>
        public void SetCloudSelfHealResult(string result)
        {
        }

        public async Task<InstallPrinterResponse> UnInstallDjRipService()
        {
            await Task.Delay(0);
            return null;
        }

        public async Task<InstallPrinterResponse> InstallDjRipService(Action<HPPsdrProgressResponse> progressCallback)
        {
            await Task.Delay(0);
            return null;

        }

        public async Task<InstallPrinterResponse> InstallDjRipService(Action<HPPsdrProgressResponse> progressCallback, CancellationToken cancellationToken)
        {
            await Task.Delay(0);
            return null;

        }

        public async Task<bool> IsSmartClickInstalled()
        {
            await Task.Delay(0);
            return false;
        }

        public int LaunchDJRip()
        {
            // Returns 0 without launching anything.
            return 0;
        }

        public bool SetSmartPrintingRequired(bool installRequired = false)
        {
            // installRequired is ignored and the result is false.
            return false;
        }
    }
}
