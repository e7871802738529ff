/*
 * Declares a resource module built with the OwsWebContent module id, whose RelativePath points at
 * ".Localization.Resources".
 */
using HPResourceInstance.Abstractions;

namespace OwsWebContentResources.OSX
{
    public class OwsWebContentResourceModule : ResourceModule
    {
        public OwsWebContentResourceModule() : base(ResourceModuleId.OwsWebContent)
        {
            RelativePath = ".Localization.Resources"; 
        }
    }
}
