/*
 * Subclasses ResourceModule with the activity center id and a fixed relative resource path.
 */
using HPResourceInstance.Abstractions;

namespace ActivityCenterResources.OSX
{
    public class ActivityCenterResourceModule : ResourceModule
    {
        public ActivityCenterResourceModule() : base(ResourceModuleId.ActivityCenter)
        {
            // Set after the base constructor runs, so that constructor cannot see this value.
            RelativePath = ".Localization.Resources";
        }
    }
}
