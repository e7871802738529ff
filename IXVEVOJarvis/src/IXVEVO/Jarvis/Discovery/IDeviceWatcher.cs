using System;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Tells when a device is plugged into or out of the computer; the event value is the device.
    /// </summary>
    public interface IDeviceWatcher
    {
        event EventHandler<object> DeviceWatcherAddedEvent;

        event EventHandler<object> DeviceWatcherRemovedEvent;

        void Start();

        void Stop();
    }

    /// <summary>
    /// The watcher for a computer whose device arrivals are not watched: it never raises its events.
    /// </summary>
    public class NullDeviceWatcher : IDeviceWatcher
    {
        public event EventHandler<object> DeviceWatcherAddedEvent { add { } remove { } }

        public event EventHandler<object> DeviceWatcherRemovedEvent { add { } remove { } }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
