/*
 * Tests HPHttpProvider against an in-process HttpListener on a free loopback port. Serve answers
 * each request with an XML body carrying a running hit number, so a changed body proves the server
 * was reached and an equal body proves a cached reply. The path /moved answers 302 to /status. The
 * Authorization header of each request is recorded for the redirect test, and Dispose closes the
 * listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class HttpProviderTests : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<string> _authorizations = new List<string>();
        /// <summary>
        /// Numbers the responses from 1 up, so each body is different.
        /// </summary>
        int _hits;

        public HttpProviderTests()
        {
            // Binds port 0 to learn a free port, then releases it so the HttpListener can claim
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // Runs the accept loop in the background for the life of the test instance.
            Task.Run(Serve);
        }

        int Port { get; }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose closes the listener, and returning ends
                    // the loop.
                    return;
                }
                var hit = Interlocked.Increment(ref _hits);
                lock (_authorizations)
                {
                    // A request without the header records null.
                    _authorizations.Add(context.Request.Headers["Authorization"]);
                }
                if (context.Request.Url.AbsolutePath == "/moved")
                {
                    context.Response.StatusCode = 302;
                    // A relative location; the test expects the provider to report it as an
                    // absolute URL on the same host.
                    context.Response.RedirectLocation = "/status";
                    context.Response.Close();
                    continue;
                }
                var body = Encoding.UTF8.GetBytes($"<Status hit=\"{hit}\"/>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        HPHttpProvider CreateProvider()
        {
            var provider = new HPHttpProvider();
            // Sets the base host that relative paths such as /status are sent to.
            provider.InitializeProtocolCapability(new Uri($"http://127.0.0.1:{Port}/"));
            return provider;
        }

        [Fact]
        public async Task RelativeRequestGoesToTheInitializedHost()
        {
            using (var provider = CreateProvider())
            using (var response = await provider.GetAsync("/status"))
            {
                Assert.Equal(200, response.StatusCode);
                Assert.Equal("text/xml", response.ContentTypeHeader);
                Assert.Contains("<Status", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task RelativeRequestWithoutAHostThrows()
        {
            using (var provider = new HPHttpProvider())
            {
                // Without an initialized host, a relative path cannot be resolved and the call
                // throws.
                await Assert.ThrowsAsync<InvalidOperationException>(() => provider.GetAsync("/status"));
            }
        }

        [Fact]
        public async Task ResponseIsKeptForItsCachePeriodUntilTheCacheIsInvalidated()
        {
            using (var provider = CreateProvider())
            {
                var uri = HPHttpProvider.FormatUri(null, "/status");
                // Sets a 30-second cache period for /status.
                await provider.SetCachePeriodForUri(uri, 30);

                var first = await (await provider.GetAsync(uri)).Content.ReadAsStringAsync();
                // The absolute URL gets the same body as the first request, so the cache entry set
                // through FormatUri also covers it.
                var second = await (await provider.GetAsync($"http://127.0.0.1:{Port}/status")).Content.ReadAsStringAsync();
                await provider.InvalidateCache();
                var third = await (await provider.GetAsync(uri)).Content.ReadAsStringAsync();

                Assert.Equal(first, second);
                // After invalidation the server is hit again, and the hit number in the body
                // changes.
                Assert.NotEqual(first, third);
                Assert.Equal(30, await provider.GetCachePeriodForUri(uri));
                // A URI with no period set reports -1.
                Assert.Equal(-1, await provider.GetCachePeriodForUri(HPHttpProvider.FormatUri(null, "/other")));
            }
        }

        [Fact]
        public async Task RedirectIsFollowedWithTheAuthorizationOnlyWhenAsked()
        {
            using (var provider = CreateProvider())
            {
                provider.AuthorizationHeader = new KeyValuePair<string, string>("Bearer", "t1");

                // With redirect following off, the 302 comes back to the caller as is.
                var notFollowed = await provider.GetAsync("/moved");
                provider.EnableAuthHeaderRedirect = true;
                var followed = await provider.GetAsync("/moved");

                Assert.Equal(302, notFollowed.StatusCode);
                Assert.Equal($"http://127.0.0.1:{Port}/status", notFollowed.LocationHeader.AbsoluteUri);
                Assert.Equal(200, followed.StatusCode);
                lock (_authorizations)
                {
                    Assert.All(_authorizations, a => Assert.Equal("Bearer t1", a));
                    // Three requests reached the server: /moved twice and /status once, each
                    // carrying the scheme and token joined by a space.
                    Assert.Equal(3, _authorizations.Count);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
