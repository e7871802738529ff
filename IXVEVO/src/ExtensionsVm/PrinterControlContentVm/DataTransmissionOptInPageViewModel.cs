/*
 * View model for the data transmission opt-in page that forwards reading and saving of the PII
 * opt-in value to its own ContentCommonHelper, built over the given app settings and settings
 * file. Each call returns the helper's result unchanged and logs an error when that result is
 * false.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;

namespace IXVEVO.ExtensionsVm.PrinterControlContentVm
{
    public class DataTransmissionOptInPageViewModel : BindableBase
    {
        private readonly ContentCommonHelper _contentCommonHelper;
        private readonly ILogHelper _logHelper;


        public DataTransmissionOptInPageViewModel(IAppSettings appSettings, string versionString, string settingsFileName, ILogHelper logHelper) 
            : base(PageId.DataTransmissionOptIn, PageId.None)
        {
            // Both checks throw ArgumentNullException, the second also for an empty file name, so
            // a constructed instance always has settings and a file name.
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }
            if (String.IsNullOrEmpty(settingsFileName))
            {
                throw new ArgumentNullException("SettingsFile");
            }

            // The logger is optional; each use below goes through ?. so a null logger just skips
            // logging.
            _logHelper = logHelper;
            _contentCommonHelper = new ContentCommonHelper(appSettings, versionString, logHelper);
            // Set right after construction, before either method below can use the helper.
            _contentCommonHelper.AppSettingsXml = settingsFileName;
        }


        public async Task<bool> IsPiiDataTransmissionOptedIn()
        {
            bool retVal = await _contentCommonHelper.IsPiiDataTransmissionOptedIn();

            if (!retVal)
            {
                _logHelper?.LogError("DataTransmissionOptInPageViewModel IsPiiDataTransmissionOptedIn - Failed to get opt-in value");
            }

            return retVal;
        }


        public async Task<bool> SavePiiDataTransmissionOptinSetting(bool optInValue)
        {
            bool retVal = await _contentCommonHelper.SavePiiDataTransmissionOptinSetting(optInValue);

            if (!retVal)
            {
                _logHelper?.LogError("DataTransmissionOptInPageViewModel SavePiiDataTransmissionOptinSetting - Failed to save opt-in value");
            }

            return retVal;
        }

    }
}
