using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using Xunit;

namespace Tests.Jarvis.Devices
{
    public class DeviceManagerTests
    {
        public class Printer : DeviceDataContract
        {
            public string SupplyType { get; set; }
        }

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
            var first = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            var a = Device("uuid:a", "10.0.0.1");
            var b = Device("uuid:b", "10.0.0.2");
            first.AppUserDevices.Add(a);
            first.AppUserDevices.Add(b);
            first.SelectedItem = b;
            Assert.True(await first.SaveApplicationDevicesAsync());

            var second = new DeviceManager<Printer>(null, storage, null, null, null, null, null);
            Assert.True(await second.LoadApplicationDevicesAsync());

            Assert.Equal(new[] { "uuid:a", "uuid:b" }, second.AppUserDevices.Select(d => d.Uuid));
            var selected = Assert.IsType<Printer>(second.SelectedItem);
            Assert.Equal("ink", selected.SupplyType);
            Assert.Same(second.AppUserDevices[1], selected);
            Assert.Equal("10.0.0.2", selected.IpAddress);
            Assert.True(await second.IsRecentDevice(Device("UUID:B", "10.0.0.9")));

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
            manager.AllUserDevices.Add(recent);

            Assert.NotNull(manager.AddDdcToDeviceManager(Device("uuid:a", "10.0.0.7")));
            Assert.Null(manager.AddDdcToDeviceManager(Device("uuid:a", "10.0.0.8")));

            Assert.Single(manager.DiscoveredOrBeaconingDevices);
            Assert.Equal("10.0.0.8", recent.IpAddress);
        }

        /// <summary>
        /// Test helper: keeps lists as XML files in a folder of its own, the derived types that
        /// AdditionalTypesMap names included.
        /// </summary>
        private class FileStorage : IAppStorage
        {
            private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

            public FileStorage()
            {
                AdditionalTypesMap.Add(typeof(DeviceDataContract), new[] { typeof(Printer) });
            }

            public Dictionary<Type, Type[]> AdditionalTypesMap { get; } = new Dictionary<Type, Type[]>();

            private XmlSerializer Serializer<T>()
            {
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
