namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    /// <summary>
    /// Which printer resource the debug view shows while the set-up reads it.
    /// </summary>
    public static class DebugVisualizationModel
    {
        public static string ResourceToVisualize { get; private set; }

        public static void SetResourceToVisualize(string resource)
        {
            ResourceToVisualize = resource;
        }
    }
}
