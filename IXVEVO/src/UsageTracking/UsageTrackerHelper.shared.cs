/*
 * Tracks when each device last uploaded usage data, using a settings file shared by all devices
 * and a queue client for sending. IsTimeToUpload reads the file and allows an upload unless the
 * device's stored tick count is less than 46 hours old. UploadUsageData sends the key/value pairs,
 * then saves the current time and page count under keys made from the device id plus a suffix.
 * GetLastPageCount and IsTimeToUpload read those keys back. ComputeHash is a standalone SHA-1 hex
 * helper, and Dispose flushes the queue client synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using IXVEVO.UsageTracking.Abstractions;
using IXVEVO.Jarvis.Storage;


namespace IXVEVO.UsageTracking
{
	public class UsageTrackerHelper : IUsageTrackerHelper, IDisposable
	{
		/// <summary>
		/// Every key below except ForcedTimeToUpload gets a device id in front before it is read or
		/// written. ForcedTimeToUpload is matched as it stands, so it applies to all devices.
		/// </summary>
		private const string LAST_UPLOAD_TIME = "LastUploadTime";
		private const string LAST_UPLOAD_PAGE_COUNT = "LastUploadPageCount";
		private const string USAGE_SETTINGS_FILE = "UsageSettings.xml";
		private const string FORCED_TIME_TO_UPLOAD = "ForcedTimeToUpload";

		/// <summary>
		/// Set only after a disposing flush returns, so a flush that throws leaves this false and a
		/// later Dispose call tries again.
		/// </summary>
		bool _isDisposed;

		private readonly ILogHelper _logger;
		private readonly Pdsmq.Api _pdsmqApi;
		private readonly IAppSettings _appSettings;
		private readonly string _versionString;

		public UsageTrackerHelper(ILogHelper logger, IAppSettings appSettings, Pdsmq.Api pdsmqApi, string versionString)
		{
            _logger = logger;
            _pdsmqApi = pdsmqApi;
            _appSettings = appSettings;
            _versionString = versionString;
		}


        ~UsageTrackerHelper()
        {
            // Passes false so the finalizer never flushes the queue.
            Dispose(false);
        }

        public void Dispose()
        {
            // Guards against flushing more than once on repeated Dispose calls.
            if(!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs the flush on the thread pool, passing 10000 through to FlushAsync, and
                // blocks until it ends. An exception from the flush propagates out of Dispose.
                Task.Run(() => _pdsmqApi.FlushAsync(10000)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Defaults to true, so an empty settings file, an unparseable time or a failed read all
        /// allow an upload.
        /// </summary>
        public async Task<bool> IsTimeToUpload(string deviceId, bool isCdm = false)
        {
            _logger?.LogEnter(() => $"IsTimeToUpload isCdmOverUsb:{isCdm}");
            bool isTimeToUpload = true;
			
			try
			{
                List<Setting> settings = await _appSettings.GetAppSettingsList(USAGE_SETTINGS_FILE);
                if (settings!=null && settings.Count>0)
				{
                    // For example, device "ABC" is stored under "ABCLastUploadTime".
                    string deviceUploadTime = deviceId + LAST_UPLOAD_TIME;

                    // A ForcedTimeToUpload entry sets true and stops the scan wherever it appears.
                    // It overrides an earlier device match, and entries after it are never
                    // examined.
                    foreach (Setting setting in settings)
					{
                        if (setting.SettingName == deviceUploadTime)
						{
                            long val = 0;
                            if (Int64.TryParse(setting.SettingValue, out val))
							{
                                // Stored values are DateTime.Now ticks of 100 ns, so 46 hours is
                                // 1,656,000,000,000 ticks.
                                var lastUploadTimespan = new TimeSpan(DateTime.Now.Ticks - val);
                                _logger?.LogInfo(LogLevel.Debug, () => $"{deviceUploadTime}.Value = {setting.SettingValue} so elapsedSpan = {lastUploadTimespan.TotalHours}");

                                    // For example, a value stored 10 hours ago gives 10 < 46 and
                                    // blocks the upload, while one stored 50 hours ago keeps the
                                    // default true. A stored time in the future gives a negative
                                    // span and also blocks.
                                    if (lastUploadTimespan.TotalHours < 46)
                                    {
                                        isTimeToUpload = false;
                                    }
                            }
                        }
                        else if (setting.SettingName == FORCED_TIME_TO_UPLOAD)
						{
                            isTimeToUpload = true;
                            break;
                        }
					}

                }
                else
				{
                    _logger?.LogInfo(LogLevel.Debug, "no settings found in USAGE_SETTINGS_FILE ");
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the result is whatever isTimeToUpload
                // held when the failure happened.
                if(isCdm)
                {
                    _logger?.LogException("CDMOverUsb: IsTimeToUpload exception", ex);
                }
                else
                {
                    _logger?.LogException("IsTimeToUpload exception", ex);
                }
			}

            _logger?.LogExit(() => "isTimeToUpload = " + isTimeToUpload);
            return isTimeToUpload;
        }

        public async Task<string> GetLastPageCount(string deviceId)
        {
            // Devices with no stored count report "0".
            string resultString = "0";

            // Looks up the single key made of deviceId plus LastUploadPageCount. A stored value is
            // returned as text without any check that it is numeric.
            Setting setting = await _appSettings.GetAppSetting(USAGE_SETTINGS_FILE, deviceId + LAST_UPLOAD_PAGE_COUNT);
            if (setting != null)
                resultString = setting.SettingValue;

            return resultString;
        }

        public async Task UploadUsageData(IDictionary<string, string> kvps, string queueName, string deviceId, string devicePageCount)
        {
            // If this send throws, nothing is saved for the device, so the next IsTimeToUpload
            // check still allows a retry.
            await _pdsmqApi.TrackLedmDetailsAsync(kvps, "dev_detail_ledm");

            // The upload time is only recorded once the send has completed without throwing.
            await UpdateLastUploadTime(deviceId);
            // The page count is written after the time. GetLastPageCount therefore returns the
            // count from the last upload that reached this step.
            await _appSettings.SaveAppSetting(USAGE_SETTINGS_FILE, _versionString, deviceId + LAST_UPLOAD_PAGE_COUNT, devicePageCount);
        }

        public async Task<bool> UpdateLastUploadTime(string deviceId)
        {
            // Ticks are stored as text so that IsTimeToUpload can parse them back with
            // Int64.TryParse.
            string timeString = DateTime.Now.Ticks.ToString();
            // This is the same device id plus suffix key that IsTimeToUpload matches when it scans
            // the file.
            bool success = await  _appSettings.SaveAppSetting(USAGE_SETTINGS_FILE, _versionString, deviceId + LAST_UPLOAD_TIME, timeString);

            _logger?.LogInfo(LogLevel.Info, () => "UpdateLastUploadTime for " + deviceId + "LastUploadTime to " + timeString);

            return success;
        }


        public string ComputeHash(string strMsg)
        {
            var sb = new StringBuilder();

            // A null or empty input gives an empty string. Any other input gives 40 lowercase hex
            // characters.
            if (!string.IsNullOrEmpty(strMsg))
            {
                SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
                // The string is encoded as UTF-8 before hashing, so for example "é" hashes as two
                // bytes. The SHA-1 digest is always 20 bytes.
                byte[] digest = sha1.ComputeHash((new UTF8Encoding()).GetBytes(strMsg));

                for (int i = 0; i < digest.Length; i++)
                {
                    // Each byte becomes two digits, so 0x0A becomes "0a".
                    sb.Append(digest[i].ToString("x2"));
                }
            }

            return sb.ToString();
        }
    }
}
