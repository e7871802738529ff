/*
 * Defines a resource module with the DevicePicker id and sets its relative path to
 * ".Localization.Resources".
 */
using HPResourceInstance.Abstractions;

namespace DevicePickerResources.OSX
{
    public class DevicePickerResourceModule : ResourceModule
    {
        public DevicePickerResourceModule()
            : base(ResourceModuleId.DevicePicker)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
