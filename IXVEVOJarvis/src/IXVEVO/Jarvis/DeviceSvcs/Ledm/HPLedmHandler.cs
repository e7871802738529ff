/*
 * Talks to a printer's LEDM resources over the injected protocol provider and turns their XML into
 * the program's data types. GetResource and GetDocument send a GET, log a failed answer and yield
 * null, and Parse turns a body into an XDocument. The typed readers (product info, status with
 * alerts, supplies) walk that document with the static helpers Elements and Value. These match
 * elements at any depth by local name and ignore namespaces, so a missing element just gives null,
 * 0 or a fallback. SetValues reads, changes and writes back: a GET, then SetValue for each key,
 * then PutDocument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.Ledm
{
    /// <summary>
    /// LEDM resources are read by element local name, so any of the schema versions that printers
    /// serve (they differ in namespaces) is understood.
    /// </summary>
    public class HPLedmHandler : ILedmHandler
    {
        /// <summary>
        /// Every request goes through this provider; the handler holds no per-device state, since
        /// the device travels with each call.
        /// </summary>
        private readonly IBaseProtocolProvider _protocol;
        /// <summary>
        /// May be null: every log call goes through ?., so a handler without a logger stays silent
        /// on failures.
        /// </summary>
        private readonly ILogHelper _logger;

        public HPLedmHandler(IBaseProtocolProvider protocol, ILogHelper logger)
        {
            _protocol = protocol;
            _logger = logger;
        }

        /// <summary>
        /// The token is passed on to SendAsync. Any answer that IsSuccess rejects is logged with
        /// its status code and error and becomes null, so callers need only a null check.
        /// </summary>
        public async Task<StringResponseResult> GetResource(DeviceDataContract device, string path, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken))
        {
            var result = await _protocol.SendAsync(device, "GET", path, null, null, options, token).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                _logger?.LogError($"LEDM GET {path}: {result.StatusCode} {result.Error}");
                return null;
            }
            return result;
        }

        /// <summary>
        /// setResult sees the raw response before the success check, failed ones included, so a
        /// caller can read the status code even when null is returned. A null return covers a
        /// failed request as well as a body that is empty or not XML.
        /// </summary>
        public async Task<XDocument> GetDocument(DeviceDataContract device, string path, DeviceOperationOptions options = null, Action<StringResponseResult> setResult = null)
        {
            var result = await _protocol.SendAsync(device, "GET", path, null, null, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            if (!result.IsSuccess)
            {
                _logger?.LogError($"LEDM GET {path}: {result.StatusCode} {result.Error}");
                return null;
            }
            return Parse(result.Content);
        }

        public async Task<bool> PutDocument(DeviceDataContract device, string path, XDocument document, DeviceOperationOptions options = null, string method = "PUT")
        {
            // XDocument.ToString writes no XML declaration, and DisableFormatting drops
            // indentation, so the body is the bare element tree in UTF-8.
            byte[] body = Encoding.UTF8.GetBytes(document.ToString(SaveOptions.DisableFormatting));
            // method lets the same call send a verb other than PUT; the body is always labelled
            // with the XML content type.
            var result = await _protocol.SendAsync(device, method, path, DeviceResourcePaths.XmlContentType, body, options).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                _logger?.LogError($"LEDM {method} {path}: {result.StatusCode} {result.Error}");
            }
            return result.IsSuccess;
        }

        public async Task<bool> SetValues(DeviceDataContract device, string path, IDictionary<string, string> values, DeviceOperationOptions options = null)
        {
            // The printer's current document serves as the template, so elements the caller does
            // not name go back unchanged.
            XDocument doc = await GetDocument(device, path, options).ConfigureAwait(false);
            if (doc == null)
            {
                // A failed or non-XML GET means nothing is written.
                return false;
            }
            foreach (var value in values)
            {
                // Each key is an element local name; one that is absent is appended under the root
                // (see SetValue). An empty dictionary still PUTs the document back as read.
                SetValue(doc.Root, value.Key, value.Value);
            }
            return await PutDocument(device, path, doc, options).ConfigureAwait(false);
        }

        public async Task<ProductInfoContainer> GetProductInfo(DeviceDataContract device, DeviceOperationOptions options = null, CancellationToken token = default(CancellationToken))
        {
            var result = await GetResource(device, DeviceResourcePaths.LedmProductConfigDyn, options, token).ConfigureAwait(false);
            // result may be null; result?.Content is then null, which Parse also turns into null,
            // so one check covers both failures.
            XDocument doc = Parse(result?.Content);
            if (doc == null)
            {
                return null;
            }
            // Properties of missing elements stay null; each Value takes the first element of that
            // local name anywhere in the document. TimeStamp is the local time of the read.
            var info = new ProductInfoContainer
            {
                ProductConfigDynAsString = result.Content,
                TimeStamp = DateTime.Now,
                ModelName = Value(doc, "MakeAndModel"),
                ModelNameFamily = Value(doc, "MakeAndModelFamily"),
                DeviceDescription = Value(doc, "Description"),
                ProductNumber = Value(doc, "ProductNumber"),
                SerialNumber = Value(doc, "SerialNumber"),
                Uuid = Value(doc, "UUID"),
                DeviceLocation = Value(doc, "DeviceLocation"),
                FirmwareVersion = Value(doc, "Revision"),
                DeviceLanguage = Value(doc, "DeviceLanguage"),
                CountryAndRegionName = Value(doc, "CountryAndRegionName"),
            };
            // A date with no offset is taken as UTC, and the result is converted to UTC. A missing
            // or unparsable date leaves FirmwareDate untouched.
            if (DateTime.TryParse(Value(doc, "Date"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime fwDate))
            {
                info.FirmwareDate = fwDate;
            }
            // Enum.TryParse ignores case here; a missing or unknown value gives Unknown.
            info.IsPasswordSet = Enum.TryParse(Value(doc, "PasswordStatus"), true, out PasswordStatusEnum password) ? password : PasswordStatusEnum.Unknown;
            string fax = Value(doc, "FaxSupport");
            // There are three outcomes: an absent element gives Unknown, exactly "enabled" or
            // "true" gives Enable, and any other text, including a different case, gives Disable.
            info.IsFaxSupported = fax == null ? EnableDisableEnum.Unknown : fax == "enabled" || fax == "true" ? EnableDisableEnum.Enable : EnableDisableEnum.Disable;
            // When nothing matches, ParseEnum falls back to default, the enum's zero value.
            info.ControlPanelAccess = ParseEnum<ControlPanelAccessEnum>(Value(doc, "ControlPanelAccess"));
            return info;
        }

        public async Task<bool> GetProductStatus(DeviceDataContract device, List<ProductStatus> statusList, ProductAlertTable alertTable)
        {
            var result = await GetResource(device, DeviceResourcePaths.LedmProductStatusDyn).ConfigureAwait(false);
            // A failed GET and a non-XML body both reach ReadProductStatus as a null document,
            // which answers false.
            return ReadProductStatus(Parse(result?.Content), statusList, alertTable);
        }

        /// <summary>
        /// Reads the statuses and the alert table of a ProductStatusDyn document.
        /// </summary>
        public static bool ReadProductStatus(XDocument doc, List<ProductStatus> statusList, ProductAlertTable alertTable)
        {
            // false only when there is no document; an empty document still returns true with
            // nothing added.
            if (doc == null)
            {
                return false;
            }
            // Elements searches all descendants, so Status elements nested anywhere are collected
            // in document order. statusList may be null; the loop still runs, but nothing is kept.
            foreach (var status in Elements(doc.Root, "Status"))
            {
                statusList?.Add(new ProductStatus
                {
                    StatusCategory = Value(status, "StatusCategory"),
                    LocString = Value(status, "LocString"),
                });
            }
            if (alertTable != null)
            {
                // With no AlertTable, table is null; Value and Elements accept null, so the
                // modification number becomes null and no alert is added.
                var table = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "AlertTable");
                alertTable.StrModificationNumber = Value(table, "ModificationNumber");
                // Alerts are appended after any entries already in the list.
                alertTable.ProductAlertsList.AddRange(Elements(table, "Alert").Select(ToAlert));
            }
            return true;
        }

        public async Task<List<SupplyData>> GetSupplies(DeviceDataContract device)
        {
            var result = await GetResource(device, DeviceResourcePaths.LedmConsumableConfigDyn).ConfigureAwait(false);
            XDocument doc = Parse(result?.Content);
            if (doc == null)
            {
                return null;
            }
            // There is one SupplyData per ConsumableInfo element, in document order. A missing or
            // non-numeric level reads as 0 through ToInt. PendingActionData exists only when a
            // ConsumableStateAction element sits anywhere inside. Its SupplyColor comes from the
            // label code (e.g. "K" gives Black), not from MarkerColor.
            return Elements(doc.Root, "ConsumableInfo").Select(c => new SupplyData
            {
                SupplyType = Value(c, "ConsumableTypeEnum"),
                SupplyLabelCode = Value(c, "ConsumableLabelCode"),
                SlotIdentifier = Value(c, "ConsumableStation"),
                SupplyColor = Value(c, "MarkerColor"),
                SupplyState = Value(c, "ConsumableState"),
                PercentageLevelRemaining = ToInt(Value(c, "ConsumablePercentageLevelRemaining")),
                PendingActionData = Elements(c, "ConsumableStateAction").Any() ? new PendingConsumableActionData
                {
                    AcknowledgementType = Value(c, "AcknowledgementType"),
                    SupplyColor = ToLabelCode(Value(c, "ConsumableLabelCode")),
                    SupplyState = Value(c, "ConsumableState"),
                    SupportMsg = Value(c, "SupportMsg"),
                    DefaultAction = ParseEnum<ConsumableStateActionEnum>(Value(c, "ConsumableStateAction")),
                } : null,
            }).ToList();
        }

        /// <summary>
        /// An LEDM Alert element as the program reads it; each detail is kept under the detail of
        /// the same name (AlertDetailsJamLocation, AlertDetailsJamLocationType, … alike).
        /// </summary>
        public static ProductAlert ToAlert(XElement alert)
        {
            // Severity falls back to Information when missing or unmatched; the other enum fields
            // fall back to their zero value.
            var productAlert = new ProductAlert
            {
                ProductStatusAlertId = ParseEnum<ProductStatusAlertIDEnum>(Value(alert, "ProductStatusAlertID")),
                StringId = Value(alert, "StringId"),
                Severity = ParseEnum(Value(alert, "Severity"), AlertSeverity.Information),
                Priority = Value(alert, "AlertPriority"),
                SequenceNumber = Value(alert, "SequenceNum"),
                ResourceURI = Value(alert, "ResourceURI"),
                ResourceType = Value(alert, "ResourceType"),
            };
            // Details are merged into the object the new ProductAlert already holds.
            var details = productAlert.ProductAlertDetails;
            // Every child of every AlertDetails element is one detail.
            foreach (var detail in Elements(alert, "AlertDetails").SelectMany(d => d.Elements()))
            {
                // Element names and enum member names are compared after DetailName reduces them.
                // Element "AlertDetailsMediaTypeEnum" becomes "MediaTypeEnum", then "MediaType",
                // then "Media", which is the same as member AlertDetailsMediaType reduced.
                string name = DetailName(detail.Name.LocalName);
                // FirstOrDefault gives the enum's zero value when no member's reduced name
                // matches.
                var type = ((AlertDetailTypeEnum[])Enum.GetValues(typeof(AlertDetailTypeEnum))).FirstOrDefault(t => DetailName(t.ToString()) == name);
                string value = detail.Value.Trim();
                switch (type)
                {
                    // Marker colour, marker location and user action may repeat: each list is
                    // created on first use and every occurrence is appended in order. The other
                    // details keep the last value seen.
                    case AlertDetailTypeEnum.AlertDetailsMarkerColor:
                        (details.AlertDetailsMarkerColor = details.AlertDetailsMarkerColor ?? new List<string>()).Add(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsMarkerLocation:
                        (details.AlertDetailsMarkerLocation = details.AlertDetailsMarkerLocation ?? new List<string>()).Add(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailUserActionType:
                        (details.AlertDetailUserActionType = details.AlertDetailUserActionType ?? new List<UserAction>()).Add(ParseEnum<UserAction>(value));
                        break;
                    case AlertDetailTypeEnum.AlertDetailsConsumableType:
                        // The printer's "ink" maps to Inkjet; any other value goes through
                        // ParseEnum.
                        details.AlertDetailsConsumableType = value == "ink" ? AlertDetailsConsumableTypeEnum.Inkjet : ParseEnum<AlertDetailsConsumableTypeEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsDoorCoverLocationType:
                        details.AlertDetailsDoorCoverLocationType = ParseEnum<AlertDetailsDoorCoverLocationEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsJamLocationType:
                        details.AlertDetailsJamLocationType = ParseEnum<AlertDetailsJamLocationEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsJamClearAccessLocationType:
                        details.AlertDetailsJamClearAccessLocationType = ParseEnum<AlertDetailsJamLocationEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsOutputBinType:
                        details.AlertDetailsOutputBinType = ParseEnum<AlertDetailsInputBinEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsInputBinType:
                        details.AlertDetailsInputBinType = ParseEnum<AlertDetailsInputBinEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsMediaType:
                        details.AlertDetailsMediaType = ParseEnum<AlertDetailsMediaTypeEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsMediaSize:
                        details.AlertDetailsMediaSize = ParseEnum<AlertDetailsMediaSizeEnum>(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailLocationString:
                        details.AlertDetailLocationString = value;
                        break;
                    case AlertDetailTypeEnum.AlertDetailsSupportMsgCode:
                        // A non-numeric code becomes 0.
                        details.AlertDetailsSupportMsgCode = ToInt(value);
                        break;
                    case AlertDetailTypeEnum.AlertDetailsSubscriptionError:
                        details.AlertDetailsSubscriptionError = ParseEnum<AlertDetailsSubscriptionErrorEnum>(value);
                        break;
                    default:
                        // continue skips the bookkeeping below, so a detail of an unhandled type
                        // is not listed in AlertDetailsTypesList.
                        continue;
                }
                // Each type is recorded once, in order of first appearance, even when the detail
                // repeats.
                if (!productAlert.AlertDetailsTypesList.Contains(type))
                {
                    productAlert.AlertDetailsTypesList.Add(type);
                }
            }
            return productAlert;
        }

        /// <summary>
        /// The value of T whose name matches, case and underscores aside; otherwise fallback.
        /// </summary>
        public static T ParseEnum<T>(string value, T fallback = default(T)) where T : struct, Enum
        {
            // null compares as empty. "Out_Of_Paper" and a member OutOfPaper both reduce to the
            // same text and match, whatever the case.
            string key = (value ?? string.Empty).Replace("_", string.Empty);
            foreach (string candidate in Enum.GetNames(typeof(T)))
            {
                if (string.Equals(candidate.Replace("_", string.Empty), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Names are tried in Enum.GetNames order, so when two reduce alike the first
                    // wins.
                    return Enum.Parse<T>(candidate);
                }
            }
            return fallback;
        }

        /// <summary>
        /// Reduces an alert detail name to its core so that element names and AlertDetailTypeEnum
        /// member names can be compared.
        /// </summary>
        private static string DetailName(string name)
        {
            // "AlertDetails" is tested first because it also starts with "AlertDetail".
            // "AlertDetailLocationString" loses 11 characters and becomes "LocationString".
            name = name.StartsWith("AlertDetails", StringComparison.Ordinal) ? name.Substring(12)
                : name.StartsWith("AlertDetail", StringComparison.Ordinal) ? name.Substring(11) : name;
            // Each suffix is checked once, in this order, so several can come off:
            // "LocationString" becomes "Location", and "MediaTypeEnum" becomes "MediaType" and
            // then "Media".
            foreach (string suffix in new[] { "Enum", "Type", "String" })
            {
                // The length test keeps a name equal to a suffix, such as "Type", from becoming
                // empty.
                if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                {
                    name = name.Substring(0, name.Length - suffix.Length);
                }
            }
            return name;
        }

        /// <summary>
        /// Sets the first element of that local name under scope; one that is missing is added to
        /// scope, in scope's namespace.
        /// </summary>
        public static void SetValue(XElement scope, string localName, string value)
        {
            // Elements searches all depths, so the first match may sit deep inside scope; a new
            // element, however, is always a direct child appended last.
            var element = Elements(scope, localName).FirstOrDefault();
            if (element == null)
            {
                scope.Add(element = new XElement(scope.Name.Namespace + localName));
            }
            // null writes an empty element; setting Value replaces any child nodes of the element
            // with this text.
            element.Value = value ?? string.Empty;
        }

        private XDocument Parse(string xml)
        {
            // An empty or whitespace body returns null without logging; only malformed XML is
            // logged.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            try
            {
                return XDocument.Parse(xml);
            }
            catch (XmlException ex)
            {
                _logger?.LogException("LEDM resource is no XML", ex);
                return null;
            }
        }

        public static IEnumerable<XElement> Elements(XContainer parent, string localName)
        {
            // A null parent yields nothing, which lets callers chain lookups on elements that may
            // be missing. Descendants never includes parent itself.
            return parent == null ? Enumerable.Empty<XElement>() : parent.Descendants().Where(e => e.Name.LocalName == localName);
        }

        public static string Value(XContainer parent, string localName)
        {
            // Takes the first match in document order and its text content (all descendant text
            // joined), trimmed; null when absent.
            return Elements(parent, localName).FirstOrDefault()?.Value?.Trim();
        }

        public static int ToInt(string value)
        {
            // The Integer style allows surrounding whitespace and a leading sign. Anything else,
            // including null or a number out of int range, gives 0.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        }

        /// <summary>
        /// Keys ignore case, so "pk" and "PK" both map.
        /// </summary>
        private static readonly Dictionary<string, ConsumableLableCodesEnum> LabelCodes = new Dictionary<string, ConsumableLableCodesEnum>(StringComparer.OrdinalIgnoreCase)
        {
            { "K", ConsumableLableCodesEnum.Black },
            { "PK", ConsumableLableCodesEnum.PhotoBlack },
            { "C", ConsumableLableCodesEnum.Cyan },
            { "M", ConsumableLableCodesEnum.Magenta },
            { "Y", ConsumableLableCodesEnum.Yellow },
            { "CMY", ConsumableLableCodesEnum.CyanMagentaYellow },
        };

        /// <summary>
        /// The label code of an LEDM ConsumableLabelCode ("K", "CMY", … or the colour's name);
        /// null for a code that names none.
        /// </summary>
        public static ConsumableLableCodesEnum? ToLabelCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            // Short codes are tried first, then member names in any case, e.g. "magenta" gives
            // Magenta.
            if (LabelCodes.TryGetValue(code, out ConsumableLableCodesEnum label))
            {
                return label;
            }
            foreach (ConsumableLableCodesEnum candidate in Enum.GetValues(typeof(ConsumableLableCodesEnum)))
            {
                if (string.Equals(candidate.ToString(), code, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
            // null both for an empty code and for an unknown one.
            return null;
        }
    }
}
