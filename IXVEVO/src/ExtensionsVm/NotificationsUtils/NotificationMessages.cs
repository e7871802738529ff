namespace IXVEVO.ExtensionsVm.NotificationsUtils
{
    /// <summary>
    /// The notification messages a screen keeps (BaseViewController.NotificationMessageInst).
    /// </summary>
    public class NotificationMessages
    {
    }
}
