using System;
using PCLStorage;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Chimera.Common;
using Chimera.Common.Serialization.LEDM;
using Chimera.ImageProcessing;

using System.Threading;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Http;


/*
RESTScanner
    Purpose: To implement IScanner using the Remote Embedded Scan service available on IXVEVO printers
*/
namespace Chimera.Scan 
{
	public class RESTScanner : LEDMScanDevice 
	{
		protected Common.Serialization.LEDM.ScanSettings _finalRESTSettings;

		protected Common.Serialization.LEDM.ScanCaps _ledmScanCaps;

		private int _scannedWidth;

		private int _scannedHeight;

		public override int ScannedWidth
		{
			get { return _scannedWidth; }
		}

		public override int ScannedHeight
		{
			get { return _scannedHeight; }
		}

		public object Format { get; private set; }

		public static async Task<Tuple<IScanner, ScanStatus>> FromIPAddress(string ipAddr, System.Threading.CancellationTokenSource cts = null)
		{
			RESTScanner scanner = new RESTScanner(ipAddr);
			ScanStatus stat = await scanner.InitAsync(cts);
			// A cancellation requested during initialisation wins over whatever status InitAsync
			// returned, so the caller gets Canceled and no scanner, even if the capability read
			// succeeded.
			if (cts != null && cts.IsCancellationRequested)
			{
				stat = ScanStatus.Canceled;
			}
			// Only a fully initialised scanner is handed out; on any other status the first item
			// of the tuple is null.
			if (stat != ScanStatus.OK)
			{
				return new Tuple<IScanner, ScanStatus>(null, stat);
			}
			else
			{
				return new Tuple<IScanner, ScanStatus>(scanner, stat);
			}
		}

		protected override async Task<ScanStatus> InitAsync(System.Threading.CancellationTokenSource cts)
		{
			using (new Logging(this, nameof(this.InitAsync)))
			{
				try
				{
					int lngTimeout = Chimera.Common.Timeouts.StandardTimeout;
					object response = await PerformLEDM("GET", typeof(Chimera.Common.Serialization.LEDM.ScanCaps), null, null,
                        "ledm:hpLedmScanJobManifest", "ScanCaps", "/Scan/ScanCaps", lngTimeout, true, cts, false);

					_ledmScanCaps = (Chimera.Common.Serialization.LEDM.ScanCaps)response;
					// A missing or unparseable capability document is reported as InvalidParameter
					// rather than unreachable, because the device did answer.
					if (_ledmScanCaps == null)
					{
						return ScanStatus.InvalidParameter;
					}

					// Translate the LEDM scan capabilities into an ScanCap object
					MapLEDMCapabilities();

					return ScanStatus.OK;
				}
				catch (Exception e)
				{
					Logging.WriteException(e);
					// An exception raised after the cancel flag was set is treated as the result
					// of cancelling, not as a network failure.
					if (_cancelflag)
					{
						return ScanStatus.Canceled;
					}
					return ScanStatus.ScanUnreachable;
				}
			}
		}

		protected List<Chimera.Common.Serialization.LEDM.GrayRendering> _grayRenderings = new List<Chimera.Common.Serialization.LEDM.GrayRendering>();
		/// <summary>
		/// Reported through BestGuessQFactor only; CalcQFactor below ignores it and always sends 1.
		/// </summary>
		private int _bestGuessQFactor = 97;


		// Constructor made protected so that it cannot be created outside of the FromIPAddress method, therefore all AFScanners will always be
		// created through it
		protected RESTScanner(string ipAddr) : base(ipAddr)
		{
			using (new Logging(this, ".ctor"))
			{
				_settings = new ScannerParameters();
				// Data type to send to scanner to perform scan
				_finalRESTSettings = new Chimera.Common.Serialization.LEDM.ScanSettings();
	            // Declare xml namespaces that the printer uses when parsing xml
                Serns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                Serns.Add("ledm", "http://www.hp.com/schemas/imaging/con/ledm/2007/09/21");
                Serns.Add("scan", "http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19");
            }
		}

		/// <summary>
		/// Check whether ADF has paper load
		/// </summary>
		/// <returns>true: Adf has paper loaded, false: Adf has no paper load</returns>
		public override async Task<bool> IsAdfLoaded()
		{
			using (new Logging(this, nameof(this.IsAdfLoaded)))
			{
				var ret = false;
				var s = await GetScannerStatus();
				// Only the Loaded state counts as paper present; every other feeder state,
				// including errors, yields false.
				if (s != null && s.AdfState == AdfState.Loaded)
				{
					ret = true;
				}

				return ret;
			}
		}

