/*
 * Tests DeviceManager<Printer> using two local helpers in place of its dependencies. FileStorage
 * keeps lists as XML files in a temporary folder, so a second manager built on the same
 * FileStorage reads what the first one saved. CloudPrinters answers the cloud printer queries from
 * an in-memory list and counts how often that list is read. Token builds the access token that
 * LogonServiceHpid reads through MemoryCredentials. Tests that register a logon service or device
 * manager through LogonServiceActive or DeviceManagerActive clear it again in a finally block,
 * because those registrations are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using Tests.Jarvis.Web;
using Stubs.Printer;
using Xunit;

namespace Tests.Jarvis.Devices
{
    // DeviceManagerActive is the program's one device manager: not beside the other tests that set it.
    [Collection("DeveloperSettings.Default")]
    public class DeviceManagerTests
    {
        /// <summary>
        /// Tests use it to check that a derived type and its extra property survive a save and
        /// load. This works only because FileStorage registers Printer as an additional XML type
        /// for DeviceDataContract.
        /// </summary>
        public class Printer : DeviceDataContract
        {
            public string SupplyType { get; set; }
        }

        /// <summary>
        /// The record's Uuid matches its discovery record, and Address and IpAddress are both set
        /// to ip. Two records made here therefore differ only by uuid and address.
        /// </summary>
        private static DeviceDataContract Device(string uuid, string ip)
        {
            return new Printer
            {
                Uuid = uuid,
                DisplayName = "Printer " + ip,
                SupplyType = "ink",
                Discovery = new DiscoveredDevice { Uuid = uuid, Network = new DiscoveredNetwork { Address = ip, IpAddress = ip, IsOnline = true } },
            };
        }

        [Fact]
        public async Task SelectedAndRecentDevices_AreKeptAcrossANewManager()
        {
            var storage = new FileStorage();
            // Every dependency except storage is null, and the save, load and forget calls below
            // run with storage alone.
            var first = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            var a = Device("uuid:a", "10.0.0.1");
            var b = Device("uuid:b", "10.0.0.2");
            first.AppUserDevices.Add(a);
            first.AppUserDevices.Add(b);
            // The selected device is the second entry, so after reload the test can check that
            // selection points into the loaded list.
            first.SelectedItem = b;
            Assert.True(await first.SaveApplicationDevicesAsync());

            // A new manager on the same FileStorage reads the files the first one wrote, much like
            // the program starting again.
            var second = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            Assert.True(await second.LoadApplicationDevicesAsync());

            Assert.Equal(new[] { "uuid:a", "uuid:b" }, second.AppUserDevices.Select(d => d.Uuid));
            // IsType<Printer> and the SupplyType check prove the derived type came back through
            // XML, not a plain DeviceDataContract.
            var selected = Assert.IsType<Printer>(second.SelectedItem);
            Assert.Equal("ink", selected.SupplyType);
            // Assert.Same requires the restored selection to be the list entry itself, not a
            // second copy read separately.
            Assert.Same(second.AppUserDevices[1], selected);
            Assert.Equal("10.0.0.2", selected.IpAddress);
            // "UUID:B" with a different address still counts as recent, so the lookup matches
            // uuids regardless of case and ignores the address.
            Assert.True(await second.IsRecentDevice(Device("UUID:B", "10.0.0.9")));

            // Forgetting the selected device clears the selection and also drops it from the saved
            // list: a third manager loads only "uuid:a" and no selection.
            await second.ForgetSelectedDeviceAsync();
            var third = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            await third.LoadApplicationDevicesAsync();
            Assert.Null(third.SelectedItem);
            Assert.Equal("uuid:a", Assert.Single(third.AppUserDevices).Uuid);
        }

        [Fact]
        public async Task DevicesOfAnotherTenancy_AreLoadedAsOtherUserDevices()
        {
            var storage = new FileStorage();
            var manager = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            var mine = Device("uuid:mine", "10.0.0.1");
            mine.TenancyId = "t1";
            var theirs = Device("uuid:theirs", "10.0.0.2");
            theirs.TenancyId = "t2";
            manager.AppUserDevices.Add(mine);
            manager.AppUserDevices.Add(theirs);
            await manager.SaveApplicationDevicesAsync();

            // With "t1" as the tenancy argument, the loaded devices split by TenancyId. "t1" goes
            // to AppUserDevices, "t2" goes to OtherUserDevices, and AllUserDevices holds both.
            await manager.LoadApplicationDevicesAsync(true, false, "t1", false);

            Assert.Equal("uuid:mine", Assert.Single(manager.AppUserDevices).Uuid);
            Assert.Equal("uuid:theirs", Assert.Single(manager.OtherUserDevices).Uuid);
            Assert.Equal(2, manager.AllUserDevices.Count);
        }

        [Fact]
        public void ADeviceFoundAgain_UpdatesTheKeptRecordInsteadOfAddingIt()
        {
            var manager = new DeviceManager<Printer>(null, new FileStorage(), null, null, null, null, null);
            var recent = Device("uuid:a", "10.0.0.1");
            // The record goes straight into AllUserDevices, the list a later discovery is matched
            // against.
            manager.AllUserDevices.Add(recent);

            Assert.NotNull(manager.AddDdcToDeviceManager(Device("uuid:a", "10.0.0.7")));
            Assert.Null(manager.AddDdcToDeviceManager(Device("uuid:a", "10.0.0.8")));

            Assert.Single(manager.DiscoveredOrBeaconingDevices);
            Assert.Equal("10.0.0.8", recent.IpAddress);
        }

        [Fact]
        public void ADeviceFromDiscovery_IsKeptAsTheApplicationsRecord_AndFoundAgainByIt()
        {
            var manager = new DeviceManager<Printer>(null, new FileStorage(), null, null, null, null, null);
            var found = new DiscoveredDevice { Uuid = "uuid:a", ModelName = "Model A", Network = new DiscoveredNetwork { Address = "10.0.0.1", IpAddress = "10.0.0.1", IsOnline = true } };

            // Given a bare DiscoveredDevice, the manager builds a record of its own type
            // parameter, Printer, and copies ModelName across.
            var kept = Assert.IsType<Printer>(manager.AddDdcToDeviceManager(found));

            Assert.Equal("Model A", kept.ModelName);
            // The same uuid found again, this time without a model name, is recognised as already
            // known and returns null.
            Assert.Null(manager.AddDdcToDeviceManager(new DiscoveredDevice { Uuid = "uuid:a", Network = new DiscoveredNetwork { Address = "10.0.0.1", IpAddress = "10.0.0.1", IsOnline = true } }));
            Assert.Contains(manager.DiscoveredOrBeaconingDevices, d => d.Equals(found));
        }

        [Fact]
        public async Task KeptDevices_FollowTheUsersCloudPrinters_AtEachLoginChangeWhileHandled()
        {
            var storage = new FileStorage();
            var cloud = new CloudPrinters();
            var manager = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            var claimed = Device("uuid:a", "10.0.0.1");
            var other = Device("uuid:b", "10.0.0.2");
            manager.AppUserDevices.Add(claimed);
            manager.AppUserDevices.Add(other);
            // The cloud lists the uuid in upper case and the kept device has it in lower case, yet
            // the device is still claimed below.
            cloud.Printers.Add(RemotePrinter("UUID:A", "SN-A"));
            var logon = new LogonServiceHpid(null, new MemoryCredentials(Token("user-1", "org-1")));
            // Registration is process-wide; the finally block clears it even when an assertion
            // fails.
            LogonServiceActive.Register(logon);
            try
            {
                manager.ConnectedService = cloud;

                // The call with true returns true after one read of the cloud list. The call with
                // false returns false and leaves Reads at 1, so it does not read the list again.
                Assert.True(await manager.UpdateOnTokenChange(true));
                Assert.False(await manager.UpdateOnTokenChange(false));
                Assert.Equal(1, cloud.Reads);
                Assert.True(claimed.IsClaimedPrinter);
                // The tenancy comes from the token's tenant_id, "org-1". The reload below shows it
                // was also saved to storage.
                Assert.Equal("org-1", claimed.TenancyId);
                Assert.False(other.IsClaimedPrinter);
                var reloaded = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
                await reloaded.LoadApplicationDevicesAsync();
                Assert.Equal("org-1", reloaded.AppUserDevices[0].TenancyId);

                // While handling is disabled, a logout leaves the claim in place.
                manager.DisableLoginChangedHandling();
                await logon.Logout();
                Assert.True(claimed.IsClaimedPrinter);

                manager.EnableLoginChangedHandling();
                await logon.Logout();
                // After handling is enabled again, the logout takes effect asynchronously, so the
                // test polls up to 50 times 100 ms, 5 seconds, for the claim to clear.
                for (int i = 0; i < 50 && claimed.IsClaimedPrinter; i++)
                {
                    await Task.Delay(100);
                }
                Assert.False(claimed.IsClaimedPrinter);
            }
            finally
            {
                LogonServiceActive.Register(null);
            }
        }

        [Fact]
        public async Task CloudRefusingThePrinterList_WithATokenThatCannotBeRenewed_LeavesTheDevicesUnclaimed()
        {
            using var cloud = new CloudResponder();
            // The responder answers the authorized-printers request with 401 and an empty JSON
            // body.
            cloud.Answer("/hpc3/api/api/3/helper/print-anywhere/authorized-printers", body => (401, "{}"));
            var settings = new DeveloperSettings();
            await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
            // The connected service below reaches the responder only because the cloud base URL
            // setting is pointed at it before these conventions are set up.
            CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
            // signed in with a token valid for an hour and no refresh token
            var credentials = new MemoryCredentials(Token("user-1", "org-1"));
            // The expiry is stored as ticks one hour ahead, and no refresh token is stored.
            credentials.StoreCredential(new UserCredential(CredentialType.UserAccount, "AccessTokenExpiresAt", DateTime.UtcNow.AddHours(1).Ticks.ToString()));
            var manager = new DeviceManager<Printer>(null, new FileStorage(), null, null, null, null, null)
            {
                ConnectedService = new IXVEVO.HpConnected.ConnectedService(new IXVEVO.Jarvis.Http.HPHttpProvider(), new HPFileSystem(settings, null), settings, null),
            };
            var device = Device("uuid:a", "10.0.0.1");
            manager.AppUserDevices.Add(device);
            LogonServiceActive.Register(new LogonServiceHpid(null, credentials));
            try
            {
                var update = manager.UpdateOnTokenChange(true);

                // Racing the update against a 10 second delay makes a hanging update fail this
                // assertion instead of blocking the test.
                Assert.Same(update, await Task.WhenAny(update, Task.Delay(10000)));
                Assert.False(await update);
                Assert.False(device.IsClaimedPrinter);
                // Exactly one request reached the responder, so the 401 led to no second attempt.
                Assert.Single(cloud.Requests);
            }
            finally
            {
                LogonServiceActive.Register(null);
            }
        }

        [Fact]
        public async Task ARemotePrinter_IsFoundByUuidAndSerial_AndFillsWhatTheRecordLacks()
        {
            var cloud = new CloudPrinters();
            // The record carries the same uuid and serial as the cloud entry. CloudPrinters
            // matches on both fields exactly.
            var manager = new DeviceManager<Printer>(null, new FileStorage(), null, null, null, null, null) { ConnectedService = cloud };
            cloud.Printers.Add(RemotePrinter("uuid:r", "SN-R"));
            var record = new Printer { Uuid = "uuid:r", SerialNumber = "SN-R" };
            ConnectedRemotePrinter found = null;
            LogonServiceActive.Register(new LogonServiceHpid(null, new MemoryCredentials(Token("user-1", "org-1"))));
            try
            {
                Assert.True(await manager.UpdateIsRemotePrinter(record, p => found = p));
                // The same uuid with serial "SN-X" finds nothing, so the callback that would reset
                // found is not run and the call returns false.
                Assert.False(await manager.UpdateIsClaimedPrinter(new Printer { Uuid = "uuid:r", SerialNumber = "SN-X" }, p => found = null));
            }
            finally
            {
                LogonServiceActive.Register(null);
            }
            // This runs after the logon registration is cleared and still fills the record from
            // found.
            manager.UpdateDdcFromRemotePrinter(record, found);

            Assert.True(record.IsRemotePrinter);
            Assert.True(record.IsClaimedPrinter);
            // The cloud's model "IXVEVO Printer R " has a trailing space, and the record gets it
            // trimmed. The display name comes from the ownership name, and the large image is the
            // third entry in the list.
            Assert.Equal("IXVEVO Printer R", record.ModelName);
            Assert.Equal("Office printer", record.DisplayName);
            Assert.Equal("large.png", record.DeviceImageLarge);
            Assert.Equal(AuthorizedRoles.Owner, found.GetRole());
        }

        [Fact]
        public async Task RemotePrint_GoesToTheClaimedPrintersIppEndPointWithTheUsersToken()
        {
            using var printer = PrinterStandIn.Start();
            using var endPoint = new HttpListener();
            // Binding to port 0 makes the system pick a free port. The port is read and the probe
            // released so HttpListener can take it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            endPoint.Prefixes.Add($"http://127.0.0.1:{port}/cloud/");
            endPoint.Start();
            var authorizations = new List<string>();
            // The cloud's IPP end point of the printer: what it is given goes on to the printer.
            _ = Task.Run(async () =>
            {
                using var http = new HttpClient();
                while (endPoint.IsListening)
                {
                    var context = await endPoint.GetContextAsync();
                    authorizations.Add(context.Request.Headers["Authorization"]);
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    var answer = await http.PostAsync(printer.BaseUri + "/ipp/print", new ByteArrayContent(body.ToArray()) { Headers = { { "Content-Type", "application/ipp" } } });
                    context.Response.ContentType = "application/ipp";
                    await context.Response.OutputStream.WriteAsync(await answer.Content.ReadAsByteArrayAsync());
                    context.Response.Close();
                }
            });
            var claimed = RemotePrinter("uuid:r", "SN-R");
            // The printer's cloud link uses the ipp scheme but points at the local HttpListener
            // prefix.
            claimed.LinkIppEndpoint = $"ipp://127.0.0.1:{port}/cloud/p1";
            var cloud = new CloudPrinters();
            cloud.Printers.Add(claimed);
            var token = Token("user-1", "org-1");
            // Both registrations serve the operations below, which are called with their last
            // argument set to true. The finally block undoes both.
            DeviceManagerActive.Register(new DeviceManager<Printer>(null, new FileStorage(), null, null, null, null, null) { ConnectedService = cloud });
            LogonServiceActive.Register(new LogonServiceHpid(null, new MemoryCredentials(token)));
            var document = Path.GetTempFileName();
            File.WriteAllText(document, "%PDF-1.4 remote page");
            var protocol = new IXVEVO.Jarvis.DeviceSvcs.BaseCommunication.BaseProtocolProvider(null, () => new IXVEVO.Jarvis.Http.HPHttpProvider());
            // Only the IPP handler is given; the LEDM and CDM handlers are null.
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, null, null, new IppProtocol(protocol, null)), null);
            // The printer is not on this network: it has no address.
            var device = new Printer { Uuid = "uuid:r", SerialNumber = "SN-R" };
            try
            {
                // A matching uuid with the wrong serial fails, the same rule UpdateIsRemotePrinter
                // keeps.
                Assert.False(await operation.GetIppStatus(new Printer { Uuid = "uuid:r", SerialNumber = "SN-X" }, true));
                Assert.True(await operation.GetIppStatus(device, true));
                var jobInfo = await operation.CreateJobInfo(device, true);
                jobInfo.DocumentUri = document;
                jobInfo.DocFormat = "application/pdf";
                jobInfo = await operation.CreateJob(device, jobInfo, true);
                Assert.True(await operation.SendJob(device, jobInfo, true));
                Assert.True(await operation.CloseJob(device, jobInfo, true));

                // The job went through the cloud endpoint, yet it reached the printer with the
                // document bytes intact.
                Assert.Equal(claimed.LinkIppEndpoint, jobInfo.PrinterUri);
                var job = Assert.Single(printer.PrintJobs);
                Assert.Equal(jobInfo.jobID, job.Id);
                Assert.Equal("%PDF-1.4 remote page", Encoding.ASCII.GetString(Assert.Single(job.Documents).Data));
                // Four requests passed through the endpoint, and each one carried the user's token
                // as a bearer header.
                Assert.Equal(4, authorizations.Count);
                Assert.All(authorizations, a => Assert.Equal("Bearer " + token, a));
            }
            finally
            {
                DeviceManagerActive.Register(null);
                LogonServiceActive.Register(null);
                File.Delete(document);
            }
        }

        /// <summary>
        /// The role "owner", ownership name, trailing space in the model and the three image names
        /// are the values the tests above check after the record is filled.
        /// </summary>
        private static ConnectedRemotePrinter RemotePrinter(string uuid, string serialNumber)
        {
            return new ConnectedRemotePrinter(new AuthorizedPrinter
            {
                Roles = new List<string> { "owner" },
                Ownership = new ClaimedPrinter { Name = "Office printer" },
                Printer_info = new ClaimedPrinterInfo
                {
                    Printer_uuid = uuid,
                    Serial_number = serialNumber,
                    Make_and_model = "IXVEVO Printer R ",
                    Images = new ClaimedPrinterInfoImages { Image = new List<string> { "small.png", "medium.png", "large.png" } },
                },
            });
        }

        /// <summary>
        /// An access token that names the user and tenancy (the signature is not read here).
        /// </summary>
        private static string Token(string user, string tenancy)
        {
            // Encodes UTF-8 JSON as base64url without padding, the JWT form: '=' is trimmed, '+'
            // becomes '-' and '/' becomes '_'. The token is header, payload with sub and
            // tenant_id, and a literal "sig", joined by dots. User and tenancy are inserted
            // without escaping, so only plain identifiers work.
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Part("{\"alg\":\"none\"}") + "." + Part($"{{\"sub\":\"{user}\",\"tenant_id\":\"{tenancy}\"}}") + ".sig";
        }

        /// <summary>
        /// Test helper: the user's cloud printers as the portal would list them, found by uuid and
        /// serial number as the program's connected service finds them.
        /// </summary>
        private class CloudPrinters : IConnectedService
        {
            public List<ConnectedRemotePrinter> Printers { get; } = new List<ConnectedRemotePrinter>();

            /// <summary>
            /// Counts calls to GetAuthorizedClaimedPrinters so tests can check how often the cloud
            /// list was read.
            /// </summary>
            public int Reads { get; private set; }

            public Task<List<ConnectedRemotePrinter>> GetAuthorizedClaimedPrinters(ILogonService logonService)
            {
                Reads++;
                // With no access code the result is null rather than an empty list; otherwise it
                // returns a copy of Printers.
                return Task.FromResult(logonService.AccessCode == null ? null : Printers.ToList());
            }

            public Task<bool> SelectClaimedPrinterByUuid(ILogonService logonService, string uuid, string serialNumber, Action<ConnectedRemotePrinter> setClaimedPrinter)
            {
                // Matching is exact and case-sensitive on both uuid and serial, and the first
                // match wins.
                var printer = Printers.FirstOrDefault(p => p.Printer_info.Printer_uuid == uuid && p.Printer_info.Serial_number == serialNumber);
                if (printer != null)
                {
                    setClaimedPrinter(printer);
                }
                return Task.FromResult(printer != null);
            }

            /// <summary>
            /// The remaining members throw, so any test that reaches one of them fails.
            /// </summary>
            public Task<string> GetCloudPrinters(ILogonService logonService) => throw new NotSupportedException();
            public Task UpdateDeviceSettings(ILogonService logonService, ConnectedRemotePrinter remotePrinter) => throw new NotSupportedException();
            public Task UpdateDeviceDetailedStatus(ILogonService logonService, ConnectedRemotePrinter remotePrinter) => throw new NotSupportedException();
            public Task<StorageLinks> GetApV2Links(ILogonService logonService) => throw new NotSupportedException();
            public bool IsCloudScanSupported() => throw new NotSupportedException();
            public Task<IConnectedRemoteJob> UploadToStorage(ILogonService logonService, string cloudId, string localFilePath) => throw new NotSupportedException();
            public Task<IConnectedRemoteJob> CreateRenderJob(ILogonService logonService, IConnectedRemoteJob remoteJob, ConnectedRemotePrinter remotePrinter, Uri storageUri, bool bOnlyPreview) => throw new NotSupportedException();
            public Task<IConnectedRemoteJob> GetRenderJobStatus(ILogonService logonService, IConnectedRemoteJob remoteJob, Uri jobStatusUri) => throw new NotSupportedException();
            public Task<IConnectedRemoteJob> DownloadRenderedJob(IConnectedRemoteJob remoteJob, IHPFile fileToSave) => throw new NotSupportedException();
            public IIppJobInfo UpdateJobInfoFromRemoteJob(IConnectedRemoteJob remoteJob, IIppJobInfo jobInfo) => throw new NotSupportedException();
            public Task<string> InitiateIdentityBootstraping(DeviceDataContract ddc, string postcard) => throw new NotSupportedException();
        }

        /// <summary>
        /// Test helper: keeps lists as XML files in a folder of its own, the derived types that
        /// AdditionalTypesMap names included.
        /// </summary>
        private class FileStorage : IAppStorage
        {
            /// <summary>
            /// Each instance gets its own temporary subdirectory, so tests never read each other's
            /// files.
            /// </summary>
            private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

            public FileStorage()
            {
                // Without this entry, XmlSerializer cannot write a Printer held in a
                // List<DeviceDataContract> and throws InvalidOperationException.
                AdditionalTypesMap.Add(typeof(DeviceDataContract), new[] { typeof(Printer) });
            }

            public Dictionary<Type, Type[]> AdditionalTypesMap { get; } = new Dictionary<Type, Type[]>();

            private XmlSerializer Serializer<T>()
            {
                // A new serializer is built on every call, with the extra types registered for T,
                // or none.
                return new XmlSerializer(typeof(List<T>), AdditionalTypesMap.TryGetValue(typeof(T), out var extra) ? extra : new Type[0]);
            }

            public Task<bool> SaveList<T>(string fileName, List<T> list)
            {
                using (var stream = File.Create(Path.Combine(_folder, fileName)))
                {
                    Serializer<T>().Serialize(stream, list);
                }
                return Task.FromResult(true);
            }

            public Task<List<T>> Restore<T>(string fileName)
            {
                string path = Path.Combine(_folder, fileName);
                // A list that was never saved loads as an empty list, not null.
                if (!File.Exists(path))
                {
                    return Task.FromResult(new List<T>());
                }
                using (var stream = File.OpenRead(path))
                {
                    return Task.FromResult((List<T>)Serializer<T>().Deserialize(stream));
                }
            }

            public Task<bool> Delete(string fileName)
            {
                // File.Delete does not throw for a missing file, so deleting twice still returns
                // true.
                File.Delete(Path.Combine(_folder, fileName));
                return Task.FromResult(true);
            }

            public Task<string> SaveZip(string zipFilePath, string[] excludedExtensions)
            {
                throw new NotSupportedException();
            }
        }
    }
}
