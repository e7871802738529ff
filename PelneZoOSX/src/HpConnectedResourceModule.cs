using HPResourceInstance.Abstractions;

namespace PelneZo.OSX
{
    /// <summary>
    /// Module registered under the PelneZo id, with resources at a relative path.
    /// </summary>
    public class HpConnectedResourceModule : ResourceModule
    {
        public HpConnectedResourceModule()
            : base(ResourceModuleId.PelneZo)
        {
            // Relative path for localized text, not an absolute file path.
            RelativePath = ".Localization.Resources";
        }
    }
}
