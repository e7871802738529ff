/*
 * Wraps the cloud printer service calls behind a logon service: listing claimed printers, picking
 * one by UUID and serial number, enabling remote access, managing access, uploading a file to
 * storage, creating a render job and refreshing a printer's settings and status. Most public
 * methods share one retry pattern. They fetch a token, make the request with the current
 * authorization header, and on a 401/403 or an empty result fetch a forced-new token and try once
 * more, for at most two attempts. GetCloudPrinters and SelectClaimedPrinterByUuid hold
 * WaitSemaphore while they run. Results are cached on the ConnectedRemotePrinter objects and in
 * AuthorizedClaimedPrinters, and later calls read them from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using System.Threading;

namespace IXVEVO.HpConnected
{
  public partial class ConnectedService : IXVEVO.Jarvis.DeviceSvcs.HpConnected.IConnectedService
  {
    private readonly IHttpProvider _httpProvider;
    private readonly IHPFileSystem _fileSystem;
    private readonly IDeveloperSettings _devSettings;

    private string _mime;
    private string _local_mime;
    private bool _gettingClaimedPrinters = false;

    /// <summary>
    /// The HTTP provider, file system and developer settings are required and the constructor
    /// throws if any is null. The logger is not checked and may be null, which is why every logging
    /// call below uses ?.
    /// </summary>
    public  ConnectedService(IHttpProvider httpProvider, IHPFileSystem fileSystem, IDeveloperSettings devSettings, ILogHelper logger)
    {
      _httpProvider = httpProvider;
      if (_httpProvider == null)
      {
        throw new System.ArgumentException("httpProvider");
      }

      _fileSystem = fileSystem;
      if (_fileSystem == null)
      {
        throw new System.ArgumentNullException("fileSystem");
      }

      _devSettings = devSettings;
      if (_devSettings == null)
      {
        throw new System.ArgumentNullException("devSettings");
      }

      Logger = logger;
    }

    #region IConnectedService

    /// <summary>
    /// Backing object for SelectedPrinter, SelectedPrinterState, SelectedClaimedPrinterInfo and
    /// AuthorizedClaimedPrinterSettings. Those getters dereference it directly, so it must be set
    /// before any of them is read, or a NullReferenceException follows.
    /// </summary>
    internal ConnectedRemotePrinter CurrentSelectedClaimedPrinter { get; set;} = null;
    public long StartTime { get; set; } = -1;
    public bool AuthorizedPrintersLoginException {get; set;} = false;
    public bool AuthorizedPrintersServiceNotAvailable { get; set; } = false;

    internal ILogHelper Logger { get; set; }

    internal string UserId {get; set;} = null;
    /// <summary>
    /// Cached list of claimed printers. SelectClaimedPrinterByUuid searches it, and UploadToStorage
    /// copies job details from it. When it is null or empty, neither method finds a match.
    /// </summary>
    internal List<ConnectedRemotePrinter> AuthorizedClaimedPrinters {get; set;} = null;

    /// <summary>
    /// The setter ignores null, so assigning null leaves the current Ownership in place. The same
    /// holds for the three properties below, so none of them can clear the selected printer's data.
    /// </summary>
    internal ClaimedPrinter SelectedPrinter
    {
      get
      {
        return CurrentSelectedClaimedPrinter.Ownership;
      }
      set
      {
        if (value != null)
        {
          CurrentSelectedClaimedPrinter.Ownership = value;
        }
      }
    }
    internal ClaimedPrinterState SelectedPrinterState
    {
      get
      {
        return CurrentSelectedClaimedPrinter.claimedPrinterState;
    }
      set
      {
        if(value != null)
        {
          CurrentSelectedClaimedPrinter.claimedPrinterState = value;
        }
      }
    }
    internal ClaimedPrinterInfo SelectedClaimedPrinterInfo
    {
      get
      {
        return CurrentSelectedClaimedPrinter.Printer_info;
      }
      set
      {
        if(value != null)
        {
          CurrentSelectedClaimedPrinter.Printer_info = value;
        }
      }
    }
    internal ClaimedPrinterSettings AuthorizedClaimedPrinterSettings
    {
      get
      {
        return CurrentSelectedClaimedPrinter.claimedPrinterSettings;
      }
      set
      {
        if(value != null)
        {
          CurrentSelectedClaimedPrinter.claimedPrinterSettings = value;
        }
      }
    }
    internal string StorageUrl {get; set;} = null;
    internal string JobUrl { get; set; } = null;
    internal string DownloadUrl { get; set; } = null;
    internal string Status { get; set; } = null;
    internal StorageLinks Gen2StorageLinks { get; set; } = null;
    /// <summary>
    /// Thin wrapper that hands the whole request, including its retry behaviour, to
    /// GetAuthorizedClaimedPrinters.
    /// </summary>
    public async Task<List<ConnectedRemotePrinter>> GetGen2ClaimedPrinters(ILogonService logonService)
    {
	    return await GetAuthorizedClaimedPrinters(logonService);
    }

    /// <summary>
    /// Returns null when logonService is null. It returns an empty string when the first token
    /// fetch fails or both attempts fail, and otherwise the text from GetGen1ClaimedPrintersAsync.
    /// On success the logon service's user id is stored in UserId.
    /// </summary>
    public async Task<string> GetCloudPrinters(ILogonService logonService)
    {
      if (logonService == null)
      {
        return null;
      }
      Logger?.LogEnter("GetCloudPrinters ");
      string xmlstring = string.Empty;
      // Acquired before any token work and released in the finally block, so the semaphore is
      // given back even when FetchToken or the request throws.
      await WaitSemaphore.WaitAsync();
      try
      {
        // The first fetch passes no requirements, so an existing token can be reused. Only later
        // passes ask for ForceNew.
        bool isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
        if (isValid)
        {
          bool done = false;
          // Two attempts at most. For example, a 401 on the first request sets retries to 1 and
          // isValid to false, so the next pass forces a new token and retries. A second 401 sets
          // retries to 0 and the loop ends with xmlstring still empty.
          int retries = 2;
          List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
          getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
          while (!done && retries > 0)
          {
            if (!isValid)
            {
              isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
            }

            if (isValid)
            {
              string userId = logonService.UserId;
              // An empty UserId costs one retry and forces a fresh token on the next pass.
              if (!string.IsNullOrEmpty(userId))
              {
                UserId = userId;
                KeyValuePair<string, string> headerInfo = logonService.GetCurrentAuthorization();
                try
                {
                  // No cancellation is passed through, so this request cannot be cancelled from
                  // here.
                  xmlstring = await GetGen1ClaimedPrintersAsync(logonService, headerInfo, userId, CancellationToken.None);
                  done = true;
                }
                catch (Jarvis.Auth.LoginException e)
                {
                  done = true;
                  // Only 401 and 403 lead to a retry. Any other LoginException status ends the
                  // loop at once, leaving xmlstring empty.
                  if(e.StatusCode == (int)HttpStatusCode.Unauthorized || e.StatusCode == (int)HttpStatusCode.Forbidden)
                  {
                    retries--;
                    done = false;
                    isValid = false;
                  }
                }
              }
              else
              {
                retries--;
                isValid = false;
              }
            }
            else
            {
              retries--;
            }
          }
        }
      }
      finally
      {
        WaitSemaphore.Release();
      }
      Logger?.LogExit(()=> $"returns {xmlstring}");
      return xmlstring;
    }

    /// <summary>
    /// Returns false for a blank uuid or a null logonService without taking the semaphore. A blank
    /// serialNumber can never match, so it also yields false, but only after the list has been
    /// walked and any missing printer info has been fetched.
    /// </summary>
    public async Task<bool> SelectClaimedPrinterByUuid(
      ILogonService logonService,
      string uuid,
      string serialNumber,
      Action<ConnectedRemotePrinter> setClaimedPrinter)
    {
      bool succeeded = false;
      if (string.IsNullOrWhiteSpace(uuid))
      {
        return false;
      }
      if (logonService == null)
      {
        return false;
      }
      await WaitSemaphore.WaitAsync();
      try
      {
        if (AuthorizedClaimedPrinters != null && AuthorizedClaimedPrinters.Count > 0)
        {
          foreach (ConnectedRemotePrinter printer in AuthorizedClaimedPrinters)
          {
            ClaimedPrinterInfo info = printer.Printer_info;
            if (info == null)
            {
              var headerInfo = logonService.GetCurrentAuthorization();
              // A default header pair means there is no current authorization. In that case the
              // info fetch is skipped and the printer stays unmatched on this call.
              if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
              {
                // The fetched info is stored back on the printer, so later lookups and
                // UploadToStorage can use it without another request.
                info = printer.Printer_info = await GetDevicePrinterInfo(
                  headerInfo,
                  GetSerialNumberLink(printer.Ownership));
              }
            }
            if(info != null)
            { 
              // Both the UUID and the serial number must match exactly with ordinal,
              // case-sensitive comparison. Only the first printer that matches is chosen.
              if (string.CompareOrdinal(info.Printer_uuid, uuid) == 0
                && !string.IsNullOrWhiteSpace(serialNumber)
                && string.CompareOrdinal(info.Serial_number, serialNumber) == 0)
              {
                succeeded = true;
                // The callback runs while WaitSemaphore is still held, so it must not call another
                // method that waits on the same semaphore.
                setClaimedPrinter(printer);
                break;
              }
            }
          }
        }
      }
      finally
      {
        WaitSemaphore.Release();
      }
      return succeeded;
    }

    /// <summary>
    /// Returns null when logonService is null or serialNumber or productNumber is empty; the
    /// empty-argument case is also logged. Otherwise it returns the first printer from
    /// PutGen2ForeignAccessAsync, but only when that printer has Printer_info.
    /// </summary>
    public async Task<ConnectedRemotePrinter> EnableRemoteAccess(ILogonService logonService, string serialNumber, string productNumber, string postcard)
    {
      if (logonService == null)
      {
        return null;
      }
      Logger?.LogEnter();
      ConnectedRemotePrinter remotePrinter = null;
      if (!string.IsNullOrEmpty(serialNumber) &&
        !string.IsNullOrEmpty(productNumber))
      {
        bool done = false;
        int retries = 2;
        bool isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
        if (isValid)
        {
          List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
          getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
          while (!done && retries > 0)
          {
            if (!isValid)
            {
              isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
            }
            if (isValid)
            {
              CancellationToken cancellationToken = default(CancellationToken);
              KeyValuePair<string, string> headerInfo = logonService.GetCurrentAuthorization();
              if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
              {
                List<ConnectedRemotePrinter> printers = null;
                try
                {
                  printers = await PutGen2ForeignAccessAsync(logonService, headerInfo, serialNumber, productNumber, postcard, cancellationToken);
                  if (printers != null && printers.Count > 0)
                  {
                    // A first printer without Printer_info sets done, so the loop ends with a null
                    // result and no retry. The check just below only retries when nothing at all
                    // came back.
                    remotePrinter = printers[0];
                    done = true;
                    if (remotePrinter.Printer_info != null)
                    {
                      break;
                    }
                    else
                    {
                      remotePrinter = null;
                    }
                  }
                  // A null or empty list counts as a failed attempt. It uses up one retry and
                  // forces a new token on the next pass.
                  if (!done && remotePrinter == null)
                  {
                    retries--;
                    done = false;
                    isValid = false;
                  }
                }
                catch (IXVEVO.Jarvis.Auth.LoginException e)
                {
                  done = true;
                  // Only 401 leads to a retry here. A 403 or any other status ends the loop with
                  // the result still null.
                  if (e.StatusCode == 401)
                  {
                    retries--;
                    done = false;
                    isValid = false;
                  }
                }
              }
              else
              {
                retries--;
                isValid = false;
              }
            }
            else
            {
              retries--;
            }
          }
        }
      }
      else
      {
        Logger?.LogError(() => { return $"serialNumber:{serialNumber} or productNumber:{productNumber} is null or empty"; });
      }
      Logger?.LogExit();
      return remotePrinter;
    }
    /// <summary>
    /// Returns null when logonService is null. It returns an empty string when the printer or its
    /// Ownership is missing, or when no attempt produced text. Otherwise it returns the non-blank
    /// response from PostGen2ManageAccessAsync, posted for the printer's ownership id.
    /// </summary>
    public async Task<string> ManageAccess(ILogonService logonService, ConnectedRemotePrinter printer)
    {
      if (logonService == null)
      {
        return null;
      }
      Logger?.LogEnter();
      string returnStringValue = string.Empty;
      if (printer != null && printer.Ownership != null)
      {
        bool done = false;
        int retries = 2;
        bool isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
        List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
        getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
        if (isValid)
        {
          while (!done && retries > 0)
          {
            if (!isValid)
            {
              isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
            }
            if (isValid)
            {
              try
              {
                CancellationToken cancellationToken = default(CancellationToken);
                returnStringValue = await PostGen2ManageAccessAsync(logonService, printer.Ownership.Id, cancellationToken);
                // A blank or whitespace response is treated like a failure. It uses up one retry
                // and forces a fresh token, so two blank replies return whatever the second call
                // gave back.
                if(!string.IsNullOrWhiteSpace(returnStringValue))
                {
                  Logger?.LogInfo(LogLevel.Informational, " success ");
                  done = true;
                }
                if (!done)
                {
                  retries--;
                  done = false;
                  isValid = false;
                }
              }
              catch (IXVEVO.Jarvis.Auth.LoginException e)
              {
                done = true;
                if (e.StatusCode == 401)
                {
                  retries--;
                  done = false;
                  isValid = false;
                }
              }
            }
            else
            {
              retries--;
            }
          }
        }
        else
        {
          // Reached when the first token fetch fails, in which case no request is made.
          Logger?.LogError("login is not valid");
        }
      }
      else
      {
        Logger?.LogError(() => { return $"printer is null"; });
      }
      Logger?.LogExit(()=> { return $"ret:{returnStringValue}"; });
      return returnStringValue;
    }
    /// <summary>
    /// Makes a single attempt with no token fetch or retry. It relies on the header the logon
    /// service already holds and passes it to the header-based overload.
    /// </summary>
    public async Task UpdateDeviceSettings(ILogonService logonService, ConnectedRemotePrinter remotePrinter)
    {
      if (logonService == null)
      {
        return;
      }
      if (remotePrinter != null)
      {
        Logger?.LogEnter();
        var headerInfo = logonService.GetCurrentAuthorization();
        // A default header pair means there is no authorization, so nothing is requested.
        if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
        {
          await UpdateDeviceSettings(headerInfo, remotePrinter);
        }
      }
      Logger?.LogExit();
      return;
    }
    /// <summary>
    /// Reads the status through the printer's LinkPrinterStatusFromInfo. On success it stores the
    /// status and derives LinkDetailedStatusFromStatus from it. A null status leaves both previous
    /// values unchanged.
    /// </summary>
    public async Task UpdateDeviceStatus(ILogonService logonService, ConnectedRemotePrinter remotePrinter)
    {
      if (logonService == null)
      {
        return;
      }
      if (remotePrinter != null)
      {
        Logger?.LogEnter();
        var headerInfo = logonService.GetCurrentAuthorization();
        if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
        {
          ClaimedPrinterDeviceStatus deviceStatus = await GetDeviceStatus(headerInfo, remotePrinter.LinkPrinterStatusFromInfo);
          if (deviceStatus != null)
          {
            remotePrinter.Device_status = deviceStatus;
            remotePrinter.LinkDetailedStatusFromStatus = GetStatusDetailsLinkFromStatus(deviceStatus);
          }
          else
          {
            deviceStatus = null;
          }
        }
      }
      return;
    }
    /// <summary>
    /// Fills claimedPrinterDetailedStatus in two steps: first make sure a detailed-status link
    /// exists, then fetch the detailed status through it. A null result leaves the previous
    /// detailed status in place.
    /// </summary>
    public async Task UpdateDeviceDetailedStatus(ILogonService logonService, ConnectedRemotePrinter remotePrinter)
    {
      Logger?.LogEnter();
      if (logonService == null)
      {
        return;
      }
      if (remotePrinter != null)
      {
        Logger?.LogInfo(LogLevel.Informational, "remote printer is not null");
        var auth = logonService.GetCurrentAuthorization();
        if (!auth.Equals(default(KeyValuePair<string, string>)))
        {
          // The status is refreshed only when both the link and Device_status are missing. If a
          // status exists without a link, no refresh happens and no detailed status is fetched.
          if (string.IsNullOrEmpty(remotePrinter.LinkDetailedStatusFromStatus))
          {
            if (remotePrinter.Device_status == null)
            {
              await UpdateDeviceStatus(auth, remotePrinter);
            }
          }
          // The link is checked again rather than in an else branch, so a link filled in during
          // the refresh above is used in this same call.
          if (!String.IsNullOrEmpty(remotePrinter.LinkDetailedStatusFromStatus))
          {
            ClaimedPrinterDetailedStatus detailedStatus = await GetDeviceDetailedStatus(auth, remotePrinter.LinkDetailedStatusFromStatus);
            if (detailedStatus != null)
            {
              remotePrinter.claimedPrinterDetailedStatus = detailedStatus;
            }
          }
        }
      }
      return;
    }


    /// <summary>
    /// Returns null when logonService is null, cloudId is empty or both attempts fail. A null job
    /// from the header-based upload counts as a failure and triggers one retry with a forced-new
    /// token.
    /// </summary>
    public async Task<IConnectedRemoteJob> UploadToStorage(ILogonService logonService, string cloudId,
      string localFilePath)
    {
      if (logonService == null)
      {
        return null;
      }
      Logger?.LogEnter();
      IConnectedRemoteJob remoteJob = null;
      if (!String.IsNullOrEmpty(cloudId))
      {
        bool done = false;
        int retries = 2;
        bool isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
        List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
        getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
        if (isValid)
        {
          while (!done && retries > 0)
          {
            if (!isValid)
            {
              isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
            }
            if (isValid)
            {
              KeyValuePair<string, string> headerInfo = logonService.GetCurrentAuthorization();
              if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
              {
                try
                {
                  remoteJob = await UploadToStorage(headerInfo, cloudId, localFilePath);
                  if (remoteJob != null)
                  {
                    // Copies the IPP path, make and model, and UUID from the cached printer whose
                    // Printer_id equals cloudId. If no cached printer matches, the job is returned
                    // without these three values.
                    if (AuthorizedClaimedPrinters != null && AuthorizedClaimedPrinters.Any())
                    {
                      foreach (ConnectedRemotePrinter remotePrinter in AuthorizedClaimedPrinters)
                      {
                        if (remotePrinter.Printer_info != null &&
                          remotePrinter.Printer_info.Printer_id == cloudId)
                        {
                          remoteJob.RemoteIppResourcePath = remotePrinter.LinkIppEndpoint;
                          remoteJob.PrinterMakeModel = remotePrinter.Printer_info.Make_and_model;
                          remoteJob.PrinterUuid = remotePrinter.Printer_info.Printer_uuid;
                          break;
                        }
                      }
                    }
                    done = true;
                  }
                  else if (remoteJob == null)
                  {
                    retries--;
                    done = false;
                    isValid = false;
                  }
                }
                catch (IXVEVO.Jarvis.Auth.LoginException e)
                {
                  done = true;
                  // 401 and 403 lead to a retry. Any other status ends the loop, and the job from
                  // a failed attempt stays null.
                  if (e.StatusCode == 401 || e.StatusCode == 403)
                  {
                    retries--;
                    done = false;
                    isValid = false;
                  }
                }
              }
              else
              {
                retries--;
                isValid = false;
              }
            }
            else
            {
              retries--;
            }
          }
        }
      }
      else
      {
        Logger?.LogError("cloudId is null or empty");
      }
      Logger?.LogExit();
      return remoteJob;
    }
    /// <summary>
    /// Returns null only for a null logonService. When remoteJob, remotePrinter or storageUri is
    /// null, each missing one is logged and remoteJob is returned as passed in.
    /// </summary>
    public async Task<IConnectedRemoteJob> CreateRenderJob(ILogonService logonService, IConnectedRemoteJob remoteJob,
      ConnectedRemotePrinter remotePrinter, Uri storageUri, bool bOnlyPreview)
    {
      if (logonService == null)
      {
        return null;
      }
      Logger?.LogEnter();
      if (remoteJob != null && remotePrinter != null && storageUri != null)
      {
        bool done = false;
        int retries = 2;
        bool isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
        List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
        getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ForceNew));
        if (isValid)
        {
          while (!done && retries > 0)
          {
            if (!isValid)
            {
              isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
            }
            if (isValid)
            {
              KeyValuePair<string, string> headerInfo = logonService.GetCurrentAuthorization();
              try
              {
                // With no current authorization the loop still ends as done, and the caller gets
                // its own remoteJob back unchanged.
                if (!headerInfo.Equals(default(KeyValuePair<string, string>)))
                {
                  // The result replaces remoteJob even if it is null. Unlike UploadToStorage, a
                  // null job here is not retried.
                  remoteJob = await CreateRenderJob(headerInfo, remoteJob, remotePrinter, storageUri, bOnlyPreview);
                }
                done = true;
              }
              catch (IXVEVO.Jarvis.Auth.LoginException e)
              {
                done = true;
                if (e.StatusCode == 401 || e.StatusCode == 403)
                {
                  retries--;
                  done = false;
                  isValid = false;
                }
              }
            }
            else
            {
              retries--;
            }
          }
        }
        else
        {
          Logger?.LogError("user is not logged in");
        }
      }
      else
      {
        // Each null argument is logged separately, so a call with two missing arguments writes two
        // errors.
        if (remoteJob == null)
        {
          Logger?.LogError("remoteJob is null or empty");
        }

        if (remotePrinter == null)
        {
          Logger?.LogError("remotePrinter is null or empty");
        }

        if (storageUri == null)
        {
          Logger?.LogError("storageUri is null or empty");
        }
      }
      Logger?.LogExit();
      return remoteJob;
    }

    #endregion IConnectedService
  }
}
