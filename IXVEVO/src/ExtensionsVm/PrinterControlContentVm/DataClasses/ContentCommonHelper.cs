/*
 * Reads and writes named app settings (opt-in flags, consent dates and versions, onboarding state,
 * review prompts, counters) through an IAppSettings store, and reports opt-in state to the app
 * tracker. Most methods take _optIntSemaphore around their storage calls, catch and log any
 * exception, release the lock in finally, and return a default (false, null, -1 or empty) when
 * something fails. SaveAllOptinSettings holds a second semaphore while it calls the single-setting
 * savers, and each of those takes the first semaphore itself. The tracking helpers read settings
 * through the same first semaphore, so methods call them only after releasing it. Booleans are
 * stored as bool.TrueString or bool.FalseString and read back by exact comparison with
 * bool.TrueString.
 */
namespace IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses
{
  using IXVEVO.AppTracking.Abstractions;
  using IXVEVO.Jarvis.Auth;
  using IXVEVO.Jarvis.Logger;
  using IXVEVO.Jarvis.Storage;
  using IXVEVO.Jarvis.SysUtils;
  using IXVEVO.OwsCommunication;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Provides a class for various common functionality
  /// </summary>
  public class ContentCommonHelper
  {
    /// <summary>
    /// Backing store for every read and write. The constructor rejects null and the field is
    /// readonly, so the later null checks on it always pass.
    /// </summary>
    private readonly IAppSettings _appSettings; // app generic settings
    /// <summary>
    /// Optional. Every use goes through ?., so a null logger turns logging off without changing any
    /// result.
    /// </summary>
    private ILogHelper _logHelper; // logger
    /// <summary>
    /// Passed as the version argument on single-setting saves. The list saves in SaveConsents and
    /// SaveConsentUrls use the caller's version argument instead.
    /// </summary>
    private readonly string _versionString;
    /// <summary>
    /// Lock with an initial count of 1 that serializes this instance's storage calls. SemaphoreSlim
    /// is not reentrant, so code holding it must not call another method here that also waits on
    /// it. For this reason the tracking helpers run only after it is released.
    /// </summary>
    private readonly SemaphoreSlim _optIntSemaphore = new SemaphoreSlim(1);
    /// <summary>
    /// Separate lock for SaveAllOptinSettings, which calls the single-setting savers while holding
    /// it. Those savers wait on _optIntSemaphore, so sharing one lock would deadlock on the first
    /// nested call.
    /// </summary>
    private readonly SemaphoreSlim _saveAllSemahore = new SemaphoreSlim(1);
    /// <summary>
    /// Starts as an empty string so that the first app-usage save always goes through. It is set
    /// only after a successful write, and cleared when another path writes the app-usage setting,
    /// so a failed or overwritten save is tried again on the next call even with the same value.
    /// Only the app-usage opt-in save checks it.
    /// </summary>
    private string _lastSavedAppDataOptinSetting = "";

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentCommonHelper" /> class.
    /// </summary>
    public ContentCommonHelper(IAppSettings appSettings, string versionString, ILogHelper logHelper = null)
    {
      // Failing here is what lets many methods call _appSettings without a null check.
      if (appSettings == null) throw new ArgumentNullException("appSettings");
      _appSettings = appSettings;
      _versionString = versionString;
      _logHelper = logHelper;
    }

    /// <summary>
    /// Settings file name handed to the store as the first argument of its calls. It is null until
    /// a caller assigns it.
    /// </summary>
    public string AppSettingsXml { get; set; }

