/*
 * Drives a firmware-update progress bar on the carousel from a time deadline, falling back to
 * refreshing the device when time alone can't say. Each call compares the remaining ticks before
 * _durationTicks with ProgressMaximum and sets ProgressValue to the elapsed part. When the
 * deadline has passed, or status shows the update has moved on, it refreshes the current device
 * and hands off to VerifyFWUpdateSuccessAndLaunchOobe. The _checkingTime flag makes overlapping
 * calls return at once.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;

namespace IXVEVO.ExtensionsVm.MainPage 
{
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        /// <summary>
        /// Does one progress step per call, so callers are expected to invoke it repeatedly;
        /// progress values are in DateTime ticks (10,000,000 per second).
        /// </summary>
        private async Task CheckTimeAndUpdateProgressBar()
        {
            LogHelper?.LogEnter(() => $"_checkingTime = {_checkingTime}");
            // A call that arrives while another is still awaiting skips all work and only logs its
            // exit.
            if (!_checkingTime)
            {
                _checkingTime = true;
                try
                {
                    // When the carousel's progress-bar flag differs from the cached
                    // _showFwUpdateProgressBar, the carousel is re-registered before anything else
                    // is read from it.
                    if (CarouselViewModel.ShowFwUpdateProgressBar != _showFwUpdateProgressBar)
                    {
                        LogHelper?.LogInfo("Calling ReregisterCarouselVm()");
                        await ReregisterCarouselVm();
                    }
                    LogHelper?.LogInfo(() => $"DeviceViewModel: {(DeviceViewModel != null ? "non-null" : "null")}");
                    LogHelper?.LogInfo(() => $"CarouselViewModel: {(CarouselViewModel != null ? "non-null" : "null")}");
                    LogHelper?.LogInfo(() => $" ShowFwUpdateProgressBar:{CarouselViewModel.ShowFwUpdateProgressBar}, ShowFWUpdateProgressPage: {ShowFWUpdateProgressPage}");
                    LogHelper?.LogInfo(() => $" CarouselUUID:{CarouselViewModel.DeviceModel.Uuid}, PreviousCarouselUUID: {PreviousCarouselUUID}");
                    // Progress only moves while the bar or page is shown and the carousel still
                    // shows the device being updated, or no previous device is recorded.
                    if (CarouselViewModel != null && (CarouselViewModel.ShowFwUpdateProgressBar || ShowFWUpdateProgressPage) && (string.IsNullOrEmpty(PreviousCarouselUUID) || CarouselViewModel.DeviceModel.Uuid == PreviousCarouselUUID))
                    {
                        var deviceRefreshed = false;
                        var curTicks = DateTime.Now.Ticks;
                        // Remaining time until the deadline; negative once the deadline has
                        // passed.
                        var duration = _durationTicks - curTicks; // in 100 nanoseconds
                        LogHelper?.LogVerbose(() => $" _durationTicks:{_durationTicks} - curTicks:{curTicks} = duration: {duration}");
                        // Time-based progress needs a deadline still ahead and closer than the
                        // whole bar's span. For example, with a maximum of 1,200,000,000 (120 s)
                        // and 30 s left, duration is 300,000,000 and progress becomes 900,000,000.
                        if (duration > 0 && CarouselViewModel.ProgressMaximum > duration)
                        {
                            LogHelper?.LogInfo(() => $"using time to update progress on dynamic FW update");
                            // While status reports download, receive or end of upgrade, the bar
                            // just follows the clock.
                            if (DeviceViewModel?.PrinterStatus.SupportedCurrentStatus == GenericPEStatusCode.SftDwnld ||
                                DeviceViewModel?.PrinterStatus.SupportedCurrentStatus == GenericPEStatusCode.RcvSftwr ||
                                DeviceViewModel?.PrinterStatus.SupportedCurrentStatus == GenericPEStatusCode.EndSftUpgd)
                            {
                                CarouselViewModel.ProgressValue = CarouselViewModel.ProgressMaximum - duration;
                                OnPropertyChanged("ProgressValue");
                                LogHelper?.LogVerbose(() => $" Max:{CarouselViewModel.ProgressMaximum}, progress: {CarouselViewModel.ProgressValue}");
                            }
                            else if (CarouselViewModel.ProgressValue >= 400000000) // 40s
                            {
                                CarouselViewModel.ProgressValue = CarouselViewModel.ProgressMaximum;
                                OnPropertyChanged("ProgressValue");
                                LogHelper?.LogVerbose(() => $"done Max:{CarouselViewModel.ProgressMaximum}, progress: {CarouselViewModel.ProgressValue}, status: {CarouselViewModel?.PrinterStatus.SupportedCurrentStatus}");
                                await RefreshCurrentDevice();
                                deviceRefreshed = true;
                            }
                            else
                            {
                                CarouselViewModel.ProgressValue = CarouselViewModel.ProgressMaximum - duration;
                                OnPropertyChanged("ProgressValue");
                                LogHelper?.LogVerbose(() => $"spinning Max:{CarouselViewModel.ProgressMaximum}, progress: {CarouselViewModel.ProgressValue}");
                            }
                            // Paces successive calls by half a second in the time-based path.
                            await Task.Delay(500);
                        }
                        else
                        {
                            // With the deadline passed, or more time left than the bar can show,
                            // the device status decides instead.
                            LogHelper?.LogVerbose(() => $"using printer status to update progress on dynamic FW update, durationTicks:{_durationTicks} curTicks:{curTicks} duration:{duration}");
                            await RefreshCurrentDevice();
                            deviceRefreshed = true;
                            LogHelper?.LogVerbose(() => $"refreshed current device, curTicks:{curTicks} duration:{duration}");
                        }
                        // A refresh is followed by a one-second wait before the update's success
                        // is checked and the out-of-box flow is launched.
                        if (deviceRefreshed)
                        {
                            await Task.Delay(1000);
                            LogHelper?.LogVerbose(() => $"duration 0 done with FW update progress status:{DeviceViewModel?.PrinterStatus.SupportedCurrentStatus}");
                            await VerifyFWUpdateSuccessAndLaunchOobe();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper?.LogException(ex.Message, ex);
                }
                // Reached after success or after a logged exception, so a later call can run
                // again.
                _checkingTime = false;
            }

            LogHelper?.LogExit();
        }
    }
}
