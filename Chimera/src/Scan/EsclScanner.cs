using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using System.IO;
using PCLStorage;

using IXVEVO.Jarvis.Logger;
using Chimera.Common.Serialization.LEDM;
using Chimera.Common;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Discovery;

namespace Chimera.Scan
{
    /// <summary>
    /// Drives one scanner over eSCL. It reads the capabilities once in InitAsync, keeps the last
    /// accepted settings as a device job body, and reuses the job ID returned by the POST for every
    /// later page and status lookup.
    /// </summary>
    public class EsclScanner : LEDMScanDevice
    {
        protected Chimera.Common.Serialization.LEDM.ScanSettingsType _finalEsclSettings;
        protected List<GrayRendering> _grayRenderings = new List<GrayRendering>();
        protected ScannerCapabilitiesType _eSclScanCaps;
        private bool _intentSupported;
        /// <summary>
        /// This is the dpi at or above which the image download gets ExtraLongTimeout.
        /// </summary>
        private const int _extraLongTimeoutResolution = 600;

        /// <summary>
        /// The scanner is returned only with an OK status. A requested cancellation overrides
        /// whatever InitAsync reported.
        /// </summary>
        public static async Task<Tuple<IScanner, ScanStatus>> FromIPAddress(string ipAddr, bool intentSupported = true, bool isSecure = false,  CancellationTokenSource cts = null)
        {
            var s = new EsclScanner(ipAddr);
            s._intentSupported = intentSupported;
            s.IsSecure = isSecure;
            var stat = await s.InitAsync(cts);

            if (cts != null && cts.IsCancellationRequested)
            {
                stat = ScanStatus.Canceled;
            }

            if (stat != ScanStatus.OK)
                return new Tuple<IScanner,ScanStatus>(null, stat);

            return new Tuple<IScanner,ScanStatus>(s, stat);
        }

        protected override async Task<ScanStatus> InitAsync(CancellationTokenSource cts)
        {
            using (new Logging(this, "InitAsync"))
            {
                try
                {
                    var timeout = Timeouts.StandardTimeout;
                    //Give the device some extra time to respond
                    //A possible issue could be seen which showed a delay if the retrieval of the scanner caps
                    timeout += 15000;
                    
                    Logging.Write("Before ScannerCapabilities.LEDM request");
                    _eSclScanCaps = null;
                    //retry up to _retryCount times until _eSclScanCaps is read
                    var success = false;
                    int retryInt = 0;
                    do
                    {
                        retryInt++;
                        Logging.Write("ScannerCapabilities.LEDM request : Trial - {0}", retryInt);
                        var outObj = await PerformLEDM("GET", typeof(ScannerCapabilitiesType), null, null, "eSCL:eSclManifest", "ScannerCapabilities", "/eSCL/ScannerCapabilities", timeout, true, cts, false);
                        _eSclScanCaps = (ScannerCapabilitiesType)outObj;

                        // The loop ends on the first non-null response or after _retryCount
                        // attempts, so at most 3 requests are made with the default count.
                        if (_eSclScanCaps != null || retryInt >= _retryCount)
                        {
                            success = true; //success - break from loop
                        }
                    } while (!success);

                    //After retrying, check if _eSclScanCaps is null.  If so, return error code
                    if (_eSclScanCaps == null)
                    {
                        return ScanStatus.InvalidParameter;
                    }
                    //Current eSCL.4 FW has issues.  We need those FW fixes to work.  If FW is reporting an old eSCl version, 
                    //we need to return so REST is used instead.
                    if (new Version(_eSclScanCaps.Version) < new Version("2.4"))
                    {
                        Logging.Write("Version {0} of eSCL detected, we don't support this due to FW implementation issues (2.4 or earlier).  Swap to REST", _eSclScanCaps.Version);
                        return ScanStatus.InvalidParameter;
                    }

                    //Map eSCL capabilities to scan capabilities in LEDMScanDevice
                    MapLEDMCapabilities();

                    Logging.Write("After ScannerCapabilities.LEDM request");

                    return ScanStatus.OK;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return ScanStatus.ScanUnreachable;
                }
            }
        }

        private int _retryCount = 3;
        private int _bestGuessQFactor = 89;

        protected EsclScanner(string ipAddr)
            : base(ipAddr)
        {
            using (new Logging(this, ".ctor"))
            {
                _settings = new ScannerParameters();

                _finalEsclSettings = new ScanSettingsType();

                Serns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                Serns.Add("pwg", "http://www.pwg.org/schemas/2010/12/sm");
                Serns.Add("escl", "http://schemas.hp.com/imaging/escl/2011/05/03");
            }
        }

        public override async Task<bool> IsAdfLoaded()
        {
            using (new Logging(this, "IsAdfLoaded"))
            {
                bool state = false;
                var res = await GetScannerStatus();
                if (res != null && res.AdfState == "ScannerAdfLoaded")
                {
                    state = true;
                }
                return state;
            }
        }

        public override bool Secure
        {
            get
            {
                return IsSecure;
            }
            set
            {
                IsSecure = value;
            }
        }

        public override int BestGuessQFactor
        {
            get
            {
                return _bestGuessQFactor;
            }
        }

