/*
 * Drives SmartTasksMainViewModel through the calls made when a shortcut is picked on a web page,
 * then checks the job request it posts to a local CloudResponder. The conventions are pointed at
 * the responder through the developer setting for the cloud base URL. A logon service with a fixed
 * token is registered globally for the test and cleared again in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.SmartTasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json.Linq;
using Tests.Jarvis.Web;
using Xunit;

namespace Tests.ExtDev
{
    [Collection("DeveloperSettings.Default")]
    public class SmartTasksTests
    {
        [Fact]
        public async Task ShortcutFromTheWebPage_RunsAsAJobOfTheJobService_WithoutItsPrintStep()
        {
            using (var cloud = new CloudResponder())
            {
                // The responder answers 201 with job id j1 in state created, which the view model
                // should expose as CurrentJob.
                cloud.Answer("/jees/v3/smarttask", body => (201, "{\"id\":\"j1\",\"state\":{\"code\":\"created\",\"reason\":\"\"}}"));
                var settings = new DeveloperSettings();
                await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseUrl);
                // Init runs after the URL is stored, so the conventions are set up with the
                // responder's address.
                CommonConventionsPerServer.Init(settings, new SystemInfo(), false);
                LogonServiceActive.Register(new LogonServiceHpid(null, new MemoryCredentials("token-1")));
                try
                {
                    var smartTasks = new SmartTasksMainViewModel(new HPSystemUtilities(), null, null);
                    var shortcut = JObject.Parse("{\"smartTask\":{\"fileName\":\"Receipts\",\"smartTaskConfig\":{\"email\":{\"tos\":[\"a@b.c\"]},\"prints\":[{\"copies\":1}]}}}");

                    // As HpShortcutsVm runs the shortcut chosen on its web page.
                    await smartTasks.SetSelectedSmartTaskFromWebAPP(shortcut);
                    // The flag is set before SetSelectedSmartTaskProperties, which is called with
                    // the task just selected from the web page.
                    smartTasks.IsExecutedFromSmartTaskPage = true;
                    smartTasks.SetSelectedSmartTaskProperties(smartTasks.SelectedSmartTask);
                    await smartTasks.StartSmartTaskAsync();

                    Assert.Equal(("j1", "Receipts", "created"), (smartTasks.CurrentJob.Id, smartTasks.CurrentJob.Name, smartTasks.CurrentJob.State));
                    var ticket = JObject.Parse(cloud.Requests.Single().Body);
                    Assert.Equal("a@b.c", (string)ticket["smartTask"]["smartTaskConfig"]["email"]["tos"][0]);
                    // The posted ticket keeps the shortcut's email part but has no prints section.
                    Assert.Null(ticket["smartTask"]["smartTaskConfig"]["prints"]);
                    Assert.Equal("smart-app", (string)ticket["originator"]["originatorDetailType"]);
                    // Exactly one request carried authorization, and it was the MemoryCredentials
                    // token as a Bearer value.
                    Assert.Equal("Bearer token-1", cloud.Authorizations.Single());
                }
                finally
                {
                    // Clearing the registration in finally keeps the token out of later tests,
                    // even when an assertion fails.
                    LogonServiceActive.Register(null);
                }
            }
        }
    }
}
