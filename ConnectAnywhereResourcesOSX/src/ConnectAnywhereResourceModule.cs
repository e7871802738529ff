/*
 * Defines the ConnectAnywhere resource module, binding its module id and a relative resource path.
 */
using HPResourceInstance.Abstractions;

namespace ConnectAnywhereResources.OSX
{
    public class ConnectAnywhereResourceModule : ResourceModule
    {
        public ConnectAnywhereResourceModule() 
            : base(ResourceModuleId.ConnectAnywhere)
        {
            // Assigned after the base constructor runs, so this value replaces anything the base
            // set.
            RelativePath = ".Localization.Resources";
        }
    }
}
