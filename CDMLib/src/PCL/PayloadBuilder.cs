/*
 * Assembles one notification payload that wraps a batch of queued events together with details
 * about the sending app and machine. The constructor gathers identity values once, persists a
 * per-install UUID and a global sequence number through local settings, and caches the originator
 * fields and the fields common to every event. Build then copies those cached templates for each
 * call. It stamps every event with a running per-instance sequence number and validates it against
 * the event schema, dropping any that fail. It then adds the originator section, metadata and
 * events under the notification schema id, returning null when originator or payload validation
 * fails.
 */
namespace CDMLib.PCL
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using Manatee.Json;
    using StandardStorage;

    public class PayloadBuilder
    {
        private const string EventingEventSchemaId = "https://schemaregistry.analysis.ext.hp.com/cdm/gun/com.hp.cdm.domain.eventing.resource.eventingEvent.type.version.1.schema.json";

        private const string OriginatorDetailSchemaId = "https://schemaregistry.analysis.ext.hp.com/cdm/id/sw/originatorDetail.schema.json";

        private const string NotificationSchemaId = "https://schemaregistry.analysis.ext.hp.com/cdm/gun/com.hp.cdm.domain.eventing.notification.type.version.1.schema.json";

        private const string OriginatorDetailType = "com.hp.cdm.platform.software.domain.eventing.resource.originatorDetail.type.software.version.1";

        /// <summary>
        /// Logger named with the short type name; entries from the constructor and Build are
        /// written through it.
        /// </summary>
        private readonly LogHelper Log = new LogHelper(typeof(PayloadBuilder).Name);

        /// <summary>Used to store the sequence number of the events inside the outter payload</summary>
        private int _sequenceNumber = 0;

        /// <summary>
        /// Static, so every instance shares this lock and only one Build runs at a time across all
        /// builders.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Template filled once in the constructor; Build clones it rather than mutating it.
        /// </summary>
        private CdmJsonObj _constantOriginatorDetail = new CdmJsonObj();

        /// <summary>
        /// Fields shared by every event, cloned per event in Build.
        /// </summary>
        private CdmJsonObj _eventCommon = new CdmJsonObj();

        /// <summary>
        /// Read from settings in the constructor and written into each payload's originator detail
        /// unchanged for the life of this instance.
        /// </summary>
        private int _globalSequenceNumber = 0;

        /// <summary>
        /// With these values only per-event validation runs; the originator and whole-payload
        /// checks are skipped.
        /// </summary>
        private static readonly bool _validatePayload = false;
        private static readonly bool _validateOriginator = false;
        private static readonly bool _validateEvents = true;

        public PayloadBuilder()
        {
            using (Log.DebugMethod())
            {
                try
                {
                    string appId = OsSpecificGlobal.Instance.GetExecutableName();
                    string deviceVersion = OsSpecificGlobal.Instance.GetAppVersion();
                    string appDeployedId = Settings.GetFactoryValue("AppDeployedId");
                    // Read from the local settings file, unlike appDeployedId, which comes from
                    // the factory settings.
                    string appDeployedUuid = Settings.GetLocalValue("AppDeployedUuid");

                    // Generate a new UUID for app-deployed if the existing value is null (e.g. no settings file exists)
                    if (appDeployedUuid == null)
                    {
                        // Store AppDeployedUuid to the local settings file so the same UUID can be retrieved across boot reset
                        appDeployedUuid = Guid.NewGuid().ToString().ToLower();
                        // Persisted right away so later instances reuse the same UUID instead of
                        // generating a new one.
                        Settings.SetLocalValue("AppDeployedUuid", appDeployedUuid);
                        Settings.SaveLocalSettings();
                    }

                    // Retrieve the GSN from local settings
                    string gsn = Settings.GetLocalValue("GSN");

                    // If the gsn is null, this means it is the first time to start the application. The GSN is set to 0 initially
                    if (gsn == null)
                    {
                        // First run: the number starts at 0.
                        _globalSequenceNumber = 0;
                    }
                    else
                    {
                        // Ensure there is no overflow
                        if ((gsn != string.Empty) && (int.Parse(gsn) < int.MaxValue))
                        {
                            // For example, a stored "41" becomes 42. An empty value or
                            // int.MaxValue leaves it at 0, so the count restarts. A non-numeric
                            // value makes int.Parse throw, which the catch logs, leaving the
                            // cached templates partly filled.
                            _globalSequenceNumber = int.Parse(gsn) + 1;
                        }
                    }

                    // Save the GSN value to the local settings
                    Settings.SetLocalValue("GSN", _globalSequenceNumber.ToString());
                    // Saved at construction, so each new builder consumes a number even if Build
                    // is never called.
                    Settings.SaveLocalSettings();

                    // New for every instance, unlike appDeployedUuid.
                    string appSessionUuid = Guid.NewGuid().ToString().ToLower();

                    _constantOriginatorDetail.Add("version", "1.0.12");
                    _constantOriginatorDetail.Add("id", OriginatorDetailSchemaId);
                    _constantOriginatorDetail.Add("sysUuid", OsSpecificGlobal.Instance.GetPcUuid());
                    _constantOriginatorDetail.Add("modelNumber", OsSpecificGlobal.Instance.GetPcModelName());
                    _constantOriginatorDetail.Add("appId", appId + "/" + deviceVersion);
                    _constantOriginatorDetail.Add("appDeployedId", appDeployedId);
                    _constantOriginatorDetail.Add("appDeployedUuid", appDeployedUuid);
                    _constantOriginatorDetail.Add("appSessionUuid", appSessionUuid);

                    // event common next
                    _eventCommon.Add("version", "1.2.0");
                    _eventCommon.Add("eventCategory", "cdmSoftware");
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged, not the exception message.
                    Log.Error("PayloadBuider constructor failed. stack trace =  {0}", ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Enumerating a ConcurrentQueue walks a snapshot and does not dequeue, so the caller still
        /// owns removing the sent events.
        /// </summary>
        public CdmJsonObj Build(ConcurrentQueue<CdmEvent> jsonObjects)
        {
            lock (_lockObject)
            {
                using (Log.DebugMethod())
                {
                    // Taken once, so every payload built in this call shares one activity
                    // timestamp.
                    string currentDateTime = CdmEvent.InitDateTime();

                    // create the event array
                    JsonArray jaEvents = new JsonArray();

                    // One validator serves all checks in this call and is disposed before Build
                    // returns.
                    using (PayloadValidator validator = new PayloadValidator())
                    {
                        // Once payload has been completed on outer structure, add each event
                        foreach(var jo in jsonObjects)
                        {
                            // Per-event try, so one bad event is logged and skipped without losing
                            // the rest of the batch.
                            try
                            {
                                // the following adds fields needed for each event
                                CdmJsonObj eventDetail = CdmJsonObj.GetFromString(_eventCommon.ToString());
                                eventDetail.Add("eventDetail", jo);
                                eventDetail.Add("eventDetailType", jo.EventGUN);
                                // Post-increment happens before validation. With a counter at 5
                                // and three events, they get 5, 6 and 7 even if 6 is then
                                // rejected. The counter also carries over between Build calls.
                                eventDetail.Add("sequenceNumber", (double)_sequenceNumber++);
                                eventDetail.Add("dateTime", jo.CdmDateTime);

                                // test each complete event against domain event spec
                                bool eventVerified = true;
                                if (_validateEvents)
                                {
                                    eventVerified = validator.Validate(eventDetail, EventingEventSchemaId);
                                }
                                // Rejected events are logged and left out; the payload is still
                                // built with the remaining ones, even if none remain.
                                if (eventVerified != true)
                                {
                                    Log.Error("Failed to validate event against " + EventingEventSchemaId);
                                }
                                else
                                {
                                    jaEvents.Add(eventDetail);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the full exception first, then a short summary line.
                                Log.Error(ex);
                                Log.Error("Failed to generate event detail");
                            }
                        }

                        // Craft payload with event content data

                        // Once the event details have been appended above, now add the originator information to event content after the events
                        CdmJsonObj jsonObj = new CdmJsonObj();

                        // An exception here is logged and Build returns whatever was added to
                        // jsonObj before it failed, possibly an empty object.
                        try
                        {
                            // The wrapper carries the type string, with the detail nested under it
                            // below.
                            CdmJsonObj originator = new CdmJsonObj()
                            {
                                { "originatorDetailType", OriginatorDetailType }
                            };

                            // Get the pre-cached json originator object with constant information
                            CdmJsonObj originatorDetail = CdmJsonObj.GetFromString(_constantOriginatorDetail.ToString());

                            // Update the sequence number
                            originatorDetail.Add("sequenceNumber", (double)_globalSequenceNumber);

                            // Update the current date /time
                            CdmJsonObj activity = new CdmJsonObj
                            {
                                { "currentDateTime", currentDateTime },
                            };
                            // Built per call from the timestamp captured at the start of Build.
                            originatorDetail.Add("activity", activity);

                            // validate the whole originator detail section 
                            bool originatorVerified = true;
                            if (_validateOriginator)
                            {
                                originatorVerified = validator.Validate(originatorDetail, OriginatorDetailSchemaId);
                            }

                            // Always true with the current flag, since originator validation is
                            // switched off.
                            if (originatorVerified)
                            {
                                originator.Add("originatorDetail", originatorDetail);
                                jsonObj.Add("id", NotificationSchemaId);
                                jsonObj.Add("version", "1.2.0");
                                jsonObj.Add("originator", originator);
                                // The events array is added even when every event was rejected.
                                jsonObj.Add("events", jaEvents);

                                // Metadata
                                CdmJsonObj metadata = new CdmJsonObj()
                                {
                                    { "ackToken", Guid.NewGuid().ToString() }
                                };

                                // A fresh GUID each call, so every payload carries a distinct
                                // ackToken.
                                jsonObj.Add("metadata", metadata);
                                if (_validatePayload)
                                {
                                    // Unlike the event and originator checks, no schema id is
                                    // passed here.
                                    originatorVerified = validator.Validate(jsonObj);
                                }
                                if (originatorVerified == false)
                                {
                                    Log.Error("Failed to validate payload against " + NotificationSchemaId);
                                    // Validation failure yields null rather than a partial
                                    // payload.
                                    jsonObj = null;
                                }
                            }
                            else
                            {
                                jsonObj = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            Log.Error("Failed to generate payload " + OriginatorDetailType);
                        }

                        // Returns the completed payload, or null when originator or payload
                        // validation failed.
                        return jsonObj;
                    }
                }
            }
        }
    }
}
