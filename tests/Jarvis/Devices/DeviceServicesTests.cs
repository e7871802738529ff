using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.DeviceSvcs.Services;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using Stubs.Printer;
using Xunit;

namespace Tests.Jarvis.Devices
{
    /// <summary>
    /// The device operations as the program joins them (DeviceOperation over the LEDM, CDM and IPP
    /// handlers and one HTTP provider per printer), against the printer stand-in.
    /// </summary>
    public class DeviceServicesTests
    {
        private static DeviceOperation Operation()
        {
            // All three handlers share this protocol provider, and DeviceOperation gets null as
            // its second argument. Each call to Operation() builds a new chain.
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
            return new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
        }

        private static DeviceDataContract Device(string address)
        {
            var host = address.Split(':')[0];
            return new DeviceDataContract(new DiscoveredDevice { Network = new DiscoveredNetwork { Address = address, IpAddress = host, IsOnline = true } });
        }

        /// <summary>
        /// Upper-case hexadecimal of the UTF-8 bytes, for example "Home" gives "486F6D65". The
        /// Wi-Fi tests look for SSIDs and passwords in this form in what the printer received.
        /// </summary>
        private static string Hex(string text) => Convert.ToHexString(Encoding.UTF8.GetBytes(text));

        [Fact]
        public async Task ProductInfo_IsReadOverLedm_AndFillsTheDevice()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            ProductInfoContainer info = null;

            // One call both fills the callback's container and writes serial, uuid and firmware
            // fields onto the device itself.
            Assert.True(await Operation().GetProductInfo(device, value => info = value));

            Assert.Equal(PrinterStandIn.MakeAndModel, info.ModelName);
            Assert.Equal(PrinterStandIn.SerialNumber, device.SerialNumber);
            Assert.Equal(p.Uuid.ToString(), device.Uuid);
            Assert.Equal("STANDIN_1.0", device.FirmwareVersion);
            Assert.Equal(new DateTime(2024, 1, 15), device.FirmwareDate.Date);
        }

        [Fact]
        public async Task LanguageAndCountry_AreWrittenToThePrinter_AndReadBack()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();

            Assert.True(await operation.SetDeviceLanguageAndCountryRegionName(device, "de", "germany"));
            ProductSettingsContainer settings = null;
            // The read uses a fresh device object, so the values must come back from the printer
            // rather than from the first object. The last assertion shows the write was a PUT to
            // ProductConfigDyn.
            Assert.True(await operation.GetProductSettings(Device(p.Address), value => settings = value));

