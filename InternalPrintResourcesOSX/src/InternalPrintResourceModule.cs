/*
 * Defines a ResourceModule tagged with the InternalPrint id, setting its relative path to a fixed
 * localization resources location in the constructor.
 */
using HPResourceInstance.Abstractions;

namespace InternalPrintResources.OSX
{
    public class InternalPrintResourceModule : ResourceModule
    {
        public InternalPrintResourceModule() 
            : base(ResourceModuleId.InternalPrint)
        {
            this.RelativePath = ".Localization.Resources";           
        }        
    }
}
