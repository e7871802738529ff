using System;
using System.ComponentModel;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// The picker's pages (no network, no printers, no Wi-Fi/Bluetooth) hand their buttons to these
    /// handlers; a search run from them reports LandingDiscover/RegularDiscover and then Completed.
    /// </summary>
    public partial class DevicePickerVm
    {
        /// <summary>
        /// Runs a discovery; the state goes to LandingDiscover (first landing) or RegularDiscover and,
        /// once the lists are built, to Completed.
        /// </summary>
        public async Task ResumePicking(bool landing)
        {
            _logger?.LogEnter(() => $"landing:{landing}");
            var done = new TaskCompletionSource<bool>();
            PropertyChangedEventHandler onState = (s, e) =>
            {
                if (e.PropertyName == nameof(CurrentState) && (CurrentState == DpState.DpFoundPrinters || CurrentState == DpState.DpNoPrinters))
                {
                    done.TrySetResult(true);
                }
            };
            PropertyChanged += onState;
            try
            {
                CurrentState = landing ? DpState.LandingDiscover : DpState.RegularDiscover;
                await LoadDevicesAsync();
                await done.Task;
            }
            finally
            {
                PropertyChanged -= onState;
            }
            CurrentState = DpState.Completed;
            _logger?.LogExit();
        }

        /// <summary>
        /// Back on one of the picker's pages returns to the picker.
        /// </summary>
        public void BackOverideHandler(BackEventOverrideArgs args)
        {
            ShellTitleBar?.RemoveBackEventOverride(BackOverideHandler);
            ShellTitleBar?.NavigateTo(PageId.DevicePicker, OobeExtArgs);
        }

        public async Task NoNetworkContinueHandler()
        {
            ShellTitleBar?.NavigateTo(PageId.DevicePicker, OobeExtArgs);
            await ResumePicking(false);
        }

        /// <summary>
        /// The page has opened the system's network settings; the search runs again when the user continues.
        /// </summary>
        public void OpenNetworkSettings()
        {
            _logger?.LogInfo("DevicePickerVm: network settings opened");
        }

        /// <summary>
        /// addByIpAddress: the user adds the printer by its address; else the search runs again.
        /// </summary>
        public async void NoPrinterContinueHandler(bool addByIpAddress)
        {
            ShellTitleBar?.NavigateTo(PageId.DevicePicker, OobeExtArgs);
            if (addByIpAddress)
            {
                HandleAddPrinterClick();
            }
            else
            {
                await ResumePicking(false);
            }
        }

        public async Task NoWifiOrBtContinueHandler()
        {
            ShellTitleBar?.NavigateTo(PageId.DevicePicker, OobeExtArgs);
            await ResumePicking(false);
        }

        /// <summary>
        /// The user has neither Wi-Fi nor Bluetooth on: the printer is added by its address.
        /// </summary>
        public Task NoWifiOrBtErrorHandler()
        {
            ShellTitleBar?.NavigateTo(PageId.DevicePicker, OobeExtArgs);
            HandleAddPrinterClick();
            return Task.CompletedTask;
        }

        public Task MyPrinterNotListedHandler()
        {
            HandleAddPrinterClick();
            return Task.CompletedTask;
        }
    }
}
