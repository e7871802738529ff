using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.VirtualAlerts
{
    /// <summary>
    /// Message status a count or list query asks for. Unread is New and Counted together.
    /// </summary>
    public enum MessageType
    {
        All,
        New,
        Counted,
        Listed,
        Read,
        Unread
    }

    /// <summary>
    /// What the user did that makes the app ask for promotions.
    /// </summary>
    public enum ActionType
    {
        PrinterSelected,
        SuppliesSelected
    }

    /// <summary>
    /// Promotions of the message notification service for the selected printer.
    /// </summary>
    public interface IVirtualAlerts
    {
        Task<int> CheckForPromotions(MessageType msgType, ActionType actionType, bool sendLedmData);
    }
}
