/*
 * Tests JWebView on a real WKWebView, along with the HTTP client builder from
 * TrustingHttpClientHandler. One test posts a script message straight to the view's user content
 * controller and watches the valve request that the DataCollection plugin makes. Another loads a
 * missing page from the local responder, checks the completion status, and checks that a link to
 * another host never starts navigating. The last test serves TLS with a self-signed certificate to
 * one trusting client and one strict client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Chimera.APIHelper;
using CoreGraphics;
using Foundation;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.WebView;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jarvis.Web
{
    /// <summary>
    /// Shares the collection with other tests that swap DeveloperSettings.Default, so they do not
    /// run in parallel.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class JWebViewTests : IDisposable
    {
        readonly CloudResponder _cloud = new CloudResponder();

        public void Dispose()
        {
            _cloud.Dispose();
        }

        [Fact]
        public async Task ScriptMessageReachesTheNativePlugin()
        {
            var settings = new DeveloperSettings();
            await settings.Initialize("JWebViewTests-" + Guid.NewGuid().ToString("N"));
            await settings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, _cloud.BaseUrl);
            var previous = DeveloperSettings.Default;
            DeveloperSettings.Default = settings;
            // Clears cached valve answers so the plugin's request reaches the responder.
            DataCollectionService.Shared.InvalidateCache();
            // Completes with the body of the first valve request.
            var asked = new TaskCompletionSource<string>();
            _cloud.Answer("/datavalve/v1/controlleddata/rules", body =>
            {
                asked.TrySetResult(body);
                // An empty rules list is enough; the test only inspects what was asked.
                return (200, "{\"rules\":[]}");
            });
            try
            {
                var view = new JWebView(new CGRect(0, 0, 800, 600));
                var message = new JObject
                {
                    ["pluginId"] = "DataCollection",
                    ["methodName"] = "isDataAllowed",
                    ["callbackId"] = "1",
                    ["options"] = new JObject { ["dataCategory"] = "fromScript", ["filterMetadata"] = new JObject { ["assetUnit"] = "desktop" } }
                };

                // Delivers the message through the same named handler that page script would use.
                view.WkWebView.Configuration.UserContentController.PostMessage(JWebView.MessageHandlerName, new NSString(message.ToString()), view.WkWebView);

                // WaitAsync throws a TimeoutException if no valve request arrives within 10
                // seconds.
                var body = JObject.Parse(await asked.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Equal("fromScript", (string)body["dataCategories"].Single());
            }
            finally
            {
                // Restored in finally so a failure does not leave the test settings as the global
                // default.
                DeveloperSettings.Default = previous;
                System.IO.Directory.Delete(settings.GetLocalStorageFolder(), true);
            }
        }

        [Fact]
        public async Task NavigationReportsThePageStatusAndStaysOnThePageHostWhileEnforced()
        {
            var view = new JWebView(new CGRect(0, 0, 800, 600)) { EnforceNavigationWhitelist = true };
            var started = new List<Uri>();
            var completed = new TaskCompletionSource<JWebViewNavigationCompletedEventArgs>();
            view.NavigationStarted += (sender, e) => started.Add(e.Uri);
            view.NavigationCompleted += (sender, e) => completed.TrySetResult(e);

            // Setting PageSource starts navigation to a path the responder does not serve.
            view.PageSource = _cloud.BaseUrl + "/missing";
            var result = await completed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // A link to another host while the whitelist is enforced.
            view.WkWebView.ActivateLink(new NSUrl("http://elsewhere.invalid/page"));
            await Task.Delay(300);

            Assert.False(result.IsSuccess);
            Assert.Equal(HttpErrorStatus.NotFound, result.ErrorStatus);
            // Only the first navigation started, so the link to the other host never began.
            Assert.Equal(new[] { new Uri(_cloud.BaseUrl + "/missing") }, started);
        }

        [Fact]
        public async Task TrustingClientReachesAServerWithASelfSignedCertificateAndTheOtherDoesNot()
        {
            // A 2048-bit RSA key for a certificate named for the loopback address, valid from a
            // day before now to a day after.
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Loaded from a PKCS#12 export together with its key, so the TLS server can use it for
            // the handshake.
            using var certificate = X509CertificateLoader.LoadPkcs12(
                request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(X509ContentType.Pfx), null);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            // Accepts one connection at a time, reads one buffer of the request and replies with a
            // fixed "ok" and Connection: close. The loop ends when Stop makes the accept throw,
            // and the task is discarded.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    using var ssl = new SslStream(client.GetStream());
                    try
                    {
                        await ssl.AuthenticateAsServerAsync(certificate);
                        var buffer = new byte[4096];
                        await ssl.ReadAsync(buffer, 0, buffer.Length);
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                        await ssl.WriteAsync(answer, 0, answer.Length);
                    }
                    catch (Exception)
                    {
                        // The client that does not trust the certificate hangs up.
                    }
                }
            });
            try
            {
                // The first argument is true only for the trusting client; both clients have a
                // 10-second timeout.
                using var trusting = TrustingHttpClientHandler.BuildHttpClient(true, false, TimeSpan.FromSeconds(10));
                using var strict = TrustingHttpClientHandler.BuildHttpClient(false, false, TimeSpan.FromSeconds(10));

                Assert.Equal("ok", await trusting.GetStringAsync(url));
                // The strict client rejects the self-signed certificate, and the request fails
                // with HttpRequestException.
                await Assert.ThrowsAsync<HttpRequestException>(() => strict.GetStringAsync(url));
            }
            finally
            {
                // Stopping the listener ends the accept loop.
                listener.Stop();
            }
        }
    }
}
