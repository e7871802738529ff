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
    /// Why the printer is in its state (IPP printer-state-reasons, or what the program set).
    /// </summary>
    public class DevicePrinterState
    {
        public StatusType StateReasons { get; set; }

        public override string ToString()
        {
            return StateReasons.ToString();
        }
    }

    /// <summary>
    /// The printer's current alerts (LEDM ProductStatusDyn AlertTable).
    /// </summary>
    public class ProductAlertTable
    {
        public string StrModificationNumber { get; set; }

        public List<ProductAlert> ProductAlertsList { get; set; } = new List<ProductAlert>();
    }

    /// <summary>
    /// One alert of the printer (LEDM ProductStatusDyn or ConsumableConfigDyn Alert). Priority and
    /// SequenceNumber are kept as the printer wrote them.
    /// </summary>
    public class ProductAlert
    {
        public ProductStatusAlertIDEnum ProductStatusAlertId { get; set; }
        public string StringId { get; set; }
        public AlertSeverity Severity { get; set; } = AlertSeverity.Information;
        public string Priority { get; set; }
        public string SequenceNumber { get; set; }
        public string ResourceURI { get; set; }
        public string ResourceType { get; set; }

        /// <summary>
        /// Which details the printer gave with the alert.
        /// </summary>
        public List<AlertDetailTypeEnum> AlertDetailsTypesList { get; set; } = new List<AlertDetailTypeEnum>();

        public ProductAlertDetails ProductAlertDetails { get; set; } = new ProductAlertDetails();
    }

    /// <summary>
    /// The details of an alert (LEDM AlertDetails), each under the name the printer gives it.
    /// </summary>
    public class AlertDetails
    {
        public List<string> AlertDetailsMarkerColor { get; set; }
        public List<string> AlertDetailsMarkerLocation { get; set; }
        public List<UserAction> AlertDetailUserActionType { get; set; }
        public AlertDetailsConsumableTypeEnum AlertDetailsConsumableType { get; set; }
        public AlertDetailsDoorCoverLocationEnum AlertDetailsDoorCoverLocationType { get; set; }
        public AlertDetailsJamLocationEnum AlertDetailsJamLocationType { get; set; }
        public AlertDetailsJamLocationEnum AlertDetailsJamClearAccessLocationType { get; set; }
        public AlertDetailsInputBinEnum AlertDetailsOutputBinType { get; set; }
        public AlertDetailsInputBinEnum AlertDetailsInputBinType { get; set; }
        public AlertDetailsMediaTypeEnum AlertDetailsMediaType { get; set; }
        public AlertDetailsMediaSizeEnum AlertDetailsMediaSize { get; set; }
        public string AlertDetailLocationString { get; set; }
        public int AlertDetailsSupportMsgCode { get; set; }
        public AlertDetailsSubscriptionErrorEnum AlertDetailsSubscriptionError { get; set; }
    }

    public class ProductAlertDetails : AlertDetails
    {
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

        /// <summary>
        /// The state of the supply that waits for the user's answer; null when none does.
        /// </summary>
        public PendingConsumableActionData PendingActionData { get; set; }
    }
}
