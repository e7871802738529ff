namespace IXVEVO.ExtensionsVm.SmartTasks.Utils
{
    /// <summary>
    /// The app's one shortcuts (Smart Tasks) manager, registered in the container.
    /// </summary>
    public interface IShortcutsManager
    {
    }

    public class ShortcutsManager : IShortcutsManager
    {
    }
}
