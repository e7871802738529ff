/*
 * Supplies the camera list for ICameraProvider callers. Each call to GetAvailableCameras builds a
 * new list holding one online device with empty strings, false flags and no device types. It then
 * notifies subscribers and returns the list as an already-completed task. The update bracket
 * methods keep no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Chimera.Discovery.DataModel;
using Chimera.Camera;

namespace Chimera.APIHelper
{
    public class CameraProvider : Chimera.Camera.ICameraProvider
    {
        public event EventHandler AvailableCamerasChanged;

        public Task<List<DiscoveredDevice>> GetAvailableCameras()
        {
            //Add some fake Camera 
            List<DiscoveredDevice> devices = new List<DiscoveredDevice>();

            devices.Add(new DiscoveredDevice()
            {
                Address = "",
                Description = "",
                DeviceImageUriString = "",
                DeviceModelName = "",
                DeviceTypes = new List<Chimera.Discovery.DataModel.DiscoveredDevice.DeviceType>(),
                Favorite = false,
                HasADF = false,
                HasDuplex = false,
                HasFlatbed = false,
                ID = "",
                IsOnline = true,
                Name = "",
                NetworkName = "",
                SerialNumber = "",
                ServiceEndpoint = "",
                WFD = false,
                WFD_ID = "",
            }
            );

            // The event fires on every call even though the list never changes. It runs
            // synchronously, before the task is returned, with null event args.
            if (AvailableCamerasChanged != null)
                AvailableCamerasChanged(this, null);

            return Task.FromResult(devices);
        }

        /// <summary>
        /// Both update methods are empty, so calling them in any order has no effect.
        /// </summary>
        public void BeginCameraUpdate()
        {
        }

        public void EndCameraUpdate()
        {
        }

    }
}
