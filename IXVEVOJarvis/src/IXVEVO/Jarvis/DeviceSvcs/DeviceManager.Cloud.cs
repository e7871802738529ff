/*
 * Keeps device records in step with the printers the signed-in account has claimed in the cloud.
 * FindRemotePrinter checks one device. UpdateOnTokenChange compares every kept device with the
 * account's claimed list and saves when a flag or tenancy changed. WatchLogonService moves the
 * login-changed subscription to whichever logon service is active now, and OnLoginChanged runs
 * UpdateOnTokenChange unless handling is turned off. _lastAccountRead lets repeated calls for the
 * same account skip the cloud read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The kept devices as the signed-in user's cloud account sees them. The user's printers are
    /// read through ConnectedService at each sign-in or sign-out of the program's logon service
    /// (while login changes are handled) and when a caller asks.
    /// </summary>
    public partial class DeviceManager<T>
    {
        private IConnectedService _connectedService;
        /// <summary>
        /// Kept so the handler can be taken off this instance once a different logon service
        /// becomes active.
        /// </summary>
        private ILogonService _watchedLogonService;
        private bool _loginChangedHandlingEnabled = true;
        /// <summary>
        /// The key "UserId|OrgId" of the account last read, or null when signed out.
        /// </summary>
        private string _lastAccountRead;

        public IConnectedService ConnectedService
        {
            get { return _connectedService; }
            // Setting the service also starts watching logins, so a handler is hooked as soon as a
            // logon service exists.
            set
            {
                _connectedService = value;
                WatchLogonService();
            }
        }

        /// <summary>
        /// FindRemotePrinter returns null for a null device, so the result is then false.
        /// </summary>
        public async Task<bool> UpdateIsClaimedPrinter(DeviceDataContract device, Action<ConnectedRemotePrinter> setClaimedPrinter)
        {
            ConnectedRemotePrinter printer = await FindRemotePrinter(device).ConfigureAwait(false);
            if (device != null)
            {
                device.IsClaimedPrinter = printer != null;
            }
            if (printer != null)
            {
                setClaimedPrinter?.Invoke(printer);
            }
            return printer != null;
        }

        public async Task<bool> UpdateIsRemotePrinter(DeviceDataContract device, Action<ConnectedRemotePrinter> setRemotePrinter)
        {
            ConnectedRemotePrinter printer = await FindRemotePrinter(device).ConfigureAwait(false);
            if (device != null)
            {
                device.IsRemotePrinter = printer != null;
            }
            if (printer != null)
            {
                setRemotePrinter?.Invoke(printer);
            }
            return printer != null;
        }

        /// <summary>
        /// Fills only empty fields from the cloud record and keeps values the device already has.
        /// Example: with three images, an empty small image gets images[1] and an empty large one
        /// gets images[2]. With one image, only the large image is set.
        /// </summary>
        public void UpdateDdcFromRemotePrinter(DeviceDataContract device, ConnectedRemotePrinter remotePrinter)
        {
            if (device == null || remotePrinter == null)
            {
                return;
            }
            var info = remotePrinter.Printer_info;
            string model = info?.Make_and_model?.Trim();
            device.Uuid = string.IsNullOrEmpty(device.Uuid) ? info?.Printer_uuid : device.Uuid;
            device.SerialNumber = string.IsNullOrEmpty(device.SerialNumber) ? info?.Serial_number : device.SerialNumber;
            device.ModelName = string.IsNullOrEmpty(device.ModelName) ? model : device.ModelName;
            device.ModelSeriesName = string.IsNullOrEmpty(device.ModelSeriesName) ? info?.Make_and_model_family : device.ModelSeriesName;
            // Falls back from the owner's chosen name to the trimmed model name.
            device.DisplayName = string.IsNullOrEmpty(device.DisplayName) ? (remotePrinter.Ownership?.Name ?? model) : device.DisplayName;
            var images = info?.Images?.Image?.ToList();
            if (images != null && images.Count > 0)
            {
                device.DeviceImageSmall = string.IsNullOrEmpty(device.DeviceImageSmall) && images.Count > 1 ? images[1] : device.DeviceImageSmall;
                device.DeviceImageLarge = string.IsNullOrEmpty(device.DeviceImageLarge) ? images[images.Count - 1] : device.DeviceImageLarge;
            }
            device.IsClaimedPrinter = true;
        }

        /// <summary>
        /// Returns true only when some device changed and the devices were saved. It returns false
        /// when a service is missing or when the account is unchanged and forceRefresh is false.
        /// </summary>
        public async Task<bool> UpdateOnTokenChange(bool forceRefresh)
        {
            WatchLogonService();
            ILogonService logonService = LogonServiceActive.Instance;
            if (logonService == null || ConnectedService == null)
            {
                return false;
            }
            string tenancyId = logonService.CurrentTenancy?.OrgId;
            // No access code means signed out. The key is then null, no list is read, and every
            // device becomes unclaimed. Example: user "u1" in tenancy "org" gives "u1|org".
            string account = logonService.AccessCode == null ? null : logonService.UserId + "|" + tenancyId;
            if (!forceRefresh && account == _lastAccountRead)
            {
                return false;
            }
            _lastAccountRead = account;
            List<ConnectedRemotePrinter> printers = account == null ? null
                : await ConnectedService.GetAuthorizedClaimedPrinters(logonService).ConfigureAwait(false);
            bool changed = false;
            // Devices can appear in several lists, so reference de-duplication checks each object
            // only once.
            var kept = AllUserDevices.Concat(AppUserDevices).Concat(OtherUserDevices).Concat(new[] { SelectedItem })
                .Where(d => d != null).Distinct(ReferenceComparer.Instance).ToList();
            foreach (var device in kept)
            {
                bool claimed = printers?.Any(p => IsSamePrinter(p, device)) == true;
                if (device.IsClaimedPrinter != claimed)
                {
                    device.IsClaimedPrinter = claimed;
                    changed = true;
                }
                // The tenancy is written only for claimed devices and only when a tenancy id is
                // known; writing it also clears the removed flag.
                if (claimed && !string.IsNullOrEmpty(tenancyId) && device.TenancyId != tenancyId)
                {
                    device.TenancyId = tenancyId;
                    device.IsRemovedFromTenancy = false;
                    changed = true;
                }
            }
            Logger?.LogInfo(LogLevel.Debug, $"cloud printers {printers?.Count ?? 0}, devices changed {changed}");
            if (changed)
            {
                await SaveApplicationDevicesAsync().ConfigureAwait(false);
            }
            return changed;
        }

        public void EnableLoginChangedHandling()
        {
            WatchLogonService();
            _loginChangedHandlingEnabled = true;
        }

        public void DisableLoginChangedHandling()
        {
            WatchLogonService();
            _loginChangedHandlingEnabled = false;
        }

        private async Task<ConnectedRemotePrinter> FindRemotePrinter(DeviceDataContract device)
        {
            WatchLogonService();
            ILogonService logonService = LogonServiceActive.Instance;
            if (device == null || logonService == null || ConnectedService == null)
            {
                return null;
            }
            ConnectedRemotePrinter found = null;
            // The result arrives through the callback. found stays null when no printer matches by
            // uuid or serial number.
            await ConnectedService.SelectClaimedPrinterByUuid(logonService, device.Uuid, device.SerialNumber, p => found = p).ConfigureAwait(false);
            return found;
        }

        /// <summary>
        /// Follows the login changes of the logon service that the program registered last.
        /// </summary>
        private void WatchLogonService()
        {
            ILogonService logonService = LogonServiceActive.Instance;
            // A null service leaves any earlier subscription in place, and the same instance is
            // never subscribed twice.
            if (logonService == null || ReferenceEquals(logonService, _watchedLogonService))
            {
                return;
            }
            if (_watchedLogonService != null)
            {
                _watchedLogonService.LoginChangedMessage -= OnLoginChanged;
            }
            _watchedLogonService = logonService;
            logonService.LoginChangedMessage += OnLoginChanged;
        }

        /// <summary>
        /// Runs as async void because it is an event handler, so errors are caught and logged here
        /// rather than left to escape.
        /// </summary>
        private async void OnLoginChanged(object sender, LoginChangedEventArgs e)
        {
            if (!_loginChangedHandlingEnabled)
            {
                return;
            }
            try
            {
                await UpdateOnTokenChange(false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger?.LogException("login changed " + e?.Type, ex);
            }
        }

        /// <summary>
        /// Matches on uuid or serial number, ignoring case. Example: serial "CN1" matches "cn1"
        /// even when the uuids differ. An empty cloud value never matches.
        /// </summary>
        private static bool IsSamePrinter(ConnectedRemotePrinter printer, DeviceDataContract device)
        {
            var info = printer?.Printer_info;
            return (!string.IsNullOrEmpty(info?.Printer_uuid) && string.Equals(info.Printer_uuid, device.Uuid, StringComparison.OrdinalIgnoreCase))
                || (!string.IsNullOrEmpty(info?.Serial_number) && string.Equals(info.Serial_number, device.SerialNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Compares by identity only, so two records with equal content stay separate.
        /// RuntimeHelpers.GetHashCode ignores any overridden GetHashCode.
        /// </summary>
        private class ReferenceComparer : IEqualityComparer<DeviceDataContract>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(DeviceDataContract x, DeviceDataContract y) => ReferenceEquals(x, y);

            public int GetHashCode(DeviceDataContract obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