    /// <summary>
    /// Writes AppUsageDataOptin only when the value differs from the last one this instance saved
    /// successfully. Example: two calls with true in a row write once, and the second returns false
    /// without touching storage. A false result can therefore mean either "unchanged" or "failed".
    /// </summary>
    public async Task<bool> SaveAppUsageDataOptinSetting(bool optInSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      // Stored as bool.TrueString or bool.FalseString so that readers can compare it exactly
      // against bool.TrueString.
      var newSetting = (optInSettingToSave == true) ? bool.TrueString : bool.FalseString;

      if (newSetting != _lastSavedAppDataOptinSetting)
      {
        try
        {
          await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually 

          if (_appSettings != null)
          {
            // The write is tagged with _versionString. A thrown exception is logged below and
            // leaves result false.
            result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "AppUsageDataOptin", newSetting);

            if (result == true)
            {
              // The cache is updated only on success, so it never holds a value that was not
              // written.
              _lastSavedAppDataOptinSetting = newSetting;
            }
            else
            {
              _logHelper?.LogError("Failed to save AppUsageDataOptin setting.");
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }

      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// Unlike the app-usage save, this one writes on every call and does not compare against an
    /// earlier value. A failed write is logged and returned as false, and an exception also gives
    /// false.
    /// </summary>
    public async Task<bool> SaveVirtualAlertsPromoOptinSetting(bool optInSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      var newSetting = (optInSettingToSave == true) ? bool.TrueString : bool.FalseString;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually
        try
        {
          if (_appSettings != null)
          {
            result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "VirtualAlertsPromoOptin", newSetting);

            if (result == false)
            {
              _logHelper?.LogError("Failed to save VirtualAlertsPromoOptin setting.");
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }
      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// Writes PrinterBasedUsageTrackingOptin. SaveAllOptinSettings calls this but does not include
    /// its result in the value it returns.
    /// </summary>
    public async Task<bool> SavePrinterBasedUsageTrackingSetting(bool optInSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      var newSetting = (optInSettingToSave == true) ? bool.TrueString : bool.FalseString;

      if (_appSettings != null)
      {
        try
        {
          await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually

          if (_appSettings != null)
          {
            result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "PrinterBasedUsageTrackingOptin", newSetting);

            if (result == false)
            {
              _logHelper?.LogError("Failed to save PrinterTrackingOptin setting.");
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }

      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// Writes WebServicesOptin under the lock and returns the store's result, or false if the call
    /// throws.
    /// </summary>
    public async Task<bool> SaveWebServicesOptinSetting(bool optInSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      var newSetting = (optInSettingToSave == true) ? bool.TrueString : bool.FalseString;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually
        try
        {
          if (_appSettings != null)
          {
            result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "WebServicesOptin", newSetting);

            if (result == false)
            {
              _logHelper?.LogError("Failed to save WebServicesOptin setting.");
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }

      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// Same pattern for PrinterRegistrationOptin. SaveAllOptinSettings counts this result in its
    /// combined return.
    /// </summary>
    public async Task<bool> SavePrinterRegistrationOptinSetting(bool optInSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      var newSetting = (optInSettingToSave == true) ? bool.TrueString : bool.FalseString;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually

        try
        {
          if (_appSettings != null)
          {
            result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "PrinterRegistrationOptin", newSetting);

            if (result == false)
            {
              _logHelper?.LogError("Failed to save PrinterRegistrationOptin setting.");
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }

      _logHelper?.LogExit();
      return result;
    }


    /// <summary>
    /// Stores PrintLimitationAcknowledged, which GetPrintDocSupportedFilesAckSetting reads back.
    /// </summary>
    public async Task<bool> SavePrintDocSupportedFilesAckSetting(bool valueSettingToSave)
    {
      _logHelper?.LogEnter();
      var result = false;
      var newSetting = (valueSettingToSave == true) ? bool.TrueString : bool.FalseString;

      await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually
      try
      {
        if (_appSettings != null)
        {
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "PrintLimitationAcknowledged", newSetting);

          if (result == false)
          {
            _logHelper?.LogError("Failed to save print doc limitation setting.");
          }
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// True only when the PrintLimitationAcknowledged entry exists and equals bool.TrueString
    /// exactly. A missing entry, any other text, or an exception during the read all give false.
    /// </summary>
    public async Task<bool> GetPrintDocSupportedFilesAckSetting()
    {
      _logHelper?.LogEnter(nameof(GetPrintDocSupportedFilesAckSetting));
      Setting printDocSupportedFilesAckSetting = null;

      await _optIntSemaphore.WaitAsync(); // @note: MUST async release it eventually
      try
      {
        printDocSupportedFilesAckSetting = await _appSettings.GetAppSetting(AppSettingsXml, "PrintLimitationAcknowledged");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      var ret = (printDocSupportedFilesAckSetting != null && printDocSupportedFilesAckSetting.SettingValue == bool.TrueString);
      _logHelper?.LogExit(()=> $"returns {ret}");
      return ret;
    }

    /// <summary>
    /// A null argument means that setting is left alone. Non-null ones are saved one at a time in a
    /// fixed order: app usage, printer-based tracking, web services, printer registration, virtual
    /// alerts promo. The return is the AND of four results that each start true, so an omitted
    /// setting counts as success; the printer-based tracking result is not part of it.
    /// </summary>
    public async Task<bool> SaveAllOptinSettings(bool? webServicesOptIn = null, bool? printerRegistrationOptIn = null, 
                                                 bool? virtualAlertsPromoOptIn = null, bool? appUsageDataOptIn = null, 
                                                 bool? printerBasedUsageTrackingOptIn = null, 
                                                 bool? alpacaCallResult = null)
    {
      _logHelper?.LogEnter();
      // These start true so an omitted setting does not pull the combined result down.
      var webServicesResult = true;
      var printerRegResult = true;
      var virtualAlertsPromoResult = true;
      var appUsageDataResult = true;

      if (_appSettings != null)
      {
        // Held across the whole sequence of saves, so two concurrent bulk saves on this instance
        // cannot interleave their writes.
        await _saveAllSemahore.WaitAsync(); // @note: MUST async release it eventually
        try
        {
          if (appUsageDataOptIn != null)
          {
            _logHelper?.LogInfo(LogCategory.Settings, ()=>$"appUsageDataOptIn.HasValue = {appUsageDataOptIn.Value}");
            // This can be false even when storage already holds the requested value, because
            // SaveAppUsageDataOptinSetting skips a value equal to its last successful save and
            // returns false.
            appUsageDataResult = await SaveAppUsageDataOptinSetting(appUsageDataOptIn.Value);
            // When alpacaCallResult is explicitly false, the requested app-usage value is also
            // stored as AlpacaPeptoBackupSetting. That save's result does not affect the return.
            if (alpacaCallResult != null && alpacaCallResult == false)
            {
              await SaveTemporaryAlpacaValue(appUsageDataOptIn.Value);
            }
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Settings, "appUsageDataOptIn no change");
          }

          if (printerBasedUsageTrackingOptIn != null)
          {
            _logHelper?.LogInfo(LogCategory.Settings, ()=> $"printerBasedUsageTrackingOptIn.HasValue = {printerBasedUsageTrackingOptIn.Value}");
            // The return value is discarded here, unlike the other four saves.
            await SavePrinterBasedUsageTrackingSetting(printerBasedUsageTrackingOptIn.Value);
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Settings, "printerBasedUsageTrackingOptIn no change");
          }

          if (webServicesOptIn != null)
          {
            _logHelper?.LogInfo(LogCategory.Settings, ()=> $"webServicesOptIn.HasValue = {webServicesOptIn.Value}");
            webServicesResult = await SaveWebServicesOptinSetting(webServicesOptIn.Value);
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Settings, "webServicesOptIn no change");
          }

          if (printerRegistrationOptIn != null)
          {
            _logHelper?.LogInfo(LogCategory.Settings, ()=> $"printerRegistrationOptIn.HasValue = {printerRegistrationOptIn.Value}");
            printerRegResult = await SavePrinterRegistrationOptinSetting(printerRegistrationOptIn.Value);
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Settings, "printerRegistrationOptIn no change");
          }

          if (virtualAlertsPromoOptIn != null)
          {
            _logHelper?.LogInfo(LogCategory.Settings, ()=> $"virtualAlertsPromoOptIn.HasValue = {virtualAlertsPromoOptIn.Value}");
            virtualAlertsPromoResult = await SaveVirtualAlertsPromoOptinSetting(virtualAlertsPromoOptIn.Value);
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Settings, "virtualAlertsPromoOptIn no change");
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          // Released before tracking, so another bulk save can start while the reports are sent.
          // Tracking takes only _optIntSemaphore.
          _saveAllSemahore.Release();
        }

        // Tracking runs in its own try, so a tracking failure cannot change the save results
        // computed above.
        try
        {
          // Skipped when alpacaCallResult is false, which is the same case that stored the backup
          // value. A change to printer-based tracking alone triggers no tracking, because it is
          // not in the condition below.
          if (alpacaCallResult == null || alpacaCallResult == true)
          {
            if (appUsageDataOptIn != null || webServicesOptIn != null || printerRegistrationOptIn != null || virtualAlertsPromoOptIn != null)
            {
              // An app-usage change goes through TrackAppUsageDataOptin, which also updates the
              // tracker's opt-in state. Any other change only sends the opt-in report.
              if (appUsageDataOptIn != null)
              {
                await TrackAppUsageDataOptin(appUsageDataOptIn.Value);
              }
              else
              {
                await TrackOptinChange();
              }
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while sending optin usage.", ex);
        }
      }

      _logHelper?.LogExit();
      return webServicesResult && printerRegResult && virtualAlertsPromoResult && appUsageDataResult;
    }

    /// <summary>
    /// value.ToString() gives "True" or "False", the same text as bool.TrueString and
    /// bool.FalseString. DeleteAlpacaBackupSetting removes this same key.
    /// </summary>
    public async Task<bool> SaveTemporaryAlpacaValue(bool value)
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "AlpacaPeptoBackupSetting", value.ToString());

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save TemporaryAlpacaValue setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Something went wrong when saving TemporaryAlpacaValue settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Stores midnight of the current local day as milliseconds since DateTime.MinValue, which is
    /// DateTime.Today.Ticks divided by TicksPerMillisecond (10,000). Example: a Today whose Ticks
    /// is 50,000,000 is saved as "5000". TrackOptinChange reports this raw text as
    /// optin_basicfunctionality_date.
    /// </summary>
    public async Task<bool> SaveBasicPrivacyConsentDate()
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "BasicPrivacyConsentSaveDate", (DateTime.Today.Ticks / TimeSpan.TicksPerMillisecond).ToString());

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save BasicPrivacyConsentSaveDate setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Something went wrong when saving PrivacyConsentSaveDate settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Stores AppUsageDataConsentSaveDate in the same millisecond format as
    /// SaveBasicPrivacyConsentDate. On an upgrade, the value comes from a fixed calendar date
    /// written into the code rather than from today, so every upgraded install stores the same
    /// number.
    /// </summary>
    public async Task<bool> SavePeptoConsentDate(bool isUpgrade)
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      string consentDateString;
      await _optIntSemaphore.WaitAsync();
      try
      {
        if (isUpgrade)
        {
          // The integer division loses nothing, because a midnight value is a whole number of days
          // and so a whole number of milliseconds.
          var longConsentDate = new DateTime(2020, 1, 29).Ticks / TimeSpan.TicksPerMillisecond;
          consentDateString = longConsentDate.ToString();
        }
        else
        {
          consentDateString = (DateTime.Today.Ticks / TimeSpan.TicksPerMillisecond).ToString();
        }
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "AppUsageDataConsentSaveDate", consentDateString);

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save AppUsageDataConsentSaveDate setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Something went wrong when saving AppUsageDataConsentSaveDate settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Save consent version coming from pepto 
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    public async Task<bool> SaveConsentVersion(string version)
    {
      // Stores the version text unchanged under AlpacaPeptoUserConsentVersion. GetConsentVersion
      // reads it back and DeleteConsentVersion removes it.
      _logHelper?.LogEnter();
      bool result = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        if (_appSettings != null)
        {          
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "AlpacaPeptoUserConsentVersion", version);

          if (result == false)
          {
            _logHelper?.LogError("Failed to save ConsentVersion setting.");
          }
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Failed to save ConsentVersion settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return result;
    }

    /// <summary>
    /// A flag indicating that PII data can be sent or not
    /// </summary>
    /// <param name="optInSetting"></param>
    /// <returns></returns>
    public async Task<bool> SavePiiDataTransmissionOptinSetting(bool optInSetting)
    {
      // Stores optInSetting.ToString(), which is "True" or "False", and then sends the opt-in
      // report whether or not the save succeeded. The report must follow the finally below,
      // because TrackOptinChange reads settings through GetAllOptinSettings, which waits on the
      // same lock.
      _logHelper?.LogEnter();
      var result = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        if (_appSettings != null)
        {
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "PIIDataTransmissionOptin", optInSetting.ToString());

          if (result == false)
          {
            _logHelper?.LogError("Failed to save PIIDataTransmissionOptin setting.");
          }
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Failed to save Pii settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      // A tracking failure is logged but does not change the returned save result.
      try
      {
        await TrackOptinChange();
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception in sendng optin tracking", ex);
      }
      _logHelper?.LogExit();
      return result;
    }



    /// <summary>
    /// Sets FirstAppLaunchComplete to bool.TrueString. GetFirstLaunchComplete reads it back.
    /// </summary>
    public async Task<bool> SetFirstLaunchComplete()
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "FirstAppLaunchComplete", bool.TrueString);

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save first launch complete setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Something went wrong when saving First Launch Settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Sets CustomerFeedbackComplete, which GetFeedbackQuestionsComplete reads back.
    /// </summary>
    public async Task<bool> SetFeedbackQuestionsComplete()
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "CustomerFeedbackComplete", bool.TrueString);

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save first launch complete setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Failed to save Customer Feedback settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// DateTime.Now.ToString() formats with the current culture. IsTimeToPromptStoreReviewAgain
    /// parses the text back with DateTime.Parse under whatever culture is current at that later
    /// time.
    /// </summary>
    public async Task<bool> SetStoreReviewIgnoreFlagDate()
    {
      _logHelper?.LogEnter();
      bool setIgnoreDateResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setIgnoreDateResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "StoreReviewIgnoreDate", DateTime.Now.ToString());

        if (setIgnoreDateResult == false)
        {
          _logHelper?.LogError("Failed to save ignore store review date setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Failed to save Customer Feedback settings", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit();
      return setIgnoreDateResult;
    }

    /// <summary>
    /// Reads, increments and writes ScanSaveCompleteValue within one hold of the lock, so two
    /// concurrent calls on this instance cannot both read the same old count. Returns the new
    /// count, or -1 if the write reports failure.
    /// </summary>
    public async Task<int> IncrementScanSaveCompletedValue()
    {
      _logHelper?.LogEnter();
      var value = -1;
      await _optIntSemaphore.WaitAsync();
      try
      {
        var previousSuccessfulScan = await _appSettings.GetAppSetting(AppSettingsXml, "ScanSaveCompleteValue");
        if (previousSuccessfulScan != null)
        {
          // Convert.ToInt32 throws on text that is not a number. The catch then leaves value at -1
          // and nothing is written.
          value = Convert.ToInt32(previousSuccessfulScan.SettingValue);
        }
        // A missing entry leaves value at -1, and Math.Max raises it to 0, so the first call
        // stores 1. Example: a stored "4" becomes 5, and a stored "-3" is treated as 0 and becomes
        // 1.
        value = Math.Max(0, value);
        value += 1;
        var setValueResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "ScanSaveCompleteValue", value.ToString());
        if (!setValueResult)
        {
          _logHelper?.LogError("Failed to increment successful scan save setting.");
          value = -1;
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return value;
    }

    /// <summary>
    /// Sets StoreReviewPromptCompleted, which GetStoreReviewPromptComplete reads back.
    /// </summary>
    public async Task<bool> SetStoreReviewPromptComplete()
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "StoreReviewPromptCompleted", bool.TrueString);

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save store review complete setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Sets PrintAnywhereAwarenessModalShown, which GetPrintAnywhereAwarenessModalComplete reads
    /// back.
    /// </summary>
    public async Task<bool> SetPrintAnywhereAwarenessModalComplete()
    {
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "PrintAnywhereAwarenessModalShown", bool.TrueString);

        if (saveResult == false)
        {
          _logHelper?.LogError("Failed to save store review complete setting.");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Sets a global flag to keep track of whether Smart Tasks is enabled/disabled for all printers
    /// This flag does not impact any existing printer that has no registered applets.
    /// This flag would get checked before allowing the user to register a new printer.
    /// </summary>
    /// <param name="setValue"></param>
    /// <returns></returns>
    public async Task<bool> SetSmartTaskEnableDisableForAllPrinters(bool setValue)
    {
      // Stored as bool.TrueString or bool.FalseString. GetSmartTaskEnableDisableForAllPrinters
      // treats a missing entry as false.
      _logHelper?.LogEnter();
      var saveResult = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "SmartTaskEnabledForAllPrinters", setValue ? bool.TrueString : bool.FalseString);

        if (saveResult == false)
        {
          _logHelper?.LogError(() => $"Failed to save Smart Task enable/disable setting to {setValue}");
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Saves the setting indicating that the signed in user is grandfathered in the legacy supplies experience per 
    /// LPLBP various usecases
    /// </summary>
    /// <returns></returns>
    public async Task WriteGrandfatheredInSetting(bool setValue)
    {
      // Writes GrandfatheredInLegacyUser as "True" or "False", releases the lock, and then sends
      // the opt-in report only when a tracker instance exists. The report must follow the release,
      // because TrackOptinChange waits on the same lock through GetAllOptinSettings. A failed save
      // is only logged, since the method returns nothing.
      _logHelper?.LogEnter();
      await _optIntSemaphore.WaitAsync();
      try
      {
        _logHelper?.LogInfo(LogLevel.Info, () => $"SaveAppSetting {"GrandfatheredInLegacyUser"} to {setValue}");
        if (!await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "GrandfatheredInLegacyUser", setValue.ToString()))
          _logHelper?.LogError(() => $"Failed to save app settings for GrandfatheredInLegacyUser ");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      if (TrackerSingleton.Instance != null)
      {
        // update optin usage 
        await TrackOptinChange();
      }
    }

    /// <summary>
    /// Save country-specific consents from callback url
    /// </summary>
    /// <param name="url">Callback url</param>
    /// <returns>True ONLY if required consent granted</returns>
    public async Task<bool> SavePrivacySettingsFromCallbackUrl(string version,
                                                               string url,
                                                               Action<bool> returnAnalytics = null, 
                                                               Action<bool> returnAdvertising = null, 
                                                               Action<bool> returnPersonalization = null)
    {
      // Parses the callback URL's query for consent switches, saves them only when the required
      // switch is on, and returns that required flag rather than whether the save succeeded. A
      // null url throws at IndexOf, before the try.
      _logHelper?.LogEnter(() => $"query: {url}");
      string query = string.Empty;
      int index = url.IndexOf("?");
      if (index >= 0)
      {
        // Substring keeps the leading '?', which the check below expects and then strips.
        query = url.Substring(index);
      }
      var saved = false;
      var required = false;
      var analytics = false;
      var advertising = false;
      var personalization = false;

      try
      {
        if (!string.IsNullOrWhiteSpace(query) && query.StartsWith("?"))
        {
          // Splits on '&', then splits each pair on '=', dropping empty pieces and keeping only
          // pairs with exactly two parts. Example: "?required=on&analytics=&x=a=b" keeps only
          // required=on, because "analytics=" leaves one part and "x=a=b" leaves three. A key
          // repeated in the query makes ToDictionary throw; the catch logs it, every flag stays
          // false and no callback runs.
          var keyValues = query.Substring(1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(kv => kv.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).Where(v => v.Length == 2).ToDictionary(v => v[0], v => v[1]);

          if (keyValues != null && keyValues.Count() > 0)
          {
            foreach (var kv in keyValues)
            {
              // Values are compared case-sensitively, so only the exact text "on" grants consent
              // and "On" or "true" count as off. The easyStartPro-prefixed keys are treated like
              // their plain forms, and any other key is ignored.
              if (kv.Key == "required" || kv.Key == "easyStartProRequired")
              {
                required = (kv.Value == "on") ? true : false;
              }
              else if (kv.Key == "analytics" || kv.Key == "easyStartProAnalytics")
              {
                analytics = (kv.Value == "on") ? true : false; ;
              }
              else if (kv.Key == "advertising")
              {
                advertising = (kv.Value == "on") ? true : false; ;
              }
              else if (kv.Key == "personalization")
              {
                personalization = (kv.Value == "on") ? true : false; ;
              }
            }
          }

          // if required is granted, save the settings on device and print
          if (required == true)
          {
            // retargeted is always passed as true on this path. The save result is only logged,
            // and the method still returns required.
            saved = await SaveConsents(version, analytics, advertising, personalization, true);
          }

          // return consent bits info to let modal knows which on/off bits returned
          if (returnAnalytics != null)
          {
            // These run whenever the query parsed, even when required is off and nothing was
            // saved.
            returnAnalytics(analytics);
          }

          if (returnAdvertising != null)
          {
            returnAdvertising(advertising);
          }

          if (returnPersonalization != null)
          {
            returnPersonalization(personalization);
          }
        }

        _logHelper?.LogExit(() => $"saved: {saved}, required: {required}, analytics: {analytics}, advertising: {advertising}, personalization: {personalization}");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Parsing query issue!", ex);
      }

       _logHelper?.LogExit(()=> $"saved: {saved}, required: {required}");
      return required;
    }

    /// <summary>
    /// Save country-specific consent settings
    /// </summary>
    /// <param name="version"></param>
    /// <param name="analytics"></param>
    /// <param name="advertising"></param>
    /// <param name="personalization"></param>
    /// <param name="retargeted"></param>
    /// <returns>True if save settings successfully</returns>
    public async Task<bool> SaveConsents(string version, bool? analytics, bool? advertising, bool? personalization, bool? retargeted)
    {
      // Reads the whole settings list, updates the entries it recognizes in place, appends any
      // that are missing, and writes the list back in one SaveAppSettingsList call tagged with the
      // caller's version. A null argument leaves its entry as stored. bool? ToString gives "True"
      // or "False", the same text the single-setting savers write.
      _logHelper?.LogEnter(()=> { return ("version:" + version + " pepto:" + analytics + " advertising:" + advertising + " personalization:" + personalization );});
      var saveOptinResult = false;

      // can be added from either existing settings or new created setting
      var peptoAdded = false;
      var advAdded = false;
      var persAdded = false;
      var retgAdded = false;
      var pbutAdded = false;
      var vaAdded = false;
      var prregAdded = false;
      var wsAdded = false;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync();
        try
        {
          // This method may store a different AppUsageDataOptin value. Clearing the cache makes
          // the next SaveAppUsageDataOptinSetting call write even if its value equals the last one
          // that method saved.
          if (analytics != null) _lastSavedAppDataOptinSetting = "";
          // If the store returns null here, the first Add below throws and the catch logs it, so
          // nothing is saved.
          List<Setting> appSettings = await _appSettings.GetAppSettingsList(AppSettingsXml);
          if (appSettings != null && appSettings.Count > 0)
          {
            foreach (var setting in appSettings)
            {
              if (setting.SettingName == "AppUsageDataOptin")
              {
                if (analytics != null)
                {
                  setting.SettingValue = analytics.ToString();
                  peptoAdded = true;
                }
              }
              else if (setting.SettingName == "AdvertisingOptin")
              {
                if (advertising != null)
                {
                  setting.SettingValue = advertising.ToString();
                  advAdded = true;
                }
              }
              else if (setting.SettingName == "PersonalizationOptin")
              {
                if (personalization != null)
                {
                  setting.SettingValue = personalization.ToString();
                  persAdded = true;
                }
              }
              else if (setting.SettingName == "RetargetedOptinFlow")
              {
                if (retargeted != null)
                {
                  setting.SettingValue = retargeted.ToString();
                  retgAdded = true;
                }
              }

              else if (setting.SettingName == "VirtualAlertsPromoOptin")
              {
                // For the four service opt-ins, an existing entry with any non-empty value is set
                // to bool.TrueString whatever it held before. An entry stored empty is left as is
                // and its flag stays false, so the creation step below still runs for that name.
                if (!string.IsNullOrEmpty(setting.SettingValue))
                {
                  setting.SettingValue = bool.TrueString;
                  vaAdded = true;
                }
              }
              else if (setting.SettingName == "PrinterBasedUsageTrackingOptin")
              {
                if (!string.IsNullOrEmpty(setting.SettingValue))
                {
                  setting.SettingValue = bool.TrueString;
                  pbutAdded = true;
                }
              }
              else if (setting.SettingName == "WebServicesOptin")
              {
                if (!string.IsNullOrEmpty(setting.SettingValue))
                {
                  setting.SettingValue = bool.TrueString;
                  wsAdded = true;
                }
              }
              else if (setting.SettingName == "PrinterRegistrationOptin")
              {
                if (!string.IsNullOrEmpty(setting.SettingValue))
                {
                  setting.SettingValue = bool.TrueString;
                  prregAdded = true;
                }
              }
            }
          }

          // create new one to add
          if (!peptoAdded && analytics != null)
          {
            // New entries carry the caller's version rather than _versionString.
            var newSetting = new Setting { SettingVersion = version, SettingName = "AppUsageDataOptin", SettingValue = analytics.ToString() };
            appSettings.Add(newSetting);
            peptoAdded = true;
          }

          // create new one to add
          if (!advAdded && advertising != null)
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "AdvertisingOptin", SettingValue = advertising.ToString() };
            appSettings.Add(newSetting);
            advAdded = true;
          }

          // create new one to add
          if (!persAdded && personalization != null)
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "PersonalizationOptin", SettingValue = personalization.ToString() };
            appSettings.Add(newSetting);
            persAdded = true;
          }

          // create new one to add
          if (!retgAdded && retargeted != null )
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "RetargetedOptinFlow", SettingValue = retargeted.ToString() };
            appSettings.Add(newSetting);
            retgAdded = true;
          }

          // create new one to add
          if (!vaAdded)
          {
            // VirtualAlertsPromoOptin is ensured whatever the arguments are. vaAdded is therefore
            // true by the save check, and the list is written whenever the code gets that far
            // without an exception.
            var newSetting = new Setting { SettingVersion = version, SettingName = "VirtualAlertsPromoOptin", SettingValue = bool.TrueString }; // any data value consents
            appSettings.Add(newSetting);
            vaAdded = true;
          }

          // create new one to add
          if (!pbutAdded && personalization != null)
          {
            // This entry and the next two are created only when personalization was given,
            // whatever its value.
            var newSetting = new Setting { SettingVersion = version, SettingName = "PrinterBasedUsageTrackingOptin", SettingValue = bool.TrueString };
            appSettings.Add(newSetting);
            pbutAdded = true;
          }

          // create new one to add
          if (!wsAdded && personalization != null)
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "WebServicesOptin", SettingValue = bool.TrueString };
            appSettings.Add(newSetting);
            wsAdded = true;
          }

          // create new one to add
          if (!prregAdded && personalization != null)
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "PrinterRegistrationOptin", SettingValue = bool.TrueString };
            appSettings.Add(newSetting);
            prregAdded = true;
          }

          if (peptoAdded || advAdded || persAdded || retgAdded || vaAdded || pbutAdded || wsAdded || prregAdded)
          {
            // Writes the full list, including the entries this method did not change.
            saveOptinResult = await _appSettings.SaveAppSettingsList(AppSettingsXml, version, appSettings);
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
        // Tracking runs after the lock is released, because TrackOptinChange reads settings
        // through that same lock. peptoAdded is set only when analytics was given, and tracking
        // happens whether or not the list write succeeded.
        try
        {
          if (peptoAdded)
          {
            if (analytics != null)
            {
              await TrackAppUsageDataOptin(analytics.Value);
            }
            else
            {
              await TrackOptinChange();
            }
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while sending optinusage data.", ex);
        }
      }

      _logHelper?.LogExit();
      return saveOptinResult;
    }

    /// <summary>
    /// Save Privacy statement and update privacy statement URLs
    /// </summary>
    /// <param name="version"></param>
    /// <param name="userConsent"></param>
    /// <param name="userConsentUpdate"></param>
    /// <param name="printerConsent"></param>
    /// <param name="printerConsentUpdate"></param>
    /// <returns></returns>
    public async Task<bool> SaveConsentUrls(string version, string userConsent, string userConsentUpdate, string printerConsent, string printerConsentUpdate)
    {
      // Same read-modify-write over the whole list as SaveConsents, but for the four consent URL
      // settings; a null or empty string leaves its entry as stored. Returns the list save result,
      // or false when every argument is null or empty, which is logged as nothing to save.
      _logHelper?.LogEnter(() => { return ("version:" + version + ", userConsent:[" + userConsent + "], userConsentUpdate:[" + userConsentUpdate + "], printerConsent:[" + printerConsent + "], printerConsentUpdate:[" + printerConsentUpdate + "]"); });
      var done = false;

      var ucAdded = false;
      var ucuAdded = false;
      var pcAdded = false;
      var pcuAdded = false;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync();
        try
        {
          List<Setting> appSettings = await _appSettings.GetAppSettingsList(AppSettingsXml);
          if (appSettings != null && appSettings.Count > 0)
          {
            foreach (var setting in appSettings)
            {
              if (setting.SettingName == "AppUsageConsentUrlSetting")
              {
                if (!string.IsNullOrEmpty(userConsent))
                {
                  setting.SettingValue = userConsent.ToString();
                  ucAdded = true;
                }
              }
              else if (setting.SettingName == "AppUsageConsentUpdateUrlSetting")
              {
                if (!string.IsNullOrEmpty(userConsentUpdate))
                {
                  setting.SettingValue = userConsentUpdate.ToString();
                  ucuAdded = true;
                }
              }
              else if (setting.SettingName == "PrinterUsageConsentUrlSetting")
              {
                if (!string.IsNullOrEmpty(printerConsent))
                {
                  setting.SettingValue = printerConsent.ToString();
                  pcAdded = true;
                }
              }
              else if (setting.SettingName == "PrinterUsageConsentUpdateUrlSetting")
              {
                if (!string.IsNullOrEmpty(printerConsentUpdate))
                {
                  setting.SettingValue = printerConsentUpdate.ToString();
                  pcuAdded = true;
                }
              }
            }
          }

          // create new one to add
          if (!ucAdded && !string.IsNullOrEmpty(userConsent))
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "AppUsageConsentUrlSetting", SettingValue = userConsent.ToString() };
            appSettings.Add(newSetting);
            ucAdded = true;
          }

          // create new one to add
          if (!ucuAdded && !string.IsNullOrEmpty(userConsentUpdate))
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "AppUsageConsentUpdateUrlSetting", SettingValue = userConsentUpdate.ToString() };
            appSettings.Add(newSetting);
            ucuAdded = true;
          }

          // create new one to add
          if (!pcAdded && !string.IsNullOrEmpty(printerConsent))
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "PrinterUsageConsentUrlSetting", SettingValue = printerConsent.ToString() };
            appSettings.Add(newSetting);
            pcAdded = true;
          }

