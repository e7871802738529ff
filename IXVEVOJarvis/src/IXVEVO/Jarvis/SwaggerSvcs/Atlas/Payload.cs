namespace IXVEVO.Jarvis.SwaggerSvcs.Atlas
{
    /// <summary>
    /// One message of the notification service, as the message lists of 032 NotificationsUtils
    /// hold it (none of its members is read).
    /// </summary>
    public class Payload
    {
    }
}
