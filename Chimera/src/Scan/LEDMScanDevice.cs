/*
 * Defines scan resolution and parameter types and an abstract base for network scanners addressed
 * by IP, driven through LEDM helpers. Callers start a scan through Scan, which opens a logging
 * scope and hands off to the subclass's ScanToFileAsync. Subclasses fill in the capabilities,
 * settings and job id that the base class reads. Cancellation goes through DoCancel, which sets
 * the shared cancel flags, calls the inherited Cancel, then runs a job-specific cancel task under
 * a five second limit. The status helpers poll GetScanStatus, either to wait for an idle device or
 * to sort out why an ADF scan stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Chimera.Common;
using Chimera.Common.Serialization.LEDM;
using IXVEVO.Jarvis.Logger;
using PCLStorage;

namespace Chimera.Scan
{
    /// <summary>
    /// A structure for holding scan resolutions
    /// </summary>
    public struct Res
    {
        public int x;
        public int y;
        public override string ToString()
        {
            return x.ToString() + "x" + y.ToString();
        }

        /// <summary>
        /// Parses text such as "300x600" into x=300, y=600. Text that does not split into exactly
        /// two parts on 'x' gives 0x0, and a part that is not a number makes Convert.ToInt32 throw
        /// a FormatException.
        /// </summary>
        public static Res FromString(string s)
        {
            Res r = new Res();
            var parts = s.Split('x');
            if (parts.Length == 2)
            {
                r.x = Convert.ToInt32(parts[0]);
                r.y = Convert.ToInt32(parts[1]);
            }
            return r;
        }
    }

    public class ScannerParameters
    {
        public ScannerParameters()
        {
            Resolution = new Res() { x = 200, y = 200 };
            XStart = 0;
            YStart = 0;
            Width = 0;
            Height = 0;
            Format = DataFormat.JPG;
            ColorGray = DataType.Color;
            Source = InputSource.Flatbed;
            AdfMode = AdfDuplexType.simplex;
            Compression = CompressionAmount.Low;
            Content = ContentType.Photo;
            Contrast = 0;
            Brightness = 0;
        }
        public Res Resolution { get; set; } 
        public int XStart { get; set; }
        public int YStart { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DataFormat Format { get; set; }
        public DataType ColorGray { get; set; } 
        public InputSource Source { get; set; }
        public AdfDuplexType AdfMode { get; set; }
        public CompressionAmount Compression { get; set; }
        public ContentType Content { get; set; }
        public int Contrast { get; set; }
        public int Brightness { get; set; }
    }

    public class ScanStatusEventArgs : EventArgs
    {
        public ScanStatusEventArgs(ScanStatus status)
        {
            Status = status;
        }
        public ScanStatus Status { get; set; }
    }

    public abstract class LEDMScanDevice : LEDMHelper, IScanner
    {
        protected ScannerCaps _scanCaps;
        protected ScannerParameters _settings = null;
        protected string _jobId = null;
        /// <summary>
        /// Set on the first DoCancel call and never cleared in this class.
        /// </summary>
        protected bool _cancelflag = false;
        /// <summary>
        /// Once true, further DoCancel calls do nothing. It becomes true only after a job-specific
        /// cancel task has been started without throwing.
        /// </summary>
        protected bool _cancelIssued = false;

        protected LEDMScanDevice(string ipaddr) :
            base(ipaddr)
        {
        }

        protected abstract Task<ScanStatus> InitAsync(CancellationTokenSource cts);
        /// <summary>
        /// Checks only the input source against the capabilities, so _scanCaps must already be
        /// populated. Any source other than Adf or Flatbed is rejected, and resolution, format and
        /// the other parameters are not checked here.
        /// </summary>
        protected bool ValidateSettings(ScannerParameters settings)
        {
            switch (settings.Source)
            {
                case InputSource.Adf:
                    if (_scanCaps.hasAdf == false)
                    {
                        return false;
                    }
                    break;
                case InputSource.Flatbed:
                    if (_scanCaps.hasFlatbed == false)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;             
            }


            return true;
        }

        protected abstract int CalcQFactor(int resolution, CompressionAmount compression);

        /// <summary>
        /// With no job id, only Cancel runs and _cancelIssued stays false, so a later call repeats
        /// the work. An exception thrown by the first Cancel is not caught here and reaches the
        /// caller.
        /// </summary>
        protected async Task<ScanStatus> DoCancel(Func<Task> cancelTask)
        {
            ScanStatus ret = ScanStatus.OK;

            using (var outer = new Logging(this))
            {
                if (_cancelIssued == false)
                {
                    _cancelflag = true;

                    await Cancel();

                    if (string.IsNullOrEmpty(_jobId) == false)
                    {
                        try
                        {
                            Task task = cancelTask();
                            // If cancelTask has not finished after 5000 ms, Cancel is called a
                            // second time and the task is left running. _cancelIssued is still set
                            // to true in that case.
                            if ((await Task.WhenAny(task, Task.Delay(5000))) == task)
                            {
                                await task;
                            }
                            else
                            {
                                await Cancel();
                            }
                            _cancelIssued = true;
                        }
                        catch (Exception e)
                        {
                            // Clearing the flag lets a later DoCancel try again. Exceptions from
                            // cancelTask or from the second Cancel call end up here.
                            _cancelIssued = false;
                            Logging.WriteException(e);
                            ret = ScanStatus.ScanUnreachable;
                        }
                    }

                }   // _cancelIssued
            }   // using


            return (ret);
        }

        public bool SupportsAsyncFolderTransfer()
        {
            return false;
        }

        public ScannerCaps ScannerCapabilities
        {
            get { return _scanCaps; }
        }
        /// <summary>
        /// Returns whatever a subclass stored in _settings, which is null until one does.
        /// </summary>
        public ScannerParameters GetFinalScanParameters
        {
            get { return _settings; }
        }

        public async Task<ScanStatus> Scan(IFile outFile, int pageCount)
        {
            // The logging scope stays open until the awaited scan completes.
            using (new Logging(this))
            {
                return await ScanToFileAsync(outFile, pageCount);
            }

        }
        protected abstract Task<ScanStatus> ScanToFileAsync(IFile outputFile, int pageCount);

        public abstract int ScannedWidth { get; }
        public abstract int ScannedHeight { get; }

        protected abstract void MapLEDMCapabilities();

        /// <summary>
        /// The timeout serves both as the overall deadline and as the limit for each status poll.
        /// With timeout 3000, a single poll may use the whole budget and then fall back to
        /// ScanUnreachable. A timeout of zero or less skips the loop and returns ScanUnreachable.
        /// </summary>
        public async Task<ScanStatus> WaitForIdle(int timeout)
        {
            ScanStatus s = ScanStatus.ScanUnreachable;
            using (new Logging(this))
            {
                // Wait for timeout
                DateTime endTime = DateTime.Now + TimeSpan.FromMilliseconds(timeout);
                while ((s != ScanStatus.OK) && (DateTime.Now < endTime))
                {
                    s = await TimeoutTask<ScanStatus>.Create(
                        GetScanStatus, 
                        timeout, 
                        null, 
                        () => { return ScanStatus.ScanUnreachable; }, 
                        "WaitForIdle");

                    // Spaces out the polls by 100 ms. This delay also runs after an OK status, so
                    // a successful wait takes at least that long.
                    await Task.Delay(100);
                }
            }
            return s;
        }

        public abstract Task<bool> IsAdfLoaded();

        public abstract bool Secure { get; set; }
        public abstract Task<ScanStatus> GetAdfState();

        /// <summary>
        /// Reports busy, canceled, jam, out-of-paper and warmup statuses unchanged. Every other
        /// status, OK included, is reported as Canceled, and a failed status query gives
        /// ScanUnreachable.
        /// </summary>
        public async Task<ScanStatus> CheckCancelForAdforScanError()
        {
            ScanStatus status;
            using (new Logging(this))
            {
                try
                {
                    status = await GetScanStatus();
                    switch (status)
                    {
                        case ScanStatus.DeviceBusy:
                        case ScanStatus.DeviceCanceled:
                        case ScanStatus.DeviceJam:
                        case ScanStatus.DeviceOutOfPaper:
                        case ScanStatus.DeviceWarmup:
                            break;

                        default:
                            status = ScanStatus.Canceled;
                            break;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    status = ScanStatus.ScanUnreachable;
                }
            }
            // Runs outside the logging scope, after the result has been decided.
            Logging.Write("Returning status of {0}", status.ToString());
            return status;
        }

        public abstract int BestGuessQFactor { get; }
        public abstract Task<ScanStatus> CancelScan();
        public abstract Task<ScanStatus> SetScannerParameters(ScannerParameters settings);
        public abstract Task<ScanStatus> GetScanStatus();
    }
}
