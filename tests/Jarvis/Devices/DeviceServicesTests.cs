using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using Xunit;

namespace Tests.Jarvis.Devices
{
    public class DeviceServicesTests
    {
        private const string ProductConfigDyn =
            "<?xml version=\"1.0\"?><prdcfgdyn2:ProductConfigDyn xmlns:prdcfgdyn2=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16\" " +
            "xmlns:prdcfgdyn=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">" +
            "<prdcfgdyn:ProductInformation><dd:MakeAndModel>Envy 6000 series</dd:MakeAndModel><dd:MakeAndModelFamily>Envy 6000</dd:MakeAndModelFamily>" +
            "<dd:SerialNumber>CN12345678</dd:SerialNumber><dd:ProductNumber>5SE16A</dd:ProductNumber><dd:UUID>1c852a4d-b800-1f08-abcd-0123456789ab</dd:UUID>" +
            "<dd:Version><dd:Revision>TJP1FN2207AR</dd:Revision><dd:Date>2022-02-17</dd:Date></dd:Version></prdcfgdyn:ProductInformation>" +
            "<prdcfgdyn2:ProductSettings><dd:DeviceLanguage>de</dd:DeviceLanguage><dd:CountryAndRegionName>DE</dd:CountryAndRegionName></prdcfgdyn2:ProductSettings></prdcfgdyn2:ProductConfigDyn>";

        private static DeviceOperation Operation()
        {
            var protocol = new BaseProtocolProvider(null, () => new IXVEVO.Jarvis.Http.HPHttpProvider());
            return new DeviceOperation(new DeviceServiceProvider(protocol, new HPLedmHandler(protocol, null), new CdmHandler(protocol, null), new IppProtocol(protocol, null)), null);
        }

        [Fact]
        public async Task ProductInfo_IsReadOverLedm_AndFillsTheDevice()
        {
            using (var printer = new DeviceResponder())
            {
                printer.Answer("GET", DeviceResourcePaths.LedmProductConfigDyn, "text/xml", ProductConfigDyn);
                var device = printer.Device();
                ProductInfoContainer info = null;

                Assert.True(await Operation().GetProductInfo(device, value => info = value));

                Assert.Equal("Envy 6000 series", info.ModelName);
                Assert.Equal("Envy 6000", device.ModelSeriesName);
                Assert.Equal("CN12345678", device.SerialNumber);
                Assert.Equal("1c852a4d-b800-1f08-abcd-0123456789ab", device.Uuid);
                Assert.Equal("TJP1FN2207AR", device.FirmwareVersion);
                Assert.Equal(new DateTime(2022, 2, 17), device.FirmwareDate.Date);
                Assert.Equal("DE", device.CountryAndRegionName);
            }
        }

        [Fact]
        public async Task DeviceStatus_IsReadOverLedm_WithTheErrorOfHighestPriority()
        {
            using (var printer = new DeviceResponder())
            {
                printer.Answer("GET", DeviceResourcePaths.LedmProductStatusDyn, "text/xml",
                    "<psdyn:ProductStatusDyn xmlns:psdyn=\"urn:psdyn\" xmlns:pscat=\"urn:pscat\" xmlns:ad=\"urn:ad\"><psdyn:Status><pscat:StatusCategory>ready</pscat:StatusCategory></psdyn:Status>" +
                    "<psdyn:AlertTable><ad:ModificationNumber>7</ad:ModificationNumber>" +
                    "<psdyn:Alert><ad:ProductStatusAlertID>warningPaperOut</ad:ProductStatusAlertID><ad:Severity>Warning</ad:Severity><ad:AlertPriority>1</ad:AlertPriority></psdyn:Alert>" +
                    "<psdyn:Alert><ad:ProductStatusAlertID>printing</ad:ProductStatusAlertID><ad:Severity>Error</ad:Severity><ad:AlertPriority>30</ad:AlertPriority></psdyn:Alert>" +
                    "<psdyn:Alert><ad:ProductStatusAlertID>cartridgeMissing</ad:ProductStatusAlertID><ad:StringId>65537</ad:StringId><ad:Severity>Error</ad:Severity><ad:AlertPriority>10</ad:AlertPriority>" +
                    "<ad:AlertDetails><ad:AlertDetailsMarkerColor>Cyan</ad:AlertDetailsMarkerColor></ad:AlertDetails></psdyn:Alert></psdyn:AlertTable></psdyn:ProductStatusDyn>");
                var status = new DeviceStatus(Operation());

                Assert.True(await status.GetDeviceStatus(printer.Device(), ProtocolType.Ledm));

                Assert.Equal("ready", Assert.Single(status.ProductStatusList).StatusCategory);
                Assert.Equal(StatusType.Ready, status.CurrentStatus);
                Assert.Equal(3, status.AlertTable.ProductAlertsList.Count);
                Assert.True(status.IsError);
                Assert.Equal(StatusType.CartridgeMissing, status.CurrentError);
                Assert.Equal("Cyan", status.AlertDetails.Values["AlertDetailsMarkerColor"]);
            }
        }

