/*
 * Creates, feeds, starts and cancels server-side smart task jobs through TenzingSwaggerClient
 * calls, sending the caller's access code as a bearer token on every request. A job is first
 * created by CreateSmartTaskJob, CreateOcrJob or CreateSmartTaskWebAppJob, which return a
 * SmartTaskJobViewModel holding the server's job Id and name. That view model is then passed to
 * UploadSmartTaskJobPages, EndSmartTaskJob or one of the cancel methods. The job methods log entry
 * and exit and return null, false or nothing on bad input or most failures. They rethrow only
 * ApiException and TaskCanceledException, so callers must handle those two types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.SmartTasks;
using Newtonsoft.Json;

namespace IXVEVO.ExtensionsVm.SmartTasks.Utils
{
    public class SmartTaskJobManager
    {
        private readonly ILogHelper _logger;
        /// <summary>
        /// Copied into the Version of every job ticket this class creates.
        /// </summary>
        private readonly string _tenzingVersion;
        /// <summary>
        /// Used for create, upload, end and delete calls; CancelOCRJob also reads its BaseUrl.
        /// </summary>
        private readonly TenzingSwaggerClient _tenzingSwaggerClient;
        /// <summary>
        /// Only CreateSmartTaskWebAppJob sends requests through this client.
        /// </summary>
        private readonly TenzingSwaggerClient _tenzingSwaggerClientV3;
        private string _baseFileName;

        /// <summary>
        /// Nothing is null-checked here. A null client only shows up later as a
        /// NullReferenceException, which the methods catch and turn into a null or false result. A
        /// null logger is allowed because every logging call uses ?.
        /// </summary>
        public SmartTaskJobManager(TenzingSwaggerClient tenzingSwaggerClient, TenzingSwaggerClient tenzingSwaggerClientV3, string tenzingVersion, ILogHelper logger)
        {
            _tenzingSwaggerClient = tenzingSwaggerClient;
            _tenzingSwaggerClientV3 = tenzingSwaggerClientV3;
            _tenzingVersion = tenzingVersion;
            _logger = logger;
        }

        /// <summary>
        /// The extension is lowercased before matching, so "scan.PDF" gives "application/pdf". A
        /// name with no extension, or a null name, falls through to the default
        /// "application/octet-stream".
        /// </summary>
        public string GetMimeType(string filename)
        {
            var extension = Path.GetExtension(filename)?.ToLower();
            switch (extension)
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".pdf":
                    return "application/pdf";
                case ".png":
                    return "image/png";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Builds and posts a job ticket from the shortcut's SmartTask. It returns null without
        /// calling the server when the credentials or configuration are missing, or when the task
        /// has no prints and nothing else needs completing from the device.
        /// </summary>
        public async Task<SmartTaskJobViewModel> CreateSmartTaskJob(ILogonService logonService, ShortcutViewModel selectedShortcut, bool printed)
        {
            _logger?.LogEnter();

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return null;
                }

                if (selectedShortcut?.Sc?.SmartTask == null)
                {
                    _logger?.LogError("Invalid SmartTask configuration");
                    return null;
                }

                // The shortcut's SmartTask is re-parsed from its string form into a new SmartTask
                // object, so the Prints and FileName changes below do not touch the shortcut
                // itself. Text that does not parse throws here and ends as a null result.
                var smartTask = JsonConvert.DeserializeObject<SmartTask>(selectedShortcut.Sc.SmartTask.ToString());

                var job = new SmartTaskJobTicket
                {
                    Version = _tenzingVersion,
                    Originator = new Originator
                    {
                        OriginatorDetailType = CommonConventionsPerServer.Singleton.TENZING_ORIGINATOR
                    }
                };
                // Only non-empty Repositories or Faxes lists count; an empty list is treated the
                // same as none. A null SmartTaskConfig throws a NullReferenceException here, which
                // is caught and gives null.
                bool needsMobileCompletion = smartTask.SmartTaskConfig.Email != null
                                             || (smartTask.SmartTaskConfig.Repositories?.Any() ?? false)
                                             || (smartTask.SmartTaskConfig.Faxes?.Any() ?? false);

                // A non-empty Prints list always sends the job, even with no email, repository or
                // fax. For example, one print with printed=false sends a ticket with no
                // SmartTaskPerformed and with Prints cleared.
                if (smartTask.SmartTaskConfig.Prints?.Any() ?? false)
                {
                    if (printed)
                    {
                        // Reports a single completed print status to the server, whatever the
                        // number of configured prints.
                        job.SmartTaskPerformed = new SmartTaskPerformed
                        {
                            PrintStatuses = new System.Collections.ObjectModel.ObservableCollection<PrintStatus>
                            {
                                new PrintStatus
                                {
                                    Status = new SubtaskStatus { Status = "completed" },
                                    AppliedPrintConfig = null
                                }
                            }
                        };
                    }

                    // The print configuration is removed from the ticket in both cases, so the
                    // print outcome travels only in SmartTaskPerformed.
                    smartTask.SmartTaskConfig.Prints = null;
                }
                else if (!needsMobileCompletion)
                {
                    // No print tasks and no tasks are requesting the mobile device to finalize the job.
                    return null;
                }

                // An empty BaseFileName keeps whatever FileName came from the deserialized task.
                // The name chosen here becomes the view model's Name, which
                // UploadSmartTaskJobPages uses as the file stem for every page.
                if (!string.IsNullOrEmpty(selectedShortcut.BaseFileName))
                {
                    smartTask.FileName = selectedShortcut.BaseFileName;
                }
                job.SmartTask = smartTask;

                var response = await _tenzingSwaggerClient.SmarttaskAsync(job, "Bearer " + logonService.AccessCode);
                // Only a 201 response with a body counts as success; any other status falls
                // through to the null return. A null Result.State would throw here and also end as
                // null.
                if (response.StatusCode == 201 && response.Result != null)
                {
                    var createdJobId = response.Result.Id;
                    return new SmartTaskJobViewModel()
                            {
                                Name = smartTask.FileName,
                                Id = createdJobId, 
                                State = response.Result.State.Code.ToString(),
                                ErrorString = response.Result.State.Reason
                            };
                }
            }
            catch (Exception e)
            {
                // The exception is logged first. The two types below are then rethrown to the
                // caller, while any other exception is swallowed and the method returns null.
                _logger?.LogException(nameof(CreateSmartTaskJob), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(CreateSmartTaskJob));
            }

            // Reached when the server did not answer 201 with a body, or when an exception was
            // swallowed.
            return null;
        }

        /// <summary>
        /// Unlike CreateSmartTaskJob, this method does no task configuration check and always posts
        /// the job. It also sets OriginatedFrom on the originator. It writes fileName into the
        /// caller's SmartTask object, and a null smartTask throws there and ends as null.
        /// </summary>
        public async Task<SmartTaskJobViewModel> CreateOcrJob(ILogonService logonService, SmartTask smartTask, string fileName)
        {
            _logger?.LogEnter(nameof(CreateOcrJob));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return null;
                }

                var job = new SmartTaskJobTicket
                {
                    Version = _tenzingVersion,
                    Originator = new Originator
                    {
                        OriginatorDetailType = CommonConventionsPerServer.Singleton.TENZING_ORIGINATOR,
                        OriginatedFrom = CommonConventionsPerServer.Singleton.TENZING_ORIGINATOR_ORIGINATEDFROM
                    }
                };

                smartTask.FileName = fileName;
                job.SmartTask = smartTask;

                var response = await _tenzingSwaggerClient.SmarttaskAsync(job, "Bearer " + logonService.AccessCode);
                if (response.StatusCode == 201 && response.Result != null)
                {
                    var createdJobId = response.Result.Id;
                    return new SmartTaskJobViewModel()
                    {
                        Name = smartTask.FileName,
                        Id = createdJobId,
                        State = response.Result.State.Code.ToString(),
                        ErrorString = response.Result.State.Reason
                    };
                }
            }
            catch (Exception e)
            {
                _logger?.LogException("CreateOcrJob", e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(CreateOcrJob));
            }

            return null;
        }


        /// <summary>
        /// Uploads the files one request at a time, in list order, against the job's Id. It returns
        /// true only when every upload call completes without throwing; the responses are not
        /// checked. If a call fails partway, the earlier pages stay uploaded and the method returns
        /// false or rethrows.
        /// </summary>
        public async Task<bool> UploadSmartTaskJobPages(ILogonService logonService, SmartTaskJobViewModel job, List<IHPFile> files)
        {
            _logger?.LogEnter(nameof(UploadSmartTaskJobPages));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return false;
                }

                if ((job == null) || (files == null) || !files.Any())
                {
                    _logger?.LogError("Invalid job input");
                    return false;
                }

                for (var idx = 0; idx < files.Count; ++idx)
                {
                    // The using block disposes each file's stream after its upload, even when the
                    // upload throws.
                    using (var stream = await files[idx].OpenAsync())
                    {
                        // Every page shares the job's name as its stem and keeps its own
                        // extension. For example, job Name "Scan_01" with file "page1.JPG" uploads
                        // as "Scan_01.JPG" with type image/jpeg, because GetMimeType lowercases
                        // the extension.
                        var filename = job.Name + Path.GetExtension(files[idx].Name);
                        var mimetype = GetMimeType(files[idx].Name);
                        var parameter = new FileParameter(stream, filename, mimetype)
                        {
                            MimeType = mimetype
                        };
                        await _tenzingSwaggerClient.InputAsync(job.Id, "Bearer " + logonService.AccessCode, parameter);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(UploadSmartTaskJobPages), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(UploadSmartTaskJobPages));
            }

            return false;
        }

        // Called when the SmartTask is finished by uploading all pages - starts the job.
        // Also used to tell the server to complete a print job once printing is finished.
        public async Task EndSmartTaskJob(ILogonService logonService, SmartTaskJobViewModel job)
        {
            _logger?.LogEnter(nameof(EndSmartTaskJob));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return;
                }

                if (job == null)
                {
                    _logger?.LogError("Invalid job input");
                    return;
                }

                // The response is ignored, so the caller learns of a failure only through a
                // rethrown ApiException or TaskCanceledException. Other exceptions are logged and
                // swallowed.
                await _tenzingSwaggerClient.Input2Async(job.Id, "Bearer " + logonService.AccessCode);
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(EndSmartTaskJob), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(EndSmartTaskJob));
            }
        }

        /// <summary>
        /// Sends a delete for the job's Id through the injected client. Only a 202 response is
        /// logged; other statuses pass silently, and no result is returned to the caller.
        /// </summary>
        public async Task CancelSmartTaskJob(ILogonService logonService, SmartTaskJobViewModel job)
        {
            _logger?.LogEnter(nameof(CancelSmartTaskJob));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return;
                }

                if (job == null)
                {
                    _logger?.LogError("Invalid job input");
                    return;
                }

                var response = await _tenzingSwaggerClient.IdAsync(job.Id, "Bearer " + logonService.AccessCode);
                if (response.StatusCode == 202)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => "Deleted " + job.Id);
                }
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(CancelSmartTaskJob), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(CancelSmartTaskJob));
            }
        }

        /// <summary>
        /// Cancels the job by posting an ActionRequest whose Action is "cancel". The request goes
        /// through a client built for this call only, and the injected clients are not used to send
        /// it.
        /// </summary>
        public async Task CancelOCRJob(ILogonService logonService, SmartTaskJobViewModel job)
        {
            _logger?.LogEnter(nameof(CancelOCRJob));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError("Invalid logon credentials");
                    return;
                }

                if (job == null)
                {
                    _logger?.LogError("Invalid job input");
                    return;
                }

                // Create cancel request with "action" property set to "cancel"
                ActionRequest ocrCancelJobRequest = new ActionRequest();
                ocrCancelJobRequest.Action = "cancel";

                // Setup the Swagger client
                var swaggerProvider = new HPHttpProvider(null, null, null);
                var swaggerClient = new TenzingSwaggerClient(swaggerProvider);
                // Requests go to JEES_BASE_URL with "v1" appended, not to the injected client's
                // address.
                swaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.JEES_BASE_URL + "v1";
                // The new client takes its protocol setup from the injected client's base address.
                swaggerClient.Client.InitializeProtocolCapability(new Uri(_tenzingSwaggerClient.BaseUrl), true);

                // As in CancelSmartTaskJob, only a 202 response is logged, and any other status is
                // ignored.
                var response = await swaggerClient.Id3Async(job.Id, "Bearer " + logonService.AccessCode, ocrCancelJobRequest);
                if (response.StatusCode == 202)
                {
                    _logger?.LogInfo(LogLevel.Debug, () => "Job cancelled " + job.Id);
                }
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(CancelOCRJob), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit(nameof(CancelOCRJob));
            }
        }

        /// <summary>
        /// Does the same job as CreateSmartTaskJob but for a SmartTask handed in directly, and
        /// posts through the V3 client. It changes the caller's object, clearing Prints and setting
        /// FileName. A null smartTask or SmartTaskConfig skips the server call and returns null.
        /// </summary>
        public async Task<SmartTaskJobViewModel> CreateSmartTaskWebAppJob(ILogonService logonService, SmartTask smartTask, string baseFilename, bool printed)
        {
            _logger?.LogEnter("Enter " + nameof(CreateSmartTaskWebAppJob));

            try
            {
                if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
                {
                    _logger?.LogError($"{nameof(CreateSmartTaskWebAppJob)}(): Invalid logon credentials");
                    return null;
                }

                var job = new SmartTaskJobTicket
                {
                    Version = _tenzingVersion,
                    Originator = new Originator
                    {
                        OriginatorDetailType = CommonConventionsPerServer.Singleton.TENZING_ORIGINATOR
                    }
                };
                if ((smartTask!=null)&&(smartTask.SmartTaskConfig!=null))
                {
                    // Here a list counts as soon as it is non-null, even when empty. For example,
                    // an empty Repositories list sets this to true, whereas CreateSmartTaskJob
                    // would treat it as false.
                    bool needsMobileCompletion = smartTask.SmartTaskConfig.Email != null
                                                 || (smartTask.SmartTaskConfig.Repositories !=null)
                                                 || (smartTask.SmartTaskConfig.Faxes != null);

                    // A non-null but empty Prints list still takes this branch, so the job is sent
                    // and reported as printed when printed is true.
                    if (smartTask.SmartTaskConfig.Prints !=null)
                    {
                        if (printed)
                        {
                            job.SmartTaskPerformed = new SmartTaskPerformed
                            {
                                PrintStatuses = new System.Collections.ObjectModel.ObservableCollection<PrintStatus>
                                {
                                    new PrintStatus
                                    {
                                        Status = new SubtaskStatus { Status = "completed" },
                                        AppliedPrintConfig = null
                                    }
                                }
                            };
                        }

                        smartTask.SmartTaskConfig.Prints = null;
                    }
                    else if (!needsMobileCompletion)
                    {
                        // No tasks requesting the mobile device to complete the job and also not a print job - there is nothing to do.
                        return null;
                    }

                    if (!string.IsNullOrEmpty(baseFilename))
                    {
                        smartTask.FileName = baseFilename;
                    }
                    job.SmartTask = smartTask;

                    // Success again needs a 201 response with a body. Any other status ends in the
                    // null return below.
                    var response = await _tenzingSwaggerClientV3.SmarttaskAsync(job, "Bearer " + logonService.AccessCode);
                    if ((response.StatusCode == 201) && (response.Result!=null))
                    {
                        var createdJobId = response.Result.Id;
                        return new SmartTaskJobViewModel
                        {
                            Name = smartTask.FileName,
                            Id = createdJobId,
                            State = response.Result.State.Code.ToString(),
                            ErrorString = response.Result.State.Reason
                        };
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(CreateSmartTaskWebAppJob), e);

                // Propogate cancellation
                if ((e is ApiException) || (e is TaskCanceledException))
                {
                    throw;
                }
            }
            finally
            {
                _logger?.LogExit($"End {nameof(CreateSmartTaskWebAppJob)}");
            }

            return null;
        }
    }
}
