/*
 * Uploads a local file to cloud storage, submits a render job that points at the uploaded copy,
 * polls that job for its output link, and reads printer settings and status documents.
 * UploadToStorageAsync sets the instance fields _mime and _local_mime, and CreateJobAsync later
 * reads _local_mime as the input content type, so on one instance the upload has to run before the
 * job is created. Each method calls InitializeHttpProvider for its own target URL before making
 * requests, so the shared _httpProvider only serves the most recent target. Request failures are
 * logged and swallowed: callers see null results, unset link fields or a changed Status instead of
 * exceptions.
 */
namespace IXVEVO.HpConnected
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using System.Net.Http;
  using IXVEVO.Jarvis.Http;
  using System.Globalization;
  using IXVEVO.Jarvis.Logger;
  using System.Threading;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using System.Linq;
  using IXVEVO.Jarvis.Storage;
  using System.IO;
  using IXVEVO.Jarvis.SwaggerSvcs.Portal;
  using System.Text.RegularExpressions;
  using IXVEVO.Jarvis.DeviceSvcs.HpConnected;

  public partial class ConnectedService : IConnectedService
  {
    /// <summary>
    /// Two-step upload: a POST to storageUrl asks for upload and download links, then the file
    /// bytes are sent with a PUT to the upload link. Returns null for a missing file or URL, and
    /// null when the upload did not succeed.
    /// </summary>
    private async Task<IConnectedRemoteJob> UploadToStorageAsync(KeyValuePair<string, string> authorization, IHPFile localFile, string storageUrl, string cloudId, CancellationToken cancellationToken)
    {
      Logger?.LogEnter(nameof(UploadToStorageAsync));
      // A null file returns at once, before anything is logged as an error and without the exit
      // log.
      if (localFile == null)
      {
        return null;
      }

      if (string.IsNullOrEmpty(storageUrl))
      {
        Logger?.LogError(nameof(UploadToStorageAsync) + " no storageUrl found");
        return null;
      }

      ConnectedRemoteJob remoteJob = null;

      bool succeeded = false;
      // This sits outside any try block, so a storageUrl that is not an absolute URI throws to the
      // caller instead of returning null.
      var url = new Uri(storageUrl);

      // The first request goes to the storage endpoint with the caller's authorization. The upload
      // step below points the provider at a different URL.
      this.InitializeHttpProvider(url, authorization);


      var extension = Path.GetExtension(localFile.Path);
      // These are instance fields, not locals. They outlive this call, and CreateJobAsync uses
      // _local_mime as the content_type of the job's input pointer.
      _mime = GetMimeType(extension);
      _local_mime = _mime;

      Logger?.LogInfo(() => " _local_mime:" + _local_mime + " _mime:" + _mime);
      var filename = localFile.Name;

      // The JSON is built by hand and the MIME string is inserted without escaping.
      string body = "{ \"version\":\"2.0\", \"content_type\":\"" + _mime + "\"}";

      using (var content = this._httpProvider.CreateContent(body))
      {
        content.ContentTypeHeader = "application/json";
        try
        {
          using (var response =
            await this._httpProvider.PostAsync(url, content, cancellationToken))
          {
            if (response != null)
            {
              // A non-success status throws here and is caught below, so remoteJob stays null and
              // the upload step is skipped.
              response.EnsureSuccessStatusCode();
              Logger?.LogInfo(" success ");
              var storageFileLinks = JsonConvert.DeserializeObject<StorageFileLinks>(await response.Content.ReadAsStringAsync());
              if ((storageFileLinks != null) && (storageFileLinks.links != null))
              {
                remoteJob = new ConnectedRemoteJob();

                remoteJob.LocalFilePath = localFile.Path;
                remoteJob.MimeType = _mime;

                // Links with any other rel are ignored. If a rel appears twice, the later href
                // overwrites the earlier one.
                foreach (var link in storageFileLinks.links)
                {
                  if (link.rel == "upload_url")
                  {
                    remoteJob.UploadLink = link.href;
                  }
                  else if (link.rel == "download_url")
                  {
                    remoteJob.DownloadLink = link.href;
                  }
                }
              }
            }
          }
        }
        catch (Exception e)
        {
          Logger?.LogException("UploadToStorageAsync 1 ", e);
        }

        // Reached both after a normal first step and after a caught exception; remoteJob is
        // non-null only if the links response was parsed.
        if (remoteJob != null)
        {
          if (!string.IsNullOrEmpty(remoteJob.UploadLink))
          {
            var uploadLink = new Uri(remoteJob.UploadLink);
            // The PUT to the upload link gets an empty authorization pair in place of the caller's
            // credentials.
            this.InitializeHttpProvider(uploadLink, new KeyValuePair<string, string>());

            byte[] contents = null;
            // The whole file is copied into a byte array before sending, so memory use grows with
            // file size.
            using (Stream stream = await localFile.OpenAsync(JStorageFileAccess.Read))
            using (var memoryStream = new MemoryStream())
            {
              stream.CopyTo(memoryStream);
              contents = memoryStream.ToArray();
            }
            using (var content2 = this._httpProvider.CreateContent(contents))
            {
              content2.ContentTypeHeader = _mime;

              try
              {
                // The upload is given an eight-minute timeout, unlike the other requests here.
                using (var response =
                  await this._httpProvider.PutAsync(remoteJob.UploadLink, content2, cancellationToken, new TimeSpan(0, 8, 0)))
                {
                  if (response != null)
                  {
                    response.EnsureSuccessStatusCode();
                    Logger?.LogInfo(" success ");
                    succeeded = true;
                  }
                }
              }
              catch (Exception e)
              {
                Logger?.LogException("UploadToStorageAsync 2 ", e);
              }
            }
          }
          else
          {
            Logger?.LogError(nameof(UploadToStorageAsync) + " no upload_url found");
            succeeded = false;
          }
        }
        else
        {
          Logger?.LogError(nameof(UploadToStorageAsync) + " remoteJob is Null");
        }
      }

      Logger?.LogExit($"returns {succeeded}");
      // A job whose links were obtained but whose PUT failed is discarded, so the caller gets null
      // for any failure in either step.
      return succeeded ? remoteJob : null;
    }

    /// <summary>
    /// Always returns the same remoteJob it was given, null only when the input is null. Success is
    /// visible only through JobLink and Status being set, because succeeded is used just for
    /// logging.
    /// </summary>
    private async Task<IConnectedRemoteJob> CreateJobAsync(KeyValuePair<string, string> authorization, IConnectedRemoteJob remoteJob, ConnectedRemotePrinter remotePrinter, Uri cloudStorageFile, bool isPreview, CancellationToken cancellationToken)
    {
      bool succeeded = false;
      string responseContent = string.Empty;

      Logger?.LogEnter("CreateJobAsync");

      if (remoteJob != null)
      {
        string renderJobLink = string.Empty;
        string mimetype = string.Empty;
        // Preview renders to PDF through RenderToPdfLink, and printing renders to PCL through
        // RenderToPrintLink. A missing link for the chosen mode means no request is made.
        if (isPreview)
        {
          renderJobLink = remoteJob.RenderToPdfLink;
          mimetype = "application/pdf";
        }
        else
        {
          renderJobLink = remoteJob.RenderToPrintLink;
          mimetype = "application/vnd.hp-pcl";
        }


        if (!string.IsNullOrEmpty(renderJobLink))
        {
          var jobLink = new Uri(renderJobLink);
          this.InitializeHttpProvider(jobLink, authorization);
          try
          {
            var printQualities = remotePrinter?.claimedPrinterSettings?.print_supported_settings?.print_qualities;
            Logger?.LogInfo(() => " Print qualities " + printQualities?.ToString());

            Logger?.LogInfo(() => " _local_mime:" + _local_mime + ", _mime:" + _mime + ", remoteJob.MimeType:" + remoteJob.MimeType);

            string copies = "";
            string sides_setting = "";
            string pages = "";
            string quality_setting = "";
            string quality = "normal";
            string shrinksetting = "";

            // For a preview, copies, sides, page range, color mode and shrink are left out, and
            // quality stays "normal".
            if (!isPreview)
            {
              if (remoteJob?.IsDesignJet == true)
              {
                shrinksetting = "{\"name\":\"page_scale\",\"value\":\"shrink\"},";
              }

              copies = "{\"name\":\"copies\",\"value\":\"" + remoteJob.Copies.ToString() + "\"},";
              sides_setting = "{\"name\":\"sides\",\"value\":\"" + remoteJob.Sides + "\"},";
              if (!string.IsNullOrEmpty(remoteJob.PageRange))
              {
                pages = "{\"name\":\"page_range\",\"value\":\"" + remoteJob.PageRange + "\"},";
              }

              // PrintQuality 3, 4 and 5 map to draft, normal and high. For example, 5 gives
              // "high", and any other value falls back to "normal".
              switch (remoteJob.PrintQuality)
              {
                case 3: quality = "draft"; break;
                case 4: quality = "normal"; break;
                case 5: quality = "high"; break;
                default: quality = "normal"; break;
              }

              // "auto" sends no color_mode setting at all. "monochrome" is passed through, and
              // every other value is sent as "color".
              if (remoteJob.PrintColorMode != "auto")
              {
                string colormode = "color";
                if (remoteJob.PrintColorMode == "monochrome") colormode = "monochrome";
                quality_setting = "{\"name\":\"color_mode\",\"value\":\"" + colormode + "\"},";
              }
            }
            // The quality setting is always included, for previews as well.
            quality = "{\"name\":\"quality\",\"value\":\"" + quality + "\"},";

            string customsize = "";
            string mediasize = "";
            string orientation = "";

            // A media name containing "custom" sends explicit centimetre dimensions in place of
            // media_size and orientation. A null Media throws here, and the catch below logs it.
            if (remoteJob.Media.Contains("custom"))
            {
              var mediasizeincm = GetMediaSizeCm(remoteJob.Media);
              float medisizeHeight = mediasizeincm[0];
              float medisizeWidth = mediasizeincm[1];

              // Invariant formatting keeps a dot as the decimal separator whatever the current
              // culture is. For example, 21.59 stays "21.59" and is not written as "21,59".
              customsize = FormattableString.Invariant($"{{ \"name\": \"media_x_dim_cm\", \"value\" :  {medisizeHeight}}},{{\"name\": \"media_y_dim_cm\", \"value\" :  {medisizeWidth}}},");
            }
            else
            {
              orientation = "{ \"name\":\"orientation\",\"value\":\"" + remoteJob.OrientationRequested.ToString() + "\"},";
              mediasize = "{\"name\":\"media_size\",\"value\":\"" + remoteJob.Media + "\"},";
            }

            // Each optional fragment is either empty or ends in a comma, so it can be concatenated
            // safely. media_source is the last setting and carries no trailing comma, which keeps
            // the array valid JSON whichever fragments are empty.
            var settings = "{\"inputs\": {\"pointers\": [{\"content_type\": \"" + _local_mime + "\"," +
              "\"url\": \"" + cloudStorageFile.AbsoluteUri + "\"," +
              "\"crs\": \"false\"}]}," +
            "\"settings\":[ " + mediasize + quality +
            customsize +
            "{ \"name\":\"borderless\",\"value\":\"" + remoteJob.IsBorderless.ToString() + "\"}," +
             "{ \"name\":\"model_name\",\"value\":\"" + remotePrinter.Printer_info?.Make_and_model + "\"}," +
( orientation) + "{\"name\":\"media_type\",\"value\":\"" + remoteJob.MediaType + "\"}, " + copies + sides_setting + pages + shrinksetting + quality_setting + "{\"name\":\"media_source\",\"value\":\"" + remoteJob.MediaSource + "\"} ]," +
              "\"output_mime_type\": \"" + mimetype + "\"}";
            Logger.LogInfo(() => $"RemoteJob  Preview:{isPreview} Settings:{settings} ");
            using (var content = this._httpProvider.CreateContent(settings))
            {
              content.ContentTypeHeader = "application/json";
              using (var response =
                await this._httpProvider.PostAsync(jobLink, content, cancellationToken))
              {
                if (response != null)
                {
                  response.EnsureSuccessStatusCode();
                  Logger?.LogInfo("CreateJobAsync:PostAsync():  success ");
                  if (response.Content != null)
                  {
                    responseContent = await response.Content.ReadAsStringAsync();
                    var submittedJob = JsonConvert.DeserializeObject<SubmittedJob>(responseContent);
                    // The typed path needs a job id. It marks success only when the job has at
                    // least one link, even if none of them is "self".
                    if (submittedJob != null && submittedJob.job != null && submittedJob.job.id != null)
                    {
                      var job = submittedJob.job;
                      if ((job.links != null) && (job.links.Count > 0))
                      {
                        foreach (var link in job.links)
                        {
                          if (link.rel == "self")
                          {
                            remoteJob.JobLink = link.href;
                            break;
                          }
                        }
                        succeeded = true;
                        Logger?.LogInfo(() => " File uploaded to " + remoteJob.JobLink + " and status is " + job.status);
                      }
                      // Status is recorded even when the job came back with no links.
                      remoteJob.Status = job.status;
                    }
                    else
                    {
                      succeeded = false;
                      // Fallback for a response without a job id: the raw JSON is searched for a
                      // "self" link. A response with no "job" object throws here, and the outer
                      // catch logs it.
                      var jobLinks = JObject.Parse(responseContent).SelectToken(@"job").SelectToken(@"links");
                      if (jobLinks != null && jobLinks.HasValues)
                      {
                        foreach (var link in jobLinks.Children())
                        {
                          var jLink = link.ToObject<CsLink>();
                          if (jLink != null && (jLink.rel == "self"))
                          {
                            remoteJob.JobLink = jLink.href;
                            succeeded = true;
                            Logger?.LogInfo(() => " File uploaded to " + remoteJob.JobLink + " ");
                            break;
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          catch (Exception e)
          {
            Logger?.LogException(nameof(CreateJobAsync), e);
          }
        }
      }
      Logger?.LogExit(() => $"returns {succeeded}");
      return remoteJob;
    }

    /// <summary>
    /// Returns centimetres as {first number, second number}, and CreateJobAsync sends them as
    /// media_x_dim_cm and media_y_dim_cm. A name that does not match keeps the default {21.59,
    /// 27.94}.
    /// </summary>
    private float[] GetMediaSizeCm(string mediasizeName)
    {
      var mediaSize = new[] { 21.59f, 27.94f };

      // The pattern needs an underscore, then "NxM" with optional decimals, then two letters drawn
      // from m, i and n, such as "in" or "mm".
      Regex rx = new Regex(".*?(_).*?(\\d+(?:\\.\\d+)?)(x)(\\d+(?:\\.\\d+)?)([min]{2})",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);

      var match = rx.Match(mediasizeName);
      if (match.Success)
      {
        var width = match.Groups[2].ToString();
        var height = match.Groups[4].ToString();
        var inch = match.Groups[5].ToString();
        // Millimetre sizes are divided by 10, and other sizes are multiplied by 2.54. For example,
        // "custom_8.5x11in" gives 21.59 x 27.94.
        var factor = string.Equals(inch, "mm", StringComparison.OrdinalIgnoreCase) ? 0.1 : 2.54;
        // Each value is rounded to two decimals after conversion, so for example 210 mm becomes
        // 21.0.
        var mediaheight = (float)Math.Round(Convert.ToDouble(width, CultureInfo.InvariantCulture) * factor, 2);
        var mediawidth = (float)Math.Round(Convert.ToDouble(height, CultureInfo.InvariantCulture) * factor, 2);
        mediaSize[0] = mediaheight;
        mediaSize[1] = mediawidth;

      }
      return mediaSize;
    }

    /// <summary>
    /// Always returns the remoteJob it was given. The outcome is written into it as Status, plus
    /// JobRetrievalLink and MimeType when the job is DONE, or ErrorCode when it is ABORTED. Any
    /// other status only updates Status, so the caller can poll again.
    /// </summary>
    private async Task<IConnectedRemoteJob> GetRenderJobStatusAsync(KeyValuePair<string, string> authorization, IConnectedRemoteJob remoteJob, string localFilePath, Uri jobStatusUri, CancellationToken cancellationToken)
    {
      Logger?.LogEnter(() => $"GetRenderJobStatusAsync {jobStatusUri} file {localFilePath}");
      bool succeeded = false;
      CsJob job = null;
      if (remoteJob != null)
      {

        this.InitializeHttpProvider(jobStatusUri, authorization);
        await this._httpProvider.SetCachePeriodForUri(jobStatusUri, -1);

        try
        {
          using (var response =
              await this._httpProvider.GetAsync(jobStatusUri, cancellationToken))
          {
            if (response != null)
            {
              response.EnsureSuccessStatusCode();
              Logger?.LogInfo(" success ");
              var submittedJob =
                JsonConvert.DeserializeObject<SubmittedJob>(await response.Content.ReadAsStringAsync());
              if (submittedJob != null && submittedJob.job != null && submittedJob.job.id != null)
              {
                job = submittedJob.job;
                remoteJob.Status = job.status;
                if (job.status == "DONE")
                {
                  succeeded = true;
                  if (job.outputs != null)
                  {
                    // Within each output only the first "media" link is taken. If several outputs
                    // have one, the last output's link wins, and the same goes for mime_type.
                    foreach (var output in job.outputs)
                    {
                      if (output.links != null)
                      {
                        foreach (var link in output.links)
                        {
                          if (link.rel == "media")
                          {
                            remoteJob.JobRetrievalLink = link.href;
                            Logger?.LogInfo(LogLevel.Debug, " found JobRetrievalLink ");
                            succeeded = true;
                            break;
                          }
                        }
                      }
                      if (output.mime_type != null)
                      {
                        remoteJob.MimeType = output.mime_type;
                      }
                    }
                  }
                }
                else if (job.status == "ABORTED")
                {
                  // Only the first error's code is kept. With no errors listed, ErrorCode is set
                  // to null.
                  var error = job.errors?.FirstOrDefault();
                  remoteJob.ErrorCode = error?.code;
                  succeeded = false;
                  Logger?.LogInfo(LogLevel.Debug, () => "job.status :" + job.status + " ");
                }
              }
            }
          }
        }
        catch (Exception e)
        {
          Logger?.LogException(nameof(GetRenderJobStatusAsync), e);
        }
      }
      Logger?.LogExit(() => $"returns {succeeded} status:{job?.status} JobRetrievalLink:{remoteJob?.JobRetrievalLink}");
      return remoteJob;
    }

    /// <summary>
    /// Returns null when the authorization key or the link is empty, and makes no request in that
    /// case. The settings are returned even when print_quality_default is missing, because that
    /// check only affects the logged result. The call cannot be cancelled.
    /// </summary>
    private async Task<ClaimedPrinterSettings> GetDeviceSettings(KeyValuePair<string, string> authorization, string detailsLink)
    {
      Logger?.LogEnter(() => "detailsLinks " + detailsLink);

      ClaimedPrinterSettings settings = null;
      bool succeeded = false;
      if (!string.IsNullOrEmpty(authorization.Key))
      {
        if (!string.IsNullOrEmpty(detailsLink))
        {
          settings = await this.GetDeviceInfoAsync<ClaimedPrinterSettings>(authorization, detailsLink,  CancellationToken.None);
          if (settings != null)
          {
            var printQualityDefault = settings.print_default_settings?.print_quality_default;
            if (!string.IsNullOrEmpty(printQualityDefault))
            {
              succeeded = true;
              Logger?.LogInfo(LogLevel.Info, () => $"Got DeviceStatus {settings}");
            }
          }
        }
      }
      Logger?.LogExit($"returns {succeeded}");
      return settings;
    }

    /// <summary>
    /// Follows the same pattern as GetDeviceSettings. An empty key or link gives null, and the
    /// Printer_state check only decides whether the status gets logged.
    /// </summary>
    private async Task<ClaimedPrinterDeviceStatus> GetDeviceStatus(KeyValuePair<string, string> authorization, string devStatusfromInfoLink)
    {
      Logger?.LogEnter("devStatusfromInfoLink " + devStatusfromInfoLink);
      ClaimedPrinterDeviceStatus status = null;
      if (!string.IsNullOrEmpty(authorization.Key))
      {
        if (!string.IsNullOrEmpty(devStatusfromInfoLink))
        {
          status = await this.GetDeviceInfoAsync<ClaimedPrinterDeviceStatus>(authorization, devStatusfromInfoLink,  CancellationToken.None);
          if (status != null && !string.IsNullOrEmpty(status.Printer_state))
          {
            Logger?.LogInfo(LogLevel.Info, () => "Got DeviceStatus " + status.Connection_state);
          }
        }
      }
      Logger?.LogExit($"{status}");
      return status;
    }

    /// <summary>
    /// Follows the same pattern again. The status object is returned whether or not last_poll_time
    /// is set, and that field only gates the info log.
    /// </summary>
    private async Task<ClaimedPrinterDetailedStatus>
        GetDeviceDetailedStatus(KeyValuePair<string, string> authorization, string devStatusfromInfoLink)
    {
      Logger?.LogEnter("");
      ClaimedPrinterDetailedStatus status = null;
      if (!string.IsNullOrEmpty(authorization.Key))
      {
        if (!string.IsNullOrEmpty(devStatusfromInfoLink))
        {
          status = await this.GetDeviceInfoAsync<ClaimedPrinterDetailedStatus>(authorization, devStatusfromInfoLink,  CancellationToken.None);
          if (status != null && !string.IsNullOrEmpty(status.last_poll_time))
          {
            Logger?.LogInfo(LogLevel.Info, () => $"Got DeviceStatus {status}");
          }
        }
      }
      Logger?.LogExit("");
      return status;
    }
  }
}
