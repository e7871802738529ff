/*
 * Defines a resource module for the ProductMaintenance module id, whose resources are found under
 * a relative localization path.
 */
using HPResourceInstance.Abstractions;

namespace ProductMaintenanceResources.OSX
{
    public class ProductMaintenanceResourceModule : ResourceModule
    {
        public ProductMaintenanceResourceModule() : base(ResourceModuleId.ProductMaintenance)
        {
            this.RelativePath = ".Localization.Resources";
        }
    }
}