        public override async Task<ScanStatus> GetAdfState()
        {
            using (new Logging(this, "GetAdfState"))
            {
                var ret = await GetScannerStatus();
                // Only a loaded feeder maps to MorePagesAvailable. Any state not listed, including
                // one that is absent, gives InvalidParameter.
                switch (ret?.AdfState)
                {
                    case "ScannerAdfHatchOpen":
                        return ScanStatus.AdfCoverOpen;

                    case "ScannerAdfEmpty":
                        return ScanStatus.AdfEmpty;

                    case "ScannerAdfJam":
                        return ScanStatus.AdfJammed;

                    case "ScannerAdfMispick":
                        return ScanStatus.AdfPickFailure;

                    case "ScannerAdfLoaded":
                        return ScanStatus.MorePagesAvailable;
                    default:
                        Logging.Write("GetAdfState unknown: {0} ", ret?.AdfState);
                        break;
                }

                return ScanStatus.InvalidParameter;
            }
        }

        public override async Task<ScanStatus> CancelScan()
        {
            using (new Logging(this, "CancelScan"))
            {
                return await DoCancel(() =>
                    {
                        // The token source is created here and never canceled, so only the timeout
                        // limits the DELETE.
                        var cts = new CancellationTokenSource();
                        int timeout = Timeouts.StandardTimeout;
                        return PerformLEDM("DELETE", null, null, null, null, "/eSCL/ScanJobs", _jobId, timeout, true, cts, true);
                    });
            }
        }

        private async Task<ScannerStatusType> GetScannerStatus(int timeout = 0)
        {
            int t = (timeout != 0) ? timeout : Timeouts.StandardTimeout;
            ScannerStatusType ret = null;

            using (new Logging(this, "GetScannerStatus"))
            {
                ret = (ScannerStatusType)await PerformLEDM("GET", typeof(ScannerStatusType), null, null, "eSCL:eSCLManifest", "ScannerStatus", "/eSCL/ScannerStatus", t, true, null, false);
                if (ret == null)
                {
                    // An empty first reply is retried once with LongTimeout. The result can still
                    // be null.
                    ret = (ScannerStatusType)await PerformLEDM("GET", typeof(ScannerStatusType), null, null, "eSCL:eSCLManifest", "ScannerStatus", "/eSCL/ScannerStatus", Timeouts.LongTimeout, true, null, false);
                }
            }

            return ret;
        }

        public override Task<ScanStatus> SetScannerParameters(ScannerParameters settings)
        {
            using (new Logging(this, "SetScannerParameters"))
            {
                //Validate our input settings based on what the scanner supports
                if(settings == null || !ValidateSettings(settings))
                {
                    return Task.FromResult(ScanStatus.InvalidParameter);
                }

                // The device body and _settings are replaced together, so later calls never see
                // one without the other.
                _finalEsclSettings = ConvertScanSettingsToEscl(settings);
                _settings = settings;

                return Task.FromResult(ScanStatus.OK);
            }
        }

        protected override int CalcQFactor(int resolution, CompressionAmount compression)
        {
            switch (compression)
            {
                case CompressionAmount.Low:
                    return _eSclScanCaps.CompressionFactorSupport.Min;
                case CompressionAmount.Medium:
                    // This is half of the span between Max and Min, not its midpoint. For example,
                    // Min 10 and Max 90 give 40.
                    return ((_eSclScanCaps.CompressionFactorSupport.Max - _eSclScanCaps.CompressionFactorSupport.Min) / 2);
                case CompressionAmount.High:
                    return _eSclScanCaps.CompressionFactorSupport.Max;
                default:
                    return _eSclScanCaps.CompressionFactorSupport.Min;
            }
        }

