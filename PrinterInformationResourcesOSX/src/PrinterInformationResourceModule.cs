/*
 * Defines the printer information resource module, passing its module id to the base and setting a
 * relative localization resources path.
 */
using HPResourceInstance.Abstractions;

namespace PrinterInformationResources.OSX
{
	public class PrinterInformationResourceModule : ResourceModule
	{
		public PrinterInformationResourceModule()
			: base (ResourceModuleId.PrinterInformation)
		{
			this.RelativePath = ".Localization.Resources";
		}
	}
}
