/*
 * Drives a network scanner through a SOAP interface reached over HTTP on port 8289, as a subclass
 * of SoapScanDevice. Device queries go through GetScannerElements: IsValid caches its reply for
 * building capabilities and scan tickets, while the ADF and status checks ask again each time. A
 * scan runs in order: SetScannerParameters builds the ticket, CreateScanJob sends it with the
 * scanner's current scan identifier and keeps the returned job id and token, and RetrieveImage
 * posts those to fetch DIME-packed image data. CancelScan sets the shared cancel flag and, when a
 * job id is held, asks the device to cancel that job, and CreateScanJob and RetrieveImage then
 * report Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Threading;

using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using DiscoveryCommonSerialization = Chimera.Common.Serialization.SoapScan;

using Soap = Chimera.Common.Serialization.SoapScan; // shorter alias for data types

using Chimera.Common;
using Chimera.Common.Serialization.SoapScan;
using Chimera.Common.Serialization.WsDiscovery;

namespace Chimera.Scan
{
    /// <summary>
    /// Holds the state of one job at a time: each successful CreateScanJob overwrites jobId_ and
    /// jobToken_, so a second job replaces the ids the first one used.
    /// </summary>
    internal class LJSoapScanDevice : SoapScanDevice
    {
        private const string DONT_CARE = "";

        //DestinationToken - From MVP commands: GetClientScanTicketsRequest.xml, CreateScanJobRequest.xml
        private const string DONT_CARE_ABOUT_DESTINATION_TOKEN = "";

        private const int NO_SOAP_ACTION = 0;

        private const int EXIT = 32769;
        private const int NOT_USED = 0 ;
        private const int MILLI_INCH_WIDTH_OF_LETTER_PAGE = 8500;
        private const int MILLI_INCH_HEIGHT_OF_A4_PAGE = 11690;
        /// <summary>
        /// The value 300 has two roles. It is the RetrieveImageTimeout written into every scan
        /// ticket, and it is the factor between thousandths of an inch and 300-dpi pixels in
        /// To300DPI and SetScannerParameters, so changing it changes both.
        /// </summary>
        private const int SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT = 300;

        // cancel/poll for idle taken from Fudge header - cancel header causes hang on F60
        private const int MAX_CANCEL_RETRIES = 10;
        private const int CANCEL_RETRY_SLEEP_IN_MILLISECONDS = 1000;

        private const string NO_SOAP_FAULT = "No SOAP Fault";

        private const bool DONT_CANCEL = false;

        /// <summary>
        /// Job id returned by CreateScanJob and sent by RetrieveImage and CancelScan; 0 means no
        /// job is held, and CancelScan then sends no request.
        /// </summary>
        private uint jobId_ = 0;
        /// <summary>
        /// Token from the same CreateScanJob reply, sent with jobId_ in RetrieveImage.
        /// </summary>
        private string jobToken_ = "";
        /// <summary>
        /// Scanner's scan identifier, captured by CacheScanId just before each job is created;
        /// empty when the device reply lacks one.
        /// </summary>
        private string scanId_ = "";

        /// <summary>
        /// GetScannerElements reply stored by IsValid. ScannerCapabilities and SetScannerParameters
        /// read the device limits from it, so IsValid must have succeeded before
        /// SetScannerParameters is called.
        /// </summary>
        private DiscoveryCommonSerialization.ScanElements cachedScanElements_ = null;

        /// <summary>
        /// Queries the scanner elements with no cancellation source and stores the scan identifier
        /// in scanId_. It falls back to an empty string when the reply, its status, its scan-to
        /// status or the identifier is missing, so a failed query leaves no id behind from an
        /// earlier job.
        /// </summary>
        private async Task<string> CacheScanId()
        {
            using (Logging log = new Logging(this))
            {
                var msg = await GetScannerElements(null);

                if (msg != null &&
                    msg.ScannerStatus != null &&
                    msg.ScannerStatus.ScanToStatus != null &&
                    msg.ScannerStatus.ScanToStatus.ScanIdentifier != null)
                {
                    scanId_ = msg.ScannerStatus.ScanToStatus.ScanIdentifier;
                }
                else
                {
                    scanId_ = "";
                }
                return scanId_;
            }
        }

        /// <summary>
        /// Returns Canceled before any network traffic if the cancel flag is already set, then
        /// refreshes scanId_, which the job request must carry.
        /// </summary>
        protected override async Task<ScanStatus> CreateScanJob()
        {
            using (Logging log = new Logging(this))
            {
                if (_cancelflag)
                {
                    return ScanStatus.Canceled;
                }
                try
                {
                    //
                    // first cache the scan id we got from the GetScannerElements request
                    // from Chimera.Setting/LJSoapSettingsDevice, we are going to use it 
                    // to build a CreateScanJobRequest
                    //
                    await CacheScanId();

                    // The identifier query is a network round trip, so the flag is checked again
                    // before the job is posted.
                    if (_cancelflag)
                    {
                        return ScanStatus.Canceled;
                    }

                    // set destination token default for printer manufacturing headless scanning
                    Chimera.Common.Serialization.SoapScan.CreateScanJobRequest req = new Chimera.Common.Serialization.SoapScan.CreateScanJobRequest
                    {
                        DestinationToken = DONT_CARE_ABOUT_DESTINATION_TOKEN,
                        ScanIdentifier = this.scanId_,
                        ScanTicket = this.scanTicket_ as Chimera.Common.Serialization.SoapScan.ScanTicketType
                    };

                    // The job request carries the empty destination token, the fresh scan
                    // identifier and the ticket built by SetScannerParameters or InitScanTicket;
                    // the as cast passes null when scanTicket_ is not a SoapScan ScanTicketType.
                    Envelope reqEnvelope = new Envelope
                    {
                        body = new Body {
                            CreateScanJobRequest = req
                        }
                    };
                 

                    // Only HTTP 202 Accepted counts as a reply worth parsing here, the same
                    // success code GetScannerElements expects.
                    using (IHttpResponseMessage resp = await this.SoapPost(reqEnvelope, Timeouts.StandardTimeout))
                    {
                        // JobToken is set if CreateScanJobResponseType succeeds
                        // And save both JobId and JobToken member vars as long as SoapPost succeeds
                        if (resp != null && resp.StatusCode == (int)HttpStatusCode.Accepted)
                        {
                            Envelope respEnvelope = await DeserializeResponseEnvelope(resp);
                            // A 202 without a CreateScanJobResponse body counts as a communication
                            // failure and leaves the previous job id and token untouched.
                            if (respEnvelope.body.CreateScanJobResponseType != null)
                            {
                                jobId_ = respEnvelope.body.CreateScanJobResponseType.JobId;
                                jobToken_ = respEnvelope.body.CreateScanJobResponseType.JobToken;

                                // If a cancel arrived while the job was being created, the new job
                                // id is now known, so CancelScan can ask the device to drop this
                                // job before Canceled is returned.
                                if (_cancelflag)
                                {
                                    await CancelScan();
                                    return ScanStatus.Canceled;
                                }
                                return ScanStatus.OK;
                            }
                            return ScanStatus.ScanCommunicationFailed;
                        }

                        // For a reply other than 202, a SOAP error left in lastError is reported
                        // as GeneralFailure, while a null or error-free reply falls through to
                        // ScanUnreachable.
                        if (lastError != Soap.SoapBase.SoapError.Ok)
                        {
                            return ScanStatus.GeneralFailure;
                        }
                    }
                    return ScanStatus.ScanUnreachable;
                }
                catch (Exception e)
                {
                    // Any exception thrown while posting or parsing is logged and reported as
                    // ScanUnreachable.
                    Logging.WriteException(e);
                    return ScanStatus.ScanUnreachable;
                }
            }
        }

        /// <summary>
        /// Posts the held job id and token and, on HTTP 200, reads the whole reply body into memory
        /// and decodes it with SoapDimeHelper into img. The result starts as
        /// ScanCommunicationFailed, so a null or non-200 reply keeps that result unless the
        /// lastError mapping below changes it.
        /// </summary>
        protected override async Task<ScanStatus> RetrieveImage()
        {
            using (Logging log = new Logging(this))
            {
                ScanStatus ret = ScanStatus.ScanCommunicationFailed;

                var retrieveImageRequest = new Chimera.Common.Serialization.SoapScan.RetrieveImageRequest
                {
                    DocumentDescription = new Chimera.Common.Serialization.SoapScan.DocumentDescriptionType { DocumentName = "" },
                    JobId = this.jobId_,
                    JobToken = this.jobToken_
                };

                // Empty document name plus the job id and token saved by CreateScanJob; before any
                // job these are 0 and an empty token.
                Envelope reqEnvelope = new Envelope {
                    body = new Body {
                        RetrieveImageRequest = retrieveImageRequest
                    }
                };

                try
                {
                    // The image request waits under ExtraLongTimeout, unlike the standard timeout
                    // used by CreateScanJob and CancelScan.
                    using (IHttpResponseMessage resp = await this.SoapPost(reqEnvelope, Timeouts.ExtraLongTimeout))
                    {
                        if (resp != null && resp.StatusCode == (int)HttpStatusCode.OK)
                        {

                            // The body is copied in 1024-byte chunks until ReadAsync returns 0, so
                            // the whole DIME message is in memory before it is decoded.
                            byte[] buffer = new Byte[1024];
                            Stream inStream = await resp.Content.ReadAsStreamAsync();

                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                int bytesRead = 0;

                                while ((bytesRead = await inStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    memoryStream.Write(buffer, 0, bytesRead);
                                }

                                memoryStream.Flush();
                                memoryStream.Seek(0, SeekOrigin.Begin);

                                byte[] bytes = memoryStream.ToArray();

                                // img keeps the decoded records; an empty result means the reply
                                // held no image.
                                this.img = SoapDimeHelper.DeserializeSoapDime(bytes);
                                bool hasImageData = this.img.Count() > 0;

                                // Scanner state is read after the data arrives, so a finished job
                                // can be told apart from a device error.
                                ret = await this.GetScanStatus();

                                // With the ADF selected, an empty image set while the scanner
                                // reports OK means the feeder has run out of pages. Example: the
                                // last request of an ADF job returns no records while the device
                                // is Idle, which gives AdfEmpty.
                                if (!hasImageData && this.scansettings_.Source == InputSource.Adf && ret == ScanStatus.OK)
                                {
                                    ret = ScanStatus.AdfEmpty;
                                }

                                // A scanner still processing after delivering data is not an error
                                // for this call, so ScanInUse becomes OK.
                                if (ret == ScanStatus.ScanInUse)
                                {
                                    // override ret
                                    ret = ScanStatus.OK;
                                }
                            }
                        }
                    }

                    // SOAP errors from the post override the status. A job the device no longer
                    // knows, or has cancelled, gives Canceled, and no images left on an ADF scan
                    // gives AdfEmpty. On the platen, ClientErrorNoImagesAvailable leaves ret as it
                    // was.
                    switch (this.lastError)
                    {
                        case Soap.SoapBase.SoapError.ClientErrorJobIdNotFound:
                        case Soap.SoapBase.SoapError.ClientErrorJobCancelled:
                            ret = ScanStatus.Canceled;
                            break;
                        case Soap.SoapBase.SoapError.ClientErrorNoImagesAvailable:
                            if (this.scansettings_.Source == InputSource.Adf)
                            {
                                ret = ScanStatus.AdfEmpty;
                            }
                            break;
                        default:
                            // these are ok
                            break;
                    }
                    // lastError is cleared once it has been handled, so later readers of it start
                    // from Ok unless a later post sets it again.
                    this.lastError = Soap.SoapBase.SoapError.Ok;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    // Any exception during the post, the read or the decoding is logged and
                    // reported as ScanUnreachable.
                    ret = ScanStatus.ScanUnreachable;
                }

                // A cancel flag set at any point during the retrieval wins over every other
                // result.
                if (_cancelflag)
                {
                    return ScanStatus.Canceled;
                }
                else
                {
                    return ret;
                }
            }
        }

        /// <summary>
        /// Single-page step that forwards straight to RetrieveImage.
        /// </summary>
        private Task<ScanStatus> ScanPage()
        {
            return RetrieveImage();
        }

        /// <summary>
        /// Builds a fixed default ticket that ignores both the device caps and any
        /// ScannerParameters: one JPEG page from the platen, 8500 by 11690 thousandths of an inch
        /// with size detection off, manual exposure at contrast 0, and RGB24 at 100 by 100.
        /// </summary>
        private void InitScanTicket()
        {
            using (Logging log = new Logging(this))
            {
                Soap.ScanTicketType scanTicket = new Soap.ScanTicketType();
                // scanTicket_ is replaced first, so the next CreateScanJob uses this ticket in
                // place of any earlier one from SetScannerParameters.
                this.scanTicket_ = scanTicket;

                scanTicket.RetrieveImageTimeout = SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;

                scanTicket.JobDescription = new Soap.JobDescriptionType
                {
                    JobName = String.Format(""),
                    JobOriginatingUserName = String.Format(""),
                    JobInformation = String.Format("")
                };

                // The scan region starts at the origin and spans the same 8500 by 11690 area as
                // the media size, about 8.5 by 11.69 inches.
                scanTicket.DocumentParameters = new Soap.ActualDocumentParametersType
                {
                    Format = Soap.ScanDocumentFormat.jfif, // JPEG
                    CompressionQualityFactor = 0,
                    ImagesToTransfer = 1, // only resonableScanTime for iScan
                    InputSource = Soap.ScanInputSource.Platen, // only resonableScanTime for iScan
                    ContentType = Soap.ContentType.Auto,

                    InputSize = new Soap.DocumentInputSizeType
                    {
                        InputMediaSize = new Soap.DimensionsOverrideType
                        {
                            // resonableScanTime for iScan
                            Width = MILLI_INCH_WIDTH_OF_LETTER_PAGE,
                            Height = MILLI_INCH_HEIGHT_OF_A4_PAGE
                        },
                        DocumentSizeAutoDetect = false
                    },

                    Exposure = new Soap.ScanExposureOverrideType
                    {
                        AutoExposure = false,       // resonableScanTime for iScan
                        ExposureSettings = new Soap.ExposureSettingsOverrideType
                        {
                            Contrast = 0       // resonableScanTime for iScan
                        }
                    },

                    MediaSides = new Soap.MediaSidesOverrideType
                    {
                        MediaFront = new Soap.MediaSideOverrideType
                        {
                            ColorProcessing = Soap.ColorEntryType.RGB24,     // reasonableScanTime Setting
                            Resolution = new Soap.DimensionsOverrideType     // resonableScanTime for iScan
                            {
                                Width = 100,
                                Height = 100
                            },
                            ScanRegion = new Soap.ScanRegionOverrideType     // resonableScanTime for iScan
                            {
                                ScanRegionXOffset = 0,
                                ScanRegionYOffset = 0,
                                ScanRegionWidth = MILLI_INCH_WIDTH_OF_LETTER_PAGE,
                                ScanRegionHeight = MILLI_INCH_HEIGHT_OF_A4_PAGE
                            }
                        }
                    }
                };
                // No image-processing removal is requested, the same as in SetScannerParameters.
                scanTicket.ScanManufacturingParameters = new Soap.ScanManufacturingParametersType
                {
                    ImageProcessingRemoval = Soap.ImageProcessingRemoveType.removeNone
                };

            }
        }

        /// <summary>
        /// Sends an empty GetScannerElements request under LongTimeout and passes the optional
        /// cancellation source on to SoapPost. It returns the ScanElements body on HTTP 202, and
        /// null for any other status, a null reply or an exception, so every caller must test for
        /// null.
        /// </summary>
        private async Task<DiscoveryCommonSerialization.ScanElements> GetScannerElements(CancellationTokenSource cts = null)
        {
            using (Logging log = new Logging(this))
            {
                Envelope reqEnvelope = new Envelope {
                    body = new Body {
                        GetScannerElements = new Soap.GetScannerElements()
                    }
                };

                try
                {
                    using (IHttpResponseMessage resp = await this.SoapPost(reqEnvelope, Timeouts.LongTimeout, cts))
                    {
                        // 202 Accepted is the only success code here; a 200 reply is treated like
                        // a failure and yields null.
                        if (resp != null && resp.StatusCode == (int)HttpStatusCode.Accepted)
                        {
                            var responseEnvelope = await DeserializeResponseEnvelope(resp);
                            return responseEnvelope.body.ScanElements;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
                return null;
            }
        }

        /// <summary>
        /// Points url_ at plain HTTP on port 8289 of the given host, with the server string used as
        /// it stands. It registers in serns the namespace prefixes for the wscn schema, the SOAP
        /// 1.2 envelope and encoding, and XML Schema.
        /// </summary>
        public LJSoapScanDevice(string server)
        {
            using (Logging log = new Logging(this))
            {
                url_ = "http://" + server + ":8289";
                serns.Add("wscn", "http://tempuri.org/wscn.xsd");
                serns.Add("SOAP-ENV", "http://www.w3.org/2003/05/soap-envelope");
                serns.Add("SOAP-ENC", "http://www.w3.org/2003/05/soap-encoding");
                serns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                serns.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            }
        }

        // e.g. SOAP GetScannerElements
        public async override Task<bool> IsValid(CancellationTokenSource cts = null)
        {
            // Probes the device with GetScannerElements and keeps the reply in
            // cachedScanElements_; a failed probe stores null, which also leaves
            // ScannerCapabilities empty.
            using (Logging log = new Logging(this))
            {
                this.cachedScanElements_ = await GetScannerElements(cts);

                return (this.cachedScanElements_ != null);
            }
        }

        /// <summary>
        /// Queries the device again instead of using the cache, so paper loaded after IsValid is
        /// seen; a missing level anywhere in the reply counts as not loaded.
        /// </summary>
        public async override Task<bool> IsAdfLoaded()
        {
            using (Logging log = new Logging(this))
            {
                var ses = await GetScannerElements();

                return (ses != null &&
                    ses.ScannerStatus != null &&
                    ses.ScannerStatus.ScanToStatus != null &&
                    ses.ScannerStatus.ScanToStatus.PaperInADF);
            }
        }

        const bool mfgMode_ = false;

        /// <summary>
        /// Forwards directly to the inherited IsSecure flag.
        /// </summary>
        public override bool Secure
        {
            get
            {
                return this.IsSecure;
            }

            set
            {
                this.IsSecure = value;
            }
        }

        /// <summary>
        /// Makes a fresh status query and maps it to an ADF state. Reasons are checked before paper
        /// presence, so a jammed feeder reports AdfJammed even with paper in it.
        /// </summary>
        public async override Task<ScanStatus> GetAdfState()
        {
            using (Logging log = new Logging(this))
            {
                var ses = await GetScannerElements();

                if (ses != null &&
                    ses.ScannerStatus != null &&
                    ses.ScannerStatus.ScanToStatus != null)
                {
                    switch (ses.ScannerStatus.ScannerStateReason)
                    {
                        case ScannerStateReasonsType.CoverOpen:
                            return ScanStatus.AdfCoverOpen;
                        case ScannerStateReasonsType.MediaJam:
                            return ScanStatus.AdfJammed;
                        case ScannerStateReasonsType.MediaMispick:
                            return ScanStatus.AdfPickFailure;
                        case ScannerStateReasonsType.InputTrayEmpty:
                            return ScanStatus.AdfEmpty;
                        default:
                            // For every other reason, including None, the PaperInADF flag decides
                            // between MorePagesAvailable and AdfEmpty.
                            if (ses.ScannerStatus.ScanToStatus.PaperInADF)
                            {
                                return ScanStatus.MorePagesAvailable;
                            }
                            else
                            {
                                return ScanStatus.AdfEmpty;
                            }
                    }
                }
                else
                {
                    // A missing reply, status or scan-to status is reported as InvalidParameter,
                    // not as an unreachable scanner.
                    return ScanStatus.InvalidParameter;
                }
            }
        }

        /// <summary>
        /// Rebuilt on each read from cachedScanElements_. Before a successful IsValid, it returns a
        /// new ScannerCaps without any of the fields below set.
        /// </summary>
        public override ScannerCaps ScannerCapabilities
        {
            get
            {
                using (Logging log = new Logging(this))
                {
                    ScannerCaps retCaps = new ScannerCaps();
                    if (cachedScanElements_ != null && cachedScanElements_.ScannerConfiguration != null)
                    {
                        var sc = cachedScanElements_.ScannerConfiguration;

                        retCaps.colorDataFormats = new List<DataFormat>();
                        retCaps.greyDataFormats = new List<DataFormat>();

                        // Each reported format maps to JPG for jfif and to Raw for anything else,
                        // and the Contains checks keep duplicates out of the lists. Example: jfif
                        // followed by two other formats gives JPG then Raw in both lists.
                        foreach (Soap.ScanDocumentFormat sdf in sc.DeviceSettings.FormatSupported)
                        {
                            if (sdf == Soap.ScanDocumentFormat.jfif)   // always jpeg
                            {
                                if (!retCaps.colorDataFormats.Contains(DataFormat.JPG))
                                    retCaps.colorDataFormats.Add(DataFormat.JPG);
                                if (!retCaps.greyDataFormats.Contains(DataFormat.JPG))
                                    retCaps.greyDataFormats.Add(DataFormat.JPG);
                            }
                            else                                    // raw beats no-raw
                            {
                                if (!retCaps.colorDataFormats.Contains(DataFormat.Raw))
                                    retCaps.colorDataFormats.Add(DataFormat.Raw);
                                if (!retCaps.greyDataFormats.Contains(DataFormat.Raw))
                                    retCaps.greyDataFormats.Add(DataFormat.Raw);
                            }
                        }

                        // Color and gray are listed whatever the device reports, and duplex stays
                        // simplex unless the ADF section finds duplex support.
                        retCaps.dataTypes = new List<DataType> { DataType.Color, DataType.Gray };
                        retCaps.duplexSupport = AdfDuplexType.simplex;

                        Extent ext;
                        // hasAdf requires both an ADF block and its ADFSupported flag.
                        if (sc.ADF != null && sc.ADF.ADFSupported)
                        {
                            retCaps.hasAdf = true;
                            retCaps.adfJustification = AdfJustification.Center;
                            retCaps.supportedAdfResolutions = new List<Res>();

                            int opticalX = sc.ADF.ADFOpticalResolution.Width;
                            int opticalY = sc.ADF.ADFOpticalResolution.Height;

                            // HACK should be discoverable from somewhere
                            List<int> possRes = new List<int> { 75, 100, 150, 200, 300 };
                            // ADF resolutions are the fixed list of 75, 100, 150, 200 and 300 dpi,
                            // equal in x and y, whatever optical resolution the device reports.
                            foreach(int r in possRes)
                            {
                                retCaps.supportedAdfResolutions.Add(new Res { x = r, y = r });
                            }

                            // Sizes arrive in thousandths of an inch and become 300-dpi pixel
                            // counts. The sensor, input tray and duplex extents all come from the
                            // same ADF minimum and maximum sizes. Example: a maximum width of 8500
                            // becomes 2550.
                            ext = new Extent();
                            ext.maxX = To300DPI(sc.ADF.ADFMaximumSize.Width);
                            ext.maxY = To300DPI(sc.ADF.ADFMaximumSize.Height);
                            ext.minX = To300DPI(sc.ADF.ADFMinimumSize.Width);
                            ext.minY = To300DPI(sc.ADF.ADFMinimumSize.Height);
                            retCaps.extAdfSensor = ext;

                            ext = new Extent();
                            ext.maxX = To300DPI(sc.ADF.ADFMaximumSize.Width);
                            ext.maxY = To300DPI(sc.ADF.ADFMaximumSize.Height);
                            ext.minX = To300DPI(sc.ADF.ADFMinimumSize.Width);
                            ext.minY = To300DPI(sc.ADF.ADFMinimumSize.Height);
                            retCaps.extAdfInputTray = ext;

                            // Duplex support switches the type to eDuplex and adds a third extent
                            // with the same bounds.
                            if (sc.ADF.ADFSupportsDuplex)
                            {
                                retCaps.duplexSupport = AdfDuplexType.eDuplex;
                                ext = new Extent();
                                ext.maxX = To300DPI(sc.ADF.ADFMaximumSize.Width);
                                ext.maxY = To300DPI(sc.ADF.ADFMaximumSize.Height);
                                ext.minX = To300DPI(sc.ADF.ADFMinimumSize.Width);
                                ext.minY = To300DPI(sc.ADF.ADFMinimumSize.Height);
                                retCaps.extAdfDuplex = ext;
                            }
                        }
                        else
                        {
                            retCaps.hasAdf = false;
                        }

                        // The platen gets the same fixed resolution list and one extent, taken
                        // from its own minimum and maximum sizes.
                        if (sc.Platen != null && sc.Platen.FlatbedSupported)
                        {
                            retCaps.hasFlatbed = true;
                            retCaps.supportedFlatbedResolutions = new List<Res>();

                            int opticalX = sc.Platen.PlatenOpticalResolution.Width;
                            int opticalY = sc.Platen.PlatenOpticalResolution.Height;

                            // HACK should be discoverable from somewhere
                            List<int> possRes = new List<int> { 75, 100, 150, 200, 300 };
                            foreach (int r in possRes)
                            {
                                retCaps.supportedFlatbedResolutions.Add(new Res { x = r, y = r });
                            }

                            ext = new Extent();
                            ext.maxX = To300DPI(sc.Platen.PlatenMaximumSize.Width);
                            ext.maxY = To300DPI(sc.Platen.PlatenMaximumSize.Height);
                            ext.minX = To300DPI(sc.Platen.PlatenMinimumSize.Width);
                            ext.minY = To300DPI(sc.Platen.PlatenMinimumSize.Height);
                            retCaps.extFlatbed = ext;
                        }
                        else
                        {
                            retCaps.hasFlatbed = false;
                        }
                    }
                    return retCaps;
                }
            }
        }

        /// <summary>
        /// Converts thousandths of an inch to pixels at 300 dpi: it multiplies by the 300 constant
        /// and divides by 1000, with integer truncation. Example: 8500 gives 2550000 / 1000 = 2550,
        /// and 11690 gives 3507.
        /// </summary>
        private static int To300DPI(int val)
        {
            return (val * SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT) / 1000;
        }


        /// <summary>
        /// Turns caller settings into the scan ticket for the next CreateScanJob and checks each
        /// choice against the cached device configuration, so cachedScanElements_ must have been
        /// set by IsValid first. It completes synchronously through Task.FromResult. It returns
        /// InvalidParameter for null settings, and also when a size or color choice has to fall
        /// back, though the ticket is still stored in that case.
        /// </summary>
        public override Task<ScanStatus> SetScannerParameters(ScannerParameters settings)
        {
            using (Logging log = new Logging(this))
            {
                if (settings == null)
                {
                    return Task.FromResult<ScanStatus>(ScanStatus.InvalidParameter);
                }

                // Settings are stored before validation finishes because RetrieveImage reads their
                // Source when deciding on AdfEmpty.
                scansettings_ = settings;
                ScanStatus ret = ScanStatus.OK;

                Soap.ScanTicketType scanTicket = new Soap.ScanTicketType();
                this.scanTicket_ = scanTicket;

                DiscoveryCommonSerialization.ScannerConfigurationType deviceCaps = this.cachedScanElements_.ScannerConfiguration;

                scanTicket.RetrieveImageTimeout = SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;

                scanTicket.JobDescription = new Soap.JobDescriptionType
                {
                    JobName = String.Format(""),
                    JobOriginatingUserName = String.Format(""),
                    JobInformation = String.Format("")
                };

                scanTicket.DocumentParameters = new Soap.ActualDocumentParametersType();

                // JPEG is used only when it is both requested and supported; otherwise the ticket
                // takes the first format the device lists, whatever was asked for.
                if (settings.Format == DataFormat.JPG && deviceCaps.DeviceSettings.FormatSupported.Contains(Soap.ScanDocumentFormat.jfif))
                {
                    scanTicket.DocumentParameters.Format = Soap.ScanDocumentFormat.jfif; // JPEG
                }
                else
                {
                    scanTicket.DocumentParameters.Format = deviceCaps.DeviceSettings.FormatSupported[0];
                }

                scanTicket.DocumentParameters.ImagesToTransfer = 1; // only resonableScanTime for iScan

                // ADF is chosen only when it is both requested and supported, and otherwise the
                // platen is used; duplex also needs a non-simplex request and device support.
                if (settings.Source == InputSource.Adf && deviceCaps.ADF != null && deviceCaps.ADF.ADFSupported)
                {
                    scanTicket.DocumentParameters.ImagesToTransfer = 0; // infinite

                    if (settings.AdfMode != AdfDuplexType.simplex && deviceCaps.ADF.ADFSupportsDuplex)
                    {
                        scanTicket.DocumentParameters.InputSource = Soap.ScanInputSource.ADFDuplex;
                    }
                    else
                    {
                        scanTicket.DocumentParameters.InputSource = Soap.ScanInputSource.ADF;
                    }
                }
                else
                {
                    scanTicket.DocumentParameters.InputSource = Soap.ScanInputSource.Platen; // only resonableScanTime for iScan
                }

                // hack
                int xOff = (settings.XStart * 1000) / SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;
                // Settings give the region in 300-dpi pixels; multiplying by 1000 and dividing by
                // 300 turns each value into thousandths of an inch, the inverse of To300DPI.
                // Example: XStart 300 and Width 2550 become xOff 1000 and width 8500.
                int yOff = (settings.YStart * 1000) / SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;
                int width = (settings.Width * 1000) / SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;
                int height = (settings.Height * 1000) / SECONDS_UNTIL_RETRIEVE_IMAGE_TIMES_OUT;

                // grr have some devices reporting (0, 0) for the adf size
                if (deviceCaps.ADF != null)
                {
                    // Clamping runs only when the device reports an ADF block, and it uses the
                    // platen or ADF maximum according to the input source just chosen. Width or
                    // height is cut so that offset plus extent stays within the maximum.
                    // Continuing the example, a maxWidth of 8500 trims width to 7500. An offset
                    // past the maximum drives the extent to zero or below.
                    int maxWidth = (scanTicket.DocumentParameters.InputSource == Soap.ScanInputSource.Platen ?
                        deviceCaps.Platen.PlatenMaximumSize.Width : deviceCaps.ADF.ADFMaximumSize.Width);
                    int maxheight = (scanTicket.DocumentParameters.InputSource == Soap.ScanInputSource.Platen ?
                        deviceCaps.Platen.PlatenMaximumSize.Height : deviceCaps.ADF.ADFMaximumSize.Height);
                    if (width + xOff > maxWidth)
                        width = maxWidth - xOff;
                    if (height + yOff > maxheight)
                        height = maxheight - yOff;
                }

                // hack requested vs default
                if (settings.Content == ContentType.Photo && deviceCaps.DeviceSettings.ContentSupported.Contains(Soap.ContentType.Photo))
                {
                    // Photo, Document and 3D object requests pass through only when the device
                    // lists that content type; anything else falls back to Auto.
                    scanTicket.DocumentParameters.ContentType = Soap.ContentType.Photo;
                }
                else if (settings.Content == ContentType.Document && deviceCaps.DeviceSettings.ContentSupported.Contains(Soap.ContentType.Document))
                {
                    scanTicket.DocumentParameters.ContentType = Soap.ContentType.Document;
                }
                else if (settings.Content == ContentType.Object3d && deviceCaps.DeviceSettings.ContentSupported.Contains(Soap.ContentType.Object3D))
                {
                    scanTicket.DocumentParameters.ContentType = Soap.ContentType.Object3D;
                }
                else
                {
                    scanTicket.DocumentParameters.ContentType = Soap.ContentType.Auto; // reasonableScanTime for iScan
                }
                scanTicket.DocumentParameters.InputSize = new Soap.DocumentInputSizeType();
                // A positive region sets the media size to offset plus extent, for example 1000 +
                // 7500 = 8500, with autodetect off. A zero or negative region asks for autodetect
                // if the device offers it; otherwise it marks InvalidParameter and leaves
                // InputMediaSize unset.
                if (width > 0 && height > 0)
                {
                    scanTicket.DocumentParameters.InputSize.InputMediaSize = new Soap.DimensionsOverrideType
                    {
                        // reasonableScanTime for iScan
                        Width = width + xOff, Height = height + yOff
                    };
                    scanTicket.DocumentParameters.InputSize.DocumentSizeAutoDetect = false;
                }
                else if (deviceCaps.DeviceSettings.DocumentSizeAutoDetectSupported)
                {
                    scanTicket.DocumentParameters.InputSize.DocumentSizeAutoDetect = true;
                }
                else
                {
                    ret = ScanStatus.InvalidParameter; // hmm
                }

                scanTicket.DocumentParameters.Exposure = new Soap.ScanExposureOverrideType
                {
                    AutoExposure = false, // reasonableScanTime for iScan
                    ExposureSettings = new Soap.ExposureSettingsOverrideType
                    {
                        // reasonableScanTime for iScan
                        Contrast = 0
                    }
                };

                scanTicket.DocumentParameters.MediaSides = new Soap.MediaSidesOverrideType();
                scanTicket.DocumentParameters.MediaSides.MediaFront = new Soap.MediaSideOverrideType();
                // Color lookups read the platen's ColorSupported list even for ADF jobs. RGB24 is
                // preferred over RGB48, and for gray, GrayScale8 over BlackandWhite1.
                if (settings.ColorGray == DataType.Color)
                {
                    // mfgoff argh.
                    if (deviceCaps.Platen.ColorSupported.Contains("RGB24"))
                    {
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = Soap.ColorEntryType.RGB24;     // reasonableScanTime Setting
                    }
                    else if (deviceCaps.Platen.ColorSupported.Contains("RGB48"))
                    {
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = Soap.ColorEntryType.RGB48;     // reasonableScanTime Setting
                    }
                    else
                    {
                        // The fallback parses the device's first listed color name into the enum.
                        // Enum.Parse throws if that name is not a member, and the fallback still
                        // flags InvalidParameter.
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = (Soap.ColorEntryType)Enum.Parse(typeof(Soap.ColorEntryType), deviceCaps.Platen.ColorSupported[0]);
                        ret = ScanStatus.InvalidParameter; // hmm
                    }
                }
                else
                {
                    // mfgoff argh.
                    if (deviceCaps.Platen.ColorSupported.Contains("GrayScale8"))
                    {
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = Soap.ColorEntryType.GrayScale8;
                    }
                    else if (deviceCaps.Platen.ColorSupported.Contains("BlackandWhite1"))
                    {
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = Soap.ColorEntryType.BlackandWhite1;
                    }
                    else
                    {
                        scanTicket.DocumentParameters.MediaSides.MediaFront.ColorProcessing = (Soap.ColorEntryType)Enum.Parse(typeof(Soap.ColorEntryType), deviceCaps.Platen.ColorSupported[0]);
                        ret = ScanStatus.InvalidParameter; // hmm
                    }
                }
                // Resolution is the smaller of the requested value and the platen optical value on
                // each axis. Example: a 600 request on a 300 optical platen gives 300.
                scanTicket.DocumentParameters.MediaSides.MediaFront.Resolution = new Soap.DimensionsOverrideType
                {
                    // reasonableScanTime for iScan
                    Width = settings.Resolution.x < deviceCaps.Platen.PlatenOpticalResolution.Width ? settings.Resolution.x : deviceCaps.Platen.PlatenOpticalResolution.Width,
                    Height = settings.Resolution.y < deviceCaps.Platen.PlatenOpticalResolution.Height ? settings.Resolution.y : deviceCaps.Platen.PlatenOpticalResolution.Height,
                };
                // The region uses the converted and clamped values, in thousandths of an inch.
                scanTicket.DocumentParameters.MediaSides.MediaFront.ScanRegion = new Soap.ScanRegionOverrideType
                {
                    // reasonableScanTime for iScan
                    ScanRegionXOffset = xOff,
                    ScanRegionYOffset = yOff,
                    ScanRegionWidth = width,
                    ScanRegionHeight = height
                };

                scanTicket.ScanManufacturingParameters = new Soap.ScanManufacturingParametersType
                {
                    ImageProcessingRemoval = Soap.ImageProcessingRemoveType.removeNone
                };

                return Task.FromResult<ScanStatus>(ret);
            }
        }

        /// <summary>
        /// Sets the shared cancel flag first, so CreateScanJob and RetrieveImage report Canceled.
        /// It then awaits the inherited Cancel and sends CancelJobRequest only when a job id is
        /// held.
        /// </summary>
        public override async Task<ScanStatus> CancelScan()
        {
            using (Logging log = new Logging(this))
            {
                this._cancelflag = true;
                await Cancel();

                if (this.jobId_ > 0)
                {
                    // mfgoff. hack, hack, hack 
                    UInt32 jobid = this.jobId_;

                    CancelJobRequest cancelRequest = new CancelJobRequest
                    {
                        JobId = jobid
                    };

                    Envelope reqEnvelope = new Envelope
                    {
                        body = new Body
                        {
                            CancelJobRequest = cancelRequest
                        }
                    };

                    // jobId_ is cleared before the post, so another CancelScan during it finds no
                    // job and returns OK without sending a second request. The id is put back
                    // whenever the device does not confirm.
                    this.jobId_ = 0;

                    try
                    {
                        using (IHttpResponseMessage resp = await this.SoapPost(reqEnvelope, Timeouts.StandardTimeout))
                        {

                            // Both 200 and 202 count as confirmation, after which jobId_ stays 0.
                            if (resp != null && (resp.StatusCode == (int)HttpStatusCode.OK || resp.StatusCode == (int)HttpStatusCode.Accepted))
                            {
                                return ScanStatus.OK;
                            }
                            else
                            {
                                this.jobId_ = jobid;
                                return ScanStatus.ScanCommunicationFailed;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }

                    // Reached only after an exception; the id is restored so a later CancelScan
                    // can try again.
                    this.jobId_ = jobid;
                    return ScanStatus.ScanUnreachable;
                }

                // With no job held there is nothing to send, and the cancel counts as done.
                return ScanStatus.OK;
            }
        }

        /// <summary>
        /// Maps a scanner state reason to a ScanStatus through a table rebuilt on each call; a
        /// reason missing from the table is logged and treated as OK. Example: LampWarming maps to
        /// ScanInUse, so a warming scanner reads as busy rather than failed.
        /// </summary>
        protected ScanStatus EvaluateScannerStateReasons(ScannerStateReasonsType scannerStateReason)
        {
            var table = new Dictionary<ScannerStateReasonsType, ScanStatus>();

            table.Add(ScannerStateReasonsType.None, ScanStatus.OK);
            table.Add(ScannerStateReasonsType.InternalStorageFull, ScanStatus.GeneralFailure);
            table.Add(ScannerStateReasonsType.LampWarming, ScanStatus.ScanInUse);
            table.Add(ScannerStateReasonsType.LampError, ScanStatus.GeneralFailure);
            table.Add(ScannerStateReasonsType.AttentionRequired, ScanStatus.GeneralFailure);
            table.Add(ScannerStateReasonsType.Calibrating, ScanStatus.ScanInUse);
            table.Add(ScannerStateReasonsType.Busy, ScanStatus.ScanInUse);
            table.Add(ScannerStateReasonsType.InputTrayEmpty, ScanStatus.AdfEmpty);
            table.Add(ScannerStateReasonsType.MediaMispick, ScanStatus.AdfPickFailure);
            table.Add(ScannerStateReasonsType.CoverOpen, ScanStatus.AdfCoverOpen);
            table.Add(ScannerStateReasonsType.MediaJam, ScanStatus.AdfJammed);

            var lookup_table = table;

            var ret = ScanStatus.OK;

            if (lookup_table.ContainsKey(scannerStateReason))
            {
                ret = lookup_table[scannerStateReason];
            }
            else
            {
                Logging.Write("{0} not defined in lookup table", scannerStateReason.ToString());
            }

            return ret;
        }
 
        /// <summary>
        /// Idle means OK and Processing means ScanInUse whatever the reason says; only other states
        /// consult the reason table. A missing reply or status gives ScanUnreachable.
        /// </summary>
        public async override Task<ScanStatus> GetScanStatus()
        {
            ScanStatus ret = ScanStatus.ScanUnreachable;

            var ses = await this.GetScannerElements();

            if (ses != null &&
                ses.ScannerStatus != null)
            {
                Chimera.Common.Serialization.SoapScan.ScannerStatusType ScannerStatus = ses.ScannerStatus;

                if (ScannerStatus.ScannerState == Chimera.Common.Serialization.SoapScan.ScannerStateType.Idle)
                {
                    ret = ScanStatus.OK;
                }
                else if (ScannerStatus.ScannerState == Chimera.Common.Serialization.SoapScan.ScannerStateType.Processing)
                {
                    ret = ScanStatus.ScanInUse;
                }
                else
                {
                    ret = EvaluateScannerStateReasons(ScannerStatus.ScannerStateReason);
                }
            }

            Logging.Write("ScanStatus = {0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Fixed quality factor of 75 for every device of this type.
        /// </summary>
        public override int BestGuessQFactor
        {
            get
            {
                return 75;
            }
        }

        private const int MAX_POLL_FOR_IDLE_RETRIES = 15;
        private const int POLL_FOR_IDLE_SLEEP_IN_MILLISECONDS = 1000;
        private const int SOAP_SERVER_BUSY = 100;
        private const int SOAP_OK = 0;
    }
}
