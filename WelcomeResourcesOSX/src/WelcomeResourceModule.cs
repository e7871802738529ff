/*
 * Declares a resource module identified as Welcome, whose resources are found under a relative
 * localization path.
 */
using HPResourceInstance.Abstractions;

namespace WelcomeResources.OSX
{

    public class WelcomeResourceModule : ResourceModule
	{
        public WelcomeResourceModule() : base(ResourceModuleId.Welcome)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
