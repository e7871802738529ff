/*
 * Resource module for the share target, built with its ShareTarget id and a localization
 * RelativePath.
 */
namespace ShareTargetResources.OSX
{
    using HPResourceInstance.Abstractions;

    public class ShareTargetResourceModule : ResourceModule
    {
        public ShareTargetResourceModule() : base(ResourceModuleId.ShareTarget)
        {
            this.RelativePath = ".Localization.Resources";
        }
    }
}