        protected override async Task<ScanStatus> ScanToFileAsync(IFile outputFile, int pageCount)
        {
            using (new Logging(this, "ScanToFileAsync"))
            {
                bool dataRead = false;

                if (_cancelflag)
                    return ScanStatus.Canceled;

                // The job is posted only for the first page. Later pages reuse _jobId and only
                // request the next document.
                if (pageCount == 1)
                {
                    var stat = await PostScanJobEscl();
                    if (stat != ScanStatus.OK)
                        return stat;
                }

                try
                {
                    if (!_cancelflag)
                    {
                        Logging.Write("Starting image download");
                        //request image from the device, will finish when _nextDocLink is set, or an error occurs.
                        string location = _jobId + "/NextDocument";
                        //Give the device up to LongTimeout ms to produce the image
                        int timeout = Timeouts.LongTimeout;

                        //For devices at 600 dpi or more, give it more time to process 
                        if (_settings?.Resolution.x >= _extraLongTimeoutResolution || _settings?.Resolution.y >= _extraLongTimeoutResolution)
                        {
                            timeout = Timeouts.ExtraLongTimeout;
                        }

                        Stream imageStream;
                        int code;
                        int retryCount = 0;
                        // A 503 is retried once per second up to 30 times, about 30 seconds,
                        // before ScanInUse is returned. A 404 on an ADF scan ends the loop with a
                        // device status, and any other failure breaks out with imageStream still
                        // null.
                        do
                        {
                            imageStream = await PerformLEDMAsStream("GET", null, null, null, null, location, timeout, null);

                            if (imageStream != null)
                                break;

                            if (_cancelflag)
                                return ScanStatus.Canceled;

                            code = GetLastHttpStatusCode();
                            if (code == (int)(HttpStatusCode.ServiceUnavailable))
                            {
                                Logging.Write("Service Unavailable, try again in 1 second (attempt {0}", retryCount);
                                await Task.Delay(1000);

                                retryCount++;
                                if (retryCount < 30)
                                    continue;

                                Logging.Write("{0} response, retry again", code);
                                return ScanStatus.ScanInUse;
                            }
                            else if (code == (int)(HttpStatusCode.NotFound) && _settings.Source == InputSource.Adf)
                            {
                                //Device may report another ADF page that isn't there, so check the scan status
                                await Task.Delay(1000);

                                // The device status is used here instead of the image stream,
                                // because it tells a feeder fault apart from a feeder that simply
                                // has no further page.
                                ScanStatus adfEmpty = await GetScanStatus(); //If ADF error is returned, imagttransferror may not be seen.  But ADF state should be sufficient to verify the true state.

                                if (adfEmpty != ScanStatus.OK)
                                {
                                    Logging.Write("Failed to get imageStream (404 not found), input source ADF, scan status was {0}", adfEmpty);
                                    return adfEmpty;
                                }
                                else
                                {
                                    Logging.Write("Device reported another ADF page, but none found, return ADF empty");
                                    return ScanStatus.AdfEmpty;
                                }
                            }
                            else
                            {
                                Logging.Write("Unknown error getting image stream ({0})", code);
                                break;
                            }
                        }
                        while (retryCount < 30 && !_cancelflag);

                        if (imageStream != null)
                        {
                            using (imageStream)
                            {
                                // An empty stream leaves dataRead false, so no file is written and
                                // the JPEG header patch below is skipped.
                                if (imageStream.Length > 0)
                                {
                                    using (var outputStream = await outputFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                    {
                                        dataRead = true;
                                        BinaryReader br = new BinaryReader(imageStream);
                                        // The image is copied in 1024-byte blocks until ReadBytes
                                        // returns an empty array at the end of the stream.
                                        byte[] d = br.ReadBytes(1024);
                                        while ((d != null) && (d.Length > 0))
                                        {
                                            outputStream.Write(d, 0, d.Length);
                                            d = br.ReadBytes(1024);
                                        }
                                    }
                                }
                            }

                            Logging.Write("Finished image download");
                        }
                        else
                        {
                            Logging.Write("failed to obtain ImageStream, scan failed.");
                            // Only a missing HTTP status, meaning no response at all, is reported
                            // as a communication failure. A failure with an HTTP code falls
                            // through, and the device's scan status is returned instead.
                            if(GetLastHttpStatusCode() == 0)
                            {
                                return ScanStatus.ScanCommunicationFailed;
                            }
                        }

                        // Width and Height are in 300ths of an inch, so this converts them to
                        // pixels. For example, 2550 (8.5 in) at 200 dpi gives 2550 * 200 / 300 =
                        // 1700 pixels. The header patch below may overwrite these with the sizes
                        // the device actually produced.
                        _scannedWidth = _settings.Width * _settings.Resolution.x / 300;
                        _scannedHeight = _settings.Height * _settings.Resolution.y / 300;

                        //All done, get the status and return it
                        var ret = await GetScanStatus();
                        if (dataRead == true)
                        {
                            //For scans which do no successfully end status, we need to
                            //patch the jpeg header from the ImageStatus call
                            if (ret == ScanStatus.OK || ret == ScanStatus.MorePagesAvailable)
                            {
                                // A patchHeight of 0 is passed when ScanImageInfo is unavailable,
                                // so the height then has to come from the image file itself. A
                                // positive height found there replaces the height computed from
                                // the settings.
                                int patchHeight = 0;
                                var native = await PerformLEDM("GET", typeof(ScanImageInfo), null, null, "eSCL:eSCLManifest", "ScanImageInfo", _jobId + "/ScanImageInfo", Timeouts.StandardTimeout, true, null, false);
                                if (native != null)
                                {
                                    ScanImageInfo img = (ScanImageInfo)native;
                                    patchHeight = Convert.ToInt32(img.ActualHeight);
                                    _scannedWidth = Convert.ToInt32(img.ActualWidth);
                                    Logging.Write("ADF height reported at {0} from ScanImageInfo, patching JPG", patchHeight);
                                }
                                else
                                {
                                    Logging.Write("ScanImageInfo not available, will read DNL From file and patch");
                                }

                                var foundHeight = await Chimera.ImageProcessing.ImageTools.PatchJpegHeader(outputFile, patchHeight);
                                if (foundHeight > 0)
                                    _scannedHeight = foundHeight; //record actual height found in image scan.
                            }
                        }

                        return ret;
                    }
                    else
                    {
                        //Cancelled scan, try to cancel device and return
                        await CancelScan();
                        return ScanStatus.Canceled;
                    }
                }
                catch (IOException ioe)
                {
                    Logging.WriteException(ioe);
                    return ScanStatus.OutOfMemoryError;
                }
                catch (OutOfMemoryException ome)
                {
                    Logging.WriteException(ome);
                    return ScanStatus.OutOfMemoryError;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return ScanStatus.ScanCommunicationFailed;
                }
            }
        }

        private int _scannedWidth = 0;
        public override int ScannedWidth
        {
            get
            {
                return _scannedWidth;
            }
        }

        private int _scannedHeight = 0;
        public override int ScannedHeight
        {
            get
            {
                return _scannedHeight;
            }
        }

        private async Task<ScanStatus> PostScanJobEscl()
        {
            //This function sents the scan settings to the device and initiates the scan
            ScanStatus stat = ScanStatus.OK;

            // The POST loop below is bounded by ShortTimeout milliseconds measured from this tick
            // count, and it stops early on cancellation.
            int time = System.Environment.TickCount;

            using (new Logging(this, "PostScanJobEscl"))
            {
                try
                {
                    bool serviceUnavailableSeen = false;
                    bool conflictRetry = false;

                    //If we get conflict resolution response, then try to clear any available errors
                    //After that, check for the service unavailable response, and report that
                    //Otherwise, report conflict resolution
                    do
                    {
                        using (IHttpResponseMessage response = await LEDMRequest("POST", "eSCL:eSclManifest", "ScanJobs", "/eSCL/ScanJobs", _finalEsclSettings, typeof(ScanSettingsType), Timeouts.StandardTimeout, null, false))
                        {
                            //Look for the Created response - device will return URL containing the scan job ID
                            if (response.StatusCode == (int)(HttpStatusCode.Created))
                            {
                                // Only the path is kept, so later requests such as _jobId +
                                // "/NextDocument" and "/ScanImageInfo" are built relative to the
                                // same host.
                                if (response.LocationHeader.IsAbsoluteUri)
                                {
                                    _jobId = response.LocationHeader.AbsolutePath;
                                }
                                else
                                {
                                    _jobId = response.LocationHeader.OriginalString;
                                }

                                stat = ScanStatus.OK;
                                break;
                            }
                            else if (response.StatusCode == (int)(HttpStatusCode.ServiceUnavailable) ||
                                response.StatusCode == (int)(HttpStatusCode.InternalServerError)) //5XX - pacer to wait 100 ms and try again.  IIS on nemo evidently returns an occasional 500 response
                            {
                                // A 500 or 503 is retried every 100 ms until the time limit. The
                                // flag records it so that a following 409 can be read as an empty
                                // feeder.
                                Logging.Write("{0} response, retry again", response.StatusCode);
                                stat = ScanStatus.ScanInUse;
                                await Task.Delay(100);
                                serviceUnavailableSeen = true;
                                continue;
                            }
                            else if (response.StatusCode == (int)(HttpStatusCode.Conflict))
                            {
                                //If scan settings and device settings don't match, try one more time without specific settings
                                //NOTE: When CCD Channel = CCDEmulatedColor, device sometimes says Conflict is seen but does not return anything in Conflict so cannot resolve it
                                //So we will reset CCdChannel to Blank and try again. Doing it here before returning Conflict status as it seems to be an issue with 
                                //Grayscale scanning, This change has to go in JQH, RAPD pl-2967
                                //Either from 3007 or 3005 we are having gray as implemented(EasyDuplex) or CCDEmulatedColor(Jotunn devices) 
                                // EPA81 Colr Gray generates 409 -> if you take CCD channel out it won't .. it's friggn diifernt between Jotunn DNA/Gray >Color.
                                if (_finalEsclSettings.ColorMode == "Grayscale8" &&
                                    _finalEsclSettings.CcdChannel?.Value != "" &&
                                    !conflictRetry)
                                {
                                    Logging.Write("Device claims support for CcdChannel but a 409 conflict was returned.  Try again without CcdChannel.");
                                    _finalEsclSettings.CcdChannel = null;
                                    conflictRetry = true;
                                    continue;
                                }

                                //Conflict seen after service unavailable seen is adf empty
                                if (response.StatusCode == (int)(HttpStatusCode.Conflict) && serviceUnavailableSeen && !_scanCaps.hasFlatbed)
                                {
                                    stat = ScanStatus.AdfEmpty;
                                    Logging.Write("Adf is empty");
                                    break;
                                }

                                stat = ScanStatus.ScanCommunicationFailed;

                                Logging.Write("{0} response, report scan failure", response.StatusCode);

                                if (_cancelflag)
                                {
                                    stat = ScanStatus.Canceled;
                                }

                                break;
                            }
                            else if (response.StatusCode == (int)(HttpStatusCode.Unauthorized) ||
                                response.StatusCode == (int)(HttpStatusCode.MethodNotAllowed))
                            {
                                // Both 401 and 405 are taken as the device requiring secured eSCL.
                                stat = ScanStatus.ESClSecured;
                                Logging.Write("ESCL Secured Scanning");
                                break;
                            }
                            else
                            {
                                stat = ScanStatus.ScanCommunicationFailed;

                                Logging.Write("{0} response, report scan failure", response.StatusCode);

                                if (_cancelflag)
                                {
                                    stat = ScanStatus.Canceled;
                                }

                                break;
                            }
                        }
                    }
                    while (Environment.TickCount - time < Timeouts.ShortTimeout && !_cancelflag);
                    //In FF, for the POST command, the Stream and call to SPutStreamAsync is blocking - we may never get here
                    //We handle that situation in the LEDMClient by timing that specific call out, and catching that specific 
                    //exception (HttpException).  It's much uglier than this, but this is what we're stuck with.
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);

                    if (_cancelflag)
                        return ScanStatus.Canceled;

                    return ScanStatus.ScanCommunicationFailed;
                }
            }
            return stat;
        }

