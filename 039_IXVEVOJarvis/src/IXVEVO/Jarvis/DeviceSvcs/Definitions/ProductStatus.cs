using System.Collections.Generic;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// One status of the printer (LEDM ProductStatusDyn Status), e.g. StatusCategory "ready".
    /// </summary>
    public class ProductStatus
    {
        public string StatusCategory { get; set; }

        public string LocString { get; set; }
    }

    /// <summary>
    /// The printer's current alerts (LEDM ProductStatusDyn AlertTable).
    /// </summary>
    public class ProductAlertTable
    {
        public string StrModificationNumber { get; set; }

        public List<ProductAlert> ProductAlertsList { get; set; } = new List<ProductAlert>();
    }

    public class ProductAlert
    {
        /// <summary>
        /// The alert's name (LEDM ProductStatusAlertID), e.g. "cartridgeMissing".
        /// </summary>
        public string ProductStatusAlertId { get; set; }
        public string StringId { get; set; }
        public string Severity { get; set; }
        public int Priority { get; set; }
        public int SequenceNumber { get; set; }
        public string ResourceURI { get; set; }
        public string ResourceType { get; set; }
        public ProductAlertDetails ProductAlertDetails { get; set; } = new ProductAlertDetails();
    }

    /// <summary>
    /// The details that an alert names, by detail name (e.g. AlertDetailsMarkerColor = "Cyan").
    /// </summary>
    public class ProductAlertDetails
    {
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// One supply of the printer (LEDM ConsumableConfigDyn ConsumableInfo).
    /// </summary>
    public class SupplyData
    {
        public string SupplyType { get; set; }
        public string SupplyLabelCode { get; set; }
        public string SlotIdentifier { get; set; }
        public string SupplyColor { get; set; }
        public string SupplyState { get; set; }
        public double PercentageLevelRemaining { get; set; }
    }
}
