/*
 * Defines a resource module bound to the SupplyDetail identifier, setting its localization
 * resource path when constructed.
 */
using HPResourceInstance.Abstractions;

namespace SupplyDetailResources.OSX {

    /// <summary>
    /// Supply detail resource module.
    /// </summary>
    public class SupplyDetailResourceModule : ResourceModule {

        public SupplyDetailResourceModule()
            : base (ResourceModuleId.SupplyDetail) {
            // Set after the base constructor has run, so this value replaces any path the base
            // assigned.
            RelativePath = ".Localization.Resources";
        }
    }
}
