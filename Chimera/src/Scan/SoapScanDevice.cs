using System;
using System.Threading.Tasks;
using System.IO;

using PCLStorage;
using Chimera.Common;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Scan
{
    /// <summary>
    /// Defines the SOAP SCAN device class object.
    /// </summary>
	public abstract class SoapScanDevice : Chimera.Common.Serialization.SoapScan.SoapBase, IScanner
    {
        /// <summary>
        /// Is the device still valid ?
        /// </summary>
        /// <returns>true if still valid.</returns>
        public abstract Task<bool> IsValid(System.Threading.CancellationTokenSource cts = null);

        /// <summary>
        /// Is the adf loaded ?
        /// </summary>
        /// <returns>true if loaded.</returns>
        public abstract Task<bool> IsAdfLoaded();

        /// <summary>
        /// Should scanner lock device secured to chimera
        /// </summary>
        abstract public bool Secure { get; set; }

        /// <summary>
        /// Gets the state of the ADF.
        /// </summary>
        /// <returns>The ADF state.</returns>
        public abstract Task<ScanStatus> GetAdfState();

        /// <summary>
        /// The Q Factor value the device should use for acquisition</summary>
        public abstract int BestGuessQFactor { get; }

        /// <summary>
        /// Gets the scanner capabilities.
        /// </summary>
        /// <value>The scanner capabilities.</value>
        public abstract ScannerCaps ScannerCapabilities { get; }

        /// <summary>
        /// Gets the scanned width.
        /// </summary>
        /// <value>The scanned width.</value>
        public int ScannedWidth { get { return _scannedWidth; } }

        /// <summary>
        /// Gets the scanned height.
        /// </summary>
        /// <value>The scanned height.</value>
        public int ScannedHeight { get { return _scannedHeight; } }

        /// <summary>
        /// Obtain the final set of scan parameters used by the scanner service to produce its output
        /// </summary>
        public ScannerParameters GetFinalScanParameters { get { return scansettings_; } }

        /// <summary>
        /// Scans file.
        /// </summary>
        /// <returns>The scan.</returns>
        /// <param name="outFile">Out file.</param>
        /// <param name="pageCount">Page count.</param>
        public async Task<ScanStatus> Scan(IFile outFile, int pageCount)
        {
            using (new Logging(this))
            {
                // ScanUnreachable stays the result unless a step below replaces it.
                var ret = ScanStatus.ScanUnreachable;

                try
                {
                    if (_cancelflag)
                    {
                        return ScanStatus.Canceled;
                    }

                    // On the first page start the job
                    if (pageCount == 1)
                    {
                        // The scanner must report OK before a job is created. The job is created
                        // only for page 1, so later pages reuse the job started here.
                        ret = await GetScanStatus();
                        if (ret != ScanStatus.OK)
                        {
                            Logging.Write("Scanner error: {0}", ret.ToString());
                            return ret;
                        }
                        ret = await CreateScanJob();
                        if (ret != ScanStatus.OK)
                        {
                            Logging.Write("Scanner error: {0}", ret.ToString());
                            return ret;
                        }
                    }
                    if (!_cancelflag)
                    {
                        // Get the image
                        img = null;
                        ret = await RetrieveImage();
                        // The image is written only when the retrieve succeeded, set a buffer and
                        // no cancel arrived while it ran. A null image with an OK status is logged
                        // as an error and reported as a communication failure.
                        if (img != null && ret == ScanStatus.OK && !_cancelflag)
                        {
                            // The file is opened for read and write and the bytes are written from
                            // offset zero. Disposing the stream flushes it before the ADF check
                            // below runs.
                            using (var stream = await outFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                            {
                                stream.Write(img, 0, img.Length);
                            }
                            
                            ret = ScanStatus.OK;
                            
                            // When not scanning from the ADF there are no further pages
							if (scansettings_.Source == InputSource.Adf)
							{
                                // If the ADF is no longer loaded, make a final retrieve call
							    if (!(await IsAdfLoaded()))
							    { 
                                    // The ADF is empty, so this extra retrieve makes a final call
                                    // to the device. Its status and any image it sets are ignored,
                                    // because the page has already been written.
                                    await RetrieveImage();

                                    ret = ScanStatus.OK;
							    }
							    else
							    {
							        //Multipage
							        ret = ScanStatus.MorePagesAvailable;
							    }
							}
                        }
                        else
                        {
                            if (ret == ScanStatus.OK)
                            {
                                ret = ScanStatus.ScanCommunicationFailed;
                            }
                            Logging.Write("Scanner error: {0}", ret.ToString());
                        }
                    }
                    else
                    {
                        // A cancel raised after the job was started is passed on to the device
                        // here, and the result is then reported as Canceled below.
                        await CancelScan();
                    }
                    // Scanning is done at this moment, regardless of success/failure
                }
				catch(IOException ioex)
                {
                    Logging.WriteException(ioex);
                    // A file write failure is reported the same way as running out of memory, so
                    // callers cannot tell the two apart by status.
                    return ScanStatus.OutOfMemoryError;
                }
                catch(OutOfMemoryException oome)
				{
                    Logging.WriteException(oome);
					return ScanStatus.OutOfMemoryError;
				}
				catch(Exception exc)
                {
                    Logging.WriteException(exc);
                    // Any other exception, for example from the SOAP calls, is reported as a
                    // communication failure instead of being rethrown.
                    return ScanStatus.ScanCommunicationFailed;
                }

                // A cancel that arrives during the awaits overrides whatever status the page
                // reached, including OK and MorePagesAvailable. In that case the scanned size is
                // not updated.
                if (_cancelflag)
                {
                    ret = ScanStatus.Canceled;
                }
                if (ret == ScanStatus.OK || ret == ScanStatus.MorePagesAvailable)
                {
                    // Dividing by 300 rescales the stored size to the scan resolution, which
                    // implies Width and Height are held in 300 dpi units. For example, a Width of
                    // 2550 at 150 dpi gives 2550 * 150 / 300 = 1275 pixels. The multiply runs
                    // before the integer divide so the result isn't truncated early.
                    _scannedWidth = scansettings_.Width * scansettings_.Resolution.x / 300;
                    _scannedHeight = scansettings_.Height * scansettings_.Resolution.y / 300;
                }

                return ret;
            }
        }

        /// <summary>
        /// Set the parameters for the scanner
        /// </summary>
        /// <param name="settings">Scanner parameters</param>
        public abstract Task<ScanStatus> SetScannerParameters(ScannerParameters settings);

        /// <summary>
        /// Cancel the scan.
        /// </summary>
        public abstract Task<ScanStatus> CancelScan();

        /// <summary>
        /// Gets the scan status.
        /// </summary>
        /// <returns>The scan status.</returns>
        public abstract Task<ScanStatus> GetScanStatus();

        /// <summary>
        /// Waits for the device to report an OK status
        /// </summary>
        /// <returns>The for idle.</returns>
        /// <param name="timeout">Timeout.</param>
        public async Task<ScanStatus> WaitForIdle(int timeout)
        {
            using (new Logging(this))
            {
                ScanStatus ss = ScanStatus.ScanUnreachable;
                DateTime to = DateTime.Now + TimeSpan.FromMilliseconds(timeout);
                while (ss != ScanStatus.OK && DateTime.Now < to)
                {
                    // Each poll gets the full timeout, so the total wait can run past it by up to
                    // one poll plus the delay. A poll that times out counts as ScanUnreachable.
                    ss = await TimeoutTask<ScanStatus>.Create(GetScanStatus, timeout, null, () => { return ScanStatus.ScanUnreachable; }, "WaitForIdle");
                    // The 100 ms pause runs even after an OK reply, which keeps polls from
                    // flooding the device.
                    await Task.Delay(100);
                }

                // This returns the last status seen, which is ScanUnreachable if the timeout is
                // zero or negative and no poll ran.
                return ss;
            }
        }

 
		protected object scanTicket_;
        /// <summary>
        /// Scanner parameters.
        /// </summary>
		protected ScannerParameters scansettings_;
        /// <summary>
        /// True iff user cancels scan while its running.
        /// </summary>
		protected bool _cancelflag;

        protected int _scannedWidth;
        protected int _scannedHeight;
        protected byte[] img;

        /// <summary>
        /// Retrieves image
        /// </summary>
        /// <returns></returns>
        protected abstract Task<ScanStatus> RetrieveImage();

        /// <summary>
        /// Creates the scan job
        /// </summary>
        /// <returns>The scan job.</returns>
        protected abstract Task<ScanStatus> CreateScanJob();
    }
} 