        private ScanSettingsType ConvertScanSettingsToEscl(ScannerParameters settings)
        {
            using (new Logging(this, "ConvertScanSettingsToEscl"))
            {
                ContentRegionType cr = new ContentRegionType()
                {
                    Height = settings.Height,
                    Width = settings.Width,
                    ContentRegionUnits = "escl:ThreeHundredthsOfInches",
                    XOffset = settings.XStart,
                    XOffsetSpecified = true,
                    YOffset = settings.YStart,
                    YOffsetSpecified = true
                };

                // This runs before the body is built because it may change _bestGuessQFactor based
                // on the device model and the source.
                DetermineCompressionAndQfactor(settings.Source);


                ScanSettingsType ps = new ScanSettingsType()
                {
                    Version = _eSclScanCaps.Version,
                    XResolution = settings.Resolution.x.ToString(), //If we have one resolution
                    YResolution = settings.Resolution.y.ToString(),
                    ScanRegions = new ScanRegions(),
                    IntentSpecified = true, //If it's not, intent will be null and we will fail serialization
                    Intent = (settings.Content == ContentType.Document) ? IntentType.Document : IntentType.Photo,
                    ColorMode = (settings.ColorGray == DataType.Color) ? "RGB24" : "Grayscale8",
                    InputSource = new InputSourceEscl() { Value = (settings.Source == InputSource.Flatbed) ? "Platen" : "Feeder" },
                };

                //For reasons unknown, why RTS has this as a form of nullable int, we don't know.  But it must
                //be sent to the device as an empty tag, or the device defaults to 100%, rather than using the default
                //9% currently defined in the device

                if (_eSclScanCaps.CompressionFactorSupport != null)
                {
                    ps.CompressionFactor = CalcQFactor(settings.Resolution.x, settings.Compression);
                    ps.CompressionFactorSpecified = true;
                }
                else
                {
                    ps.CompressionFactor = 0; //Zeroing this out ensures that even if settings wasn't created properly, we send an empty tag.
                    ps.CompressionFactorSpecified = true;
                }

                ps.ScanRegions = new ScanRegions();
                ps.ScanRegions.ScanRegion = new ContentRegionType[] { cr };

                //General defaults for now
                ps.ScanRegions.MustHonor = false;
                ps.ScanRegions.MustHonorSpecified = true;

                Version v = new Version(_eSclScanCaps.Version);

                var dfmt = (settings.Format == DataFormat.JPG) ? "image/jpeg" : "application/octet-stream";

                //2.0 and earlier uses DocumentFormat, 2.1 and later uses DocumentFormatExt
                if (v > new Version("2.0"))
                {
                    ps.DocumentFormatExt = dfmt;
                }
                else
                {
                    ps.DocumentFormat = dfmt;
                }

                if (_eSclScanCaps.AutoCrop)
                {
                    ps.AutoCrop = true;
                    ps.AutoCropSpecified = true;
                }

                // Clearing the flag drops the Intent element from the serialized body.
                if (_intentSupported == false) //Intent not supported on some devices (eSCL 2.0, FW 33)
                {
                    ps.IntentSpecified = false;
                }

                //An unfortunate series of choices that match the pattern of choices made
                //for the eSCL spec document itself.
                var inputTypeCaps = new InputSourceCapsType();
                // Duplex requires a feeder source. A flatbed source always uses the platen caps.
                if (settings.Source == InputSource.Adf)
                {
                    if (settings.AdfMode != AdfDuplexType.duplexNone)
                    {
                        ps.Duplex = true;
                        ps.DuplexSpecified = true;
                        inputTypeCaps = _eSclScanCaps.Adf.AdfDuplexInputCaps;
                    }
                    else
                    {
                        inputTypeCaps = _eSclScanCaps.Adf.AdfSimplexInputCaps;
                    }
                }
                else
                {
                    //For flatbed, we shouldn't have a duplex kind
                    inputTypeCaps = _eSclScanCaps.Platen.PlatenInputCaps;
                }

                // Only the first setting profile of the chosen source is consulted. For document
                // content the preference order is GrayCcd, then GrayCcdEmulated, then NTSC, then
                // the first channel listed.
                if (settings.ColorGray == DataType.Gray && inputTypeCaps.SettingProfiles[0].CcdChannels != null)
                {
                    if (settings.Content == ContentType.Document)
                    {
                        if (inputTypeCaps.SettingProfiles[0].CcdChannels.Any(p => p.Value == "GrayCcd"))
                        {
                            ps.CcdChannel = new CcdChannelDefaultType() { Value = "GrayCcd" };
                        }
                        else if (inputTypeCaps.SettingProfiles[0].CcdChannels.Any(p => p.Value == "GrayCcdEmulated"))
                        {
                            ps.CcdChannel = new CcdChannelDefaultType() { Value = "GrayCcdEmulated" };
                        }
                        else if (inputTypeCaps.SettingProfiles[0].CcdChannels.Any(p => p.Value == "NTSC"))
                        {
                            ps.CcdChannel = new CcdChannelDefaultType() { Value = "NTSC" };
                        }
                        else if (inputTypeCaps.SettingProfiles[0].CcdChannels.Count() > 0)
                        {
                            ps.CcdChannel = new CcdChannelDefaultType() { Value = inputTypeCaps.SettingProfiles[0]?.CcdChannels[0].Value };
                        }
                    }
                    else if (inputTypeCaps.SettingProfiles[0].CcdChannels.Count() > 0)
                    {
                        ps.CcdChannel = new CcdChannelDefaultType()
                        {
                            Value = inputTypeCaps.SettingProfiles[0].CcdChannels.Any(p => p.Value == "NTSC") ? "NTSC" : inputTypeCaps.SettingProfiles[0].CcdChannels[0].Value
                        };
                    }
                }
                return ps;
            }
        }

