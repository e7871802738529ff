/*
 * Declares a resource module tagged with the ActionCenter id, whose resources sit under a relative
 * localization path.
 */
using HPResourceInstance.Abstractions;

namespace ActionCenterResources.OSX
{
    public class ActionCenterResourceModule : ResourceModule
    {
        public ActionCenterResourceModule() : base(ResourceModuleId.ActionCenter)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
