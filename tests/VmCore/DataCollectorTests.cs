/*
 * Points the developer settings' cloud base URL at a local responder that allows the simpleUi
 * category in its data-valve rules and records each ingress notification body. Two screen-shown
 * events are then added and sent, the first with the usage-data opt-in off and the second with it
 * on. The test polls for a notification and asserts that exactly one arrived, carrying the second
 * screen. Process-wide values (DeveloperSettings.Default, the opt-in flag and the shared service's
 * configuration provider) are saved or reset in the finally block, and the collection attribute
 * keeps xUnit from running this test in parallel with others that share DeveloperSettings.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json.Linq;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.VmCore
{
    /// <summary>
    /// The app's usage events go through the data valve to the data ingress; the responder on
    /// 127.0.0.1, named by the developer setting CloudServiceBaseUrl, stands in for both.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class DataCollectorTests
    {
        [Fact]
        public async Task ScreenShownWithUsageDataOptedIn_ReachesTheIngress()
        {
            // Captured so the finally block can put back the process-wide values that this test
            // overwrites.
            var previous = DeveloperSettings.Default;
            var optin = AgreementsPageViewModel.AppUsageDataOptin;
            var settings = new DeveloperSettings();
            // A GUID suffix gives each run its own settings storage folder, which is deleted
            // recursively at the end.
            await settings.Initialize("DataCollectorTests-" + Guid.NewGuid().ToString("N"));
            using (var cloud = new CloudResponder())
            {
                try
                {
                    await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                    DeveloperSettings.Default = settings;
                    CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                    // Called before any event is sent, so the rules answered below are the ones
                    // the collection works with.
                    DataCollectionService.Shared.InvalidateCache();
                    cloud.Answer("/datavalve/v1/controlleddata/rules", body => (200,
                        new JObject { ["rules"] = new JArray(new JObject { ["dataCategory"] = "simpleUi", ["allowed"] = true }) }.ToString()));
                    var ingress = new List<JObject>();
                    cloud.Answer("/ingress/v1/notifications", body =>
                    {
                        // The handler runs on the responder's side while the test polls, so
                        // additions to the list are locked.
                        lock (ingress)
                        {
                            ingress.Add(JObject.Parse(body));
                        }
                        return (200, "");
                    });

                    var collection = new DataCollection();
                    collection.Initialize("app-1", "ingress-client", "valve-client", "desktop", "app", settings);
                    // This first event goes in while the user is opted out; the
                    // single-notification assertion below shows that it never reached the ingress.
                    AgreementsPageViewModel.AppUsageDataOptin = false;
                    collection.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, "Welcome", addAndSend: true);
                    AgreementsPageViewModel.AppUsageDataOptin = true;
                    collection.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, "DevicePicker", "HardwareSetup-v01", "/", "EndLoadDevicePicker", addAndSend: true);

                    // Sending is asynchronous, so this waits in 100 ms steps for at most 50 rounds
                    // (about 5 s); if nothing arrives, Single below throws and the test fails.
                    for (int i = 0; i < 50 && ingress.Count == 0; i++)
                    {
                        await Task.Delay(100);
                    }
                    // Single on both the request list and its notifications array asserts exactly
                    // one request holding exactly one notification.
                    var sent = (JObject)ingress.Single()["notifications"].Single();
                    Assert.Equal("ingress-client", (string)ingress.Single()["clientId"]);
                    Assert.Equal("app-1", (string)sent["valveControllerMetadata"]["appInstanceId"]);
                    var shown = sent["events"].Single()["eventDetail"];
                    Assert.Equal("DevicePicker", (string)shown["screenName"]);
                    Assert.Equal("ScreenDisplayed", (string)shown["action"]);
                }
                finally
                {
                    AgreementsPageViewModel.AppUsageDataOptin = optin;
                    // Reset so later tests do not pick up the shared service's provider from this
                    // run.
                    DataCollectionService.Shared.ConfigurationProvider = null;
                    DeveloperSettings.Default = previous;
                    System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
                }
            }
        }
    }
}