        protected override void MapLEDMCapabilities()
        {
            using (new Logging(this, "MapLEDMCapabilities"))
            {
                //All eSCL devices do color or grayscale to host side, likely 24 and 8 for now
                //(device side is 24 and 1)
                _scanCaps.dataTypes = new List<DataType>() { DataType.Color, DataType.Gray };

                // Feeder presence is taken only from whether the ADF element exists.
                _scanCaps.hasAdf = _eSclScanCaps.Adf != null; //No ADF presence first

                _scanCaps.hasCompressionFactorSupport = _eSclScanCaps.CompressionFactorSupport != null ? true : false;

                if (_eSclScanCaps.Adf != null)
                {
                    if (_eSclScanCaps.Adf.AdfSimplexInputCaps != null)
                    {
                        //ADF Sensor limits
                        _scanCaps.extAdfSensor.minX = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MinWidth);
                        _scanCaps.extAdfSensor.minY = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MinHeight);
                        _scanCaps.extAdfSensor.maxX = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MaxWidth);
                        _scanCaps.extAdfSensor.maxY = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MaxHeight);

                        //Start with input caps, there are cases on HOPS scanners that this is wrong, see below if block
                        _scanCaps.extAdfInputTray = _scanCaps.extAdfSensor;
                        // The input-tray minimums start from the sensor limits and are overridden
                        // only when page minimums are reported.
                        if (_eSclScanCaps.Adf.AdfSimplexInputCaps.MinPageWidth != null)
                        {
                            _scanCaps.extAdfInputTray.minX = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MinPageWidth);
                        }
                        //Start with input caps, there are cases on HOPS scanners that this is wrong, see below if block
                        if (_eSclScanCaps.Adf.AdfSimplexInputCaps.MinPageHeight != null)
                        {
                            _scanCaps.extAdfInputTray.minY = Convert.ToInt32(_eSclScanCaps.Adf.AdfSimplexInputCaps.MinPageHeight);
                        }
                    }

                    if (_eSclScanCaps.Adf.AdfDuplexInputCaps != null)
                    {
                        _scanCaps.duplexSupport = AdfDuplexType.duplexMechanical;

                        //Duplex Limits
                        _scanCaps.extAdfDuplex.minX = Convert.ToInt32(_eSclScanCaps.Adf.AdfDuplexInputCaps.MinWidth);
                        _scanCaps.extAdfDuplex.minY = Convert.ToInt32(_eSclScanCaps.Adf.AdfDuplexInputCaps.MinHeight);
                        _scanCaps.extAdfDuplex.maxX = Convert.ToInt32(_eSclScanCaps.Adf.AdfDuplexInputCaps.MaxWidth);
                        _scanCaps.extAdfDuplex.maxY = Convert.ToInt32(_eSclScanCaps.Adf.AdfDuplexInputCaps.MaxHeight);
                    }

                    switch (_eSclScanCaps.Adf.Justification?.XImagePosition)
                    {
                        case "Right":
                            _scanCaps.adfJustification = AdfJustification.Right;
                            break;
                        case "Left":
                            _scanCaps.adfJustification = AdfJustification.Left;
                            break;
                        default:
                            _scanCaps.adfJustification = AdfJustification.Center;
                            break;
                    }

                    _scanCaps.supportedAdfResolutions = new List<Res>();

                    // ADF resolutions come from the first simplex profile, with the top-level
                    // profiles as a fallback. Only discrete resolution lists are read.
                    if (_eSclScanCaps.Adf.AdfSimplexInputCaps.SettingProfiles[0].SupportedResolutions != null)
                    {
                        Logging.Write("Scan resolutions", _eSclScanCaps.Adf.AdfSimplexInputCaps.SettingProfiles[0].SupportedResolutions);

                        foreach (var nativeRes in (_eSclScanCaps.Adf.AdfSimplexInputCaps.SettingProfiles[0].SupportedResolutions.Item as SupportedResolutionsTypeDiscreteResolutions).DiscreteResolution)
                        {
                            Res r;
                            r.x = Convert.ToInt32(nativeRes.XResolution);
                            r.y = Convert.ToInt32(nativeRes.YResolution);

                            _scanCaps.supportedAdfResolutions.Add(r);
                        }
                    }
                    else if (_eSclScanCaps.SettingProfiles[0] != null && _eSclScanCaps.SettingProfiles[0].SupportedResolutions != null)
                    {
                        Logging.Write("Scan resolutions", _eSclScanCaps.SettingProfiles[0].SupportedResolutions);

                        foreach (var nativeRes in (_eSclScanCaps.SettingProfiles[0].SupportedResolutions.Item as SupportedResolutionsTypeDiscreteResolutions).DiscreteResolution)
                        {
                            Res r;
                            r.x = Convert.ToInt32(nativeRes.XResolution);
                            r.y = Convert.ToInt32(nativeRes.YResolution);

                            _scanCaps.supportedAdfResolutions.Add(r);
                        }
                    }
                }

                //Get the flatbed extents for capabilities file, Jarvis needs them to calculate supportedDpi
                if (_eSclScanCaps.Platen != null && _eSclScanCaps.Platen.PlatenInputCaps != null)
                {
                    _scanCaps.hasFlatbed = true;

                    //Flatbed Limits
                    _scanCaps.extFlatbed.minX = Convert.ToInt32(_eSclScanCaps.Platen.PlatenInputCaps.MinWidth);
                    _scanCaps.extFlatbed.minY = Convert.ToInt32(_eSclScanCaps.Platen.PlatenInputCaps.MinHeight);
                    _scanCaps.extFlatbed.maxX = Convert.ToInt32(_eSclScanCaps.Platen.PlatenInputCaps.MaxWidth);
                    _scanCaps.extFlatbed.maxY = Convert.ToInt32(_eSclScanCaps.Platen.PlatenInputCaps.MaxHeight);

                    _scanCaps.supportedFlatbedResolutions = new List<Res>();

                    foreach (var nativeRes in (_eSclScanCaps.Platen.PlatenInputCaps.SettingProfiles[0].SupportedResolutions.Item as SupportedResolutionsTypeDiscreteResolutions).DiscreteResolution)
                    {
                        Res r;
                        r.x = Convert.ToInt32(nativeRes.XResolution);
                        r.y = Convert.ToInt32(nativeRes.YResolution);

                        _scanCaps.supportedFlatbedResolutions.Add(r);
                    }
                }

                //Set up initial data formats
                var profile = new SettingProfileType();
                // Data formats are taken from the flatbed profile when one exists, and from the
                // ADF simplex profile otherwise.
                if (_scanCaps.hasFlatbed)
                {
                    profile = _eSclScanCaps.Platen.PlatenInputCaps.SettingProfiles[0];
                }
                else
                {
                    profile = _eSclScanCaps.Adf.AdfSimplexInputCaps.SettingProfiles[0];
                }

                _scanCaps.colorDataFormats = new List<DataFormat>();
                _scanCaps.greyDataFormats = new List<DataFormat>();

                //Check if octet-stream exists as a valid data format.  If so, we add Raw as a data format.
                //In octet-stream, the scanner returns our own proprietary file, which has a fixed 136 byte header
                //followed by raw scan data, and can be returned in color or grey formats.

                //In eSCL 2.0 and lower, DocumentFormat is used, with DocumentFormatExt in 2.1 and higher.  I guess
                //you can add it there as well, so we check both attributes for now.  We may need to tweak this for 
                //more corner case support in the future.
                if ((profile.DocumentFormats.DocumentFormatExt != null && profile.DocumentFormats.DocumentFormatExt.Contains("application/octet-stream")) ||
                     (profile.DocumentFormats.DocumentFormat != null && profile.DocumentFormats.DocumentFormat.Contains("application/octet-stream")))
                {
                    _scanCaps.colorDataFormats.Add(DataFormat.Raw);
                    _scanCaps.greyDataFormats.Add(DataFormat.Raw);
                }

                //JPG is the output data type, we can send that to the caller or wrap it in a bitmap for processed data.  We add that, and add the
                //specific Color and Grey data formats we get from the scanner itself.
                if ((profile.DocumentFormats.DocumentFormatExt != null && profile.DocumentFormats.DocumentFormatExt.Contains("image/jpeg")) ||
                     (profile.DocumentFormats.DocumentFormat != null && profile.DocumentFormats.DocumentFormat.Contains("image/jpeg")))
                {
                    _scanCaps.colorDataFormats.Add(DataFormat.JPG);
                    _scanCaps.greyDataFormats.Add(DataFormat.JPG);
                }

                if (profile.CcdChannels != null)
                {
                    //eSCL officially contains certain channel settings.  We map those here, but also provide a backup list of render options that may
                    //have been implemented, so we can test for them, in the case that eSCL puts in an official setting for it.
                    if (profile.CcdChannels.Any(p => p.Value == "GrayCcd"))
                    {
                        _grayRenderings.Add(GrayRendering.GrayCcd);
                    }

                    if (profile.CcdChannels.Any(p => p.Value == "GrayCcdEmulated"))
                    {
                        _grayRenderings.Add(GrayRendering.GrayCcdEmulated);
                    }

                    if (profile.CcdChannels.Any(p => p.Value == "Red"))
                    {
                        _grayRenderings.Add(GrayRendering.Red);
                    }

                    if (profile.CcdChannels.Any(p => p.Value == "Green"))
                    {
                        _grayRenderings.Add(GrayRendering.Green);
                    }

                    if (profile.CcdChannels.Any(p => p.Value == "Blue"))
                    {
                        _grayRenderings.Add(GrayRendering.Blue);
                    }
                }
            }
        }

        public override async Task<ScanStatus> GetScanStatus()
        {
            using (new Logging(this, "GetScanStatus"))
            {
                try
                {
                    //This function returns the overall status of the scanner, which is based on device status and ADF/ADF Media sensor status
                    //We do a few translations after processing the scanner settings, media sensors, and scan destination
                    var s = await GetScannerStatus(Timeouts.LongTimeout);
                    var ret = ScanStatus.OK;
                    if(s != null)
                    {
                        if (s.Jobs != null) //No jobs, simple ADF loaded / No ADF loaded in this case.
                        {
                            // A job matches when its URI equals _jobId or is contained in it. If
                            // no job matches, OK is returned.
                            var jobState = s.Jobs.FirstOrDefault(p => p.JobUri == _jobId || _jobId.Contains(p.JobUri));
                            if (jobState == null)
                            {
                                return ScanStatus.OK;
                            }
                            else
                            {
                                ret = GetStatusFromJobAndADFState(jobState, s);
                            }
                        }
                    }
                    else
                    {
                        Logging.Write("ScanState = {0}", s.State.ToString());

                        if (_cancelflag)
                        {
                            return ScanStatus.Canceled;
                        }
                    }
                    Logging.Write("ScanStatus = {0}", ret.ToString());
                    return ret;

                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    if (_cancelflag)
                        return ScanStatus.Canceled;

                    return ScanStatus.ScanCommunicationFailed;
                }
            }
        }

        private ScanStatus GetStatusFromJobAndADFState(ScanJobInfoType state, ScannerStatusType scanStatus)
        {
            Logging.Write("Enter GetStatusFromJobAndADFState");
            using (new Logging(this, "GetStatusFromJobAndADFState"))
            {
                if (state == null) //Only we don't have a job available, so we return OK
                {
                    return ScanStatus.OK;
                }

                Logging.Write("JobState is = {0}", state.JobState.ToString());
                Logging.Write("AdfState is = {0}", scanStatus.AdfState?.ToString());

                switch (state.JobState)
                {
                    //Handle these positive states, report the ADF state incase we're on an ADF scan
                    //If we're not on an ADF, then more pages are only reported when images remain to transfer.
                    case JobState.Processing:
                    case JobState.ProcessingStopped:
                    {
                        Logging.Write("JobState = {0}", state.JobState.ToString());
                        //The device may return none or more than one, 
                        //A.11.K7 Device sending (1) with CISP flow and more than one page in the flow ( ADF = 2 or more )
                        if (_settings.Source == InputSource.Flatbed)
                        {
                            if (state.ImagesToTransfer.Value == 0)
                                return ScanStatus.OK;
                        }
                        else
                        {
                            Logging.Write("AdfState is = {0}", scanStatus.AdfState?.ToString());
                        }

                        return ScanStatus.MorePagesAvailable;
                    }

                    // A stopped job is reported as a feeder fault when the ADF state names one,
                    // and as Canceled otherwise.
                    case JobState.Aborted: //This can be either aborted or canceled
                    case JobState.Canceled:
                    {
                        switch (scanStatus.AdfState)
                        {
                            case "ScannerAdfJam":
                                return ScanStatus.AdfJammed;
                            case "ScannerAdfMispick":
                                return ScanStatus.AdfPickFailure;
                            case "ScannerAdfHatchOpen":
                                return ScanStatus.AdfCoverOpen;
                            default:
                                return ScanStatus.Canceled;
                        }
                    }
                    //Need to see whether or not we can get empty adfs on a flatbed device before we return okay
                    default:
                        return ScanStatus.OK;
                }
            }
        }

        void DetermineCompressionAndQfactor(InputSource source)
        {
            using (new Logging(this, "DetermineCompressionAndQfactor"))
            {
                if (_eSclScanCaps.CompressionFactorSupport != null)
                {
                    /* NOTE: This is a hack specific to the MXP H/W Simulator, which has the Q Factor implemented backwards.
                     *  We may one day need to make changes to the compression settings - but this is needed to demo/verify
                     *  the default works*/
                    if (_eSclScanCaps.CompressionFactorSupport.Min == 0 && _eSclScanCaps.CompressionFactorSupport.Max == 2) //Simulator for Jedi eSCL Implementation'
                    {
                        Logging.Write("Jedi eSCL device detected with compression implemented backwards: {0}", _eSclScanCaps.MakeAndModel);
                        _bestGuessQFactor = 68; //2/3 on a 0-2 scale
                    }
                    else if (_eSclScanCaps.MakeAndModel.ToLower().Contains("scanjet") == true)
                    {
                        if (source == InputSource.Adf)
                        {
                            _bestGuessQFactor = 94;
                        }
                        else
                        {
                            _bestGuessQFactor = 100;
                        }
                        Logging.Write("Scanjet eSCL device detected, source is {0}, compression set at {1}", source, _bestGuessQFactor);
                    }
                }
                else
                {
                    //If we don't support compression factors, we can make an assumption based on what Jarvis does.
                    //But this won't happen - as we won't have compression factors on a device that doesn't support
                    //the Q Factor - often inside the CompressionFactor support element in the device XML.
                    //That is IS_NULL in JQH, so we don't support it for eSCL unless we see it.  Then we assume
                    //the value is 100 factor of something.
                    //What this really tells us though is if we're on a JQH device|?? (unknown, we support both)
                    if (_eSclScanCaps.MakeAndModel.ToLower().Contains("laserjet"))
                    {
                        _bestGuessQFactor = 75;
                    }
                }
            }
        }
    }
}
