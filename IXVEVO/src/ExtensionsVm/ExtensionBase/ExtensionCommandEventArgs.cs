namespace IXVEVO.ExtensionsVm.ExtensionBase
{
    /// <summary>
    /// Navigation argument of a page that a command opens: where it was started from and what to do.
    /// </summary>
    public class ExtensionCommandEventArgs : IExtensionCommandEventArgs
    {
        public string LaunchFrom { get; set; }

        public string Action { get; set; }
    }
}
