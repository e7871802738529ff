/*
 * Defines the resource module for ResourceModuleId.OobeSetup, with its RelativePath set to
 * ".Localization.Resources".
 */
using HPResourceInstance.Abstractions;

namespace OobeSetupResources.OSX
{
    public class OobeSetupResourceModule : ResourceModule
    {
        public OobeSetupResourceModule() : base(ResourceModuleId.OobeSetup)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
