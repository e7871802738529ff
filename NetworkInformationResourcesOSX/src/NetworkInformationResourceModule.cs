/*
 * Defines a resource module with the NetworkInformation module id, and its constructor sets the
 * inherited RelativePath to ".Localization.Resources".
 */
namespace NetworkInformationResources.OSX
{
    public class NetworkInformationResourceModule : global::HPResourceInstance.Abstractions.ResourceModule
    {
        public NetworkInformationResourceModule() : base(global::HPResourceInstance.Abstractions.ResourceModuleId.NetworkInformation)
        {
            base.RelativePath = ".Localization.Resources";
        }
    }
}
