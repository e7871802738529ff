/*
 * Defines a resource module tied to the PrinterSettings module id, with its relative path set to
 * the localization resources.
 */
namespace PrinterSettingsResources.OSX {
  public class PrinterSettingsResourceModule: HPResourceInstance.Abstractions.ResourceModule {
     public PrinterSettingsResourceModule (): base(HPResourceInstance.Abstractions.ResourceModuleId.PrinterSettings) {
      RelativePath = ".Localization.Resources";
    }
  }
}