		public override int BestGuessQFactor
		{
			get
			{
				return _bestGuessQFactor;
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

		/// <summary>
		/// Returns the current status of the ADF. This is useful for detecting the difference between a flatbed scan needing more pages and 
		/// an ADF scan needing more pages, for example a flatbed scan with more pages might have a user prompt asking if there are any more pages, but 
		/// an ADF scan needing more pages may just automatically try to scan again. Additionally, a paper jam would need to produce the same
		/// behavior in flatbed and ADF scans, so knowing when the ADF is jammed would be necessary
		/// </summary>
		/// <returns>Value indicating the state of the ADF</returns>
		public override async Task<ScanStatus> GetAdfState()
		{
			using (new Logging(this, nameof(this.GetAdfState)))
			{
				var s = await GetScannerStatus();
				// A status that could not be read is reported as InvalidParameter.
				if (s == null)
				{
					return ScanStatus.InvalidParameter;
				}
				var state = s.AdfState;
				switch (state)
				{
					case AdfState.CoverOpen:
						{
							return ScanStatus.AdfCoverOpen;
						}
					case AdfState.Empty:
						{
							return ScanStatus.AdfEmpty;
						}
					case AdfState.Jammed:
						{
							return ScanStatus.AdfJammed;
						}
					case AdfState.PickFailure:
						{
							return ScanStatus.AdfPickFailure;
						}
					// Any state not listed above, including Loaded, is reported as
					// MorePagesAvailable, so callers cannot use this result alone to tell a loaded
					// feeder from an unknown state.
					default:
						{
							return ScanStatus.MorePagesAvailable;
						}
				}
			}
		}

		/// <summary>
		/// Cancels a previously started scan, it should be prepared for a scan to be canceled at anytime
		/// </summary>
		/// <returns>ScanStatus.Canceled if the scan was successfully canceled, Scanner* codes with 
		/// an appropriate description of why the cancel ware not successful otherwise</returns>
		public override async Task<ScanStatus> CancelScan()
		{
			using (new Logging(this, nameof(this.CancelScan)))
			{
				// The cancel request gets its own new token source, so it is not aborted by a
				// token that the scan being cancelled may already have tripped.
				return await DoCancel(() =>
				{
					//
					// New cancel cleaning up
					//
					// Create a cancellation token for the cancel request
					System.Threading.CancellationTokenSource cts2 = new System.Threading.CancellationTokenSource();

					// Perform the job cancellation request
					Common.Serialization.LEDM.Job jobCancelRequest = new Job()
					{
						JobState = JobJobState.Canceled, 
						JobCategory = JobJobCategory.Scan
					};

					int lngTimeout = Chimera.Common.Timeouts.StandardTimeout;
					// The PUT goes to the job path saved when the job was created; if no job was
					// created, _jobId holds whatever value it had before.
					return PerformLEDM("PUT", null, jobCancelRequest, typeof(Job), null, null, _jobId, lngTimeout, true, cts2, true);
				});
			}
		}

        private async Task<Chimera.Common.Serialization.LEDM.ScanStatus> GetScannerStatus(int timeout = 0)
        {
            // A timeout of 0 means "use the standard timeout", so callers cannot ask for a zero
            // timeout.
            var t = timeout != 0 ? timeout : Chimera.Common.Timeouts.StandardTimeout;
            using (new Logging(this, nameof(this.GetScannerStatus)))
            {
                var r = 
                    (Chimera.Common.Serialization.LEDM.ScanStatus) await
                        PerformLEDM("GET", typeof (Chimera.Common.Serialization.LEDM.ScanStatus), null, null,
                            "ledm:hpLedmScanJobManifest", "Status", "/Scan/Status", t, true, null, false);
                return r;
            }
        }

		/// <summary>
		/// Attempts to change the scanning parameters to match the ones specified.
		/// </summary>
		/// <param name="settings">Parameters that are desired to be set</param>
		/// <returns>Status code indicating the status of the operation</returns>
		public override async Task<ScanStatus> SetScannerParameters(ScannerParameters settings)
		{
			using (new Logging(this, nameof(this.SetScannerParameters)))
			{
                // Invalid settings are rejected before any request is sent, so the device and
                // _finalRESTSettings stay unchanged.
                if (!ValidateSettings(settings))
				{
					return ScanStatus.InvalidParameter;
				}

                // Convert them to data types relevant for the scanner

				// Set the final scan settings for the actual scan operation
				Chimera.Common.Serialization.LEDM.ScanSettings scanParam = ConvertScanSettingsToREST(settings);

				// Performs the set operation
				Chimera.Common.Serialization.LEDM.BufferInfo scanBuffer = null;
				scanBuffer =
                    (Chimera.Common.Serialization.LEDM.BufferInfo) await
                        PerformLEDM("PUT", typeof (Chimera.Common.Serialization.LEDM.BufferInfo), scanParam,
                            typeof (Chimera.Common.Serialization.LEDM.ScanSettings), "ledm:hpLedmScanJobManifest",
                            "BufferInfo", "/Scan/BufferInfo", Chimera.Common.Timeouts.StandardTimeout, true, null,
                            false);

				// There are older kammonkai printers that don't support the NTSC tone reproduction curve and will fail to process the request
				// if that option is present, retry the request without that parameter if this occurs.
				if (scanBuffer == null && scanParam.GrayRenderingSpecified)
				{
					scanParam.GrayRenderingSpecified = false;
					scanBuffer =
                        (BufferInfo) await
                            PerformLEDM("PUT", typeof (Chimera.Common.Serialization.LEDM.BufferInfo), scanParam,
                                typeof (Chimera.Common.Serialization.LEDM.ScanSettings), "ledm:hpLedmScanJobManifest",
                                "BufferInfo", "/Scan/BufferInfo", Chimera.Common.Timeouts.StandardTimeout, true, null,
                                false);
				}
                // if this failed then set the scan parameters will fail
                if (scanBuffer == null)
                {
                    return ScanStatus.InvalidParameter;
                }

                // since derived class, call base dims when assigning as a whole.
                Res r;

                // Result of the set, discover this data type to store the results to be used later in the actual scan operation
                // Discover the required height and width of our buffers as the bigger platen sized scans may need to be reduced to fit in memory
                int x = 0;
                // TryParse leaves the value at 0 when the device returns text that is not an
                // integer, so a malformed reply silently becomes a zero resolution or extent.
                int.TryParse(scanBuffer.ScanSettings.XResolution, out x);
                r.x = x;
                int y = 0;
                int.TryParse(scanBuffer.ScanSettings.YResolution, out y);
				r.y = y;
                settings.Resolution = r;
                // DefinedType 153, section XmlScanSettingsType, value has a range of 0 <= XStart <= 2^31-1, this is convert to bytes if BitDepth > 1
                int xs = 0;
				int.TryParse(scanBuffer.ScanSettings.XStart, out xs);
				settings.XStart = xs;
                // DefinedType 154, section XmlScanSettingsType, value has a range of 0 <= YStart <= 2^31-1, this is convert to bytes if BitDepth > 1
                int ys = 0;
                int.TryParse(scanBuffer.ScanSettings.YStart, out ys);
				settings.YStart = ys;
                // DefinedType 155, section XmlScanSettingsType, value has a range of 1 <= Width <= 2^31, this is convert to bytes if BitDepth > 1
                int w = 0;
                int.TryParse(scanBuffer.ScanSettings.Width, out w);
				settings.Width = w;
                // DefinedType 156, section XmlScanSettingsType, value has a range of 1 <= Height <= 2^31, this is convert to bytes if BitDepth > 1
                int h = 0;
                int.TryParse(scanBuffer.ScanSettings.Height, out h);
                settings.Height = h;

                // Since we are modifying after MakeCompatibleSettings, needs to reassign from the above changed parameter,
                // otherwise, scan Height might be still too big to perform scan and will lead to scan failure
                scanParam.XResolution = scanBuffer.ScanSettings.XResolution;
				scanParam.YResolution = scanBuffer.ScanSettings.YResolution;
				scanParam.XStart = scanBuffer.ScanSettings.XStart;
				scanParam.YStart = scanBuffer.ScanSettings.YStart;
				scanParam.Width = scanBuffer.ScanSettings.Width;
				scanParam.Height = scanBuffer.ScanSettings.Height;

                // Both fields are replaced only on success, so a failed call keeps the previous
                // settings in use.
                _finalRESTSettings = scanParam;
				_settings = settings;

				return ScanStatus.OK;
			}
		}

		protected override int CalcQFactor(int resolution, CompressionAmount compression)
		{
			// The compression amount and resolution are ignored; every request asks for a quality
			// factor of 1.
			return 1;
		}

		protected override async Task<ScanStatus> ScanToFileAsync(IFile outputFile, int pageCount)
		{
			using (new Logging(this, nameof(this.ScanToFileAsync)))
			{
				// This variable will tell the page loop that we are done
				bool endOfJob = false;

				// Create a new scan job and perform a scan job
				if (_cancelflag)
				{
					return ScanStatus.Canceled;
				}

				// Only the first page creates a job; later pages reuse the saved _jobId and go
				// straight to polling, which is how ADF pages after the first are fetched.
				if (pageCount == 1)
				{
					ScanStatus stat = ScanStatus.OK;
					int start = Environment.TickCount;

					try
					{
						do
						{
							int lngTimeout = Chimera.Common.Timeouts.StandardTimeout;
							using (
								IHttpResponseMessage response = await LEDMRequest("POST", "ledm:hpLedmScanJobManifest",
									"ScanJob", "/Scan/Jobs", _finalRESTSettings,
									typeof (Chimera.Common.Serialization.LEDM.ScanSettings), lngTimeout))
							{

								// A new job is expected to answer 201 Created; 500 and 503 are
								// retried every 100 ms until StandardTimeout has passed or a
								// cancel arrives, and any other code stops at once.
								if (response.StatusCode != 201)
								{
									if (response.StatusCode == 503 || response.StatusCode == 500)
									{
										// 503, ie. scanner busy with another job, may show up when cancel
										// calls come in so quickly that the scanner hasn't yet cleaned up from
										// the previous scan job.  If there is any time left, retry.
										Logging.Write("{0} response, retry again", response.StatusCode);
										stat = ScanStatus.ScanInUse;
										await Task.Delay(100);
										continue;
									}
									else
									{
										stat = ScanStatus.ScanCommunicationFailed;
										Logging.Write("{0} response, report scan failure", response.StatusCode);
										if (_cancelflag == true)
										{
											stat = ScanStatus.Canceled;
										}
										break;
									}
								}

								// Determine whether the path is an absolute path like http://10.83.24.12/Scan/Jobs/1, or a relative 
								// path like /Scan/Jobs/1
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

						} while ((Environment.TickCount - start < Chimera.Common.Timeouts.StandardTimeout) && !_cancelflag);

                        // If the retry window runs out while the device is still busy, stat is
                        // still ScanInUse and is returned here.
                        if (stat != ScanStatus.OK)
                        {
                            return stat;
                        }
                    }
                    catch (IOException ex)
                    {
                        // I/O errors while posting the job are reported as OutOfMemoryError, the
                        // same as a real memory shortage.
                        Logging.WriteException(ex);
                        return ScanStatus.OutOfMemoryError;
                    }
                    catch (OutOfMemoryException ex)
                    {
                        Logging.WriteException(ex);
                        return ScanStatus.OutOfMemoryError;
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                        return ScanStatus.ScanCommunicationFailed;
                    }
				}
				Chimera.Common.Serialization.LEDM.ScanJob scanJob = null;
				Chimera.Common.Serialization.LEDM.Job job = null;

				// Enter polling loop to check the status of the job
				while (true)
				{
					try
					{
						// Breaking out on cancel skips the download and ends in the CancelScan
						// call further down.
						if (_cancelflag)
						{
							break;
						}

						int lngTimeout = Chimera.Common.Timeouts.StandardTimeout;
						job =
                            (Job) await
                                PerformLEDM("GET", typeof (Chimera.Common.Serialization.LEDM.Job), null, null, null, null,
                                    _jobId, lngTimeout, true, null, false);
                        if (_cancelflag)
						{
							break;
						}

						if (job != null)
						{
							// Get the ScanJob element from the job
							scanJob =
                                (Chimera.Common.Serialization.LEDM.ScanJob)
                                    GetAnyElement(job.Any, typeof (Chimera.Common.Serialization.LEDM.ScanJob));

                            // The ScanJob element is assumed present in every job reply; a reply
                            // without it throws here and is reported as a communication failure.
                            Logging.Write("JobState={0}, PreScanPage={1}", job.JobState.ToString(),
                                scanJob.PreScanPage != null ? scanJob.PreScanPage.PageState.ToString() : "null");
                            // A page ready to upload is checked before the job state, so a page
                            // that is ready is downloaded even if the job has already left
                            // Processing.
                            if (scanJob.PreScanPage != null &&
                                scanJob.PreScanPage.PageState == PageState.ReadyToUpload)
                            {
                                break;
                            }

							if (job.JobState == JobJobState.Canceled)
							{
								return await CheckCancelForAdforScanError();
							}

							// Check if the job is complete
							if (scanJob.PostScanPage != null && scanJob.PostScanPage.PageState == PageState.CanceledByDevice)
							{
								return await CheckCancelForAdforScanError();
							}

                            // This is being changed to check if job's state as reported includes anything other than Processing.
                            // Other possibilities are unknown, canceled, completed, failed and any additional enums that
                            // may get added.
                            if (job.JobState != JobJobState.Processing)
                            {
                                return await GetScanStatus();
                            }
						}
                        // status from printer was null
                        else
                        {
                            return ScanStatus.ScanCommunicationFailed;
                        }
					}
					catch (Exception e)
					{
						Logging.WriteException(e);
						return ScanStatus.ScanCommunicationFailed;
					}

					// Wait a little longer, the scanner isn't ready yet
					await Task.Delay(200);
				}

				// Scanner finished preparing page, download the page
				if (!_cancelflag)
				{
					try
					{
						if (scanJob != null && scanJob.PreScanPage != null)
						{
							Logging.Write("Starting image download");
							// While it usually takes only a few seconds, it may still time out while waiting for the scanner to process
							// the image. We will keep a generous timeout.

							int timeout = Chimera.Common.Timeouts.LongTimeout;
							using (Stream imageStream = await PerformLEDMAsStream("GET", null, null, null, null,
								scanJob.PreScanPage.BinaryURL,
								Chimera.Common.Timeouts.ExtraLongTimeout, null))
							{
								if (imageStream != null)
								{
									// A job that turned Canceled after the image stream opened
									// returns Canceled before anything is written to the output
									// file.
									int lngTimeout = Chimera.Common.Timeouts.ShortTimeout;
									job =
                                        (Job) (await
                                            PerformLEDM("GET", typeof (Chimera.Common.Serialization.LEDM.Job), null,
                                                null, null, null, _jobId, lngTimeout, true, null, false));
									//
									// If scan is having some difficulty, the job state could be changed to Canceled
									//
									if ((job != null) && (job.JobState == JobJobState.Canceled))
									{
										return ScanStatus.Canceled;
									}
									// copy the image stream to the file asynchronously.
									using (
										Stream outputStream =
											await outputFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite, CancellationToken.None))
									{
										// The copy runs in 1024-byte blocks; ReadBytes returns an
										// empty array at the end of the stream, which ends the
										// loop.
										BinaryReader reader = new BinaryReader(imageStream);
										byte[] buffer = reader.ReadBytes(1024);
										while (buffer != null && buffer.Length != 0)
										{
											outputStream.Write(buffer, 0, buffer.Length);
											buffer = reader.ReadBytes(1024);
										}
									}
									Logging.Write("Finished image download");
								}
								else
								{
									Logging.Write("failed to obtain ImageStream, scan failed.");
									// A missing image stream counts as a cancel only if the cancel
									// flag is already set; otherwise it is a general failure.
									return (_cancelflag) ? ScanStatus.Canceled : ScanStatus.GeneralFailure;
								}
							}
						}

						// Check the job status again
						Job jobstat;
						{
							int lngTimeout = Chimera.Common.Timeouts.StandardTimeout;
							jobstat =
                                (Job) await
                                    PerformLEDM("GET", typeof (Chimera.Common.Serialization.LEDM.Job), null, null, null,
                                        null, _jobId, lngTimeout, true, null, false);
						}
						job = jobstat;
					}
					catch (Exception e)
					{
						Logging.WriteException(e);
						return ScanStatus.ScanCommunicationFailed;
					}
					if (job != null)
					{
						scanJob =
                            (Chimera.Common.Serialization.LEDM.ScanJob)
                                GetAnyElement(job.Any, typeof (Chimera.Common.Serialization.LEDM.ScanJob));

						// Check if this was the last page
						if (scanJob.PreScanPage == null)
						{
							endOfJob = true;
						}

						if (job.JobState == JobJobState.Canceled)
						{
							// A job canceled by the device sets the flag, so the method returns
							// Canceled below even though the page was saved.
							_cancelflag = true;
						}

						// Retrieves the width and the length of the scan they had specified, these may or may not be the exact width and length of the image returned, 
						// generally when dealing with compression schemes (jpeg compression for example), the scanner might return a slightly larger than required area of pixels because the compression algorithm
						// works in blocks of pixels. As a result with this particular compression, we will have to perform an operation to make the image the actual size requested when it is returned.
						_scannedWidth = _settings.Width * _settings.Resolution.x / 300;
						_scannedHeight = _settings.Height * _settings.Resolution.y / 300;

						// TotalLines is the number of lines the device actually produced, which
						// can differ from the requested height.
						int nScanLines = System.Convert.ToInt32(scanJob.PostScanPage.TotalLines);
						// The header is patched only for flatbed scans that produced lines and
						// were not cancelled, and the patched height then replaces the computed
						// one.
						if (nScanLines > 0 && _settings.Source == InputSource.Flatbed && _cancelflag == false)
						{
							// BUG 4375: Jpeg Scan Image is corrupted when running on Microsoft Desktop
							_scannedHeight = await ImageTools.PatchJpegHeader(outputFile, nScanLines);
						}
					}
				}
				else
				{
					// Cancelling is sent to the device here so the job does not stay open after
					// the local cancel.
					await CancelScan();
				}

				if (_cancelflag)
				{
					return ScanStatus.Canceled;
				}

				if (endOfJob)
				{
					return ScanStatus.OK;
				}

				// More pages might be available, eg ADF
				return ScanStatus.MorePagesAvailable;
			}
		}

		/// <summary>
		/// Converts the user friendly local settings to settings the scanner can understand 
		/// </summary>
		/// <param name="settings">Local device settings</param>
		/// <returns>SOAP scan parameter settings that can be passed to a generic SOAP service</returns>
		private Chimera.Common.Serialization.LEDM.ScanSettings ConvertScanSettingsToREST(ScannerParameters settings)
		{
			using (new Logging(this, nameof(this.ConvertScanSettingsToREST)))
			{
				// Data type to send to scanner to perform scan
				Chimera.Common.Serialization.LEDM.ScanSettings ScanParam = new Chimera.Common.Serialization.LEDM.ScanSettings();
				Chimera.Common.Serialization.LEDM.ScanSettings scanParam;

				ScanParam.XResolution = settings.Resolution.x.ToString();
				ScanParam.YResolution = settings.Resolution.y.ToString();
				ScanParam.XStart = settings.XStart.ToString();
				ScanParam.YStart = settings.YStart.ToString();
				ScanParam.Width = settings.Width.ToString();
				ScanParam.Height = settings.Height.ToString();
				// 24bits pixel maybe implemented in future.
				ScanParam.BitDepth = BitDepth.Item8;
				ScanParam.ContentTypeSpecified = true;
				ScanParam.ContentType = (settings.Content == ContentType.Document) ? Chimera.Common.Serialization.LEDM.ContentType.Document : Chimera.Common.Serialization.LEDM.ContentType.Photo;

				ScanParam.Format = (settings.Format == DataFormat.JPG) ? Chimera.Common.Serialization.LEDM.Format.Jpeg : Chimera.Common.Serialization.LEDM.Format.Raw;
				ScanParam.ColorSpace = (settings.ColorGray == DataType.Color) ? ColorSpace1.Color : ColorSpace1.Gray;
				ScanParam.InputSource = (settings.Source == InputSource.Flatbed) ? Chimera.Common.Serialization.LEDM.InputSource.Platen : Chimera.Common.Serialization.LEDM.InputSource.Adf;

				// CalcQFactor is evaluated for every format, so the quality factor is sent even
				// for Raw output.
				ScanParam.CompressionQFactor = CalcQFactor(settings.Resolution.x, settings.Compression).ToString();

				scanParam = ScanParam;

				// Setup the ADF options
				if (scanParam.InputSource == Chimera.Common.Serialization.LEDM.InputSource.Adf && settings.AdfMode == AdfDuplexType.duplexMechanical)
				{
					// Perform ADF scan
					scanParam.AdfOptions = new AdfOption[1];

                    // Enables first-side/second-side (duplex) printing when printing to an ADF.
                    scanParam.AdfOptions[0] = Chimera.Common.Serialization.LEDM.AdfOption.Duplex;
				}

				// Setup gray rendering
				if (scanParam.ColorSpace == ColorSpace1.Gray)
				{
					// For documents the preference order is GrayCcd, then GrayCcdEmulated, then
					// NTSC, then the first rendering the device listed; other content prefers
					// NTSC.
					if (scanParam.ContentType == Chimera.Common.Serialization.LEDM.ContentType.Document)
					{
						if (_grayRenderings.Contains(GrayRendering.GrayCcd))
						{
							scanParam.GrayRendering = GrayRendering.GrayCcd;
						}
						else if (_grayRenderings.Contains(GrayRendering.GrayCcdEmulated))
						{
							scanParam.GrayRendering = GrayRendering.GrayCcdEmulated;
						}
						else if (_grayRenderings.Contains(GrayRendering.NTSC))
						{
							scanParam.GrayRendering = GrayRendering.NTSC;
						}
						else
						{
							// Indexing the first entry throws if the capabilities listed no gray
							// renderings, so a gray scan needs at least one.
							scanParam.GrayRendering = _grayRenderings[0];
						}
					}
					else
					{
						scanParam.GrayRendering = (_grayRenderings.Contains(GrayRendering.NTSC)) ? GrayRendering.NTSC : _grayRenderings[0];
					}
					scanParam.GrayRenderingSpecified = true;
				}

				return scanParam;
			}
		}


		/// <summary>
		/// Converts the LEDM capabilities defined in the <see cref="_ledmScanCaps"/> field from LEDM to ScanCaps representation and 
		/// assigns it to the <see cref="_scanCaps"/> field.
		/// This conversion is necessary because the ScanCaps is a common representation between scanners, while LEDM is specific to this
		/// REST scanner. Additionally the existing name 'ScanCaps' conflicts with an LEDM data type.
		/// </summary>
		protected override void MapLEDMCapabilities()
		{
			using (new Logging(this, nameof(this.MapLEDMCapabilities)))
			{
				// Color and gray are always offered, whatever the capability document lists.
				_scanCaps.dataTypes = new List<DataType> { DataType.Color, DataType.Gray };

				_scanCaps.hasAdf = _ledmScanCaps.Adf != null;
				if (_ledmScanCaps.Adf != null)
				{
					int extMinX = System.Convert.ToInt32(_ledmScanCaps.Adf.InputSourceCaps.MinWidth);
					int extMinY = System.Convert.ToInt32(_ledmScanCaps.Adf.InputSourceCaps.MinHeight);

					switch (_ledmScanCaps.Adf.Justification)
					{
						case Justification.Left:
							{
								_scanCaps.adfJustification = AdfJustification.Left;
								break;
							}

						case Justification.Right:
							{
								_scanCaps.adfJustification = AdfJustification.Right;
								break;
							}
						default:
							{
								// undefined.. claim Center.
								_scanCaps.adfJustification = AdfJustification.Center;
								break;
							}
					}

					// Duplex limits are read only when duplex is offered; the minimums come from
					// the plain ADF caps because the duplexer block only supplies maximums.
					_scanCaps.duplexSupport = (_ledmScanCaps.Adf.AdfOptions.Contains(Chimera.Common.Serialization.LEDM.AdfOption.Duplex)) ? AdfDuplexType.duplexMechanical : AdfDuplexType.none;
					if (_scanCaps.duplexSupport == AdfDuplexType.duplexMechanical)
					{
						// Store limits of the duplex mode scanner
						int extMaxX = System.Convert.ToInt32(_ledmScanCaps.Adf.AdfDuplexer.AdfDuplexMaxWidth);
						int extMaxY = System.Convert.ToInt32(_ledmScanCaps.Adf.AdfDuplexer.AdfDuplexMaxHeight);
						_scanCaps.extAdfDuplex.minX = extMinX;
						_scanCaps.extAdfDuplex.minY = extMinY;
						_scanCaps.extAdfDuplex.maxX = extMaxX;
						_scanCaps.extAdfDuplex.maxY = extMaxY;
					}

					// ADF input resolutions supported *Do not delete* We need these because LEDM returns different (WxH) on ADF depending on Resolutions.
					_scanCaps.supportedAdfResolutions = new List<Res>();
					foreach (var r in _ledmScanCaps.Adf.InputSourceCaps.SupportedResolutions)
					{
						Res s;
						s.x = System.Convert.ToInt32(r.XResolution);
						s.y = System.Convert.ToInt32(r.YResolution);
						_scanCaps.supportedAdfResolutions.Add(s);
					}

					// Store scan limits
					int maxX = System.Convert.ToInt32(_ledmScanCaps.Adf.InputSourceCaps.MaxWidth);
					int maxY = System.Convert.ToInt32(_ledmScanCaps.Adf.InputSourceCaps.MaxHeight);
					_scanCaps.extAdfSensor.minX = extMinX;
					_scanCaps.extAdfSensor.minY = extMinY;
					_scanCaps.extAdfSensor.maxX = maxX;
					_scanCaps.extAdfSensor.maxY = maxY;
					// The input tray extents are set equal to the sensor extents.
					_scanCaps.extAdfInputTray = _scanCaps.extAdfSensor;
				}

				_scanCaps.hasFlatbed = _ledmScanCaps.Platen != null;
				if (_ledmScanCaps.Platen != null)
				{
					int minX = System.Convert.ToInt32(_ledmScanCaps.Platen.InputSourceCaps.MinWidth);
					int minY = System.Convert.ToInt32(_ledmScanCaps.Platen.InputSourceCaps.MinHeight);
					int maxX = System.Convert.ToInt32(_ledmScanCaps.Platen.InputSourceCaps.MaxWidth);
					int maxY = System.Convert.ToInt32(_ledmScanCaps.Platen.InputSourceCaps.MaxHeight);
					_scanCaps.extFlatbed.minX = minX;
					_scanCaps.extFlatbed.minY = minY;
					_scanCaps.extFlatbed.maxX = maxX;
					_scanCaps.extFlatbed.maxY = maxY;

					// Flatbed resolutions supported
					_scanCaps.supportedFlatbedResolutions = new List<Res>();
					foreach (var r in _ledmScanCaps.Platen.InputSourceCaps.SupportedResolutions)
					{
						// Separate X and Y resolution for class ScanCaps resolution which is defined as struct Res
						Res t;
						t.x = System.Convert.ToInt32(r.XResolution);
						t.y = System.Convert.ToInt32(r.YResolution);
						_scanCaps.supportedFlatbedResolutions.Add(t);
					}
				}

				// Store additional format information that is not native to scanner itself such as gray renderings with Gray8
				// color type.
				foreach (var colorEntry in _ledmScanCaps.ColorEntries)
				{
					// Color data formats supported
					if (colorEntry.ColorType == ColorType.Color8)
					{
						// The list is rebuilt for each Color8 entry, so a later entry of that type
						// replaces the formats of an earlier one; the same holds for Gray8 below.
						_scanCaps.colorDataFormats = new List<DataFormat>();
						if (colorEntry.Formats != null)
						{
							foreach (var format in colorEntry.Formats)
							{
								if (format == Chimera.Common.Serialization.LEDM.Format.Jpeg)
								{
									_scanCaps.colorDataFormats.Add(DataFormat.JPG);
								}
								else if (format == Chimera.Common.Serialization.LEDM.Format.Raw)
								{
									_scanCaps.colorDataFormats.Add(DataFormat.Raw);
								}
							}
						}
					}

					// Gray data formats supported
					if (colorEntry.ColorType == ColorType.Gray8)
					{
						_scanCaps.greyDataFormats = new List<DataFormat>();
						if (colorEntry.Formats != null)
						{
							foreach (var format in colorEntry.Formats)
							{
								if (format == Chimera.Common.Serialization.LEDM.Format.Jpeg)
								{
									_scanCaps.greyDataFormats.Add(DataFormat.JPG);
								}
								else if (format == Chimera.Common.Serialization.LEDM.Format.Raw)
								{
									_scanCaps.greyDataFormats.Add(DataFormat.Raw);
								}
							}
						}

						if (colorEntry.GrayRenderings != null)
						{
							foreach (GrayRendering g in colorEntry.GrayRenderings)
							{
								// Renderings are appended, never cleared, so mapping the
								// capabilities more than once leaves duplicates; the Contains
								// checks above are unaffected.
								_grayRenderings.Add(g);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the overall status of the scanning device, this will include paper jams, and any other errors
		/// </summary>
		/// <returns>Status code indicating the status of the device</returns>
		public override async Task<ScanStatus> GetScanStatus()
		{
			using (new Logging(this, nameof(this.GetScanStatus)))
			{
				try
				{
                    var status = await GetScannerStatus(Chimera.Common.Timeouts.LongTimeout);

                    // The dictionary indexer throws for any state without an entry, and that
                    // exception is caught below and reported as ScanUnreachable.
                    var adfRules = new Dictionary<AdfState, Func<ScanStatus>>
                    {
                        {AdfState.PickFailure, () => ScanStatus.AdfPickFailure},
                        {AdfState.Empty, () => ScanStatus.AdfEmpty},
                        {AdfState.Jammed, () => ScanStatus.AdfJammed},
                        {AdfState.FeedingPaper, () => ScanStatus.ScanInUse},
                        {AdfState.Scanning, () => ScanStatus.ScanInUse},
                        {AdfState.CoverOpen, () => ScanStatus.AdfCoverOpen}
                    };

                    var rules = new Dictionary<ScannerState, Func<ScanStatus>>
                    {
                        { ScannerState.Idle, () => ScanStatus.OK },
                        { ScannerState.AdfError, () => adfRules[status.AdfState]() },
                        { ScannerState.Calibrating, () => ScanStatus.ScanInUse },
                        { ScannerState.CalibrationFailure, () => ScanStatus.GeneralFailure },
                        { ScannerState.MotorFailure, () => ScanStatus.GeneralFailure },
                        { ScannerState.BusyWithCopyJob, () => ScanStatus.ScanInUse },
                        { ScannerState.BusyWithFaxJob, () => ScanStatus.ScanInUse },
                        { ScannerState.BusyWithNonScanJob, () => ScanStatus.ScanInUse },
                        { ScannerState.BusyWithPrintJob, () => ScanStatus.ScanInUse },
                        { ScannerState.BusyWithScanJob, () => ScanStatus.ScanInUse },
                    };

                    var result = rules[status.ScannerState]();
                    Logging.Write("ScanStatus = {0}", result.ToString());
                    return result;
                }
				catch (Exception e)
				{
					Logging.WriteException(e);
					return ScanStatus.ScanUnreachable;
				}
			}
		}
	}
}
