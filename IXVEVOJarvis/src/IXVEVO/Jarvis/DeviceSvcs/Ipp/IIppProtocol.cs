using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DeviceSvcs.Ipp
{
    /// <summary>
    /// IPP (RFC 8011) operations with a printer, sent over HTTP to its /ipp/print endpoint.
    /// </summary>
    public interface IIppProtocol
    {
        /// <summary>
        /// Sends the request and answers the printer's response; null when the printer cannot be
        /// reached or answers no IPP.
        /// </summary>
        Task<IppMessage> Send(DeviceDataContract device, IppMessage request, CancellationToken token = default(CancellationToken));

        Task<IppMessage> GetPrinterAttributes(DeviceDataContract device, params string[] requested);

        Task<bool> ValidateJob(DeviceDataContract device, IIppJobInfo job);

        Task<bool> CreateJob(DeviceDataContract device, IIppJobInfo job);

        Task<bool> SendDocument(DeviceDataContract device, IIppJobInfo job, byte[] document);

        Task<bool> SendUri(DeviceDataContract device, IIppJobInfo job);

        Task<bool> CloseJob(DeviceDataContract device, IIppJobInfo job);

        Task<bool> CancelJob(DeviceDataContract device, int jobId);

        Task<IppMessage> GetJobAttributes(DeviceDataContract device, int jobId);
    }
}
