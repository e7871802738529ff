/*
 * Runs the cloud device manager against a local responder whose answers each test sets per path,
 * with the manager's base URL pointed at it. One test asks for a business model and then swaps the
 * answer for a failure; the other reads, writes and reads again a Smart Tasks setting through a
 * device operation.
 */
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json.Linq;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.Jarvis.Devices
{
    /// <summary>
    /// The cloud device manager against cloud services that answer on this machine.
    /// </summary>
    public class CloudDeviceManagerTests
    {
        [Fact]
        public async Task BizModel_IsAskedForThePrintersPostcard_AndNoneWhenTheServiceFails()
        {
            using var cloud = new CloudResponder();
            // The provider factory makes a fresh HTTP provider; the base URL plus /v1/bizmodel is
            // the path answered below.
            var manager = new CloudDeviceManager<DeviceDataContract>(() => new HPHttpProvider(), null) { DeviceApiBaseUrl = cloud.BaseUrl + "/stratus/device" };
            cloud.Answer("/stratus/device/v1/bizmodel", body => (200, "{\"bizModel\":\"Flex\",\"offer\":1}"));
            StringResponseResult response = null;

            var model = await manager.GetBizModel("cG9zdGNhcmQ=", string.Empty, r => response = r);
            // Answer replaces the handler for the path, so the second call gets 500.
            cloud.Answer("/stratus/device/v1/bizmodel", body => (500, "{}"));
            var failed = await manager.GetBizModel("cG9zdGNhcmQ=", string.Empty, r => response = r);

            Assert.Equal(BizModelType.Flex, model.Model);
            Assert.Equal(1, model.Offer);
            // The postcard passed in is sent unchanged in the JSON request body.
            Assert.Equal("cG9zdGNhcmQ=", (string)JObject.Parse(cloud.Requests[0].Body)["postcard"]);
            // On 500 the model is null, and the callback still receives the response with its
            // status code.
            Assert.Null(failed);
            Assert.Equal(500, response.StatusCode);
        }

        [Fact]
        public async Task SmartTasksSetting_ThatDoesNotExist_IsReported_AndWritten()
        {
            using var cloud = new CloudResponder();
            var manager = new CloudDeviceManager<DeviceDataContract>(() => new HPHttpProvider(), null) { SecurityMgrApiBaseUrl = cloud.BaseUrl + "/stratus/securitymgr" };
            var operation = new DeviceOperation(null, null, manager);
            string kept = null;
            cloud.Answer("/stratus/securitymgr/v1/settings/smarttasks", body =>
            {
                // The responder keeps the last non-empty body it was sent: 404 until something is
                // written, then 200 with that body.
                kept = string.IsNullOrEmpty(body) ? kept : body;
                return kept == null ? (404, "") : (200, kept);
            });

            var before = await operation.GetSmartTasksStatus();
            var written = await operation.UpdateSmartTasksStatus(SmartTasksApiStatus.SettingEnabled);
            var after = await operation.GetSmartTasksStatus();

            // The 404 is reported as SettingNotExist rather than as a failure.
            Assert.Equal(SmartTasksApiStatus.SettingNotExist, before.Result);
            Assert.Equal(SmartTasksApiStatus.SettingEnabled, written.Result);
            Assert.Equal(SmartTasksApiStatus.SettingEnabled, after.Result);
            // Request 1, between the two reads, is the write, sent as PUT.
            Assert.StartsWith("PUT ", cloud.Requests[1].Request);
        }
    }
}
