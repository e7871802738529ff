/*
 * Reads from and sends to a printer through the protocol handlers in _services. LEDM serves
 * product info, status, alerts and supplies; CDM serves the system identity; raw HTTP requests go
 * through the protocol handler; and IPP serves printer attributes and print jobs. Results come
 * back as a bool and through optional setter callbacks, which mostly run only on success, although
 * a few methods pass the raw result whatever the outcome. When isRemote is set, IPP calls go to
 * the IPP end point of the signed-in user's claimed printer, found through the cloud service,
 * instead of to the printer directly. A print runs CreateJobInfo, optionally ValidateJob, then
 * CreateJob, SendJob and CloseJob, and SendJob refuses a job whose id CreateJob left negative.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation : IDeviceOperation
    {
        public event EventHandler<IXVEVO.Jarvis.Discovery.Ble.HpBleStatus> BleStateChanged;

        private readonly IDeviceServiceProvider _services;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Keys are device IP addresses, or an empty string for a device without one; the set is
        /// changed only under a lock on itself.
        /// </summary>
        private readonly HashSet<string> _authenticationDisabled = new HashSet<string>();
        private readonly ICloudDeviceManager _cloudDeviceManager;
        private readonly IHttpProvider _remoteHttp;

        public DeviceOperation(IDeviceServiceProvider services, ILogHelper logger, ICloudDeviceManager cloudDeviceManager = null)
        {
            _services = services;
            _logger = logger;
            _cloudDeviceManager = cloudDeviceManager;
            // One HTTP provider is made per instance and shared by every remote IPP protocol that
            // Ipp creates.
            _remoteHttp = new HPHttpProvider(null, null, logger);
        }

        #region Product information and status

        /// <summary>
        /// Reads ProductConfigDyn and fills the device's identity from it. valve records the call
        /// for the data valve; the resource is read each time, so a new firmware shows at once.
        /// </summary>
        public async Task<bool> GetProductInfo(DeviceDataContract device, Action<ProductInfoContainer> setProductInfo, bool valve = false)
        {
            if (device == null)
            {
                return false;
            }
            ProductInfoContainer info = await _services.Ledm.GetProductInfo(device, new DeviceOperationOptions { Valve = valve }).ConfigureAwait(false);
            if (info == null)
            {
                return false;
            }
            // The device's identity is filled, and LEDM marked supported, before setProductInfo
            // runs, so the callback already sees an updated device.
            device.InitializeFrom(info);
            device.LedmSupportState = SupportState.Supported;
            setProductInfo?.Invoke(info);
            return true;
        }

        /// <summary>
        /// Makes the same read as GetProductInfo, but it can be cancelled and takes no valve flag
        /// and no callback.
        /// </summary>
        public async Task<bool> UpdateDeviceFromProductInfo(DeviceDataContract device, CancellationToken token)
        {
            if (device == null)
            {
                return false;
            }
            ProductInfoContainer info = await _services.Ledm.GetProductInfo(device, null, token).ConfigureAwait(false);
            if (info == null)
            {
                return false;
            }
            device.InitializeFrom(info);
            device.LedmSupportState = SupportState.Supported;
            return true;
        }

        public async Task<bool> GetMakeAndModel(DeviceDataContract device, Action<string> setMakeAndModel, bool valve = false)
        {
            string name = null;
            // An empty model name counts as failure, even though the product info read succeeded
            // and already updated the device.
            bool ok = await GetProductInfo(device, info => name = info.ModelName, valve).ConfigureAwait(false);
            if (ok && !string.IsNullOrEmpty(name))
            {
                setMakeAndModel?.Invoke(name);
                return true;
            }
            return false;
        }

        public async Task<string> GetProductStatusDynAsText(DeviceDataContract device, bool valve, Action<StringResponseResult> setResult)
        {
            // setResult runs whatever the outcome, with the result exactly as the handler returned
            // it.
            var result = await _services.Ledm.GetResource(device, DeviceResourcePaths.LedmProductStatusDyn, new DeviceOperationOptions { Valve = valve }).ConfigureAwait(false);
            setResult?.Invoke(result);
            return result?.Content;
        }

        public async Task<string> GetLedmTreeAsText(DeviceDataContract device, string treeName, bool valve)
        {
            if (string.IsNullOrEmpty(treeName))
            {
                return null;
            }
            // '/DevMgmt/X.xml' is kept as is, 'ePrint/Cfg.xml' becomes '/ePrint/Cfg.xml',
            // 'ProductConfigDyn' becomes '/DevMgmt/ProductConfigDyn.xml', and 'Foo.XML' becomes
            // '/DevMgmt/Foo.XML', because the extension test ignores case.
            string path = treeName.StartsWith("/", StringComparison.Ordinal) ? treeName : treeName.Contains("/") ? "/" + treeName : "/DevMgmt/" + treeName + (treeName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "" : ".xml");
            var result = await _services.Ledm.GetResource(device, path, new DeviceOperationOptions { Valve = valve }).ConfigureAwait(false);
            return result?.Content;
        }

        public async Task<bool> GetLedmStatusAndAlerts(DeviceDataContract device, Action<List<ProductStatus>> setProductStatus, Action<ProductAlertTable> setAlertTable)
        {
            var statusList = new List<ProductStatus>();
            var alertTable = new ProductAlertTable();
            // The handler fills the two fresh containers, and the callbacks run only when it
            // reports success.
            if (!await _services.Ledm.GetProductStatus(device, statusList, alertTable).ConfigureAwait(false))
            {
                return false;
            }
            setProductStatus?.Invoke(statusList);
            setAlertTable?.Invoke(alertTable);
            return true;
        }

        public async Task<bool> GetSupplyLevelAndCartridgeInfo(DeviceDataContract device, Action<List<SupplyData>> setSupplies)
        {
            // A null supply list means the read failed; an empty list still counts as success.
            var supplies = await _services.Ledm.GetSupplies(device).ConfigureAwait(false);
            if (supplies == null)
            {
                return false;
            }
            setSupplies?.Invoke(supplies);
            return true;
        }

        public async Task<bool> GetCdmSystemIdentity(DeviceDataContract device, Action<JsonResponseResult> setResult, Action<ProductInfoContainer> setProductInfo = null,
            Action<string> setTreeAsText = null, DeviceOperationOptions options = null)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmSystemIdentity, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // A reply without JSON fails the call, but only after setResult has already seen it.
            if (result.Json == null)
            {
                return false;
            }
            setTreeAsText?.Invoke(result.Content);
            // makeAndModel may be a plain string or an object. E.g. {"name":"X","family":"Y"}
            // gives ModelName X and family Y, while "X" alone gives ModelName X and no family.
            // Missing keys give null fields, and TimeStamp is the local time of this read.
            setProductInfo?.Invoke(new ProductInfoContainer
            {
                ModelName = (string)(result.Json["makeAndModel"] is JObject makeAndModel ? makeAndModel["name"] : result.Json["makeAndModel"]),
                ModelNameFamily = (string)(result.Json["makeAndModel"] as JObject)?["family"],
                SerialNumber = (string)result.Json["serialNumber"],
                ProductNumber = (string)result.Json["productNumber"],
                Uuid = (string)result.Json["deviceUuid"],
                FirmwareVersion = (string)result.Json["firmwareVersion"],
                DeviceLanguage = (string)result.Json["language"],
                CountryAndRegionName = (string)result.Json["countryRegion"],
                TimeStamp = DateTime.Now,
            });
            return true;
        }

        /// <summary>
        /// True when the printer's CDM services discovery lists the service of type T.
        /// </summary>
        public Task<bool> IsCdmServiceSupported<T>(DeviceDataContract device)
        {
            return _services.Cdm.IsServiceSupported(device, CdmHandler.ServiceGun<T>());
        }

        public IHttpProvider GetHttpProvider(DeviceDataContract device)
        {
            return _services.Protocol.GetHttpProvider(device);
        }

        /// <summary>
        /// An address that a printer cannot be reached at: none, no IP address, unspecified,
        /// broadcast, or link-local (169.254/16, given when DHCP failed).
        /// </summary>
        public bool IsInvalidIpAddress(string ipAddress)
        {
            // Whitespace and surrounding brackets are stripped first, so ' [2001:db8::1] ' is
            // judged as a plain IPv6 address; anything that does not parse counts as invalid.
            if (string.IsNullOrWhiteSpace(ipAddress) || !IPAddress.TryParse(ipAddress.Trim().Trim('[', ']'), out IPAddress address))
            {
                return true;
            }
            // IPv6 link-local addresses are caught by the framework's own check; the IPv4 range is
            // tested below.
            if (address.Equals(IPAddress.Any) || address.Equals(IPAddress.Broadcast) || address.Equals(IPAddress.IPv6Any) || address.IsIPv6LinkLocal)
            {
                return true;
            }
            byte[] bytes = address.GetAddressBytes();
            return address.AddressFamily == AddressFamily.InterNetwork && bytes[0] == 169 && bytes[1] == 254;
        }

        public async Task<bool> ExecuteHttpRequestWithStringResult(DeviceDataContract device, string method, string path, string contentType,
            string payload, bool isJsonPayload, Action<StringResponseResult> setResult, DeviceOperationOptions options = null)
        {
            // A content type is chosen only when a payload exists and none was given, JSON or XML
            // according to isJsonPayload.
            if (string.IsNullOrEmpty(contentType) && payload != null)
            {
                contentType = isJsonPayload ? DeviceResourcePaths.JsonContentType : DeviceResourcePaths.XmlContentType;
            }
            // A null or empty payload sends no body; an empty string still got a content type in
            // the step above.
            byte[] body = string.IsNullOrEmpty(payload) ? null : Encoding.UTF8.GetBytes(payload);
            var result = await _services.Protocol.SendAsync(device, method, path, contentType, body, options).ConfigureAwait(false);
            setResult?.Invoke(result);
            // setResult sees every result, but the return value is only the protocol's success
            // flag.
            return result.IsSuccess;
        }

        /// <summary>
        /// The printer's own authentication prompts are not handled while this is off for the device.
        /// </summary>
        public void EnableAuthenticationHandling(DeviceDataContract device, bool enable)
        {
            // Every device without an IP address shares the empty key, so turning handling off for
            // one turns it off for all of them.
            string key = device?.IpAddress ?? string.Empty;
            lock (_authenticationDisabled)
            {
                if (enable)
                {
                    // Remove and Add ignore keys already absent or present, so repeating a call
                    // with the same flag changes nothing.
                    _authenticationDisabled.Remove(key);
                }
                else
                {
                    _authenticationDisabled.Add(key);
                }
            }
        }

        #endregion

        #region IPP print

        /// <summary>
        /// Reads the printer's IPP state; the device's state reasons become the first reason the
        /// printer gives (Ready for none).
        /// </summary>
        public async Task<bool> GetIppStatus(DeviceDataContract device, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            if (ipp == null)
            {
                return false;
            }
            var response = await ipp.GetPrinterAttributes(device, "printer-state", "printer-state-reasons", "printer-is-accepting-jobs").ConfigureAwait(false);
            if (response?.IsSuccess != true)
            {
                // A null response leaves the support state as it was; a reply that is not a
                // success marks IPP as not supported.
                device.IsIppSupported = response == null ? device.IsIppSupported : SupportState.NotSupported;
                return false;
            }
            device.IsIppSupported = SupportState.enabled;
            // The first reason other than 'none' wins; with only 'none', or no reasons at all, the
            // status is Ready.
            string reason = response.Values("printer-state-reasons").OfType<string>().FirstOrDefault(r => r != "none");
            device.Status = device.Status ?? new DevicePrinterState();
            // The IPP keyword becomes a StatusType name. '-report', '-warning' and '-error' are
            // removed wherever they occur, and the remaining words are capitalized and joined.
            // E.g. 'media-empty-error' becomes 'MediaEmpty' and 'toner-low-report' becomes
            // 'TonerLow'. A name that StatusType does not define gives Unknown.
            device.Status.StateReasons = reason == null ? StatusType.Ready
                : DeviceStatus.ToStatusType(string.Concat(reason.Replace("-report", string.Empty).Replace("-warning", string.Empty).Replace("-error", string.Empty)
                    .Split('-').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1))));
            return true;
        }

        public async Task<bool> IsPrinterAcceptingJobs(DeviceDataContract device, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            var response = ipp == null ? null : await ipp.GetPrinterAttributes(device, "printer-is-accepting-jobs").ConfigureAwait(false);
            // Only a boolean true counts; a missing value or a value of any other type gives
            // false.
            return response?.IsSuccess == true && response.Value("printer-is-accepting-jobs") is bool accepting && accepting;
        }

        public async Task<bool> GetPrinterReadyCapabilities(DeviceDataContract device, Action<List<IMediaCollection>> setMediaColReady, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            var response = ipp == null ? null : await ipp.GetPrinterAttributes(device, "media-col-ready").ConfigureAwait(false);
            if (response?.IsSuccess != true)
            {
                return false;
            }
            // Each ready media collection becomes a MediaCollection built from the first value of
            // each member; absent numbers become 0 and absent strings null. If the attribute is
            // absent, setMediaColReady gets null rather than an empty list, and the call still
            // returns true.
            var ready = response.Value("media-col-ready") == null ? null : response.Values("media-col-ready").OfType<Dictionary<string, List<object>>>().Select(col => (IMediaCollection)new MediaCollection
            {
                Media = Member(col, "media-size") is Dictionary<string, List<object>> size
                    ? new MediaSizeCollection { xDim = Member(size, "x-dimension") as int? ?? 0, yDim = Member(size, "y-dimension") as int? ?? 0 }
                    : null,
                MediaSource = Member(col, "media-source") as string,
                MediaType = Member(col, "media-type") as string,
                MediaTopMargin = Member(col, "media-top-margin") as int? ?? 0,
                MediaBottomMargin = Member(col, "media-bottom-margin") as int? ?? 0,
                MediaLeftMargin = Member(col, "media-left-margin") as int? ?? 0,
                MediaRightMargin = Member(col, "media-right-margin") as int? ?? 0,
            }).ToList();
            setMediaColReady?.Invoke(ready);
            return true;
        }

        public async Task<IIppJobInfo> CreateJobInfo(DeviceDataContract device, bool isRemote)
        {
            // For a remote print, the printer URI is the claimed printer's IPP end point, or null
            // when no claimed printer is found.
            string printerUri = isRemote ? (await RemotePrinter(device).ConfigureAwait(false))?.LinkIppEndpoint : IppProtocol.PrinterUri(device);
            return new IppJobInfo { PrinterUri = printerUri };
        }

        public async Task<bool> ValidateJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            return ipp != null && await ipp.ValidateJob(device, jobInfo).ConfigureAwait(false);
        }

        public async Task<IIppJobInfo> CreateJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            if (ipp == null)
            {
                // A job id of -1 marks the job as not created, so SendJob refuses it later.
                jobInfo.jobID = -1;
                return jobInfo;
            }
            await ipp.CreateJob(device, jobInfo).ConfigureAwait(false);
            return jobInfo;
        }

        /// <summary>
        /// A document on this computer is sent with the job (Send-Document); any other is handed to
        /// the printer by its URI (Send-URI), which the printer fetches.
        /// </summary>
        public async Task<bool> SendJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote)
        {
            // A job with a negative id, or without a document URI, is refused before any IPP call
            // is made.
            if (jobInfo == null || jobInfo.jobID < 0 || string.IsNullOrEmpty(jobInfo.DocumentUri))
            {
                return false;
            }
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            if (ipp == null)
            {
                return false;
            }
            string localPath = LocalPath(jobInfo.DocumentUri);
            if (localPath != null)
            {
                // The whole file is read into memory before it is sent.
                byte[] document = await File.ReadAllBytesAsync(localPath).ConfigureAwait(false);
                return await ipp.SendDocument(device, jobInfo, document).ConfigureAwait(false);
            }
            return await ipp.SendUri(device, jobInfo).ConfigureAwait(false);
        }

        public async Task<bool> CloseJob(DeviceDataContract device, IIppJobInfo jobInfo, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            return ipp != null && await ipp.CloseJob(device, jobInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// The printer's own IPP, or for a remote print the IPP end point of the user's claimed
        /// printer with the user's authorization; null when the user has no such printer.
        /// </summary>
        private async Task<IIppProtocol> Ipp(DeviceDataContract device, bool isRemote)
        {
            // A local print uses the shared handler. A remote one builds a new protocol object on
            // every call, so the claimed printer is looked up again for each remote request.
            if (!isRemote)
            {
                return _services.Ipp;
            }
            string endpoint = (await RemotePrinter(device).ConfigureAwait(false))?.LinkIppEndpoint;
            if (string.IsNullOrEmpty(endpoint))
            {
                _logger?.LogError($"no IPP end point of a claimed printer for {device?.Uuid}");
                return null;
            }
            // Without an active logon service, the authorization is a pair with a null key and
            // value.
            return new RemoteIppProtocol(_remoteHttp, endpoint, LogonServiceActive.Instance?.GetCurrentAuthorization() ?? default(KeyValuePair<string, string>), _logger);
        }

        /// <summary>
        /// The signed-in user's claimed printer that the device is, as the program's cloud
        /// service knows it.
        /// </summary>
        private async Task<ConnectedRemotePrinter> RemotePrinter(DeviceDataContract device)
        {
            var logonService = LogonServiceActive.Instance;
            var connectedService = DeviceManagerActive.Instance?.ConnectedService;
            ConnectedRemotePrinter printer = null;
            // If the device, the logon service or the connected service is missing, the result is
            // null and no request is made.
            if (device != null && logonService != null && connectedService != null)
            {
                // The printer is matched by the device's UUID and serial number. The callback
                // stores the match, and printer stays null if the callback never runs.
                await connectedService.SelectClaimedPrinterByUuid(logonService, device.Uuid, device.SerialNumber, p => printer = p).ConfigureAwait(false);
            }
            return printer;
        }

        private static object Member(Dictionary<string, List<object>> collection, string name)
        {
            // Only the first value of a member is used; a missing or empty member gives null.
            return collection.TryGetValue(name, out var values) ? values.FirstOrDefault() : null;
        }

        private static string LocalPath(string documentUri)
        {
            // An absolute file URI resolves to its local path, but only when that file exists.
            if (Uri.TryCreate(documentUri, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                return File.Exists(uri.LocalPath) ? uri.LocalPath : null;
            }
            // A rooted plain path is used as is if the file exists. Anything else, such as an http
            // URI or a missing file, gives null, and the document is then sent by URI.
            return Path.IsPathRooted(documentUri) && File.Exists(documentUri) ? documentUri : null;
        }

        #endregion
    }
}
