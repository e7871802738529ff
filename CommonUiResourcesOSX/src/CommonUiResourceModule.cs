/*
 * Defines a resource module with the CommonUi identifier and a fixed relative resource path.
 */
using HPResourceInstance.Abstractions;

namespace CommonUiResources.OSX
{
	public class CommonUiResourceModule : ResourceModule
	{
		public CommonUiResourceModule() : base(ResourceModuleId.CommonUi)
		{
			RelativePath = ".Localization.Resources";
		}
	}
}
