/*
 * Defines a resource module with the JWebViews id and a fixed relative path.
 */
using HPResourceInstance.Abstractions;

namespace JWebViewsResources.OSX
{
	public class JWebViewsResourceModule : ResourceModule
	{
		public JWebViewsResourceModule() : base(ResourceModuleId.JWebViews)
		{
			RelativePath = ".Localization.Resources";
		}
	}
}