            Assert.Equal("de", settings.DeviceLanguage);
            Assert.Equal("germany", settings.CountryAndRegionName);
            Assert.Contains(p.SettingsReceived, s => s.Method == "PUT" && s.Path == DeviceResourcePaths.LedmProductConfigDyn);
        }

        [Fact]
        public async Task Supplies_AreReadFromConsumableConfigDyn()
        {
            using var p = PrinterStandIn.Start();
            List<SupplyData> supplies = null;

            Assert.True(await Operation().GetSupplyLevelAndCartridgeInfo(Device(p.Address), value => supplies = value));

            // The printer reports four supplies in K, C, M, Y order. The second, C, is at 60
            // percent, and none has a pending action.
            Assert.Equal(new[] { "K", "C", "M", "Y" }, supplies.Select(s => s.SupplyLabelCode));
            Assert.Equal(60, supplies[1].PercentageLevelRemaining);
            Assert.All(supplies, s => Assert.Null(s.PendingActionData));
        }

        [Fact]
        public async Task SupplyActionAck_GoesToTheSupplyOfItsLabelCode_AndIsReadBackAsPending()
        {
            using var p = PrinterStandIn.Start();
            var operation = Operation();

            // The acknowledgement names its supply by label code (Cyan). The read below shows
            // exactly one supply pending, with the sent SelectedAction coming back as
            // DefaultAction.
            Assert.True(await operation.SendConsumableConfigDynAck(Device(p.Address),
                new PendingConsumableActionData { SupplyColor = ConsumableLableCodesEnum.Cyan, SelectedAction = ConsumableStateActionEnum.PageSupplyPrintContinue }));
            List<SupplyData> supplies = null;
            Assert.True(await operation.GetSupplyLevelAndCartridgeInfo(Device(p.Address), value => supplies = value));

            var pending = Assert.Single(supplies, s => s.PendingActionData != null).PendingActionData;
            Assert.Equal(ConsumableLableCodesEnum.Cyan, pending.SupplyColor);
            Assert.Equal(ConsumableStateActionEnum.PageSupplyPrintContinue, pending.DefaultAction);
            // PhotoBlack is not among the printer's supplies, so acknowledging it fails.
            Assert.False(await operation.SendConsumableConfigDynAck(Device(p.Address), new PendingConsumableActionData { SupplyColor = ConsumableLableCodesEnum.PhotoBlack }));
        }

        [Fact]
        public async Task DeviceStatus_TakesTheErrorOfHighestPriority_WithTypedAlertDetails()
        {
            using var p = PrinterStandIn.Start();
            // Three alerts with priorities 1, 30 and 10. The warning is trayOpen; the two errors
            // are doorCoverOpen at 30 and cartridgeMissing at 10, the latter matching the
            // StatusCategory. Only cartridgeMissing has a resource type and details.
            p.Resources[DeviceResourcePaths.LedmProductStatusDyn] =
                "<psdyn:ProductStatusDyn xmlns:psdyn=\"urn:psdyn\" xmlns:ad=\"urn:ad\"><psdyn:Status><ad:StatusCategory>cartridgeMissing</ad:StatusCategory></psdyn:Status>" +
                "<psdyn:AlertTable><ad:ModificationNumber>7</ad:ModificationNumber>" +
                "<psdyn:Alert><ad:ProductStatusAlertID>trayOpen</ad:ProductStatusAlertID><ad:Severity>Warning</ad:Severity><ad:AlertPriority>1</ad:AlertPriority></psdyn:Alert>" +
                "<psdyn:Alert><ad:ProductStatusAlertID>doorCoverOpen</ad:ProductStatusAlertID><ad:Severity>Error</ad:Severity><ad:AlertPriority>30</ad:AlertPriority></psdyn:Alert>" +
                "<psdyn:Alert><ad:ProductStatusAlertID>cartridgeMissing</ad:ProductStatusAlertID><ad:Severity>Error</ad:Severity><ad:AlertPriority>10</ad:AlertPriority>" +
                "<ad:ResourceType>ledm:hpLedmProductStatusDyn</ad:ResourceType><ad:AlertDetails><ad:AlertDetailsMarkerColor>Cyan</ad:AlertDetailsMarkerColor>" +
                "<ad:AlertDetailsMarkerLocation>1</ad:AlertDetailsMarkerLocation><ad:AlertDetailsUserAction>ok</ad:AlertDetailsUserAction>" +
                "<ad:AlertDetailsConsumableTypeEnum>ink</ad:AlertDetailsConsumableTypeEnum></ad:AlertDetails></psdyn:Alert></psdyn:AlertTable></psdyn:ProductStatusDyn>";
            var status = new DeviceStatus(Operation());

            Assert.True(await status.GetDeviceStatus(Device(p.Address), ProtocolType.Ledm));

            // Current status and error both come out as CartridgeMissing, not the doorCoverOpen
            // error at priority 30.
            Assert.Equal(StatusType.CartridgeMissing, status.CurrentStatus);
            Assert.True(status.IsError);
            Assert.Equal(StatusType.CartridgeMissing, status.CurrentError);
            Assert.Equal("7", status.AlertTable.StrModificationNumber);
            var alerts = status.AlertTable.ProductAlertsList;
            Assert.Equal(new[] { ProductStatusAlertIDEnum.TrayOpen, ProductStatusAlertIDEnum.DoorCoverOpen, ProductStatusAlertIDEnum.NoID }, alerts.Select(a => a.ProductStatusAlertId));
            Assert.Equal(AlertSeverity.Warning, alerts[0].Severity);
            Assert.Equal(WellKnownResources.ProductStatusDyn.ResourceType, alerts[2].ResourceType);
            // Alert details are parsed into typed values: "ok" becomes UserAction.Ok and "ink"
            // becomes AlertDetailsConsumableTypeEnum.Inkjet.
            Assert.Equal(new[] { "Cyan" }, status.AlertDetails.AlertDetailsMarkerColor);
            Assert.Equal(new[] { "1" }, status.AlertDetails.AlertDetailsMarkerLocation);
            Assert.Equal(new[] { UserAction.Ok }, status.AlertDetails.AlertDetailUserActionType);
            Assert.Equal(AlertDetailsConsumableTypeEnum.Inkjet, status.AlertDetails.AlertDetailsConsumableType);
            Assert.Contains(AlertDetailTypeEnum.AlertDetailUserActionType, alerts[2].AlertDetailsTypesList);
        }

        [Fact]
        public async Task PrintJob_IsValidatedCreatedSentAndClosedOverIpp()
        {
            using var p = PrinterStandIn.Start();
            var document = Path.GetTempFileName();
            File.WriteAllText(document, "%PDF-1.4 test page");
            var device = Device(p.Address);
            var operation = Operation();

            // The IPP calls run in the order a print needs: status, accepting jobs, job info,
            // validate, create (which assigns a positive jobID), send, close.
            Assert.True(await operation.GetIppStatus(device, false));
            Assert.True(await operation.IsPrinterAcceptingJobs(device, false));
            var jobInfo = await operation.CreateJobInfo(device, false);
            jobInfo.DocumentUri = document;
            jobInfo.DocFormat = "application/pdf";
            jobInfo.DocumentName = "page.pdf";
            Assert.True(await operation.ValidateJob(device, jobInfo, false));
            jobInfo = await operation.CreateJob(device, jobInfo, false);
            Assert.True(jobInfo.jobID > 0);
            Assert.True(await operation.SendJob(device, jobInfo, false));
            Assert.True(await operation.CloseJob(device, jobInfo, false));

            // The printer holds one job, with the created id and the file's bytes unchanged.
            var job = Assert.Single(p.PrintJobs);
            Assert.Equal(jobInfo.jobID, job.Id);
            Assert.Equal("%PDF-1.4 test page", Encoding.ASCII.GetString(Assert.Single(job.Documents).Data));
            File.Delete(document);
        }

        [Fact]
        public async Task ReadyMediaAndCapabilities_AreReadOverIpp()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            List<IMediaCollection> ready = null;
            PrinterCapabilites capabilities = null;

            // Ready media come back per source, main then photo. The main tray reports a top
            // margin of 296, and its media is taller than it is wide.
            Assert.True(await Operation().GetPrinterReadyCapabilities(device, m => ready = m, false));
            Assert.True(await Operation().GetPrinterCapabilities(device, c => capabilities = c, false));

            Assert.Equal(new[] { "main", "photo" }, ready.Select(m => m.MediaSource));
            Assert.Equal(296, ready[0].MediaTopMargin);
            Assert.True(ready[0].Media.xDim > 0 && ready[0].Media.yDim > ready[0].Media.xDim);
            Assert.Contains("photographic-glossy", capabilities.MediaTypesSupported);
            // "auto" is listed before the two physical sources.
            Assert.Equal(new[] { "auto", "main", "photo" }, capabilities.MediaSourcesSupported);
        }

        [Fact]
        public async Task AnswersAskedThroughTheValve_AreWhatTheValveLetsThrough()
        {
            using var p = PrinterStandIn.Start();
            var valve = new Valve();
            // The valve is the third constructor argument. RawCallService calls made with true go
            // through it, and calls made with false bypass it.
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider(), valve);
            var raw = new RawCallService(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)));
            var device = Device(p.Address);

            var filtered = await raw.DiscoveryTreeAsText(device, true);
            valve.Refuse = true;
            var refused = await raw.DiscoveryTreeAsText(device, true);
            var direct = await raw.DiscoveryTreeAsText(device, false);

            // A filtered call returns only the root element of the tree. The valve saw the full
            // tree under the href "/DevMgmt/DiscoveryTree.xml".
            Assert.Equal("<DiscoveryTree/>", filtered.FilteredContent);
            Assert.Contains("DiscoveryTree", valve.Trees.Single().Tree);
            Assert.Equal("/DevMgmt/DiscoveryTree.xml", valve.Trees.Single().Href);
            // A refusal yields no content, and the valve's error text under "ErrorDataValve" is
            // passed through in AdditionalData. The direct call has no additional data and returns
            // the full tree.
            Assert.Null(refused.FilteredContent);
            Assert.Equal("{\"reason\":\"filtered\"}", refused.AdditionalData["ErrorDataValve"]);
            Assert.Empty(direct.AdditionalData);
            Assert.Contains("DiscoveryTree", direct.FilteredContent);
        }

        /// <summary>
        /// Test helper: a data valve that keeps what it was given and lets through only the root
        /// element of each tree, or refuses it.
        /// </summary>
        private class Valve : IDeviceDataValveClient
        {
            public bool Refuse { get; set; }

            /// <summary>
            /// Records each href and tree it was given, so the test can check what the protocol
            /// provider sent through the valve.
            /// </summary>
            public List<(string Href, string Tree)> Trees { get; } = new List<(string, string)>();

            public Task<Dictionary<string, string>> FilterPrinterTreeAsync(string hrefValue, string httpRequestMethodValue, string treeValue, string contentTypeValue,
                string makeAndModelValue, string productNumberValue, string skuIdentifier, string firmwareVersionValue, string cdmDiscoveryTreeValue, object metadata)
            {
                if (Refuse)
                {
                    // A refusal is signalled by an "ErrorDataValve" entry instead of an entry
                    // keyed by the href.
                    return Task.FromResult(new Dictionary<string, string> { ["ErrorDataValve"] = "{\"reason\":\"filtered\"}" });
                }
                Trees.Add((hrefValue, treeValue));
                // The tree is parsed as XML, so a tree that is not XML throws here. The answer is
                // keyed by the href it came with.
                var root = System.Xml.Linq.XDocument.Parse(treeValue).Root.Name.LocalName;
                return Task.FromResult(new Dictionary<string, string> { [hrefValue] = "<" + root + "/>" });
            }
        }

        [Fact]
        public async Task UnreachablePrinter_FailsTheOperationsWithoutThrowing()
        {
            DeviceDataContract device;
            // The printer is started and disposed at once, so its address no longer answers.
            using (var p = PrinterStandIn.Start())
            {
                device = Device(p.Address);
            }
            var operation = Operation();

            Assert.False(await operation.GetProductInfo(device, _ => { }));
            Assert.False(await operation.GetIppStatus(device, false));
            Assert.False(await operation.GetSupplyLevelAndCartridgeInfo(device, _ => { }));
            int status = -1;
            // When there is no HTTP answer at all, the status callback receives 0.
            Assert.False(await operation.GetWifiNetworks(device, _ => { }, s => status = s));
            Assert.Equal(0, status);
        }

        [Fact]
        public async Task WifiNetworks_AreReadAndTheChosenProfileIsWritten()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            List<IWifiNetworkInfo> networks = null;
            int status = 0;

            Assert.True(await operation.GetWifiNetworks(device, value => networks = value, s => status = s));
            Assert.True(await operation.SetActiveWifiProfile(device, new WifiProfileSettings { SSID = "Home", EncryptionType = WifiEncryptionType.AesCrypt, Password = "secret12" }));
            WifiProfileSettings active = null;
            Assert.True(await operation.GetActiveWifiProfile(device, value => active = value));

            Assert.Equal(200, status);
            // The scan lists "Home" twice, once without and once with 5 GHz support, and "Cafe"
            // with no encryption.
            Assert.Equal(new[] { "Home", "Home", "Cafe" }, networks.Select(n => n.SSID));
            Assert.Equal(new[] { false, true, false }, networks.Select(n => n.Is5GhzSupported));
            Assert.Equal(WifiEncryptionType.None, networks[2].EncryptionType);
            Assert.Equal("Home", active.SSID);
            Assert.Equal(WifiEncryptionType.AesCrypt, active.EncryptionType);
            // The password travels hex-encoded in the body of the ActiveProfile write.
            Assert.Contains(Hex("secret12"), p.SettingsReceived.Single(s => s.Path == DeviceResourcePaths.LedmWifiActiveProfile).Body);
        }

        [Fact]
        public async Task WifiSetUpThroughTheSetUpAddress_SendsTheProfile_AndFindsThePrintersNewAddress()
        {
            using var p = PrinterStandIn.Start();
            p.Resources[DeviceResourcePaths.LedmIoConfigDyn] = p.Resources[DeviceResourcePaths.LedmIoConfigDyn].Replace(">127.0.0.1<", ">192.168.223.1<");
            var device = Device(p.Address);
            var network = new DeviceWifiNetworkInfo { SSID = "Home", EncryptionType = WifiEncryptionType.AesCrypt };
            var states = new List<string>();
            // The set-up is started without awaiting, so it is already running when the address is
            // changed back below.
            var setUp = Operation().RunSecureAwcConfig(device, network, "secret12", Guid.NewGuid(), null, states.Add);

            await Task.Delay(500);
            p.Resources[DeviceResourcePaths.LedmIoConfigDyn] = p.Resources[DeviceResourcePaths.LedmIoConfigDyn].Replace(">192.168.223.1<", ">127.0.0.1<");

            Assert.Equal(WifiConfigResult.CmhASSuccess, await setUp);
            Assert.Equal("127.0.0.1", device.IpAddress);
            Assert.Equal(p.Address, device.Discovery.Address);
            Assert.Contains(Hex("Home"), p.Resources[DeviceResourcePaths.LedmWifiActiveProfile]);
            Assert.Equal(new[] { "AwcStarted", "AwcProfileSent", "AwcConnected" }, states);
        }

        [Fact]
        public async Task CloudRegistration_IsFollowed_AndEachStateGoesToTheRegisteredCallbacks()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            var states = new List<string>();
            var registered = new TaskCompletionSource<bool>();
            // The callback locks states before adding to it. It completes registered once the
            // state reads "registered", and TrySetResult ignores any repeats.
            operation.RegisterForDeviceOperationResult(device, (FWUpdateStatus s) => { }, (FWUpdateType t) => { }, state =>
            {
                lock (states)
                {
                    states.Add((string)state["registration"]["registrationState"]);
                }
                if ((string)state["registration"]["registrationState"] == "registered")
                {
                    registered.TrySetResult(true);
                }
            }, null);
            IHttpResponseMessage response = null;

            Assert.True(await operation.InitiateCloudServiceRegistration(device, (r, _) => response = r));

            // The wait is capped at 10 seconds. The first state seen is "registering", and the
            // request was a PATCH to the avatar registration path.
            Assert.True(await registered.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True(response.IsSuccessStatusCode);
            Assert.Equal("registering", states.First());
            Assert.Contains(p.SettingsReceived, s => s.Method == "PATCH" && s.Path == DeviceResourcePaths.CdmAvatarRegistration);
        }

        [Fact]
        public async Task IpSettings_AreReadFromIoConfigDyn_AndAManualAddressIsWritten()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            List<IPSettings> settings = null;

            Assert.True(await operation.GetIPSettings(device, null, value => settings = value));
            var port = Assert.Single(settings);
            Assert.True(port.IsConnected);
            Assert.Equal(PrinterStandIn.Host, port.IPv4Settings.IPv4Address.IPv4Address);
            Assert.Equal("255.0.0.0", port.IPv4Settings.IPv4Address.SubnetMask);
            Assert.Empty(settings.Where(s => s.ConnectivityPort == ConnectivityPortType.WifiDirectPort));

            // The manual address is written into IoConfigDyn, where the test finds it.
            Assert.True(await operation.SetIPSettings(device, "127.0.0.9", null, null));
            Assert.Contains("127.0.0.9", p.Resources[DeviceResourcePaths.LedmIoConfigDyn]);
            // A filter naming only WifiDirectPort returns nothing, because the printer has no such
            // port.
            Assert.True(await operation.GetIPSettings(device, new List<ConnectivityPortType> { ConnectivityPortType.WifiDirectPort }, value => settings = value));
            Assert.Empty(settings);
        }

        [Fact]
        public async Task EPrintRegistration_IsRequested_AndItsStateRead()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            EprintSettingsContainer settings = null;

            Assert.True(await operation.GetEprintSettings(device, value => settings = value));
            // The printer starts deregistered. After the request, both the read settings and the
            // device itself show Unknown.
            Assert.Equal(EPrintRegistrationState.Deregistered, settings.RegistrationState);
            Assert.True(await operation.InitiateEPrintRegistrationState(device));
            Assert.True(await operation.GetEprintSettings(device, value => settings = value));

            Assert.Equal(EPrintRegistrationState.Unknown, settings.RegistrationState);
            Assert.Equal(EPrintRegistrationState.Unknown, device.EPrintRegistrationState);
        }

        [Fact]
        public async Task FirmwareUpdateCheck_IsRequested_AndTheStateRead()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            var status = FWUpdateStatus.Unknown;
            var type = FWUpdateType.None;

            Assert.True(await operation.InitiateCheckFWUpdateAvailibility(device));
            Assert.True(await operation.GetFirmwareUpdateStatus(device, s => status = s, t => type = t));

            // After the check request the printer reports a pending check and an optional update.
            Assert.Equal(FWUpdateStatus.CheckPending, status);
            Assert.Equal(FWUpdateType.Optional, type);
        }

        [Fact]
        public async Task CdmIdentity_IsRead_AndAServiceIsSupportedOnlyWhenDiscoveryListsIt()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            ProductInfoContainer info = null;

            Assert.True(await operation.GetCdmSystemIdentity(device, null, value => info = value));
            Assert.Equal(PrinterStandIn.SerialNumber, info.SerialNumber);
            // Without CdmSecurityServiceGun in the CDM services discovery, the service counts as
            // unsupported. Once the discovery lists it, the same call returns true.
            Assert.False(await operation.IsCdmServiceSupported<IRemoteAuthHelper>(device));

            p.Resources[DeviceResourcePaths.CdmServicesDiscovery] = "{\"services\":[{\"serviceGun\":\"" + DeviceResourcePaths.CdmSecurityServiceGun + "\"}]}";
            Assert.True(await operation.IsCdmServiceSupported<IRemoteAuthHelper>(device));
        }

        [Fact]
        public async Task CachePeriodSetOnThePrintersProvider_AppliesToItsOperations()
        {
            using var p = PrinterStandIn.Start();
            var device = Device(p.Address);
            var operation = Operation();
            // The 60 applies to the ProductStatusDyn URI on this device's HTTP provider only.
            await operation.GetHttpProvider(device).SetCachePeriodForUri(HPHttpProvider.FormatUri(null, DeviceResourcePaths.LedmProductStatusDyn), 60);
            List<ProductStatus> first = null, second = null;

            Assert.True(await operation.GetLedmStatusAndAlerts(device, s => first = s, null));
            p.Resources[DeviceResourcePaths.LedmProductStatusDyn] = p.Resources[DeviceResourcePaths.LedmProductStatusDyn].Replace(">ready<", ">printing<");
            // The second read uses another device object with the same address. It still gets the
            // cached "ready", because both devices resolve to the same provider instance, even
            // though the printer now reports printing.
            Assert.True(await operation.GetLedmStatusAndAlerts(Device(p.Address), s => second = s, null));

            Assert.Same(operation.GetHttpProvider(device), operation.GetHttpProvider(Device(p.Address)));
            Assert.Equal("ready", second.Single().StatusCategory);
        }

        [Theory]
        [InlineData("Completed", "ready", false, StatusType.Done)]
        [InlineData("Canceled", "ready", false, StatusType.CanceledStatus)]
        [InlineData("Processing", "cartridgeMissing", true, StatusType.CartridgeMissing)]
        public async Task InternalPrintMonitor_EndsWithTheJobOrAtAnError(string jobState, string printerStatus, bool isError, StatusType expected)
        {
            using var p = PrinterStandIn.Start();
            // The job resource the monitor polls, whose state each row of the theory sets.
            p.Resources["/Jobs/JobList/3"] = $"<j:Job xmlns:j=\"urn:j\"><j:JobState>{jobState}</j:JobState></j:Job>";
            // For the error row, the status category becomes cartridgeMissing and an Error alert
            // is inserted before the alert table closes.
            p.Resources[DeviceResourcePaths.LedmProductStatusDyn] = p.Resources[DeviceResourcePaths.LedmProductStatusDyn].Replace(">ready<", $">{printerStatus}<")
                .Replace("</psdyn:AlertTable>", isError ? "<psdyn:Alert><dd:ProductStatusAlertID>cartridgeMissing</dd:ProductStatusAlertID><dd:Severity>Error</dd:Severity></psdyn:Alert></psdyn:AlertTable>" : "</psdyn:AlertTable>");
            var operation = Operation();
            var service = new InternalPrintService(operation, null);
            var done = new TaskCompletionSource<StatusMonitorEventArgs>();
            // TrySetResult keeps only the first event the monitor raises.
            service.StatusMonitorCallBackEvent += (sender, e) => done.TrySetResult((StatusMonitorEventArgs)e);

            // Monitors the job at "/Jobs/JobList/3" until StatusTransition.JobEnd, given a 100 ms
            // interval and 5000.
            service.BeginMonitorStatus(Device(p.Address), new DeviceStatus(operation), "/Jobs/JobList/3", StatusTransition.JobEnd, TimeSpan.FromMilliseconds(100), 5000);
            var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(isError, result.IsErrorStatus);
            // Error results are checked through Status. Finished jobs are checked through
            // LedmStatus: Completed gives Done and Canceled gives CanceledStatus.
            Assert.Equal(expected, isError ? result.Status : result.LedmStatus);
        }
    }
}
