/*
 * Declares the device status resource module, giving the base its module id and a relative
 * resource path.
 */
using HPResourceInstance.Abstractions;

namespace DeviceStatusResources.OSX {
    public class DeviceStatusResourceModule : ResourceModule {
        public DeviceStatusResourceModule () : base (ResourceModuleId.DeviceStatus)
        {
            this.RelativePath = ".Localization.Resources";
        }

    }
}
