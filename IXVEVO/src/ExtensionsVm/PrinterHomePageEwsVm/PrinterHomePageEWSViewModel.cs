/*
 * A view model that picks the address a view loads to show a printer's embedded web pages.
 * LaunchUri checks the device's connection first. If a device URI can be formed, it probes that
 * URI over plain HTTP and navigates straight to it. If not, it starts an EwsProxyServer and points
 * the view at localhost. The last device, HTTP provider and visited URI are held in static fields,
 * so every instance shares them, and UserNavigate and DisposeProxyServer depend on what LaunchUri
 * stored there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
namespace IXVEVO.ExtensionsVm.PrinterHomePageEwsVm
{
    public class PrinterHomePageEwsViewModel : BindableBase
    {
        /// <summary>
        /// Query flag appended to the proxied URI once the proxy reports an HTTPS request; the
        /// handler in LaunchUri checks for it so it is added only once.
        /// </summary>
        private const string FORCE_HTTPS_OFF_QUERY = "assumeSecure=1";
        private readonly IConnectionHelper _connectionHelper;
        private readonly IDeviceManager _deviceManager;
        private readonly ILogHelper _logger;
        private bool _waitingForData = false;
        private bool _showNavControls;
        private bool _showNavigationErrorEws;
        private bool _showOfflineErrorEws;
        /// <summary>
        /// Static, so these three values outlive any one view model and are shared by all
        /// instances.
        /// </summary>
        private static DeviceDataContract _previouslyNavigatedDevice;
        private static IHttpProvider _previouslyNavigatedHttpProvider;
        private static Uri _previouslyNavigatedUri;
        private EwsProxyServer _proxyServer;
        private Uri _ewsProxyServerUri;
        private readonly IHPFileSystem _fileSystem;

        /// <summary>
        /// Each dependency is checked for null before any field is assigned, so a half-built
        /// instance is never produced.
        /// </summary>
        public PrinterHomePageEwsViewModel(IDeviceManager deviceManager, IConnectionHelper connectionHelper, ILogHelper logger, IHPFileSystem fileSystem)
            : base(PageId.PrinterHomePageEws, PageId.PrinterInfoMaster)
        {
            if (connectionHelper == null)
                throw new ArgumentNullException("connectionHelper");
            if (logger == null)
                throw new ArgumentNullException("logger");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            if (deviceManager == null)
                throw new ArgumentNullException("deviceManager");

            _deviceManager = deviceManager;
            _connectionHelper = connectionHelper;
            _logger = logger;
            _fileSystem = fileSystem;

            ShowNavigationErrorEws = false;
        }

        /// <summary>
        /// Nav controls are hidden whether navigation starts or stops.
        /// </summary>
        public void NavigationInProgress(bool bInProgress = true)
        {
            WaitingForData = bInProgress;
            ShowNavControls = false;
        }

        /// <summary>
        /// Null or empty input does nothing. Otherwise it reuses the device and provider stored by
        /// the last successful LaunchUri, so a LaunchUri that reached an online device must come
        /// first.
        /// </summary>
        public async Task UserNavigate(string userUrl)
        {
            if (!string.IsNullOrEmpty(userUrl))
            {
                // make sure we have a / in front
                if (userUrl[0] != '/') { userUrl = "/" + userUrl; }

                DeviceDataContract currentDevice = _previouslyNavigatedDevice;
                await LaunchUri(currentDevice, _previouslyNavigatedHttpProvider, _connectionHelper, userUrl);
            }
        }

        public bool ShowNavControls
        {
            get { return _showNavControls; }
            set { SetProperty(ref _showNavControls, value); }
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool ShowNavigationErrorEws
        {
            get { return _showNavigationErrorEws; }
            set { SetProperty(ref _showNavigationErrorEws, value); }
        }

        public bool ShowOfflineErrorEws
        {
            get { return _showOfflineErrorEws; }
            set { SetProperty(ref _showOfflineErrorEws, value); }
        }

        /// <summary>
        /// Reads and writes the shared static directly, without change notification.
        /// </summary>
        public DeviceDataContract PreviouslyNavigatedDevice
        {
            get { return _previouslyNavigatedDevice; }
            set { _previouslyNavigatedDevice = value; }
        }

        public Uri EwsProxyServerUri
        {
            get { return _ewsProxyServerUri; }
            set { SetProperty(ref _ewsProxyServerUri, value); }
        }

        public Func<DeviceDataContract,ILogHelper, IHPFileSystem, IHttpProvider, EwsProxyServer> EwsProxyServerFactory { get; set; }

        /// <summary>
        /// This setter is the only shown way the static last-visited URI gets set; LaunchUri only
        /// compares against it.
        /// </summary>
        public Uri LastUriVisited
        {
            get { return _previouslyNavigatedUri; }
            set { _previouslyNavigatedUri = value; }
        }

        /// <summary>
        /// The (object, object) signature lets this be hooked to an event. The pending requests are
        /// cancelled on the provider stored statically by the last LaunchUri, which may belong to
        /// another instance.
        /// </summary>
        public void DisposeProxyServer(object sender, object args)
        {
            if (_proxyServer != null)
            {
                _proxyServer.Dispose();
                _proxyServer = null;
            }

            _previouslyNavigatedHttpProvider?.CancelPendingRequests();
        }

        public async Task LaunchUri(DeviceDataContract device, IHttpProvider httpProvider, IConnectionHelper connectionHelper, string path = null)
        {
            // Clears both error flags, then marks navigation as in progress before the connection
            // check.
            ShowNavigationErrorEws = false;
            ShowOfflineErrorEws = false;
            
            NavigationInProgress();
            
            // A device flagged as both network- and USB-connected gets only the network check.
            if (device.IsNetworkConnected)
            {
                device.Discovery.Network.IsOnline = await connectionHelper.VerifyNetworkConnection(device, true);
            }
            else if(device.IsUsbConnected)
            {
                device.Discovery.Usb.IsOnline = await connectionHelper.VerifyUsbConnection(device);
            }

            if (device.IsOnline)
            {
                // Any proxy from an earlier launch is disposed before a new target is chosen. In
                // the direct-URI branch the field keeps the disposed instance.
                _proxyServer?.Dispose();
                // Drops an IPv6 zone suffix, so "fe80::1%12" becomes "fe80::1". For a USB-only
                // device this is null.
                string ipAddr1 = device.IsNetworkConnected ? device.Discovery.Network.Address.Split('%')[0] : null;
                Uri devUri;
                IPAddress ewsProxyAddress;
                string builderStr;
                if (IPAddress.TryParse(ipAddr1, out ewsProxyAddress) && (ewsProxyAddress.AddressFamily == AddressFamily.InterNetworkV6))
                {
                    builderStr = "https://[" + ipAddr1 + "]";
                }
                else
                {
                    builderStr = "https://" + ipAddr1;
                }
                

                // Because of short-circuiting, the USB MacDeviceAddress is read only when the
                // network string fails to parse. The proxy branch runs only when that fallback is
                // null too.
                if (Uri.TryCreate(builderStr, UriKind.Absolute, out devUri) || (devUri = device.Discovery.Usb.MacDeviceAddress) != null)
                {
                    {
                        var navUri = new UriBuilder(devUri.AbsoluteUri + path);

                        // if https - switch it to http or the HTTPClient will complain
                        if (navUri.Scheme == "https")
                        {
                            // Setting Scheme on a UriBuilder keeps the old port, 443 for https, so
                            // the port is set to 80 explicitly.
                            navUri.Scheme = "http";
                            navUri.Port = 80;
                        }

                        // A repeat visit skips the probe. It writes the field and raises the
                        // change itself, because SetProperty would not notify for an unchanged
                        // value.
                        if (_previouslyNavigatedUri != null && _previouslyNavigatedUri == navUri.Uri)
                        {
                            _ewsProxyServerUri = _previouslyNavigatedUri;
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => RaisePropertyChanged(() => EwsProxyServerUri)).ConfigureAwait(false);
                            _logger.LogInfo(LogLevel.Default, () => "Navigating to previously visited device and path: " + EwsProxyServerUri);
                        }
                        else 
                        {
                            // verify get request does not result in error; if it does an exception will be thrown
                            using (await httpProvider.GetAsync(navUri.Uri, CancellationToken.None, default(TimeSpan)))
                            {
                                // Assigned through the property on the UI thread so the bound view
                                // gets the change notification.
                                await AsyncUiContext.Default.ExecuteOnUiThread(() => { EwsProxyServerUri = navUri.Uri; }).ConfigureAwait(false);
                            }
                        }
                    }
                }
                else
                {
                    // A supplied factory takes precedence, so a different proxy can be injected;
                    // otherwise a default EwsProxyServer is built.
                    _proxyServer = EwsProxyServerFactory?.Invoke(device, _logger, _fileSystem, httpProvider) ?? new EwsProxyServer(device, _logger, _fileSystem, httpProvider);

                    _proxyServer.ReceivedHttpsRequest += async (s, e) =>
                    {
                        if (String.IsNullOrEmpty(EwsProxyServerUri.Query) || !EwsProxyServerUri.Query.Contains(FORCE_HTTPS_OFF_QUERY))
                        {
                            var query = String.IsNullOrEmpty(EwsProxyServerUri.Query)
                                ? "?" + FORCE_HTTPS_OFF_QUERY
                                : EwsProxyServerUri.Query + "&" + FORCE_HTTPS_OFF_QUERY;
                            // The leading '?' is stripped because UriBuilder adds its own when the
                            // query is set.
                            var builder = new UriBuilder(EwsProxyServerUri) { Query = query.Substring(1) };
                            _ewsProxyServerUri = builder.Uri;
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => RaisePropertyChanged(() => EwsProxyServerUri)).ConfigureAwait(false);
                        }
                    };

                    var baseUrl = "http://localhost:" + EwsProxyServer.PROXYPORT.ToString();
                    var combineUrl = baseUrl + path;
                    _ewsProxyServerUri = new Uri(combineUrl, UriKind.Absolute);
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => RaisePropertyChanged(() => EwsProxyServerUri)).ConfigureAwait(false);
                    _logger.LogInfo(LogLevel.Default, () => "Navigating to locahost, Uri: " + EwsProxyServerUri);
                }
                // Stored only on the online path, and only when no probe threw, so UserNavigate
                // reuses the last device that got this far.
                _previouslyNavigatedDevice = device;
                _previouslyNavigatedHttpProvider = httpProvider;
            }
            else // offline
            {
                // Offline ends the waiting state at once; the online path leaves WaitingForData
                // unchanged.
                NavigationInProgress(false);
                ShowOfflineErrorEws = true;
                _logger.LogInfo(LogLevel.Default, "Cannot navigate to offline device.");
            }

        }

        /// <summary>
        /// Returns false as soon as any setting uses a Secondary, WiFiSecondary, PrintToEmail or
        /// PrintToCloud port. A null list, an empty list, or one with none of those ports gives
        /// true.
        /// </summary>
        private bool CheckUSBOnly(List<IPSettings> ipSettingsList)
        {
            bool bUsbOnly = true;

            if (ipSettingsList != null && ipSettingsList.Count > 0)
            {
                foreach (var ipSetting in ipSettingsList)
                {
                    if (ipSetting.ConnectivityPort == ConnectivityPortType.Secondary || ipSetting.ConnectivityPort == ConnectivityPortType.WiFiSecondary)
                    {
                        bUsbOnly = false;
                        break;
                    }
                    // Print to email & Print to cloud
                    else if (ipSetting.ConnectivityPort == ConnectivityPortType.PrintToEmail || ipSetting.ConnectivityPort == ConnectivityPortType.PrintToCloud)
                    {
                        bUsbOnly = false;
                        break;
                    }
                }
                return bUsbOnly;
            }

            return bUsbOnly;
        }
    }
}
