/*
 * Keeps the last chosen print job type, print settings and printer capabilities in memory, and
 * stores each one as a string under a fixed key in one app-settings file. SaveLastSettings turns
 * the property that matches the key into text (the enum name, or XML from XmlSerializer) and
 * passes it to IAppSettings with the version string. LoadLastSettings reads the same key and
 * decodes the text back into that property. The photo and PDF keys share the one LastPrintSettings
 * property, so loading either replaces whatever the other left there. A property must be set
 * before its key is saved, and it holds a loaded value only after its key is loaded.
 */
namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
    using IXVEVO.Jarvis.DeviceSvcs.Definitions;
    using Jarvis.Logger;
    using IXVEVO.Jarvis.Storage;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    public class LastSelectedSettings : ILastSelectedSettings
    {
        private readonly ILogHelper _logger;
        private readonly IAppSettings _appSettings;
        private readonly string _versionString;
        /// <summary>
        /// Name of the storage file that both SaveLastSettings and LoadLastSettings pass to
        /// IAppSettings, so saved entries can be read back.
        /// </summary>
        private string HP_PRINT_SAVED_SETTING_STORAGE_FILE = "HPPrintSavedSettings.xml";
        
        /// <summary>
        /// Throws ArgumentNullException when appSettings or logger is null. versionString is stored
        /// as given, even when null, and is sent only when saving.
        /// </summary>
        public LastSelectedSettings(IAppSettings appSettings, string versionString, ILogHelper logger)
        {
            _appSettings = appSettings;
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            _versionString = versionString;
            _logger = logger;
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
        }

        public IPrintSettings LastPrintSettings { get; set; }

        public PrinterCapabilites LastPrinterCapabilites { get; set; }

        public PrintingJobType LastPrintJobType { get; set; }


        /// <summary>
        /// Any exception is logged and swallowed, and null is returned. SaveLastSettings then
        /// passes that null to SaveAppSetting as the value.
        /// </summary>
        private string SerializePrinterCapabilities(PrinterCapabilites pc)
        {
            using (var sw = new StringWriter())
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(PrinterCapabilites));
                    xmlSerializer.Serialize(sw, pc);
                    return sw.ToString();
                }
                catch (System.Exception ex)
                {
                    _logger.LogException("exception caught", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Bad or mismatched XML gives null instead of an exception. LoadLastSettings stores that
        /// null in LastPrinterCapabilites.
        /// </summary>
        private PrinterCapabilites DeserializePrinterCapabilities(string xml)
        {
            try
            {
                _logger.LogEnter(() => "PrintSettings LastSelectedSettings DeserializePrinterCapabilities " + xml);
                using (TextReader reader = new StringReader(xml))
                {
                    var result = (PrinterCapabilites)new XmlSerializer(typeof(PrinterCapabilites)).Deserialize(reader);
                    _logger.LogExit("PrintSettings LastSelectedSettings DeserializePrinterCapabilities ");
                    return result;
                }

            }
            catch(Exception ex)
            {
                _logger.LogException("DeserializePrinterCapabilities exception ", ex);
            }

            return null;
        }


        /// <summary>
        /// Unlike the other helpers, this one logs and rethrows InvalidOperationException, the
        /// exception XmlSerializer raises when it cannot write a type. The save call then fails
        /// instead of storing a null value.
        /// </summary>
        private string SerializePrinterSettings(PrintSettings ps)
        {
            try
            {
                using (var sww = new StringWriter())
                {
                    var xmlSerializer = new XmlSerializer(typeof(PrintSettings));
                    xmlSerializer.Serialize(sww, ps);
                    return sww.ToString();
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogException("SerializePrinterSettings exception ", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the XML does not deserialize, and logs the exception together with the
        /// input XML.
        /// </summary>
        private PrintSettings DeserializePrintSettings(string xml)
        {
            try
            {
                _logger.LogEnter(() => "PrintSettings LastSelectedSettings DeserializePrintSettings " + xml);
                using (TextReader reader = new StringReader(xml))
                {
                    var result = (PrintSettings)new XmlSerializer(typeof(PrintSettings)).Deserialize(reader);
                    _logger.LogExit("PrintSettings LastSelectedSettings DeserializePrintSettings ");
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger.LogException("DeserializePrintSettings exception ", ex);
            }

            return null;
        }

 
        /// <summary>
        /// The key is matched by exact, case-sensitive string equality. Each branch writes one
        /// entry in the shared file.
        /// </summary>
        public async Task SaveLastSettings(string key)
        {
            _logger.LogEnter(() => "SaveLastSettings key:" + key);
            if (_appSettings != null)
            {
                bool result = false;
                if (key == "PrintingJobType")
                {
                    result = await _appSettings.SaveAppSetting(HP_PRINT_SAVED_SETTING_STORAGE_FILE, _versionString, key, LastPrintJobType.ToString());
                    _logger.LogInfo(LogLevel.Debug, () => "SaveLastSettings key: LastPrintJobType value:" + LastPrintJobType.ToString());
                }
                else if (key == "PrintSettingsPhoto")
                {
                    // The cast throws InvalidCastException when LastPrintSettings holds an
                    // IPrintSettings implementation other than PrintSettings.
                    string ppxml = SerializePrinterSettings((PrintSettings)LastPrintSettings);
                    result = await _appSettings.SaveAppSetting(HP_PRINT_SAVED_SETTING_STORAGE_FILE, _versionString, key, ppxml);
                    _logger.LogInfo(LogLevel.Debug, () => "SaveLastSettings key: PrintSettingsPhotoKey value:" + ppxml);
                }
                else if (key == "PrintSettingsPdf")
                {
                    string pdfxml = SerializePrinterSettings((PrintSettings)LastPrintSettings);
                    result = await _appSettings.SaveAppSetting(HP_PRINT_SAVED_SETTING_STORAGE_FILE, _versionString, key, pdfxml);
                    _logger.LogInfo(LogLevel.Debug, () => "SaveLastSettings key: PrintSettingsPdfKey value:" + pdfxml);
                }
                else if (key == "PrinterCapabilities")
                {
                    // Unlike the other branches, this one writes no debug log of the stored value.
                    result = await _appSettings.SaveAppSetting(HP_PRINT_SAVED_SETTING_STORAGE_FILE, _versionString, key, SerializePrinterCapabilities(LastPrinterCapabilites));
                }

                // An unknown key leaves result false, so it is logged here as a failed save even
                // though nothing was attempted.
                if (result == false)
                {
                    _logger.LogError(() => "SaveLastSettings - Failed to save " + key + " setting.");
                }
            }

            _logger.LogExit("SaveLastSettings");
        }

        /// <summary>
        /// Fetches by key only, without the version string, and sets only the property that the key
        /// selects.
        /// </summary>
        public async Task LoadLastSettings(string key)
        {
            _logger.LogEnter(() => "LoadLastSettings key:" + key);

            if (_appSettings != null)
            {
                Setting setting = await _appSettings.GetAppSetting(HP_PRINT_SAVED_SETTING_STORAGE_FILE, key);

                switch (key)
                {
                    case "PrintingJobType":                        
                        // Only a stored value equal to the Document name gives Document. For
                        // example, a stored "Photo", a missing entry (setting null, so null ==
                        // "Document" is false), or any other text all give Photo.
                        LastPrintJobType = (setting?.SettingValue == PrintingJobType.Document.ToString()) ? PrintingJobType.Document : PrintingJobType.Photo;
                        _logger.LogInfo(LogLevel.Debug, () => "LoadLastSettings key:PrintJobTypeKey  value:" + LastPrintJobType.ToString());
                        break;
                    case "PrintSettingsPhoto":            
                        // A missing entry clears LastPrintSettings to null instead of keeping its
                        // earlier value.
                        LastPrintSettings = setting == null ? null : DeserializePrintSettings(setting.SettingValue);                                       
                        _logger.LogInfo(LogLevel.Debug, () => "LoadLastSettings key:PrintSettingsPhotoKey  value:" + ((LastPrintSettings != null) ? LastPrintSettings.ToString() : "null"));
                        break;
                    case "PrintSettingsPdf":
                        LastPrintSettings = setting == null ? null : DeserializePrintSettings(setting.SettingValue);
                        _logger.LogInfo(LogLevel.Debug, () => "LoadLastSettings key:PrintSettingsPdfKey  value:" + ((LastPrintSettings != null) ? LastPrintSettings.ToString() : "null"));
                        break;
                    case "PrinterCapabilities":
                        LastPrinterCapabilites = setting == null ? null : DeserializePrinterCapabilities(setting.SettingValue);
                        break;

                    // An unrecognized key still reads from storage but changes no property.
                    default:
                        break;
                }
            }

            _logger.LogExit("LoadLastSettings");
        }
    }
}
