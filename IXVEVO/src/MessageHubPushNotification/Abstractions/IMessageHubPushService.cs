using System.Threading.Tasks;

namespace IXVEVO.MessageHubPushNotification.Abstractions
{
    /// <summary>
    /// Push notifications of the message hub for this app instance.
    /// </summary>
    public interface IMessageHubPushService
    {
        Task<bool> Init();

        Task SubscribeToMessageHub();

        Task UnsubscribeFromMessageHub();
    }
}
