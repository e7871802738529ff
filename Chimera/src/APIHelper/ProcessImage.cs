/*
 * Implements IProcessImage with fixed results: each method ignores its image arguments, waits
 * about a millisecond, then returns a constant.
 */
using System;
using System.Threading.Tasks;
using Chimera.Camera;
using Chimera.Discovery.DataModel;

namespace Chimera.APIHelper
{
    public class ProcessImage : IProcessImage
    {
        public async Task<int> GetOrientaion(int width, int height, int stride, int resolution, byte[] pixeldata)
        {
            // The delay makes each method finish asynchronously. Results are orientation 0 and
            // deskew angle 0.0.
            await Task.Delay(1);
            return 0;
        }

        public async Task<double> GetDeskewAngle(int width, int height, int stride, int resolution, byte[] pixeldata)
        {
            await Task.Delay(1);
            return 0.0;
        }

        public async Task<Byte[]> AutoTone(int width, int height, int stride, int resolution, byte[] pixeldata)
        {
            await Task.Delay(1);
            // Returns a new one-element zero array whatever the input, not a toned copy of
            // pixeldata.
            return new byte[1];
        }
    }
}
