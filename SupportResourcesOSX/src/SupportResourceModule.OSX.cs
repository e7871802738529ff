/*
 * Declares the Support resource module, passing its id to the base and setting its relative
 * resource path.
 */
using HPResourceInstance.Abstractions;

namespace SupportResources.OSX
{
    public class SupportResourceModule : ResourceModule
    {
        public SupportResourceModule() : base(ResourceModuleId.Support)
        {
            this.RelativePath = ".Localization.Resources";
        }
    }
}
