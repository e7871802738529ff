/*
 * Runs the generated SmartTasks swagger clients over HPHttpProvider against a CloudResponder. Its
 * per-path handlers take the request body and return a status and body, while it records each
 * request's method, path, body and Authorization header. The sessions test creates a session,
 * finds it by the printer uuid, and removes it through the "removeSession" link of the found
 * session. The lookup is then expected to fail with 404. The job test posts a smart task ticket,
 * uploads a page as a multipart form file and starts the job, checking the JSON and form content
 * sent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using IXVEVO.SmartTasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class SmartTasksClientTests
    {
        [Fact]
        public async Task SessionIsCreatedFoundByThePrinterUuidAndRemovedThroughItsLink()
        {
            using (var cloud = new CloudResponder())
            {
                // State shared by the handlers: the JSON of the last created session, or null once
                // it has been removed.
                string stored = null;
                cloud.Answer("/avatar/session/v1/sessions", body =>
                {
                    var session = JObject.Parse(body);
                    // Adds a removeSession link, pointing at the s1 path handled below, to the
                    // echoed session.
                    session["links"] = new JArray(new JObject { ["rel"] = "removeSession", ["href"] = cloud.BaseUrl + "/avatar/session/v1/sessions/s1" });
                    stored = session.ToString();
                    return (200, stored);
                });
                // Lookup by printer uuid returns the stored session, or 404 once it has been
                // removed.
                cloud.Answer("/avatar/session/v1/sessions/printer-1", body => stored == null ? (404, "") : (200, stored));
                // Deleting clears the stored session, so the lookup that follows gets 404.
                cloud.Answer("/avatar/session/v1/sessions/s1", body => { stored = null; return (200, ""); });
                var provider = new HPHttpProvider();
                var client = new SessionsSwaggerClient(provider) { BaseUrl = cloud.BaseUrl + "/avatar/session/v1" };

                var created = await client.CreateSessionUsingPOSTAsync("Bearer t1",
                    new Session { Version = "1.0.0", Target = "printer-1", ClaimPostcard = "pc", Expiration = 0, State = SessionState.Active });
                var found = await client.GetSessionByUuidUsingGETAsync("printer-1", "Bearer t1");
                var removeLink = found.Result.Links.Single(l => l.Rel == "removeSession").Href;
                // The delete goes through the provider directly with no authorization, which is
                // why the third recorded Authorization is null.
                using (var removed = await provider.DeleteAsync(removeLink))
                {
                    Assert.Equal(200, removed.StatusCode);
                }
                // The generated client throws ApiException on the 404, and its StatusCode carries
                // that status.
                var gone = await Assert.ThrowsAsync<IXVEVO.SmartTasks.ApiException>(() => client.GetSessionByUuidUsingGETAsync("printer-1", "Bearer t1"));

                Assert.Equal(200, created.StatusCode);
                // SessionState.Active is expected to be serialized as the lowercase "active".
                Assert.Equal("active", (string)JObject.Parse(cloud.Requests[0].Body)["state"]);
                Assert.Equal(("printer-1", "pc", SessionState.Active), (found.Result.Target, found.Result.ClaimPostcard, found.Result.State));
                Assert.Equal(404, gone.StatusCode);
                // Order of requests: create, find, delete without a header, then the second find.
                Assert.Equal(new[] { "Bearer t1", "Bearer t1", null, "Bearer t1" }, cloud.Authorizations);
            }
        }

        [Fact]
        public async Task JobIsCreatedFromItsTicketGetsItsPagesAsFormFilesAndIsStarted()
        {
            using (var cloud = new CloudResponder())
            {
                // Creating answers 201 with id j1, so the follow-up requests use paths under j1.
                cloud.Answer("/jees/v1/smarttask", body => (201, "{\"id\":\"j1\",\"state\":{\"code\":\"created\",\"reason\":\"\"}}"));
                cloud.Answer("/jees/v1/smarttask/j1/input", body => (200, ""));
                var client = new TenzingSwaggerClient(new HPHttpProvider()) { BaseUrl = cloud.BaseUrl + "/jees/v1" };
                // The smart task is read from JSON so that its nested email and OCR config can be
                // checked in the posted body below.
                var task = JsonConvert.DeserializeObject<SmartTask>("{\"fileName\":\"Scan\",\"smartTaskConfig\":{\"email\":{\"tos\":[\"a@b.c\"]},\"ocr\":{\"language\":\"en\"}}}");
                var ticket = new SmartTaskJobTicket { Version = "1.0.0", Originator = new Originator { OriginatorDetailType = "smart-app" }, SmartTask = task };

                var job = await client.SmarttaskAsync(ticket, "Bearer t1");
                // InputAsync posts the page as a multipart form file; Input2Async then sends a PUT
                // to the same path.
                await client.InputAsync(job.Result.Id, "Bearer t1", new FileParameter(new MemoryStream(Encoding.UTF8.GetBytes("page-bytes")), "Scan.jpg", "image/jpeg"));
                await client.Input2Async(job.Result.Id, "Bearer t1");

                Assert.Equal((201, "j1", "created"), (job.StatusCode, job.Result.Id, job.Result.State.Code));
                var sent = JObject.Parse(cloud.Requests[0].Body);
                Assert.Equal("a@b.c", (string)sent["smartTask"]["smartTaskConfig"]["email"]["tos"][0]);
                Assert.Equal("en", (string)sent["smartTask"]["smartTaskConfig"]["ocr"]["language"]);
                // Each request's method and path, in the order sent.
                Assert.Equal(new[] { "POST /jees/v1/smarttask", "POST /jees/v1/smarttask/j1/input", "PUT /jees/v1/smarttask/j1/input" }, cloud.Requests.Select(r => r.Request));
                // The multipart body is expected to carry the file name, content type and bytes
                // given to FileParameter.
                Assert.Contains("filename=Scan.jpg", cloud.Requests[1].Body);
                Assert.Contains("Content-Type: image/jpeg", cloud.Requests[1].Body);
                Assert.Contains("page-bytes", cloud.Requests[1].Body);
                Assert.All(cloud.Authorizations, a => Assert.Equal("Bearer t1", a));
            }
        }
    }
}
