using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Chimera.Discovery.DataModel;

namespace Chimera.Camera
{
    /// <summary>
    /// Lists the cameras that can capture pages, as devices, and tells when that list changes.
    /// </summary>
    public interface ICameraProvider
    {
        event EventHandler AvailableCamerasChanged;

        Task<List<DiscoveredDevice>> GetAvailableCameras();

        void BeginCameraUpdate();

        void EndCameraUpdate();
    }

    /// <summary>
    /// Analyses a 4-byte-per-pixel buffer: page orientation in degrees, deskew angle, and a
    /// tone-corrected copy of the pixels.
    /// </summary>
    public interface IProcessImage
    {
        Task<int> GetOrientaion(int width, int height, int stride, int resolution, byte[] pixeldata);

        Task<double> GetDeskewAngle(int width, int height, int stride, int resolution, byte[] pixeldata);

        Task<byte[]> AutoTone(int width, int height, int stride, int resolution, byte[] pixeldata);
    }
}
