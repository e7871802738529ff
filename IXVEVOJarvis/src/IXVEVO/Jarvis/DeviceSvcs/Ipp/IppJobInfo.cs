/*
 * Holds the data for one IPP print job: the paper description (size, tray, type, margins), the
 * print settings, and the results that IppProtocol writes back (job id, uri, state, status code)
 * as responses arrive. IppProtocol reads these settings to build the Validate-Job, Create-Job and
 * document requests. The defaults in IppJobInfo shape those requests: jobID -1 marks that no job
 * exists yet and Copies starts at 1. Mediacollection starts as an empty MediaCollection, so a
 * media-col with zero margins is sent unless it is replaced or set to null.
 */
using System.Threading;

namespace IXVEVO.Jarvis.DeviceSvcs.Ipp
{
    /// <summary>
    /// A paper size as IPP gives it (media-size), in hundredths of a millimetre.
    /// </summary>
    public class MediaSizeCollection
    {
        /// <summary>
        /// Width in hundredths of a millimetre, sent as media-size x-dimension; for example an A4
        /// sheet is 21000 by 29700.
        /// </summary>
        public int xDim { get; set; }
        public int yDim { get; set; }
    }

    /// <summary>
    /// One media-col: the paper, the tray it is in, its type and the margins the printer keeps.
    /// </summary>
    public interface IMediaCollection
    {
        MediaSizeCollection Media { get; set; }
        string MediaSource { get; set; }
        string MediaType { get; set; }
        int MediaTopMargin { get; set; }
        int MediaBottomMargin { get; set; }
        int MediaLeftMargin { get; set; }
        int MediaRightMargin { get; set; }
    }

    public class MediaCollection : IMediaCollection
    {
        public MediaSizeCollection Media { get; set; }
        public string MediaSource { get; set; }
        public string MediaType { get; set; }
        public int MediaTopMargin { get; set; }
        public int MediaBottomMargin { get; set; }
        public int MediaLeftMargin { get; set; }
        public int MediaRightMargin { get; set; }
    }

    /// <summary>
    /// One IPP print job: what is printed (DocumentUri, DocFormat), how, and the job the printer
    /// made of it (jobID, jobUri, jobState). jobID is -1 until Create-Job answered.
    /// </summary>
    public interface IIppJobInfo
    {
        string PrinterUri { get; set; }
        int jobID { get; set; }
        string jobUri { get; set; }
        int jobState { get; set; }
        /// <summary>
        /// IPP status of the last response for this job, or -1 when no response could be read.
        /// </summary>
        int StatusCode { get; set; }
        string JobName { get; set; }
        string DocumentName { get; set; }
        string DocumentUri { get; set; }
        string DocFormat { get; set; }
        string PrintJobRetrieval { get; set; }
        int Copies { get; set; }
        string Sides { get; set; }
        string Media { get; set; }
        string MediaSource { get; set; }
        string MediaType { get; set; }
        string PrintColorMode { get; set; }
        /// <summary>
        /// IPP print-quality enum; only 3 to 5 are sent, and any other value leaves the attribute
        /// out.
        /// </summary>
        uint PrintQuality { get; set; }
        int OrientationRequested { get; set; }
        string PrintScalling { get; set; }
        int jobImpressions { get; set; }
        string releaseIntent { get; set; }
        IMediaCollection Mediacollection { get; set; }
        /// <summary>
        /// Its token cancels the HTTP requests made for this job; when it is null they cannot be
        /// cancelled.
        /// </summary>
        CancellationTokenSource cts { get; set; }
    }

    public class IppJobInfo : IIppJobInfo
    {
        public string PrinterUri { get; set; }
        /// <summary>
        /// Stays -1 until Create-Job returns a job-id, and is set back to -1 whenever Create-Job
        /// fails.
        /// </summary>
        public int jobID { get; set; } = -1;
        public string jobUri { get; set; }
        public int jobState { get; set; }
        public int StatusCode { get; set; }
        public string JobName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentUri { get; set; }
        public string DocFormat { get; set; }
        public string PrintJobRetrieval { get; set; }
        public int Copies { get; set; } = 1;
        public string Sides { get; set; }
        public string Media { get; set; }
        public string MediaSource { get; set; }
        public string MediaType { get; set; }
        public string PrintColorMode { get; set; }
        public uint PrintQuality { get; set; }
        public int OrientationRequested { get; set; }
        public string PrintScalling { get; set; }
        public int jobImpressions { get; set; }
        public string releaseIntent { get; set; }
        public IMediaCollection Mediacollection { get; set; } = new MediaCollection();
        public CancellationTokenSource cts { get; set; }
    }
}
