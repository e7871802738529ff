using HPResourceInstance.Abstractions;
namespace ShopForSuppliesResources.OSX
{
	public class ShopForSuppliesResourceModule : ResourceModule
	{
		public ShopForSuppliesResourceModule()
			:base(ResourceModuleId.ShopForSuppliesResourceModuleId)
		{
			
			// Relative path suffix, including its leading dot, where this module's localized
			// resources are located.
			RelativePath = ".Localization.Resources";
		}
	}
}