        [Fact]
        public async Task PrintJob_IsValidatedCreatedSentAndClosedOverIpp()
        {
            using (var printer = new DeviceResponder())
            {
                var operations = new List<int>();
                printer.Answer("POST", DeviceResourcePaths.IppPrinter, request =>
                {
                    int operation = (request[2] << 8) | request[3];
                    operations.Add(operation);
                    var job = operation == 0x0005
                        ? Attr(0x02, 0x21, "job-id", Int(42)).Concat(Attr(0, 0x45, "job-uri", Encoding.UTF8.GetBytes("ipp://127.0.0.1/jobs/42"))).Concat(Attr(0, 0x23, "job-state", Int(3))).ToArray()
                        : new byte[0];
                    return ("application/ipp", IppResponse(request, 0x0000, job));
                });
                var document = Path.GetTempFileName();
                File.WriteAllBytes(document, Encoding.ASCII.GetBytes("%PDF-1.4 test page"));
                var device = printer.Device();
                var operation = Operation();

                Assert.True(await operation.GetIppStatus(device, false));
                var jobInfo = await operation.CreateJobInfo(device, false);
                jobInfo.DocumentUri = document;
                jobInfo.DocFormat = "application/pdf";
                jobInfo.DocumentName = "page.pdf";
                Assert.True(await operation.ValidateJob(device, jobInfo, false));
                jobInfo = await operation.CreateJob(device, jobInfo, false);
                Assert.Equal(42, jobInfo.jobID);
                Assert.Equal("ipp://127.0.0.1/jobs/42", jobInfo.jobUri);
                Assert.True(await operation.SendJob(device, jobInfo, false));
                Assert.True(await operation.CloseJob(device, jobInfo, false));

                Assert.Equal(new[] { 0x000B, 0x0004, 0x0005, 0x0006, 0x003B }, operations);
                var sent = printer.Received[3];
                Assert.EndsWith("%PDF-1.4 test page", Encoding.ASCII.GetString(sent));
                File.Delete(document);
            }
        }

        [Fact]
        public async Task PrintJob_RefusedByThePrinter_KeepsNoJobAndSendsNothing()
        {
            using (var printer = new DeviceResponder())
            {
                printer.Answer("POST", DeviceResourcePaths.IppPrinter, request => ("application/ipp", IppResponse(request, 0x0400, new byte[0])));
                var device = printer.Device();
                var operation = Operation();
                var jobInfo = await operation.CreateJobInfo(device, false);
                jobInfo.DocumentUri = "http://127.0.0.1/doc.pdf";

                jobInfo = await operation.CreateJob(device, jobInfo, false);

                Assert.Equal(-1, jobInfo.jobID);
                Assert.Equal(0x0400, jobInfo.StatusCode);
                Assert.False(await operation.SendJob(device, jobInfo, false));
                Assert.Single(printer.Received);
            }
        }

        [Fact]
        public async Task ReadyMedia_AreReadFromTheMediaColCollection()
        {
            using (var printer = new DeviceResponder())
            {
                var collection = new List<byte>();
                collection.AddRange(Attr(0x04, 0x34, "media-col-ready", new byte[0]));
                collection.AddRange(Attr(0, 0x4A, "", Encoding.UTF8.GetBytes("media-source")));
                collection.AddRange(Attr(0, 0x44, "", Encoding.UTF8.GetBytes("main")));
                collection.AddRange(Attr(0, 0x4A, "", Encoding.UTF8.GetBytes("media-top-margin")));
                collection.AddRange(Attr(0, 0x21, "", Int(300)));
                collection.AddRange(Attr(0, 0x37, "", new byte[0]));
                collection.AddRange(Attr(0, 0x44, "printer-state-reasons", Encoding.UTF8.GetBytes("none")));
                printer.Answer("POST", DeviceResourcePaths.IppPrinter, request => ("application/ipp", IppResponse(request, 0, collection.ToArray())));
                List<IMediaCollection> ready = null;

                Assert.True(await Operation().GetPrinterReadyCapabilities(printer.Device(), m => ready = m, false));

                var media = Assert.Single(ready);
                Assert.Equal("main", media.MediaSource);
                Assert.Equal(300, media.MediaTopMargin);
            }
        }

        [Fact]
        public async Task UnreachablePrinter_FailsTheOperationsWithoutThrowing()
        {
            DeviceDataContract device;
            using (var printer = new DeviceResponder())
            {
                device = printer.Device();
            }
            var operation = Operation();

            Assert.False(await operation.GetProductInfo(device, _ => { }));
            Assert.False(await operation.GetIppStatus(device, false));
            Assert.False(await operation.GetSupplyLevelAndCartridgeInfo(device, _ => { }));
        }

        private static byte[] IppResponse(byte[] request, int status, byte[] groups)
        {
            var bytes = new List<byte> { 0x02, 0x00, (byte)(status >> 8), (byte)status, request[4], request[5], request[6], request[7] };
            bytes.AddRange(Attr(0x01, 0x47, "attributes-charset", Encoding.UTF8.GetBytes("utf-8")));
            bytes.AddRange(groups);
            bytes.Add(0x03);
            return bytes.ToArray();
        }

        /// <summary>
        /// One attribute value as RFC 8010 encodes it, preceded by a group tag unless group is 0.
        /// </summary>
        private static IEnumerable<byte> Attr(byte group, byte tag, string name, byte[] value)
        {
            var bytes = new List<byte>();
            if (group != 0)
            {
                bytes.Add(group);
            }
            var nameBytes = Encoding.UTF8.GetBytes(name);
            bytes.Add(tag);
            bytes.Add((byte)(nameBytes.Length >> 8));
            bytes.Add((byte)nameBytes.Length);
            bytes.AddRange(nameBytes);
            bytes.Add((byte)(value.Length >> 8));
            bytes.Add((byte)value.Length);
            bytes.AddRange(value);
            return bytes;
        }

        private static byte[] Int(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
