/*
 * Declares the callback signature for device-change notifications.
 */
namespace Chimera.Discovery.DataModel
{
    public delegate void DeviceChangedEventHandler(object sender, DeviceChangedEventArgs e);
}
