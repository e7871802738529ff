using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using IXVEVO.UsageTracking.Abstractions;
using Pdsmq;

namespace IXVEVO.UsageTracking
{
    /// <summary>
    /// Usage tracking of the user's printers: a run reads, for every printer whose upload interval
    /// has passed (UsageTrackerHelper.IsTimeToUpload), its LEDM configuration, consumable, usage,
    /// log and data-collection trees and uploads them with their SHA-1 hashes as one
    /// dev_detail_ledm record. Printers that answer no LEDM configuration are skipped.
    /// </summary>
    public class UsageTracker_Base
    {
        public const string UsageDataSchema = "dev_detail_ledm";

        /// <summary>
        /// ProductConfigDyn comes first, so a printer that lacks it is dropped before any other
        /// tree is read. Each tree fills one text key and one hash key.
        /// </summary>
        private static readonly (string Tree, UsageDataDimension Data, UsageDataDimension Hash)[] LedmTrees =
        {
            ("ProductConfigDyn", UsageDataDimension.dev_ledm_productconfigdyn, UsageDataDimension.dev_ledm_productconfigdyn_sha1),
            ("ConsumableConfigDyn", UsageDataDimension.dev_ledm_consumableconfigdyn, UsageDataDimension.dev_ledm_consumableconfigdyn_sha1),
            ("ProductUsageDyn", UsageDataDimension.dev_ledm_productusagedyn, UsageDataDimension.dev_ledm_productusagedyn_sha1),
            ("ProductLogsDyn", UsageDataDimension.dev_ledm_productlogsdyn, UsageDataDimension.dev_ledm_productlogsdyn_sha1),
            ("UsageDataCollectionSettings", UsageDataDimension.dev_ledm_usagedatacollectionsetting, UsageDataDimension.dev_ledm_usagedatacollectionsetting_sha1),
        };

        /// <summary>
        /// The tracker created last.
        /// </summary>
        public static UsageTracker_Base Instance { get; private set; }

        public UsageTracker_Base()
        {
            // Each new tracker replaces the one Instance held.
            Instance = this;
        }

        public bool IsApp { get; private set; }

        public bool IsActive { get; set; }

        public UsageTrackerStatus Status { get; private set; } = UsageTrackerStatus.Unregistered;

        public AutoResetEvent EventUsageTrackerCompleted { get; set; } = new AutoResetEvent(false);

        public Api PdsmqApi { get; private set; }

        public IUtBackgroundTaskBuilder UtBackgroundTaskBuilder { get; private set; }

        public void Initialize(Api api, IUtBackgroundTaskBuilder utBackgroundTaskBuilder)
        {
            PdsmqApi = api;
            UtBackgroundTaskBuilder = utBackgroundTaskBuilder;
        }

        /// <summary>
        /// One tracking run over the user's printers; Stop ends it after the printer in hand.
        /// EventUsageTrackerCompleted is signalled when the run ends, however it ends.
        /// </summary>
        public async Task Start(IDeviceManager deviceManager, IConnectionHelper connectionHelper, IAppSettings appSettings, string versionString, bool isApp = false, Api pdsmqApi = null, IUsageTrackerHelper usageTrackerHelper = null, IDeveloperSettings developerSetting = null)
        {
            IsApp = isApp;
            IsActive = true;
            Status = UsageTrackerStatus.Started;
            // A pdsmqApi given here is used before the one from Initialize.
            var helper = usageTrackerHelper ?? new UsageTrackerHelper(null, appSettings, pdsmqApi ?? PdsmqApi, versionString);
            try
            {
                var devices = deviceManager?.AppUserDevices?.ToList() ?? new List<DeviceDataContract>();
                foreach (var device in devices)
                {
                    // Stop is seen only between printers. The finally block still signals the
                    // event after this return.
                    if (!IsActive)
                    {
                        Status = UsageTrackerStatus.Canceled;
                        return;
                    }
                    // The id is the hash of the Uuid, or of the serial number when there is no
                    // Uuid. An empty hash skips the printer.
                    var deviceId = helper.ComputeHash(device.Uuid ?? device.SerialNumber);
                    if (string.IsNullOrEmpty(deviceId) || !await helper.IsTimeToUpload(deviceId))
                    {
                        continue;
                    }
                    var usageData = await ReadUsageData(deviceManager.DeviceOperationService, device, deviceId, helper);
                    if (usageData != null)
                    {
                        // Any non-null result holds the usage-tree key, possibly as an empty
                        // string, which PageCount turns into "0".
                        await helper.UploadUsageData(usageData, device.DisplayName, deviceId, PageCount(usageData[UsageDataDimension.dev_ledm_productusagedyn.ToString()]));
                    }
                }
                Status = UsageTrackerStatus.Completed;
            }
            catch (Exception)
            {
                Status = UsageTrackerStatus.Error;
            }
            finally
            {
                IsActive = false;
                // An AutoResetEvent frees a single waiter per Set.
                EventUsageTrackerCompleted?.Set();
            }
        }

        public void Stop()
        {
            IsActive = false;
        }

        private static async Task<IDictionary<string, string>> ReadUsageData(IDeviceOperation operation, DeviceDataContract device, string deviceId, IUsageTrackerHelper helper)
        {
            var data = new Dictionary<string, string>
            {
                [UsageDataDimension.schema.ToString()] = UsageDataSchema,
                [UsageDataDimension.dev_biid.ToString()] = deviceId,
                [UsageDataDimension.dev_uuid.ToString()] = device.Uuid,
                [UsageDataDimension.dev_serialnumber.ToString()] = device.SerialNumber,
                [UsageDataDimension.dev_modelname.ToString()] = device.ModelName,
                [UsageDataDimension.dev_fwrev.ToString()] = device.FirmwareVersion,
                [UsageDataDimension.dev_productnumber.ToString()] = device.ProductNumber,
            };
            foreach (var tree in LedmTrees)
            {
                var text = await operation.GetLedmTreeAsText(device, tree.Tree, true);
                // Only a missing configuration tree drops the printer. Any other missing tree is
                // stored as an empty string.
                if (text == null && tree.Data == UsageDataDimension.dev_ledm_productconfigdyn)
                {
                    return null;
                }
                data[tree.Data.ToString()] = text ?? string.Empty;
                data[tree.Hash.ToString()] = helper.ComputeHash(text);
            }
            return data;
        }

        /// <summary>
        /// The printer's total impressions from its usage tree, "0" when it has none.
        /// </summary>
        private static string PageCount(string productUsageDyn)
        {
            try
            {
                // Matched by local name, so any XML namespace works; the first element in document
                // order wins.
                var total = XDocument.Parse(productUsageDyn).Descendants().FirstOrDefault(e => e.Name.LocalName == "TotalImpressions");
                return total?.Value ?? "0";
            }
            catch (Exception)
            {
                return "0";
            }
        }
    }
}