          // create new one to add
          if (!pcuAdded && !string.IsNullOrEmpty(printerConsentUpdate))
          {
            var newSetting = new Setting { SettingVersion = version, SettingName = "PrinterUsageConsentUpdateUrlSetting", SettingValue = printerConsentUpdate.ToString() };
            appSettings.Add(newSetting);
            pcuAdded = true;
          }

          if (ucAdded || ucuAdded || pcAdded || pcuAdded)
          {
            var saved = await _appSettings.SaveAppSettingsList(AppSettingsXml, version, appSettings);
            done = saved;
          }
          else
          {
            _logHelper?.LogError("Nothing to save");
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("Something went wrong while saving the App settings.", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }

      _logHelper?.LogExit(()=>$"ret {done}");
      return done;
    }

    /// <summary>
    /// Give pepto consent string used for Publish Portal API - for example 'groups=1:0,2:0,3:0,4:0'
    /// </summary>
    /// <returns></returns>
    public async Task<string> GetConsentAsString()
    {
      // Reads the stored app-usage opt-in through IXVEVO.CoreVm.Utilities.ReadPeptoOptInSetting
      // while holding this instance's lock. It then picks one of two fixed consent strings: the
      // first for exactly bool.TrueString, the second for any other value. Returns null when no
      // setting comes back or the read throws.
      _logHelper?.LogEnter();
      string consent = null;

      await _optIntSemaphore.WaitAsync();
      try
      {
        var setting = await IXVEVO.CoreVm.Utilities.ReadPeptoOptInSetting(_appSettings, _logHelper);
        if (setting != null)
        {
          // valid values, optin or optout 
          if (setting.SettingValue == bool.TrueString)
          {
            // use optin opford to print pepto consent vars
            consent = "groups=1:1,2:1,4:0,3:0";
          }
          else // optout or not-set (OwsOnboardingTypeNeeded) case 
          {
            // use optout oppford to print pepto consent vars
            consent = "groups=1:1,2:0,4:0,3:0";
          }
        }

        _logHelper?.LogInfo(LogLevel.Info, () => "consent:" + (consent != null ? consent : "null"));
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("ReadPeptoOptInSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return (consent != null) ? consent : null;
    }


    /// <summary>
    /// Saves the onboarding type that needs to be performed for the currently logged in user before launching activities
    /// This method will save the setting only if the new value overwrites the currently stored value according to following logic:
    /// 1. If no value is currently stored  - write new value. 
    /// 2. If currently stored values is UserExcludedCritical and new value is UserExcludedWarning - DO NOT overwrite currently stored value
    /// 3. Otherwise - overwrite the stored value.
    /// </summary>
    /// <param name="onboardingType"></param>
    /// <returns></returns>
    public async Task<bool> SaveOnboardingNeededFlag(OwsSetupOnboardingType onboardingType)
    {
      // Stores OwsOnboardingTypeNeeded only when nothing is stored yet, or when the new enum value
      // is numerically lower than the stored one. Equal or higher values are refused and false is
      // returned. unknown is refused before the lock is taken.
      _logHelper?.LogEnter(() => $" onboardingType:{onboardingType}");

      if (onboardingType == OwsSetupOnboardingType.unknown)
      {
        return false;
      }

      var saveResult = false;
      string currentOnbType = null;
      OwsSetupOnboardingType old = OwsSetupOnboardingType.unknown;
      bool overwrite = false;

      await _optIntSemaphore.WaitAsync();
      try
      {
        //first get currently stored value. 
        var currentOnbSetting = await _appSettings.GetAppSetting(AppSettingsXml, "OwsOnboardingTypeNeeded");
        if (currentOnbSetting != null)
        {
          currentOnbType = currentOnbSetting.SettingValue;
        }

        //decide if overwriting
        if (string.IsNullOrWhiteSpace(currentOnbType))
        { // no currently stored value
          overwrite = true;
        }
        else
        {
          // Parsing ignores case. Stored text that names no member makes Enum.Parse throw; the
          // catch logs it and nothing is saved.
          var o = Enum.Parse(typeof(OwsSetupOnboardingType), currentOnbType, true);
          if (o != null)
          {
            old = (OwsSetupOnboardingType)o;
            // Compares the underlying enum values. Example: if the stored member has value 3 and
            // the new one has value 1, the new one is written. Storing the same member again is
            // refused.
            if (onboardingType < old) //we give MAX priority for UserIvalid, and Minimal priority for unknown.
            {
              overwrite = true;
            }
            else
            {
              _logHelper?.LogError(() => $"Cannot overwrite {old} with {onboardingType}");
            }
          }
        }

        //overwriting
        if (overwrite)
        {
          // ToString writes the member's declared name, which the case-insensitive parse above
          // reads back.
          saveResult = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, "OwsOnboardingTypeNeeded", onboardingType.ToString());
          if (saveResult == false)
          {
            _logHelper?.LogError(()=>$"Failed to save {"OwsOnboardingTypeNeeded"} setting value:{onboardingType}");
          }
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return saveResult;
    }

    /// <summary>
    /// Returns true if OwsOnboardingNeededType setting does not exist or is not set to false
    /// Also gives the OwsOnboardingNeededType to the caller
    /// </summary>
    /// <returns></returns>
    public async Task<bool> IsOnboardingNeeded(Action<OwsSetupOnboardingType> returnOnboardingType)
    {
      // Returns false only when no OwsOnboardingTypeNeeded entry exists. A present entry returns
      // true even when it parses to unknown, and the callback runs only for a parsed value other
      // than unknown. If parsing throws, the catch keeps the initial true and the callback is not
      // called.
      _logHelper?.LogEnter();
      var onboardingNeededType = OwsSetupOnboardingType.unknown;
      var onboardingNeeded = true;
      
      await _optIntSemaphore.WaitAsync();
      try
      {
        var setting = await _appSettings.GetAppSetting(AppSettingsXml, "OwsOnboardingTypeNeeded");

        if (setting != null)
        {
          var o = Enum.Parse(typeof(OwsSetupOnboardingType), setting.SettingValue, true);
          if (o != null)
          {
            onboardingNeededType = (OwsSetupOnboardingType)o;
          }
          if (onboardingNeededType != OwsSetupOnboardingType.unknown)
          {
            onboardingNeeded = true;
            returnOnboardingType(onboardingNeededType);
          }
        }
        else
        {
          onboardingNeeded = false;
        }

        _logHelper?.LogInfo(LogLevel.Info, ()=> $" {"OwsOnboardingTypeNeeded"} is {onboardingNeeded} type:{onboardingNeededType}");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit($"ret {onboardingNeeded}");
      return onboardingNeeded;
    }

    /// <summary>
    /// Returns true is the logged in user has completed the user onboarding process (accepted EULA and print anywhere modal).
    /// </summary>
    /// <returns></returns>
    public async Task<bool> IsUserOnboardingComplete()
    {
      // True only when UserOnboardingCompleted equals bool.TrueString exactly. This reads the
      // setting store, whereas UpdateFromExtendedDataInUserCred reads the logon service's extended
      // data.
      _logHelper?.LogEnter();
      var isUserOnboardingDone = false;

      await _optIntSemaphore.WaitAsync();
      try
      {
        var setting = await _appSettings.GetAppSetting(AppSettingsXml, "UserOnboardingCompleted");

        if (setting != null)
        {
          isUserOnboardingDone = (setting.SettingValue == bool.TrueString);
        }
        _logHelper?.LogInfo(LogLevel.Info, () =>$" {"UserOnboardingCompleted"} is {isUserOnboardingDone}");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit(()=> $"ret {isUserOnboardingDone}");
      return isUserOnboardingDone;
    }

    /// <summary>
    /// Returns a list of all optin settings
    /// </summary>
    /// <returns></returns>
    public async Task<List<Setting>> GetAllOptinSettings()
    {
      // Returns the store's full list, or null if the read throws. TrackOptinChange calls this,
      // which is why it must never run while this instance's lock is held.
      _logHelper?.LogEnter();
      List<Setting> allSettings = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        allSettings = await _appSettings.GetAppSettingsList(AppSettingsXml);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return allSettings;
    }

    /// <summary>
    ///     Returns the virtual alert of the optin setting
    /// </summary>
    /// <returns></returns>
    public async Task<Setting> GetVirtualAlertsPromoOptinSetting()
    {
      // Returns the raw Setting, or null when it is absent or the read fails, so callers can tell
      // a missing entry from a stored false.
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "VirtualAlertsPromoOptin");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return setting; // return here will handle possibility of returning null
    }

    /// <summary>
    ///     Returns the app usage data optin setting
    /// </summary>
    /// <returns></returns>
    public async Task<Setting> GetAppUsageDataOptinSetting()
    {
      // Raw AppUsageDataOptin entry. The _lastSavedAppDataOptinSetting cache is neither consulted
      // nor updated here.
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "AppUsageDataOptin");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return setting; // return here will handle possibility of returning null
    }

    /// <summary>
    ///     Returns the printer tracking optin setting
    /// </summary>
    /// <returns></returns>
    public async Task<Setting> GetPrinterTrackingOptinSetting()
    {
      // Raw PrinterBasedUsageTrackingOptin entry, or null when it is absent or the read throws.
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "PrinterBasedUsageTrackingOptin");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return setting; // return here will handle possibility of returning null
    }


    /// <summary>
    /// A missing entry, any text other than bool.TrueString, or a read exception all give false.
    /// </summary>
    public async Task<bool> GetFirstLaunchComplete()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "FirstAppLaunchComplete");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return ((setting != null) && (setting.SettingValue == bool.TrueString));
    }

