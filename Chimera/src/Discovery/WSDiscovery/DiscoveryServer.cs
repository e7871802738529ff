/*
 * Finds scanner devices with WS-Discovery by multicasting SOAP messages on each local IPv4
 * interface and collecting the replies for a set listen time. Start(TimeSpan) builds a Probe per
 * interface and runs the per-interface listens concurrently. Each listen registers its UDP client
 * and a cancellation token under serverListLock, so Stop can cancel and dispose them. Each
 * datagram is parsed in server_MessageReceived, checked against deviceList_ for duplicates under
 * deviceListLock, and reported through Received. SearchByAddress instead posts a Probe over HTTP
 * to one host, and SearchByID sends Resolve messages and then polls deviceList_ for the requested
 * ID.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using Chimera.Discovery.DataModel;
using static Chimera.Discovery.DataModel.DiscoveredDevice;
using IXVEVO.Jarvis.Logger;
using Chimera.APIHelper;
using Chimera.Common;
using Chimera.Common.Serialization.SoapScan;
using System.Linq;

namespace Chimera.Discovery.WSDiscovery
{
    /// <summary>
    /// Multicast and directed WS-Discovery client that reports devices through events and keeps the
    /// devices found so far in deviceList_.
    /// </summary>
    public class DiscoveryServer : SoapBase, IDiscoveryServer
    {
        public event EventHandler Started;
        /// <summary>
        /// Raised only for a newly stored device whose type list is non-empty and has no Invalid
        /// entry.
        /// </summary>
        public event DeviceFoundEventHandler Received;
        /// <summary>
        /// Can fire several times per run: once from each per-interface listen as it ends, and from
        /// Stop(int) when it removes the last client.
        /// </summary>
        public event EventHandler DiscoveryCompleted;

        /// <summary>
        /// UDP clients keyed by interface index. Each per-interface listen owns its client through
        /// a using block, and Stop(int) may dispose it early.
        /// </summary>
        protected Dictionary<int, IUdpClient> serverList = new Dictionary<int, IUdpClient>();

        /// <summary>
        /// Default Types value put into every multicast Probe; it needs the sca prefix that the
        /// constructor registers.
        /// </summary>
        public const string wsdiscoDefaultSearchType = "sca:ScanDeviceType";

        protected string wsSearchType_ = wsdiscoDefaultSearchType;

        /// <summary>
        /// One token per interface listen, keyed like serverList and guarded by serverListLock.
        /// </summary>
        private Dictionary<int, CancellationTokenSource> listenTokens = new Dictionary<int, CancellationTokenSource>();

        protected string wsdiscoPort;

        /// <summary>
        /// Passed to every WSDiscoveredDevice built from a multicast reply.
        /// </summary>
        protected bool _isWSScanOnly;
        /// <summary>
        /// Set by Start(TimeSpan) and read by every per-interface listen, including the listens
        /// that SearchByID starts.
        /// </summary>
        protected TimeSpan _discoveryTime;

        public string wsSearchType
        {
            get { return wsSearchType_; }
            set { wsSearchType_ = value; }
        }

        public DiscoveryServer(bool isWSScanOnly=false)
        {
            _isWSScanOnly = isWSScanOnly;

            // Registers the XML namespace prefixes for the SOAP, addressing, discovery, scan and
            // device-profile schemas; sca is the prefix used by wsdiscoDefaultSearchType.
            serns.Add("soap", "http://www.w3.org/2003/05/soap-envelope");
            serns.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            serns.Add("wsd", "http://schemas.xmlsoap.org/ws/2005/04/discovery");
            serns.Add("hpd", "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19");
            serns.Add("sca", "http://schemas.microsoft.com/windows/2006/08/wdp/scan");
            serns.Add("wsdp", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
        }

        /// <summary>
        /// Guards both serverList and listenTokens.
        /// </summary>
        protected object serverListLock = new object();
        protected DiscoveredDeviceList deviceList_ = new DiscoveredDeviceList();
        protected object deviceListLock = new object();

        /// <summary>
        /// Starts a WS Discovery process, which uses multicast to find supported devices on each nic in the device.
        /// If this is a different subnet, make sure to have router enabled for WSD.
        /// </summary>
        /// <param name="discoveryTime">How long to listen for discovery responses on each nic</param>
        /// <returns>A task object that will be running the discovery process</returns>
        public async Task<bool> Start(TimeSpan discoveryTime)
        {
            using (new Logging(this, nameof(Start)))
            {
                _discoveryTime = discoveryTime;
                bool bRet = true;
                // server_MessageReceived raises Received only for devices not already in this
                // list, so clearing it lets every device be reported again in a new run.
                deviceList_.ItemList.Clear();

                var locals = Common.Hostnames.GetIPv4InterfaceIndices().ToList();
                var tasks = new Task<bool>[locals.Count];
                int ii = 0;
                foreach( var local in locals )
                {
                    // Cancels and disposes any earlier listen on this interface before a new
                    // client takes its slot in serverList.
                    Stop(local);
                    // A fresh probe per interface gives each one its own MessageID.
                    var env = CreateProbe();
                    env.body.ProbeType.Types = wsSearchType_;
                    // The task is stored rather than awaited, so all interfaces send and listen at
                    // the same time.
                    tasks[ii++] = Start(local, env);
                }

                foreach (var task in tasks)
                {
                    // Every task is still awaited after one returns false, because the await is
                    // evaluated before &&; the result is true only if every interface succeeded.
                    bRet = await task && bRet;
                }

                return bRet;
            }
        }

        public void Stop()
        {
            using (new Logging(this, nameof(Stop)))
            {
                deviceList_.ItemList.Clear();

                var locals = Common.Hostnames.GetIPv4InterfaceIndices().ToList();
                foreach( var local in locals )
                {
                    Stop(local);
                }
            }
        }

        /// <summary>
        /// Sends one envelope on a single interface and then handles replies until the listen time
        /// runs out or Stop cancels the listen. Returns false if multicast setup fails or nothing
        /// is sent, and true otherwise.
        /// </summary>
        protected async Task<bool> Start(int localNetworkAddress, Common.Serialization.WsDiscovery.Envelope env )
        {
            using (new Logging(this, nameof(Start)))
            using (var udpClient = SoapBase.ApiHelper.CreateUdpClient())
            {
                lock (serverListLock)
                {
                    // Replaces any earlier entry for this interface, so Stop(int) reaches this
                    // client.
                    serverList[localNetworkAddress] = udpClient;
                }

                try
                {
                    // For IPv4 this option takes an interface index in network byte order, which
                    // picks the outgoing NIC by index instead of by address.
                    udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(localNetworkAddress));
                    udpClient.JoinMulticastGroup(IPAddress.Parse(wsdiscoHostName));
                }
                catch (Exception)
                {
                    Logging.Write("multicast setup failed on nic #{0}", localNetworkAddress);
                    return false;
                }

                CancellationTokenSource cts = null;
                try
                {
                    // A byte count of zero is treated as a failed send, and the method returns
                    // before any token is registered.
                    var numSentBytes = await SoapMulticast(env, udpClient);
                    if (0 == numSentBytes)
                    {
                        Logging.Write("multicast failed on {0}", localNetworkAddress);
                        return false;
                    }
                    // A token for each listen, registered so that Stop(int) can end this listen
                    // early.
                    cts = new CancellationTokenSource();
                    lock (serverListLock)
                    {
                        listenTokens[localNetworkAddress] = cts;
                    }
                    // This delay is both the listen window and the cancel signal. Cancelling the
                    // token completes it, so WhenAny picks it. Example: with a 5-second discovery
                    // time, the loop ends 5 seconds after the send, however many replies arrive.
                    using (Task timeout = Task.Delay(_discoveryTime, cts.Token))
                    {
                        while (true)
                        {
                            if (cts.IsCancellationRequested)
                            {
                                break;
                            }
                            Task<UdpReceiveResult> receive = udpClient.ReceiveAsync();
                            var task = await Task.WhenAny(receive, timeout);
                            if (task == timeout) //timeout task
                            {
                                break;
                            }
                            // The receive has already completed, so GetResult does not block. It
                            // rethrows a receive failure, such as the one from a client disposed
                            // by Stop. The handler is awaited before the next receive, so time
                            // spent fetching metadata counts against the window.
                            await server_MessageReceived(this, receive.GetAwaiter().GetResult());
                        }
                    }
                }
                finally
                {
                    // Cleared on every exit from the try, because the finally block always runs;
                    // after a failed send there is no token to clear.
                    if (cts != null)
                    {
                        lock (serverListLock)
                        {
                            CancellationTokenSource current;
                            // Removes the entry only if it is still this listen's token. After
                            // Start(TimeSpan) calls Stop and starts again, a newer listen on the
                            // same interface may already have registered its own token.
                            if (listenTokens.TryGetValue(localNetworkAddress, out current) && current == cts)
                            {
                                listenTokens.Remove(localNetworkAddress);
                            }
                        }
                        cts.Dispose();
                    }
                    try
                    {
                        // Throws ObjectDisposedException if Stop(int) has already disposed the
                        // client.
                        udpClient.DropMulticastGroup(IPAddress.Parse(wsdiscoHostName));
                    }
                    catch (ObjectDisposedException) {
                        Logging.Write("error");
                    }

                    // Raised on every way out of the listen, once per interface.
                    DiscoveryCompleted?.Invoke(this, EventArgs.Empty);
                }

                return true;
            }
        }

        /// <summary>
        /// Ends the listen on one interface: it cancels the listen's token, disposes the client and
        /// removes it from serverList. It does nothing if neither is registered.
        /// </summary>
        protected void Stop(int localNetworkAddress)
        {
            using (new Logging(this, nameof(Stop)))
            {
                lock (serverListLock)
                {
                    // Cancelling first ends the Task.Delay, so the receive loop in Start leaves on
                    // its timeout rather than on the error of the client disposed below.
                    CancellationTokenSource listenToken;
                    if (listenTokens.TryGetValue(localNetworkAddress, out listenToken))
                    {
                        listenToken.Cancel();
                    }
                    if (serverList.ContainsKey(localNetworkAddress))
                    {
                        // Disposing under the lock means the listen's own using block disposes
                        // this client a second time on its way out.
                        serverList[localNetworkAddress].Dispose();
                        serverList.Remove(localNetworkAddress);

                        // Signals completion only when the last registered client is gone.
                        if (serverList.Count == 0 && DiscoveryCompleted != null)
                        {
                                DiscoveryCompleted(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Async xeceived a discovery response message from a device
        /// </summary>
        protected async Task server_MessageReceived(object sender, UdpReceiveResult args)
        {
            using (new Logging(this, nameof(server_MessageReceived)))
            {
                try
                {
                    using (MemoryStream strm = new MemoryStream(args.Buffer))
                    {
                        // Parses the raw datagram bytes of the discovery reply.
                        var dev = new WSDiscoveredDevice(strm, _isWSScanOnly);

                        // Marks the device as found by multicast; SearchByAddress sets true for
                        // devices found by a directed probe.
                        dev.IsFixedIP = false;

                        // Metadata is fetched only when the reply itself lists no device types.
                        if ( dev.DeviceTypes.Count == 0 )
                        {
                            await dev.GetMetadata();
                        }

                        lock (deviceListLock)
                        {
                            // Duplicate test. When the device has an Address, entries match on
                            // Address. When it has neither an Address nor a ServiceEndpoint, any
                            // existing entry counts as a match, so such a device is stored only
                            // into an empty list. Otherwise entries match on ServiceEndpoint.
                            if (deviceList_.ItemList.FirstOrDefault(s => dev.Address != null ? s.Address == dev.Address : dev.ServiceEndpoint == null || s.ServiceEndpoint == dev.ServiceEndpoint) ==
                                null)
                            {
                                deviceList_.ItemList.Add(dev);
                                Logging.Write("Found {0}", dev.Name );
                                if (Received != null)
                                {
                                    var eventArgs = new DeviceFoundEventArgs(dev);
                                    // The device stays stored even when no event is raised, so
                                    // later replies from it are treated as duplicates.
                                    if (dev.DeviceTypes.Count > 0 && !dev.DeviceTypes.Contains(DeviceType.Invalid))
                                    {
                                        Received(this, eventArgs);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or metadata failure is logged and the datagram is dropped. The
                    // receive loop carries on.
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Builds a Probe addressed to the standard discovery URN with a new MessageID. Types is
        /// left unset for the caller to fill.
        /// </summary>
        protected Common.Serialization.WsDiscovery.Envelope CreateProbe()
        {
            using (new Logging(this, nameof(CreateProbe)))
            {
                var env = new Common.Serialization.WsDiscovery.Envelope()
                {
                    header = new Common.Serialization.WsDiscovery.Header()
                    {
                        To = @"urn:schemas-xmlsoap-org:ws:2005:04:discovery",
                        Action = @"http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe",
                        MessageID = "urn:uuid:" + System.Guid.NewGuid().ToString()
                    },
                    body = new Common.Serialization.WsDiscovery.Body()
                    {
                        ProbeType = new Common.Serialization.WsDiscovery.ProbeType()
                    }
                };

                return env;
            }
        }

        /// <summary>
        /// Builds a Resolve that asks for the single endpoint whose address is struuid.
        /// </summary>
        protected Common.Serialization.WsDiscovery.Envelope CreateResolve(string struuid)
        {
            using (new Logging(this, nameof(CreateResolve)))
            {
                var env = new Common.Serialization.WsDiscovery.Envelope()
                {
                    header = new Common.Serialization.WsDiscovery.Header()
                    {
                        To = @"urn:schemas-xmlsoap-org:ws:2005:04:discovery",
                        Action = @"http://schemas.xmlsoap.org/ws/2005/04/discovery/Resolve",
                        MessageID = "urn:uuid:" + System.Guid.NewGuid().ToString()
                    },
                    body = new Common.Serialization.WsDiscovery.Body()
                    {
                        ResolveType = new Common.Serialization.WsDiscovery.ResolveType()
                        {
                            EndpointReference = new Common.Serialization.WsDiscovery.EndpointReferenceType()
                            {
                                Address = new Common.Serialization.WsDiscovery.AttributedURI()
                                {
                                    Value = struuid
                                }
                            }
                        }
                    }
                };

                return env;

            }
        }

        /// <summary>
        /// Directed discovery. It posts a Probe over HTTP to one host and returns the device or
        /// null, with timeout given in milliseconds.
        /// </summary>
        public async Task<DiscoveredDevice> SearchByAddress( string address, int timeout = 5000 )
        {
            using (new Logging(this, nameof(SearchByAddress)))
            {
                IPAddress host;
                // When parsing fails, host stays null. Host names then skip both the bracketing
                // and the LEDM fallback below.
                IPAddress.TryParse(address, out host);

                if (host != null && host.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    //  Treat brackets specially.  We may need to add some brackets.
                    if (!address.StartsWith("[") || !address.EndsWith("]"))
                    {
                        // Wraps an IPv6 literal in brackets for the URL, so fe80::1 becomes
                        // [fe80::1].
                        address = '[' + address + ']';
                    }
                }

                // url_ is the target that SoapPost uses.
                url_ = "http://" + address + "/StableWSDiscoveryEndpoint/schemas-xmlsoap-org_ws_2005_04_discovery";

                var env = CreateProbe();

                try
                {
                    using (var resp = await SoapPost(env, timeout))
                    {
                        if (null != resp)
                        {
                            if (resp.StatusCode == 200 || resp.StatusCode == 202)
                            {
                                Common.Serialization.WsDiscovery.Envelope envResp = null;
                                try
                                {
                                    // A deserialization error is logged and handled like a missing
                                    // response.
                                    envResp = await DeserializeResponseEnvelope(resp);
                                }
                                catch( Exception ex )
                                {
                                    Logging.WriteException(ex);
                                }

                                //  If we didn't get a response, then maybe it's a new LEDM device.  Check with
                                //  the advertised device IPv4 address.
                                if (envResp == null)
                                {
                                    // The fallback runs only for a parsed address that is not
                                    // IPv4. The recursive call below passes an IPv4 address, so it
                                    // cannot fall back again.
                                    if (host != null && host.AddressFamily != AddressFamily.InterNetwork)
                                    {
                                        int timeoutms = Common.Timeouts.StandardTimeout;
                                        Common.Serialization.LEDM.LEDMHelper ledmHelper = new Common.Serialization.LEDM.LEDMHelper(address);
                                        // Reads the device's IO configuration over LEDM to learn
                                        // its IPv4 addresses.
                                        var ioConfigDyn = (Common.Serialization.LEDM.IOConfigDyn1) await ledmHelper.PerformLEDM("GET", typeof(Common.Serialization.LEDM.IOConfigDyn1), null, null,
                                            "ledm:hpLedmIoConfigDyn", null, "/DevMgmt/IOConfigDyn.xml", timeoutms, true );

                                        if (ioConfigDyn != null && ioConfigDyn.IOAdaptorConfig != null && ioConfigDyn.IOAdaptorConfig.Length > 0)
                                        {
                                            try
                                            {
                                                foreach (var ioAdaptorConfig in ioConfigDyn.IOAdaptorConfig)
                                                {
                                                    if (ioAdaptorConfig.NetworkAdaptorConfig != null && ioAdaptorConfig.NetworkAdaptorConfig.IPVersionConfig != null)
                                                    {
                                                        foreach (var ipVersionConfig in ioAdaptorConfig.NetworkAdaptorConfig.IPVersionConfig)
                                                        {
                                                            // Uses the first IPConfig entry of each IPv4-capable
                                                            // configuration. The first address that yields a
                                                            // device is returned.
                                                            if (ipVersionConfig.IPVersionSupport == Common.Serialization.LEDM.IPVersionConfigIPVersionSupport.SupportsIPv4
                                                                && ipVersionConfig.IPConfig != null && ipVersionConfig.IPConfig.Length>0
                                                                && !string.IsNullOrEmpty( ipVersionConfig.IPConfig[0].IPAddress) )
                                                            {
                                                                var device = await SearchByAddress(ipVersionConfig.IPConfig[0].IPAddress, timeout);
                                                                if (device != null)
                                                                {
                                                                    return device;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch( Exception ex )
                                            {
                                                Logging.WriteException(ex);
                                            }
                                        }
                                    }
                                }
                                else if (envResp.body.ProbeMatchesType != null)
                                {
                                    var matches = envResp.body.ProbeMatchesType.ProbeMatch;
                                    //  We should have only gotten 1 result, since we specified an address!
                                    if (matches != null && matches.Length > 0)
                                    {
                                        // Only the first ProbeMatch is used.
                                        var dev = new WSDiscoveredDevice(matches[0], false);

                                        dev.IsFixedIP = true;

                                        if (dev.DeviceTypes.Count == 0)
                                        {
                                            await dev.GetMetadata();
                                        }

                                        // ...but some devices don't advertise eSCLdevice in the discovery response, so we'll
                                        // have to go look;
                                        if (!dev.DeviceTypes.Contains(DeviceType.eSCL))
                                        {
                                            // Probes for eSCL separately when the types found so
                                            // far do not include it.
                                            await dev.CheckForEscl();
                                        }

                                        // A device is returned only if at least one type was
                                        // found.
                                        if (dev.DeviceTypes.Count > 0)
                                        {
                                            return dev;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch( Exception ex )
                {
                    Logging.WriteException(ex);
                }

                // Every failure path, including exceptions, ends here.
                Logging.Write("Returning null device from directed discovery");
                return null;
            }
        }

        /// <summary>
        /// Sends a Resolve for struuid on each interface and then waits up to timeout milliseconds
        /// for a device with that ID to appear in deviceList_.
        /// </summary>
        public async Task<DiscoveredDevice> SearchByID(string struuid, int timeout = 10000)
        {
            using (new Logging(this, nameof(SearchByID)))
            {
                var dev = default(DiscoveredDevice);

                // Cleared so that the poll below sees only replies to these Resolve messages.
                deviceList_.ItemList.Clear();

                var locals = Common.Hostnames.GetIPv4InterfaceIndices().ToList();
                foreach( var local in locals )
                {
                    var env = CreateResolve(struuid);
                    // Awaited one at a time, so each interface listens for the full _discoveryTime
                    // before the next one starts. Replies land in deviceList_ through
                    // server_MessageReceived.
                    await Start(local, env);
                }
                if (Started != null) Started(this, EventArgs.Empty);

                await Task.Run(() =>
                {
                    using (new Logging(this, "Anonymous task in SearchByID"))
                    {
                        var done = false;
                        // Deadline in ticks. Example: a timeout of 10000 ms gives now plus 10
                        // seconds.
                        var WaitTime = DateTime.Now.Add(TimeSpan.FromMilliseconds(timeout)).Ticks;
                        while (!done)
                        {
                            // Works through the list from the front, dropping non-matching
                            // entries. With [A, B] where B has the wanted ID, A is removed and
                            // then B is returned. The deadline is checked only while the list is
                            // empty.
                            if (deviceList_.ItemList.Count > 0)
                            {
                                if (deviceList_.ItemList[0].ID == struuid)
                                {
                                    done = true;
                                    dev = deviceList_.ItemList[0];
                                    Logging.Write("Found {0}", dev.Name );
                                }
                                else
                                {
                                    deviceList_.ItemList.RemoveAt(0);
                                }
                            }
                            else
                            {
                                if (DateTime.Now.Ticks > WaitTime)
                                {
                                    done = true;
                                    Logging.Write("Wait time of {0}ms exceeded", timeout);
                                }
                                else
                                {
                                    Logging.Write("Waiting...");
                                    Task.Yield();
                                    // Blocks this pool thread for 100 ms between checks.
                                    Task.Delay(100).Wait();
                                }
                            }
                        }
                    }
                });
                // Still the default null if no match appeared before the deadline.
                return dev;
            }
        }
    }
}
