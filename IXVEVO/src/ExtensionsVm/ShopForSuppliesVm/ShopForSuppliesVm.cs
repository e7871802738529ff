/*
 * Builds the web address of a supplies store page for a device, and exposes a busy flag while it
 * does so; a second namespace holds a simple string key/value pair type. The constructor captures
 * the device manager, a resource instance that supplies language and locale codes, the logger, and
 * the app version (read once). GetShopForSuppliesUri appends the origin and version to a fixed
 * base query, asks the device for its model name, adds product and locale parameters, and falls
 * back to a shorter address if parsing fails. WaitingForData is raised at the start of that call
 * and lowered before it returns.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery;

namespace IXVEVO.ExtensionsVm.ShopForSuppliesVm
{
    public class ShopForSuppliesVm: BindableBase, IShopForSuppliesVm
    {
        private readonly IDeviceManager _deviceManager;
        private readonly IResourceInstance _resourceInstance;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Read once in the constructor; it stays null when no system info is given, and then adds
        /// nothing to the query string.
        /// </summary>
        private string _appVersion;
        private bool _waitingForData;
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value, "WaitingForData"); }
        }

        public ShopForSuppliesVm(IDeviceManager deviceManager, ISystemInfo systemInfo, ILogHelper logger)
            : base(PageId.ShopForSupplies, PageId.None)
        {
            // Only deviceManager is checked here; systemInfo may be null, which leaves the version
            // empty.
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            _deviceManager = deviceManager;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SMART_APP_ACTIONS);
            _logger = logger;
            _appVersion = systemInfo?.GetAppVersion(true);
        }

        public async Task<Uri> GetShopForSuppliesUri(DeviceDataContract device,String origin)
        {
            Uri resultUri;
            WaitingForData = true;
            var resultUriString = "https://supplies.example/SureSupply/?AppName=gpc_";
            // Origin and version are joined with no separator, so origin "X" and version "1.2"
            // give AppName=gpc_X1.2.
            resultUriString += origin;
            resultUriString += _appVersion;
            string languageCode = _resourceInstance.GetString("SuppliesUriLangCode");
            string localeCode = _resourceInstance.GetString("SuppliesUriLocCode");

            var langLocString = string.Empty;
            string modelName = string.Empty;
            string modelSeriesName = string.Empty;

            if (device != null)
            {
                modelName = device.ModelName;
                modelSeriesName = device.ModelSeriesName;
                try
                {
                    bool passwordSet = false;
                    string modName = String.Empty;
                    // The callback records the model name reported by the device; modelName takes
                    // that value only when the awaited call returns true, otherwise the name from
                    // the device record is kept.
                    if (await _deviceManager.DeviceOperationService.GetProductInfo(device, value =>
                    {
                        passwordSet = (value.IsPasswordSet == PasswordStatusEnum.Set);
                        modName = value.ModelName;
                    }, false))
                    {
                        modelName = modName;
                    }
                }
                catch (Exception e)
                {
                    // A failure while querying the device is logged and swallowed, so the address
                    // is still built from the device record's names.
                    _logger.LogException(() => "ShopForSuppliesViewModel.GetShopForSuppliesUri throws exception while getting LEDM info ", e);
                }
            }

            if (!String.IsNullOrEmpty(modelName))
            {
                resultUriString += "&Product_Name=";
                // A comma in the model name switches to the series name; for example, a name "A,
                // B" sends the escaped series name, and a null series name yields an empty
                // Product_Name value.
                if (modelName.Contains(","))
                {
                    resultUriString += Uri.EscapeUriString(modelSeriesName ?? string.Empty);
                }
                else
                {
                    resultUriString += Uri.EscapeUriString(modelName);
                }
            }
            // Locale and language are added only when both resource strings exist.
            if (languageCode != null && localeCode != null)
            {
                langLocString = string.Format("&loc={0}&lang={1}", localeCode, languageCode);
                resultUriString += langLocString;
            }

            try
            {
                resultUri = new Uri(resultUriString.ToString());
            }
            catch (FormatException e)
            {
                // UriFormatException derives from FormatException, so a malformed address lands
                // here; the fallback keeps only the base query and the loc/lang pair, dropping the
                // origin, version and product.
                _logger.LogException(() => "ShopForSuppliesViewModel.GetShopForSuppliesUri throws FormatException ", e);
                resultUri = (string.IsNullOrEmpty(langLocString) ? new Uri("https://supplies.example/SureSupply/?AppName=gpc_") : new Uri("https://supplies.example/SureSupply/?AppName=gpc_" + langLocString));
            }
            _logger.LogInfo(LogLevel.min, () => "ShopForSuppliesViewModel.GetShopForSuppliesUri returns " + resultUri?.ToString());
            WaitingForData = false;

            return resultUri;
        }
    }
}

namespace IXVEVO.ExtensionsVm.RegionResetVm
{
    /// <summary>
    /// Holds a string key and value, built either from two strings or from a KeyValuePair.
    /// </summary>
    public class DevParmsPair
    {
        public string DppKey { get; set; }
        public string DppValue { get; set; }

        public DevParmsPair(string key, string value)
        {
            DppKey = key;
            DppValue = value;
        }

        public DevParmsPair(KeyValuePair<string, string> data)
        {
            DppKey = data.Key;
            DppValue = data.Value;
        }

    }
}
