using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
        private readonly IBaseProtocolProvider _protocol;
        private readonly ILogHelper _logger;

        public HPLedmHandler(IBaseProtocolProvider protocol, ILogHelper logger)
        {
            _protocol = protocol;
            _logger = logger;
        }

        public async Task<StringResponseResult> GetResource(DeviceDataContract device, string path, DeviceOperationOptions options = null)
        {
            var result = await _protocol.SendAsync(device, "GET", path, null, null, options).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                _logger?.LogError($"LEDM GET {path}: {(int)result.StatusCode} {result.Error}");
                return null;
            }
            return result;
        }

        public async Task<ProductInfoContainer> GetProductInfo(DeviceDataContract device, DeviceOperationOptions options = null)
        {
            var result = await GetResource(device, DeviceResourcePaths.LedmProductConfigDyn, options).ConfigureAwait(false);
            XDocument doc = Parse(result?.Content);
            if (doc == null)
            {
                return null;
            }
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
            if (DateTime.TryParse(Value(doc, "Date"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime fwDate))
            {
                info.FirmwareDate = fwDate;
            }
            info.IsPasswordSet = Enum.TryParse(Value(doc, "PasswordStatus"), true, out PasswordStatusEnum password) ? password : PasswordStatusEnum.Unknown;
            return info;
        }

        public async Task<bool> GetProductStatus(DeviceDataContract device, List<ProductStatus> statusList, ProductAlertTable alertTable)
        {
            var result = await GetResource(device, DeviceResourcePaths.LedmProductStatusDyn).ConfigureAwait(false);
            XDocument doc = Parse(result?.Content);
            if (doc == null)
            {
                return false;
            }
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
                var table = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "AlertTable");
                alertTable.StrModificationNumber = Value(table, "ModificationNumber");
                foreach (var alert in Elements(table, "Alert"))
                {
                    var productAlert = new ProductAlert
                    {
                        ProductStatusAlertId = Value(alert, "ProductStatusAlertID"),
                        StringId = Value(alert, "StringId"),
                        Severity = Value(alert, "Severity"),
                        Priority = ToInt(Value(alert, "AlertPriority")),
                        SequenceNumber = ToInt(Value(alert, "SequenceNum")),
                        ResourceURI = Value(alert, "ResourceURI"),
                        ResourceType = Value(alert, "ResourceType"),
                    };
                    foreach (var detail in Elements(alert, "AlertDetails").SelectMany(d => d.Elements()))
                    {
                        productAlert.ProductAlertDetails.Values[detail.Name.LocalName] = detail.Value;
                    }
                    alertTable.ProductAlertsList.Add(productAlert);
                }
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
            return Elements(doc.Root, "ConsumableInfo").Select(c => new SupplyData
            {
                SupplyType = Value(c, "ConsumableTypeEnum"),
                SupplyLabelCode = Value(c, "ConsumableLabelCode"),
                SlotIdentifier = Value(c, "ConsumableStation"),
                SupplyColor = Value(c, "MarkerColor"),
                SupplyState = Value(c, "ConsumableState"),
                PercentageLevelRemaining = ToInt(Value(c, "ConsumablePercentageLevelRemaining")),
            }).ToList();
        }

        private XDocument Parse(string xml)
        {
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

        private static IEnumerable<XElement> Elements(XContainer parent, string localName)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static string Value(XContainer parent, string localName)
        {
            return Elements(parent, localName).FirstOrDefault()?.Value?.Trim();
        }

        private static int ToInt(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        }
    }
}
