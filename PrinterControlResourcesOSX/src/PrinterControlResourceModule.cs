/*
 * Defines a resource module identified as PrinterControl, whose constructor sets its relative path
 * to ".Localization.Resources".
 */
using HPResourceInstance.Abstractions;

namespace PrinterControlResources.OSX
{
    public class PrinterControlResourceModule : ResourceModule
    {
        public PrinterControlResourceModule() : base(ResourceModuleId.PrinterControl)
        {
            this.RelativePath = ".Localization.Resources";
        }
    }
}
