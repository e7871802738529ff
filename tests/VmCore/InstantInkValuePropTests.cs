/*
 * Points the cloud base URL at a local responder whose value-prop endpoint answers ShowModal true
 * only when the posted printCountSinceLastShown is at least 2. Two printed pages are counted, the
 * offer is asked for, the shown timestamp is saved, and the offer is asked for again. The
 * responder's recorded request bodies show the count going from 2 back to 0, and the timestamp
 * changing from "0" to a set value once the offer is shown. Settings live in a GUID-named folder
 * that is deleted at the end.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ValueProp;
using Newtonsoft.Json.Linq;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// Whether a printer is shown the ink-subscription offer is asked of the cloud with the pages
    /// printed since it was last shown; the responder on 127.0.0.1 stands in for the cloud.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class InstantInkValuePropTests
    {
        [Fact]
        public async Task OfferIsAskedWithThePagesPrintedSinceLastShown_AndShowingItStartsTheCountAgain()
        {
            using (var cloud = new CloudResponder())
            {
                var settings = new DeveloperSettings();
                await settings.Initialize("InstantInkValuePropTests-" + Guid.NewGuid().ToString("N"));
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                // With the two pages counted below, the first request gets "true"; the second,
                // sent with a count of 0, gets "false".
                cloud.Answer("/cec/api/value-prop", body => (200, "{\"ShowModal\":" + ((int)JObject.Parse(body)["printCountSinceLastShown"] >= 2 ? "true" : "false") + ",\"URL\":\"" + cloud.BaseUrl + "/offer\"}"));
                var appSettings = new AppSettings(new AppStorage(new HPFileSystem(settings, null), null));
                var valueProp = new InstantInkValueProp(appSettings, new HPSystemUtilities(), new HPHttpProvider(), null, "1.0");
                var printer = new DeviceDataContract { Uuid = "uuid-1", ProductNumber = "1KR45A" };
                // The offer is asked for the user's locale.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                // Two increments make the first request send a printCountSinceLastShown of 2.
                await valueProp.IncrementPrintedPageCount(printer);
                await valueProp.IncrementPrintedPageCount(printer);
                var offer = await valueProp.GetInstantInkValueProp(printer);
                // Saving the shown time restarts the count, so the next request sends 0 and a
                // timestamp other than "0".
                await valueProp.SaveIiVPShownTimeStamp(printer);
                var afterShown = await valueProp.GetInstantInkValueProp(printer);

                Assert.True(offer.ShowModal);
                Assert.Equal(cloud.BaseUrl + "/offer", offer.URL);
                Assert.False(afterShown.ShowModal);
                // Request bodies in the order they were sent, before and after the offer was
                // shown.
                var asked = cloud.Requests.Select(r => JObject.Parse(r.Body)).ToList();
                Assert.Equal(new[] { "2", "0" }, asked.Select(a => (string)a["printCountSinceLastShown"]));
                // "0" is sent while the offer has never been shown.
                Assert.Equal("0", (string)asked[0]["timeStampLastShown"]);
                Assert.NotEqual("0", (string)asked[1]["timeStampLastShown"]);
                Assert.All(asked, a => Assert.Equal("uuid-1", (string)a["uuid"]));
                Assert.Equal("1KR45A", (string)asked[0]["modelNumber"]);
                Assert.Equal("en-US", (string)asked[0]["locale"]);
                System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
            }
        }
    }
}