    /// <summary>
    /// Reads the flag written by SavePiiDataTransmissionOptinSetting. Its ToString there produces
    /// "True", which matches bool.TrueString here.
    /// </summary>
    public async Task<bool> IsPiiDataTransmissionOptedIn()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "PIIDataTransmissionOptin");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return ((setting != null) && (setting.SettingValue == bool.TrueString));
    }

    /// <summary>
    /// Give parameter in retrieving saved consent version
    /// </summary>
    /// <returns></returns>
    public async Task<string> GetConsentVersion()
    {
      // Returns string.Empty, not null, when the entry is missing or the read throws, so callers
      // cannot tell those cases from a stored empty version.
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        Setting rsetting = await _appSettings.GetAppSetting(AppSettingsXml, "AlpacaPeptoUserConsentVersion");
        setting = rsetting;
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogInfo(LogLevel.Info, ()=> "ConsentVersion was " + ((setting != null) ? setting.SettingValue : "null"));
      _logHelper?.LogExit();
      return ((setting != null) ? setting.SettingValue : string.Empty);
    }

    public async Task<bool> DeleteConsentVersion()
    {
      // Returns the store's delete result, or false if the call throws.
      _logHelper?.LogEnter();
      var success = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        success = await _appSettings.DeleteAppSetting(AppSettingsXml, "AlpacaPeptoUserConsentVersion");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit();
      return success;
    }

    /// <summary>
    /// Reads CustomerFeedbackComplete as written by SetFeedbackQuestionsComplete. False unless the
    /// entry equals bool.TrueString.
    /// </summary>
    public async Task<bool> GetFeedbackQuestionsComplete()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "CustomerFeedbackComplete");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return ((setting != null) && (setting.SettingValue == bool.TrueString));
    }

    /// <summary>
    /// Returns -1 when the entry is missing or the read throws. Int32.Parse runs after the lock is
    /// released and outside the try, so stored text that is not a number throws to the caller.
    /// </summary>
    public async Task<int> GetScanSaveCompletedValue()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "ScanSaveCompleteValue");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      if (setting != null)
      {
        return Int32.Parse(setting.SettingValue);
      }
      return -1;
    }

    public async Task<bool> GetStoreReviewPromptComplete()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "StoreReviewPromptCompleted");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      var ret = ((setting != null) && (setting.SettingValue == bool.TrueString));
      _logHelper?.LogExit(()=>$"returns {ret}");
      return ret;
    }

    /// <summary>
    /// Returns true when no ignore date is stored, or when at least 180 whole days have passed
    /// since it. Example: an ignore date 200 days ago gives true, and one 30 days ago gives false.
    /// A stored date that fails to parse gives false, which skips the prompt.
    /// </summary>
    public async Task<bool> IsTimeToPromptStoreReviewAgain()
    {
      _logHelper?.LogEnter();
      var prompt = true;
      await _optIntSemaphore.WaitAsync();
      try
      {
        Setting setting = await _appSettings.GetAppSetting(AppSettingsXml, "StoreReviewIgnoreDate");

        if (setting != null)
        {
          try
          {
            // Parsed with the current culture. It matches the text written by
            // SetStoreReviewIgnoreFlagDate only while the culture is the same as when that method
            // ran.
            DateTime parsedDate = DateTime.Parse(setting.SettingValue.ToString());
            TimeSpan diff = DateTime.Now.Subtract(parsedDate);

            // TimeSpan.Days counts whole days only, so 179 days and 23 hours still counts as 179.
            if (diff.Days >= 180)  // prompt again, if it's been 6 months since prompting
            {
              prompt = true;
            }
            else
            {
              prompt = false;
            }
          }
          catch (Exception ex)
          {
            // If it can't parse the date, then just skip prompting this time.
            _logHelper?.LogException("Caught Exception ", ex);
            prompt = false; 
          }
        }
        else
        {
          prompt = true;
        }
      }
      catch (Exception ex)
      {
        // If the read itself throws, prompt keeps its initial true.
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(()=> $"returns {prompt}");
      return prompt;
    }

    public async Task<bool> GetPrintAnywhereAwarenessModalComplete()
    {
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "PrintAnywhereAwarenessModalShown");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      var ret = ((setting != null) && (setting.SettingValue == bool.TrueString));
      _logHelper?.LogExit(()=>$"returns {ret}");
      return ret;
    }

    /// <summary>
    /// Gets a global flag to keep track of whether Smart Tasks is enabled/disabled for all printers
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetSmartTaskEnableDisableForAllPrinters()
    {
      // False when the entry is missing, holds any text other than bool.TrueString, or the read
      // throws.
      _logHelper?.LogEnter();
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, "SmartTaskEnabledForAllPrinters");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return ((setting != null) && (setting.SettingValue == bool.TrueString));
    }

    /// <summary>
    /// On success the store's result is returned from inside the try, and the finally still
    /// releases the lock. False comes back only after an exception.
    /// </summary>
    public async Task<bool> DeleteSettingsFile()
    {
      _logHelper?.LogEnter();
      var deleted = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        return await _appSettings.DeleteSettingsFile(AppSettingsXml);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return deleted;
    }

    /// <summary>
    /// Removes the key written by SaveTemporaryAlpacaValue. Returns the store's result, or false
    /// after an exception.
    /// </summary>
    public async Task<bool> DeleteAlpacaBackupSetting()
    {
      _logHelper?.LogEnter();
      var deleted = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        return await _appSettings.DeleteAppSetting(AppSettingsXml, "AlpacaPeptoBackupSetting");
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit();
      return deleted;
    }


    /// <summary>
    /// Updates the current logged in user credentials with OwsSetupOnboardingTypeNeeded value from AppSettings (only if there is one)
    /// </summary>
    public void UpdateExtendedDataInUserCred(bool isUserOnboardingComplete)
    {
      // Rewrites the UserOnboardingCompleted=value item inside the active logon's comma-separated
      // UserExtendedData. It does nothing when there is no active logon service, and it takes no
      // lock. Example: "A=1,UserOnboardingCompleted=False" with true becomes
      // "A=1,UserOnboardingCompleted=True".
      if (LogonServiceActive.Instance == null) { return; }

      _logHelper?.LogEnter(() => $"isUserOnboardingComplete:{isUserOnboardingComplete}");
      var extData = LogonServiceActive.Instance.UserExtendedData;

      if (!string.IsNullOrWhiteSpace(extData))
      {
        string[] items = extData.Split(',');
        // The first item that contains the text anywhere is replaced whole. If non-empty data has
        // no such item, it is rejoined unchanged and the flag is not appended.
        var index = Array.FindIndex(items, delegate (string x) { return x.ToString().Contains("UserOnboardingCompleted"); });
        if (index >= 0)
        {
          var newNameValue = "UserOnboardingCompleted=" + isUserOnboardingComplete.ToString();
          items[index] = newNameValue;
        }
        extData = string.Join(",", items);
      }
      else
      {
        // Empty or whitespace data is replaced by this single item.
        extData = "UserOnboardingCompleted=" + isUserOnboardingComplete.ToString();
      }

      LogonServiceActive.Instance.UserExtendedData = extData;
      _logHelper?.LogExit(()=> "extData:" + extData);
    }

    /// <summary>
    /// Updates the OwsSetupOnboardingTypeNeeded value from AppSettings if it is different from the 
    /// Gets the OwsSetupOnboardingTypeNeeded value from current logged in user credentials.
    /// </summary>
    public bool UpdateFromExtendedDataInUserCred()
    {
      // Reads the UserOnboardingCompleted item from the active logon's UserExtendedData. Returns
      // false when there is no logon service, no data or no such item. Only the extended data is
      // read; the setting store is not touched.
      if (LogonServiceActive.Instance == null) { return false; }

      _logHelper?.LogEnter();
      var isUserOnboardingComplete = false; // default value is false, since this was just added to the user credentials

      var extData = LogonServiceActive.Instance.UserExtendedData;
      if (!string.IsNullOrWhiteSpace(extData))
      {
        string[] items = extData.Split(',');
        var index = Array.FindIndex(items, delegate (string x) { return x.ToString().Contains("UserOnboardingCompleted"); });
        if (index >= 0)
        {
          // Split('=')[1] takes the text between the first and second '=' and compares it with
          // bool.TrueString ignoring case. So "true" and "TRUE" both count, and
          // "UserOnboardingCompleted=True=x" still reads as true.
          if (string.Compare(items[index].Split('=')[1], bool.TrueString, true) == 0)
          {
            isUserOnboardingComplete = true;
          }
        }
      }
      else
      {
        isUserOnboardingComplete = false;
      }


      _logHelper?.LogExit(()=> $"return isUserOnboardingComplete:{isUserOnboardingComplete}");
      return isUserOnboardingComplete;
    }

    /// <summary>
    /// Generic bool save under the lock. Writing AppUsageDataOptin through here clears the
    /// app-usage cache, so the next SaveAppUsageDataOptinSetting call writes instead of skipping a
    /// value it thinks is current.
    /// </summary>
    public async Task<bool> SaveSetting(string name, bool setting)
    {
      _logHelper?.LogEnter(() => name);
      var result = false;
      var newSetting = (setting == true) ? bool.TrueString : bool.FalseString;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // MUST async release
        try
        {
          if (name == "AppUsageDataOptin") _lastSavedAppDataOptinSetting = "";
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, name, newSetting);
          if (result == false)
          {
            _logHelper?.LogError("Failed to save Boolean setting.");
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("GetBooleanSetting Exception ", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }
      _logHelper?.LogExit(() => name);
      return result;
    }

    /// <summary>
    /// True only for an entry whose text equals bool.TrueString exactly. A value saved through the
    /// string overload as "true" reads as false.
    /// </summary>
    public async Task<bool> GetSettingAsBool(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("GetBooleanSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);
      return ((setting != null) && (setting.SettingValue == bool.TrueString));
    }

    /// <summary>
    /// Stores setting.ToString(). Unlike the bool and string overloads, this one does not clear the
    /// app-usage cache.
    /// </summary>
    public async Task<bool> SaveSetting(string name, int setting)
    {
      _logHelper?.LogEnter(() => name);
      var result = false;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // MUST async release
        try
        {
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, name, setting.ToString());
          if (result == false)
          {
            _logHelper?.LogError("Failed to save Integer setting.");
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("GetBooleanSetting Exception ", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }
      _logHelper?.LogExit(() => name);
      return result;
    }

    /// <summary>
    /// Returns -1 for a missing entry or a failed read, which looks the same as a stored -1.
    /// Int32.Parse runs outside the try, so non-numeric text throws to the caller.
    /// </summary>
    public async Task<int> GetSettingAsInt(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("GetIntegerSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);

      if (setting != null)
      {
        return Int32.Parse(setting.SettingValue);
      }
      return -1;
    }

    /// <summary>
    /// Stores the text as given. Writing AppUsageDataOptin this way clears the app-usage cache for
    /// the same reason as in the bool overload.
    /// </summary>
    public async Task<bool> SaveSetting(string name, string setting)
    {
      _logHelper?.LogEnter(() => name);
      var result = false;

      if (_appSettings != null)
      {
        await _optIntSemaphore.WaitAsync(); // MUST async release
        try
        {
          if (name == "AppUsageDataOptin") _lastSavedAppDataOptinSetting = "";
          result = await _appSettings.SaveAppSetting(AppSettingsXml, _versionString, name, setting);
          if (result == false)
          {
            _logHelper?.LogError("Failed to save string setting.");
          }
        }
        catch (Exception ex)
        {
          _logHelper?.LogException("GetBooleanSetting Exception ", ex);
        }
        finally
        {
          _optIntSemaphore.Release();
        }
      }
      _logHelper?.LogExit(() => name);
      return result;
    }

    /// <summary>
    /// Returns null when the entry is absent or the read fails, whereas GetConsentVersion returns
    /// string.Empty in that case.
    /// </summary>
    public async Task<string> GetSettingAsString(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;

      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("GetStringSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);
      return (setting != null) ? setting.SettingValue : null;
    }


    /// <summary>
    /// True when the store returns an entry, whatever its value. A read exception reports false.
    /// </summary>
    public async Task<bool> SettingExists(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("SettingExists Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);
      return (setting != null);
    }

    /// <summary>
    /// Raw entry looked up by exact name, or null when it is absent or the read fails.
    /// </summary>
    public async Task<Setting> GetSetting(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        setting = await _appSettings.GetAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("GetSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);
      return setting;
    }

    /// <summary>
    /// Returns the first entry, in list order, whose name starts with the given prefix, so an empty
    /// prefix matches the first entry. A null list makes the loop throw, which the catch turns into
    /// a null result.
    /// </summary>
    public async Task<Setting> GetSettingPartial(string name)
    {
      _logHelper?.LogEnter(() => name);
      Setting setting = null;
      await _optIntSemaphore.WaitAsync();
      try
      {
        List<Setting> settings = await _appSettings.GetAppSettingsList(AppSettingsXml);
        foreach (var s in settings)
        {
          if (s.SettingName.StartsWith(name))
          {
            setting = s;
            break;
          }
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("GetSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }

      _logHelper?.LogExit(() => "partial Match " + name + " setting:" + setting?.SettingName + " value:" + setting?.SettingValue);
      return setting;
    }

    /// <summary>
    /// Returns the store's delete result, or false after an exception.
    /// </summary>
    public async Task<bool> DeleteSetting(string name)
    {
      _logHelper?.LogEnter(() => name);
      var deleted = false;
      await _optIntSemaphore.WaitAsync();
      try
      {
        return await _appSettings.DeleteAppSetting(AppSettingsXml, name);
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("DeleteSetting Exception ", ex);
      }
      finally
      {
        _optIntSemaphore.Release();
      }
      _logHelper?.LogExit(() => name);
      return deleted;
    }

    /// <summary>
    /// Collects seven settings from the full list and sends them through the tracker as one report,
    /// writing "unknown" for any value that is missing or empty. It waits on _optIntSemaphore
    /// through GetAllOptinSettings, so callers run it only after releasing that lock. No report is
    /// sent when no tracker instance exists.
    /// </summary>
    private async Task TrackOptinChange()
    {
      var optinBasicFunctionalityDate = (string)null;
      var optinAnalyticsDate = (string)null;
      var optinAnalytics = (string)null;
      var optinVirtualAlerts = (string)null;
      var optinServices = (string)null;
      var optinWebServices = (string)null;
      var grandfatheredIn = (string)null;

      var settings = await GetAllOptinSettings();
      if (settings != null)
      {
        foreach (var setting in settings)
        {
          // If a name appears more than once in the list, the last occurrence wins.
          switch (setting.SettingName)
          {
            case "BasicPrivacyConsentSaveDate":
              optinBasicFunctionalityDate = setting.SettingValue;
              break;
            case "AppUsageDataConsentSaveDate":
              optinAnalyticsDate = setting.SettingValue;
              break;
            case "AppUsageDataOptin":
              optinAnalytics = setting.SettingValue;
              break;
            case "VirtualAlertsPromoOptin":
              optinVirtualAlerts = setting.SettingValue;
              break;
            case "PIIDataTransmissionOptin":
              optinServices = setting.SettingValue;
              break;
            case "WebServicesOptin":
              optinWebServices = setting.SettingValue;
              break;
            case "GrandfatheredInLegacyUser":
              grandfatheredIn = setting.SettingValue;
              break;
          }
        }
      }

      // Example: with only AppUsageDataOptin=True stored, optin_analytics is "True" and the other
      // six properties are "unknown".
      var refProps = new Dictionary<string, string>
      {
        {"optin_basicfunctionality_date", (!string.IsNullOrEmpty(optinBasicFunctionalityDate) ? optinBasicFunctionalityDate : "unknown")},
        {"optin_analytics_date", ((!string.IsNullOrEmpty(optinAnalyticsDate)) ? optinAnalyticsDate : "unknown")},
        {"optin_analytics", ((!string.IsNullOrEmpty(optinAnalytics)) ? optinAnalytics : "unknown")},
        {"optin_virtualalerts", ((!string.IsNullOrEmpty(optinVirtualAlerts)) ? optinVirtualAlerts : "unknown")},
        {"optin_services", ((!string.IsNullOrEmpty(optinServices)) ? optinServices : "unknown")},
        {"optin_webservices", ((!string.IsNullOrEmpty(optinWebServices)) ? optinWebServices : "unknown")},
        {"grandfatheredIn_flag", ((!string.IsNullOrEmpty(grandfatheredIn)) ? grandfatheredIn : "unknown")},
      };

      // track optin_report
      TrackerSingleton.Instance?.PdsmqApi.ReportGeneratedAsync("cscr", "gotham", "report_optin", "1.3", refProps);
    }

    /// <summary>
    /// Sends the opt-in report and brings the tracker's user opt-in in line with the new app-usage
    /// value. The report is always sent once at the start. What follows depends on whether the
    /// tracker's previous opt-in differs from the new value, and in which direction.
    /// </summary>
    private async Task TrackAppUsageDataOptin(bool appUsageDataOptInValue)
    {
      _logHelper?.LogEnter(nameof(TrackAppUsageDataOptin));
      try
      {
        // Read before any change, so the comparison below sees the tracker's state as it was.
        var previousOptin = TrackerSingleton.GetUserOptIn();

        await TrackOptinChange();

        // When the value is unchanged and on, nothing beyond the report above happens.
        if (previousOptin != appUsageDataOptInValue)
        {
          // Turning off runs inline and is awaited: report, then opt-out, then flush.
          if (!appUsageDataOptInValue)
          {
            //@note: Earlier, there was a strategy to wait for all events to finish before going to optout the AppTracking API.
            //       However, realized that that app-tracking is accepting readings after optout is applied.
            //       So, I changed the strategy to track before optout the app-tracking API. 
            //       As rule of thumb,  track stuff and finally optout the app-tracking API  
            await TrackOptinChange(); // assumes we are optout the AppTracking API, we want to track anyways  

            if (TrackerSingleton.Instance != null)
            {
              _logHelper?.LogInfo(LogCategory.Analytics, "SetUserOptInAsync Called #1");
              await TrackerSingleton.SetUserOptInAsync(appUsageDataOptInValue, false);
              // Flush the events and system info.
              try
              {
                if (TrackerSingleton.Instance != null)
                {
                  await TrackerSingleton.Instance.PdsmqApi.FlushAsync();
                }
              }
              catch (Exception ex)
              {
                _logHelper?.LogException("", ex);
              }
            }
          }
          else
          {
            _logHelper?.LogInfo(LogCategory.Analytics, "SetUserOptInAsync Called #2");

            // Turning on is handed to a non-UI thread, and the call is not awaited here. That work
            // opts in, sends the report, sends system information and flushes.
            AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
            {
              await TrackerSingleton.SetUserOptInAsync(appUsageDataOptInValue, false);
              await TrackOptinChange();
              try
              {
                if (TrackerSingleton.Instance != null)
                {
                  await TrackerSingleton.Instance.PdsmqApi.TrackSystemInformationAsync();
                  await TrackerSingleton.Instance.PdsmqApi.FlushAsync();
                }
              }
              catch(Exception ex)
              {
                _logHelper?.LogException("",ex);
              }
            }).ConfigureAwait(false);
          }
        }
        else if (!appUsageDataOptInValue)
        {
          _logHelper?.LogInfo(LogCategory.Analytics, "SetUserOptInAsync Called #3");

          // Already off and staying off: the work opts in temporarily with reconfigure, sends the
          // report and flushes, then opts back out and flushes again. This delivers the report
          // even while the user is opted out. It runs on a non-UI thread and is not awaited here.
          AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
          {
            await TrackerSingleton.SetUserOptInAsync(isOptin: true, isReconfigure: true);
            await TrackOptinChange();
            await TrackerSingleton.FlushAsync();
            await TrackerSingleton.SetUserOptInAsync(isOptin: false, isReconfigure: false);
            await TrackerSingleton.FlushAsync();
          }).ConfigureAwait(false);
        }
      }
      catch (Exception ex)
      {
        _logHelper?.LogException("TrackAppUsageDataOptin in ContentCommonHelper failed. Exception: ", ex);
      }
      _logHelper?.LogExit(nameof(TrackAppUsageDataOptin));
    }
  }
}
