/*
 * Declares a resource module bound to the Ews module id, with a fixed relative localization
 * resources path.
 */
using HPResourceInstance.Abstractions;

namespace PrinterHomePageEwsResources
{
    public class PrinterHomePageEwsResourceModule : ResourceModule
    {
        public PrinterHomePageEwsResourceModule()
            : base(ResourceModuleId.Ews)
        {
            // Runs after the base constructor has received the Ews id.
            RelativePath = ".Localization.Resources";
        }
    }
}
