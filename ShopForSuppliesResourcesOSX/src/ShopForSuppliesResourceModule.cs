/*
 * Defines a resource module keyed to the supplies id, finding its resources under a
 * localization-relative path.
 */
using HPResourceInstance.Abstractions;
namespace ShopForSuppliesResources.OSX
{
	public class ShopForSuppliesResourceModule : ResourceModule
	{
		public ShopForSuppliesResourceModule()
			:base(ResourceModuleId.Supplies)
		{
			
			RelativePath = ".Localization.Resources";
		}
	}
}
