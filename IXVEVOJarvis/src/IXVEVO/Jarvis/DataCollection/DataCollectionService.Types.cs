/*
 * Holds the data types that DataCollectionService passes around. ValveControllerMetaData describes
 * the sender and turns into JSON or a dictionary without its unset values. The CDM and LEDM
 * objects carry printer trees. ValveFilterError is an exception that also renders itself as
 * compact JSON. DataValveCDMEvent stamps its own creation time and lays itself out as event data.
 * ControlledData.DataAllowedResult is a closed pair of outcomes, Success or Failure.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DataCollection
{
    public partial class DataCollectionService
    {
        /// <summary>
        /// Who sends the data: the data valve answers for this app, device and account.
        /// </summary>
        public class ValveControllerMetaData
        {
            /// <summary>
            /// Any argument may be null. A null value is not stored as an empty or default value
            /// but is dropped from ToJObject and from ToDictionary.
            /// </summary>
            public ValveControllerMetaData(string assetUnit, string assetId, string appInstanceId, string deviceId, string assetType,
                string accountLoginId, string stratusUserId, string tenantId, string modelNumber, string edgeType)
            {
                AssetUnit = assetUnit;
                AssetId = assetId;
                AppInstanceId = appInstanceId;
                DeviceId = deviceId;
                AssetType = assetType;
                AccountLoginId = accountLoginId;
                StratusUserId = stratusUserId;
                TenantId = tenantId;
                ModelNumber = modelNumber;
                EdgeType = edgeType;
            }

            public string AssetUnit { get; }

            public string AssetId { get; }

            public string AppInstanceId { get; }

            public string DeviceId { get; }

            public string AssetType { get; }

            public string AccountLoginId { get; }

            public string StratusUserId { get; }

            public string TenantId { get; }

            public string ModelNumber { get; }

            public string EdgeType { get; }

            /// <summary>
            /// The values that are set, under camel-case names.
            /// </summary>
            public Dictionary<string, object> ToDictionary()
            {
                // Built from ToJObject, so the dictionary gets the same camel-case names, the same
                // order and the same skipping of nulls. For example, with only AssetId "a1" and
                // DeviceId "d1" set, the result is {assetId: "a1", deviceId: "d1"}. Each value
                // goes back to a plain string through the JValue cast.
                var dictionary = new Dictionary<string, object>();
                foreach (var property in ToJObject().Properties())
                {
                    dictionary[property.Name] = (string)property.Value;
                }
                return dictionary;
            }

            internal JObject ToJObject()
            {
                var json = new JObject();
                // Leaves out a null property entirely instead of writing it as JSON null. An empty
                // string is not null, so it is still written. Properties appear in the order of
                // the Add calls below.
                void Add(string name, string value)
                {
                    if (value != null)
                    {
                        json[name] = value;
                    }
                }
                Add("assetUnit", AssetUnit);
                Add("assetId", AssetId);
                Add("appInstanceId", AppInstanceId);
                Add("deviceId", DeviceId);
                Add("assetType", AssetType);
                Add("accountLoginId", AccountLoginId);
                Add("stratusUserId", StratusUserId);
                Add("tenantId", TenantId);
                Add("modelNumber", ModelNumber);
                Add("edgeType", EdgeType);
                return json;
            }
        }

        /// <summary>
        /// A CDM tree of a printer and the tree's GUN (its resource name), the data category the
        /// valve answers for.
        /// </summary>
        public class CDMObject
        {
            public string TreeGun { get; set; }

            public string Tree { get; set; }
        }

        /// <summary>
        /// An LEDM tree (XML) of a printer and the address of its resource, the data category the
        /// valve answers for.
        /// </summary>
        public class LEDMObject
        {
            public string ResourceUri { get; set; }

            public string Tree { get; set; }
        }

        public enum ValveFilterErrorType
        {
            /// <summary>The valve does not let this data category through.</summary>
            NotAllowed,
            /// <summary>The valve has no rule for this data category.</summary>
            FilterNotFound,
            /// <summary>The tree is not the JSON or XML it should be.</summary>
            InvalidTree,
            /// <summary>The valve could not be asked.</summary>
            ServiceError
        }

        /// <summary>
        /// Why the data valve kept data back.
        /// </summary>
        public class ValveFilterError : Exception
        {
            /// <summary>
            /// The reason doubles as the exception's Message, so logs that print only Message still
            /// show it. DataCategory stays null when the caller has none.
            /// </summary>
            public ValveFilterError(ValveFilterErrorType errorType, string reason, string dataCategory = null, Exception innerException = null)
                : base(reason, innerException)
            {
                ErrorType = errorType;
                Reason = reason;
                DataCategory = dataCategory;
            }

            public ValveFilterErrorType ErrorType { get; }

            public string Reason { get; }

            public string DataCategory { get; }

            /// <summary>
            /// {"errorType", "reason", "dataCategory"}; verbose adds the cause.
            /// </summary>
            public string ToJson(bool isVerbose)
            {
                // Unlike ValveControllerMetaData, a null reason or data category is not left out
                // here. Newtonsoft's string-to-JToken conversion writes it as a JSON null, so all
                // three keys are always present.
                var json = new JObject
                {
                    ["errorType"] = ErrorType.ToString(),
                    ["reason"] = Reason,
                    ["dataCategory"] = DataCategory
                };
                // The cause is added only when verbose and only when an inner exception exists. It
                // is the inner exception's ToString, so it includes that exception's type and
                // stack trace.
                if (isVerbose && InnerException != null)
                {
                    json["cause"] = InnerException.ToString();
                }
                // Formatting.None gives a single line with no indentation.
                return json.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// The fields of one simpleUi telemetry event.
        /// </summary>
        public class SimpleUiEvent
        {
            public SimpleUiEvent(string action, string screenName, string activity, string screenPath, string screenMode,
                string controlName, string controlDetail, string actionAuxParams)
            {
                Action = action;
                ScreenName = screenName;
                Activity = activity;
                ScreenPath = screenPath;
                ScreenMode = screenMode;
                ControlName = controlName;
                ControlDetail = controlDetail;
                ActionAuxParams = actionAuxParams;
            }

            public string Action { get; set; }

            public string ScreenName { get; set; }

            public string Activity { get; set; }

            public string ScreenPath { get; set; }

            public string ScreenMode { get; set; }

            public string ControlName { get; set; }

            public string ControlDetail { get; set; }

            public string ActionAuxParams { get; set; }
        }

        /// <summary>
        /// One CDM telemetry event: its detail, its category (the data category that the valve
        /// answers for) and the schema of the detail.
        /// </summary>
        public class DataValveCDMEvent
        {
            /// <summary>
            /// The timestamp is taken here in UTC, so it records when the event object was created,
            /// not when it is later sent. The detail dictionary is kept as the caller's reference,
            /// not copied.
            /// </summary>
            public DataValveCDMEvent(Dictionary<object, object> eventDetail, string eventCategory, string eventDetailType)
            {
                EventDetail = eventDetail;
                EventCategory = eventCategory;
                EventDetailType = eventDetailType;
                DateTime = System.DateTime.UtcNow;
            }

            public Dictionary<object, object> EventDetail { get; }

            public string EventCategory { get; }

            public string EventDetailType { get; }

            public DateTime DateTime { get; }

            public Dictionary<object, object> ToEventData()
            {
                // T and Z are not format specifiers here and are written literally. The Z marks
                // UTC, which holds because the value comes from UtcNow. Milliseconds are kept to
                // three digits. The eventDetail entry points at the same dictionary as
                // EventDetail, so changes made to it after construction show up in the output.
                return new Dictionary<object, object>
                {
                    { "dateTime", DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") },
                    { "eventCategory", EventCategory },
                    { "eventDetailType", EventDetailType },
                    { "eventDetail", EventDetail }
                };
            }
        }

        /// <summary>
        /// The data valve's answers about data: whether it may go, and a printer's own filters.
        /// </summary>
        public static class ControlledData
        {
            public abstract class DataAllowedResult
            {
                /// <summary>
                /// A private constructor lets only the nested Success and Failure classes derive
                /// from this type. A result is therefore always one of those two.
                /// </summary>
                DataAllowedResult()
                {
                }

                public abstract bool GetSuccessValue();

                public abstract Exception GetErrorValue();

                public sealed class Success : DataAllowedResult
                {
                    readonly bool _allowed;

                    public Success(bool allowed)
                    {
                        _allowed = allowed;
                    }

                    /// <summary>
                    /// On Success the error value is null, and the boolean is the valve's own
                    /// answer: true means the data may go.
                    /// </summary>
                    public override bool GetSuccessValue() => _allowed;

                    public override Exception GetErrorValue() => null;
                }

                public sealed class Failure : DataAllowedResult
                {
                    readonly Exception _error;

                    public Failure(Exception error)
                    {
                        _error = error;
                    }

                    /// <summary>
                    /// A failure also reads as false here, so a caller that checks only
                    /// GetSuccessValue treats an error the same as a refusal. To tell them apart,
                    /// look for a non-null GetErrorValue.
                    /// </summary>
                    public override bool GetSuccessValue() => false;

                    public override Exception GetErrorValue() => _error;
                }
            }

            /// <summary>
            /// A printer registered with the valve, which then makes its filters.
            /// </summary>
            public class Printer
            {
                /// <summary>
                /// The four values are stored as given and none of them is checked. Per the class
                /// summary, the valve makes the printer's filters from these after registration.
                /// </summary>
                public Printer(string uuid, string countryRegion, string productNumber, string firmwareVersion)
                {
                    Uuid = uuid;
                    CountryRegion = countryRegion;
                    ProductNumber = productNumber;
                    FirmwareVersion = firmwareVersion;
                }

                public string Uuid { get; }

                public string CountryRegion { get; }

                public string ProductNumber { get; }

                public string FirmwareVersion { get; }
            }

            public class PrinterRequest
            {
                public string Href { get; set; }

                public string HttpRequestMethod { get; set; }
            }

            public class PrinterResponse
            {
                public string Tree { get; set; }

                public string ContentType { get; set; }
            }

            public class PrinterInfo
            {
                public string MakeAndModel { get; set; }

                public string ProductNumber { get; set; }

                public string SkuIdentifier { get; set; }

                public string FirmwareVersion { get; set; }

                public string CdmDiscoveryTree { get; set; }
            }
        }
    }
}
