/*
 * Resource module bound to the HelpAbout id, with its resources set under a relative path.
 */
using HPResourceInstance.Abstractions;

namespace HelpResources.OSX
{
    public class HelpResourceModule : ResourceModule
    {
        public HelpResourceModule() : base(ResourceModuleId.HelpAbout)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
