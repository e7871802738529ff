/*
 * Exercises core view models against live HTTP: DeviceVm and SmartAppDeviceDataContract read from
 * a PrinterStandIn, EntitlementsVm reads from a CloudResponder, ApplicationCapabilitiesBase loads
 * items and saves tiles in local storage, UserOrgs switches orgs through a dispatch proxy of
 * ILogonService, and LEDMUtils reads a saved status file. Manager and Device are the shared
 * builders for the device tests. Several tests set process-wide registrations such as
 * DeviceManagerActive, LogonServiceActive, UserOrgs.Instance and CommonConventionsPerServer. The
 * DeveloperSettings.Default collection keeps xunit from running these tests in parallel with other
 * classes in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using IXVEVO.ActionCenterVm.DataStructures;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json;
using Stubs.Printer;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The printer view model, the device record's own reads, the user's entitlements and the
    /// application capabilities, through the device services against the printer stand-in and the
    /// cloud responder on 127.0.0.1.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class CoreVmTests
    {
        /// <summary>
        /// All three handlers share one BaseProtocolProvider, whose factory makes a new
        /// HPHttpProvider. The manager gets only this operation and null for its other
        /// collaborators, so tests built on it cover device reads, not discovery or storage.
        /// </summary>
        private static DeviceManager<SmartAppDeviceDataContract> Manager()
        {
            var protocol = new BaseProtocolProvider(null, () => new HPHttpProvider());
            var operation = new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
            return new DeviceManager<SmartAppDeviceDataContract>(null, null, operation, null, null, null, null);
        }

        /// <summary>
        /// Uuid and display name are derived from the address: address A gives "uuid:A" and
        /// "Printer A". The IP is always loopback, and online defaults to true, which the away case
        /// overrides.
        /// </summary>
        private static SmartAppDeviceDataContract Device(string address, bool online = true)
        {
            return new SmartAppDeviceDataContract(new DiscoveredDevice
            {
                Uuid = "uuid:" + address,
                DisplayName = "Printer " + address,
                Network = new DiscoveredNetwork { Address = address, IpAddress = "127.0.0.1", IsOnline = online },
            });
        }

        [Fact]
        public async Task DeviceVm_ReadsStatusAndSupplies_AndShowsTheKeptSuppliesWhileThePrinterIsAway()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var device = Device(printer.Address);
                var vm = new DeviceVm(device, Manager());

                await vm.UpdateDeviceStatus(false);

                Assert.Equal(StatusType.Ready, vm.CompositeStatusVm.PrinterStatus);
                Assert.Equal(DeviceStatusIconEnum.Ready, vm.DeviceStatusIconState);
                // Supplies come back in the order K, C, M, Y, and the first, K, reads level 80
                // from the printer's consumables.
                Assert.Equal(new[] { "K", "C", "M", "Y" }, vm.SuppliesData.Select(s => s.SupplyLabelCode));
                Assert.Equal(80, vm.SuppliesData[0].SupplyLevel);
                Assert.False(vm.DeviceUpdateInProgress);
                // The read also keeps the four supplies on the device record itself, and the away
                // view model below relies on that.
                Assert.Equal(4, device.Supplies.Count);

                // Away from the printer: the kept supplies are shown, and the state is not ready.
                device.Discovery.Network.IsOnline = false;
                // A fresh view model on the same record, so its supplies can come only from what
                // the record kept.
                var away = new DeviceVm(device, Manager());
                // True because the record still holds the four supplies read above.
                Assert.True(away.UpdateFromSavedSupplies());
                await away.UpdateDeviceStatus(false);
                Assert.Equal(4, away.SuppliesData.Count);
                Assert.Equal(StatusType.PrinterOffline, away.CompositeStatusVm.PrinterStatus);
                Assert.Equal(DeviceStatusIconEnum.NotReady, away.DeviceStatusIconState);
                // With the printer offline, a new supplies read reports false and leaves the kept
                // list shown.
                Assert.False(await away.UpdateDeviceSupplies());
            }
        }

        [Fact]
        public async Task DeviceVm_LowSupply_WarnsAndOffersToOrder_ExceptForASubscriptionSupply()
        {
            using (var printer = PrinterStandIn.Start())
            {
                var path = "/DevMgmt/ConsumableConfigDyn.xml";
                // The resource is edited before any read. Replace changes every occurrence, so
                // every consumable turns low, which is why all supplies end with the Reorder
                // outline.
                printer.Resources[path] = printer.Resources[path].Replace("<dd:ConsumableState>ok</dd:ConsumableState>", "<dd:ConsumableState>low</dd:ConsumableState>");
                var vm = new DeviceVm(Device(printer.Address), Manager());

                Assert.True(await vm.UpdateDeviceSupplies());

                Assert.True(vm.SuppliesLowOrMissing);
                Assert.All(vm.SuppliesData, s => Assert.Equal(SupplyStatusOutlineEnum.Reorder, s.SupplyOutline));
                Assert.Equal(DeviceStatusIconEnum.Warning, vm.DeviceStatusIconState);
                Assert.True(vm.ShowOrderSuppliesButton);
                // Setting the flag after the read is enough to hide the button; no new read is
                // needed.
                vm.HasSubscriptionSupply = true;
                Assert.False(vm.ShowOrderSuppliesButton);
            }
        }

        [Fact]
        public async Task DeviceRecord_ProductCharacteristics_AreReadIntoACopy()
        {
            using (var printer = PrinterStandIn.Start())
            {
                // Registered before the read, because the record itself is given no manager.
                DeviceManagerActive.Register(Manager());
                var device = Device(printer.Address);

                // The result is a separate record: the serial number lands on the copy and stays
                // null on the original.
                var info = await device.GetProductCharacteristics(null, false, false, true);

                Assert.Equal(PrinterStandIn.SerialNumber, info.SerialNumber);
                Assert.NotSame(device, info);
                Assert.Null(device.SerialNumber);
            }
        }

        [Fact]
        public async Task Entitlements_FromTheFeatureService_GiveThePlanRules()
        {
            using (var cloud = new CloudResponder())
            {
                var settings = new DeveloperSettings();
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                // Same order as CloudAt, but without SetHttpProvider; EntitlementsVm is given its
                // own provider.
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                // Grants smartsecurity at the Connected program level, which the checks below
                // count as a plus user, not a base user.
                cloud.Answer("/mosaic/v1/entitlements", _ => (200, "{\"entitlements\":[\"smartsecurity\"],\"planInfo\":{\"programLevel\":\"Connected\"}}"));
                var entitlements = new EntitlementsVm(new HPHttpProvider(), null);

                // The user id is URL-escaped into the query, so its space becomes %20.
                var services = await entitlements.GetEntitlements("user 1");

                Assert.Equal("GET /mosaic/v1/entitlements?userId=user%201", cloud.Requests.Single().Request);
                Assert.True(EntitlementsVm.IsCurrentUserHpPlus(services));
                Assert.False(EntitlementsVm.IsCurrentUserBase(services));
                Assert.True(EntitlementsVm.IsSmartSecurityAvailable(services));
                // A plain account, and one without a plan, are base users without Smart Security.
                var plain = new Services { PlanInfo = new PlanInfo { ProgramLevel = Program_level.ICDE }, Entitlements = new List<string>() };
                Assert.True(EntitlementsVm.IsCurrentUserBase(plain) && EntitlementsVm.IsCurrentUserBase(new Services()));
                Assert.False(EntitlementsVm.IsSmartSecurityAvailable(plain) || EntitlementsVm.IsCurrentUserHpPlus(plain));

                // Replacing the answer with a 500 makes GetEntitlements return null instead of a
                // result.
                cloud.Answer("/mosaic/v1/entitlements", _ => (500, ""));
                Assert.Null(await entitlements.GetEntitlements());
            }
        }

        /// <summary>
        /// Overrides the two loaders of ApplicationCapabilitiesBase: the items come from the given
        /// XML text, and the sorted-tiles loader returns the file name the tiles are saved under,
        /// which the test deletes from local storage afterwards.
        /// </summary>
        private class Capabilities : ApplicationCapabilitiesBase
        {
            public Capabilities(string itemsXml, string tilesFile) : base(null, new HPFileSystem(new DeveloperSettings(), null))
            {
                AppItemsXmlLoader = () => Task.FromResult(itemsXml);
                SortedAppItemsXml = () => Task.FromResult(tilesFile);
            }
        }

        [Fact]
        public async Task AppCapabilities_ItemsFromXml_TilesSavedWithTheHiddenOnesInPlace()
        {
            // Two plain items with SortIds and a grouped Help item without one; all three are
            // listed, in document order.
            var items = "<Root><Groups><Group><GroupItems><Item><Command>Scan</Command><SortId>Scan</SortId></Item>"
                        + "<Item><Command>Print</Command><SortId>Print</SortId></Item></GroupItems></Group>"
                        + "<Group><Grouped>true</Grouped><GroupItems><Item><Command>Help</Command></Item></GroupItems></Group></Groups></Root>";
            // A unique name per run keeps this tiles file apart from any other.
            var tilesFile = "vmcore-tiles-" + Guid.NewGuid() + ".xml";
            var caps = new Capabilities(items, tilesFile);
            try
            {
                await caps.InitializeAsync(null, null, null, null);
                Assert.Equal(new[] { "Scan", "Print", "Help" }, caps.AppItemsList.Select(i => i.Command));
                // No tiles file has been written yet, so there are no sorted tiles.
                Assert.Null(await caps.GetSortedTiles());

                var tile = new Func<string, FunctionTile>(id => new FunctionTile { SortId = id });
                var old = new SortedTiles { Version = "1.0", Tiles = new List<FunctionTile> { tile("Scan"), tile("Fax"), tile("Print") } };
                // The page showed Scan and Print, in the other order; Fax was hidden at place 1.
                var shown = new SortedTiles { Version = "1.0", Tiles = new List<FunctionTile> { tile("Print"), tile("Scan") } };
                // The hidden map is keyed by place: Fax goes back in at index 1 of the shown
                // order, so Print, Scan becomes Print, Fax, Scan. True means the tiles changed and
                // were saved.
                Assert.True(await caps.UpdateTiles(old, shown, new Dictionary<int, FunctionTile> { { 1, tile("Fax") } }));

                var saved = await caps.GetSortedTiles();
                Assert.Equal(new[] { "Print", "Fax", "Scan" }, saved.Tiles.Select(t => t.SortId));
                // Unchanged tiles are not written again.
                Assert.False(await caps.UpdateTiles(saved, new SortedTiles(saved) { Tiles = saved.Tiles.ToList() }, null));
            }
            finally
            {
                // Runs even when an assertion fails, so the tiles file does not stay in local
                // storage.
                File.Delete(Path.Combine(new HPFileSystem(new DeveloperSettings(), null).GetLocalStorageFolderPath(), tilesFile));
            }
        }

        /// <summary>
        /// A user signed in to a personal and an office org, whose tenancy list can fail to be read.
        /// </summary>
        public class TwoOrgsLogon : DispatchProxy
        {
            /// <summary>
            /// Two orgs. CurrentTenancy is always the first one, and the test sets the list to null
            /// to drop it.
            /// </summary>
            public List<TenancyInfo> Tenancies = new List<TenancyInfo>
            {
                new TenancyInfo { OrgId = "org-1", OrgName = "Home", OrgType = "personal" },
                new TenancyInfo { OrgId = "org-2", OrgName = "Office", OrgType = "smb" },
            };
            /// <summary>
            /// When set, UpdateTenancy returns a faulted task holding an HttpRequestException
            /// instead of throwing while it is called.
            /// </summary>
            public bool ReadFails;
            /// <summary>
            /// Set only by Logout, so the test can check that switching never signs the user out.
            /// </summary>
            public bool LoggedOut;

            /// <summary>
            /// Dispatches on the reflected member name; property getters arrive as get_ names.
            /// FetchToken reports status 200 through its fourth argument, an Action&lt;int&gt;,
            /// then completes true.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "get_Tenancies": return Tenancies;
                    case "get_CurrentTenancy": return Tenancies?[0];
                    case nameof(ILogonService.UpdateTenancy): return ReadFails ? Task.FromException<bool>(new HttpRequestException("service unavailable")) : Task.FromResult(true);
                    case nameof(ILogonService.FetchToken): (args[3] as Action<int>)?.Invoke(200); return Task.FromResult(true);
                    case nameof(ILogonService.Logout): LoggedOut = true; return Task.CompletedTask;
                }
                // Any other member returns the default of its return type: a new instance for
                // value types, and null for reference types and void.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public async Task SwitchOrgs_WhileTheOrgListCannotBeRead_SwitchesWithTheListLastRead()
        {
            var logon = DispatchProxy.Create<ILogonService, TwoOrgsLogon>();
            // DispatchProxy.Create returns the proxy typed as the interface; the cast through
            // object reaches the TwoOrgsLogon fields so the test can change its behavior partway
            // through.
            var fake = (TwoOrgsLogon)(object)logon;
            // UserOrgs.Instance is process-wide and Initialize replaces it, so the previous one is
            // kept and put back by reflection in finally.
            var previous = UserOrgs.Instance;
            UserOrgs.Initialize(logon, null, null);
            LogonServiceActive.Register(logon);
            try
            {
                // With both tenancies readable, GetOrgsForUser reports 2.
                Assert.Equal(2, await UserOrgs.Instance.GetOrgsForUser("Personal", _ => { }));
                // The tenancies are dropped and reading them again fails for a while.
                fake.Tenancies = null;
                fake.ReadFails = true;
                int statusCode = 0;
                bool? removed = null;

                // The switch succeeds although the list is null and UpdateTenancy fails: it uses
                // the orgs read earlier, gets 200 from FetchToken, reports removed as false and
                // never calls Logout.
                Assert.True(await UserOrgs.Instance.SwitchOrgs(new UserOrg(new TenancyInfo { OrgId = "org-2", OrgType = "smb" }), sc => statusCode = sc, r => removed = r));
                Assert.Equal(200, statusCode);
                Assert.False(removed);
                Assert.False(fake.LoggedOut);
            }
            finally
            {
                typeof(UserOrgs).GetProperty(nameof(UserOrgs.Instance)).SetValue(null, previous);
                // Clears the active logon service so that later tests do not reach this proxy.
                LogonServiceActive.Register(null);
            }
        }

        [Fact]
        public async Task LedmUtils_SavedStatusJson_GivesTheAlertTable()
        {
            var fileSystem = new HPFileSystem(new DeveloperSettings(), null);
            var manager = Manager();
            // The data file is looked up under local storage, then the selected device's model
            // name, then its serial number; a unique model name keeps this folder apart from
            // others.
            var model = "vmcore-" + Guid.NewGuid();
            manager.SelectedItem = new SmartAppDeviceDataContract { ModelName = model, SerialNumber = "SN1" };
            var status = "<ProductStatusDyn><Status><StatusCategory>ready</StatusCategory></Status><AlertTable><Alert>"
                         + "<ProductStatusAlertID>cartridgeMissing</ProductStatusAlertID><Severity>Error</Severity></Alert></AlertTable></ProductStatusDyn>";
            var folder = Path.Combine(fileSystem.GetLocalStorageFolderPath(), model, "SN1");
            Directory.CreateDirectory(folder);
            try
            {
                // The status XML is saved as JSON through JsonConvert.SerializeXNode, the form
                // CreateLEDMDataFromFile reads back into the alert table.
                File.WriteAllText(Path.Combine(folder, "status.json"), JsonConvert.SerializeXNode(System.Xml.Linq.XDocument.Parse(status)));

                var table = await LEDMUtils.CreateLEDMDataFromFile(manager, fileSystem, "status.json");

                Assert.Equal(AlertSeverity.Error, table.ProductAlertsList.Single().Severity);
                // A file that does not exist in the device's folder gives null.
                Assert.Null(await LEDMUtils.CreateLEDMDataFromFile(manager, fileSystem, "none.json"));
            }
            finally
            {
                // Deletes the whole model folder, serial subfolder included.
                Directory.Delete(Path.Combine(fileSystem.GetLocalStorageFolderPath(), model), true);
            }
        }
    }
}
