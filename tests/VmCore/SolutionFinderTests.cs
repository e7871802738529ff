/*
 * Gives a SolutionFinder an IHttpProvider built with DispatchProxy, whose GetAsync returns a fixed
 * JSON list and records each address asked for. The list holds a found solution, a no-solution
 * product page, a no-solution document and a bare number, and only the first two come back, in
 * order. The single recorded address carries the printer's product, serial, connection and
 * firmware, the language and country, and the issue and sub-issue for its status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SolutionFinderService;
using IXVEVO.SolutionFinderService.Abstractions;
using Xunit;

namespace Tests.VmCore
{
    public class SolutionFinderTests
    {
        /// <summary>
        /// The solution service, answering every GET with the same list and keeping the addresses
        /// asked for (the service address is fixed in the code, so nothing is sent).
        /// </summary>
        public class SolutionService : DispatchProxy
        {
            /// <summary>
            /// Body returned for every GetAsync call; it is set after the proxy is created and
            /// before the finder runs.
            /// </summary>
            public string Answer;
            /// <summary>
            /// One entry per GetAsync call, holding the ToString of its first argument.
            /// </summary>
            public readonly List<string> Asked = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only GetAsync is answered; any other interface call falls through to a default
                // result.
                if (method.Name == nameof(IHttpProvider.GetAsync))
                {
                    Asked.Add(args[0].ToString());
                    return Task.FromResult<IHttpResponseMessage>(new Response(Answer));
                }
                // Value-type results get their default instance (for example false or 0);
                // reference types and void get null.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private class Response : IHttpResponseMessage
        {
            /// <summary>
            /// StringContent lets the finder read the body as text.
            /// </summary>
            public Response(string body) { Content = new StringContent(body); }
            public int StatusCode => 200;
            public bool IsSuccessStatusCode => true;
            public string ReasonPhrase => "OK";
            public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
            public Uri LocationHeader => null;
            public string ContentTypeHeader => "application/json";
            public HttpContent Content { get; }
            public void EnsureSuccessStatusCode() { }
            public void Dispose() { }
        }

        private class Printer : IDeviceStatusInfo
        {
            public string DisplayName { get; set; }
            public string ModelName { get; set; }
            public string SerialNumber { get; set; }
            public string ServiceId { get; set; }
            public string ProductNumber { get; set; }
            public StatusType Status { get; set; }
            public string FirmwareVersion { get; set; }
            public bool IsNetworkConnected { get; set; }
        }

        [Fact]
        public async Task SolutionsForTheStatus_KeepFoundSolutionsAndProductPages()
        {
            // DispatchProxy.Create returns an object derived from SolutionService that implements
            // the interface, so the cast through object reaches Answer and Asked.
            var provider = DispatchProxy.Create<IHttpProvider, SolutionService>();
            var service = (SolutionService)(object)provider;
            service.Answer = "[{\"SolutionType\":\"SolutionFound\",\"Uri\":\"https://s/1\",\"UriType\":\"Doc\",\"lc\":\"en\",\"Title\":\"Load paper\"}," +
                "{\"SolutionType\":\"NoSolution\",\"Uri\":\"https://s/product\",\"UriType\":\"ProductPage\",\"lc\":\"en\"}," +
                "{\"SolutionType\":\"NoSolution\",\"Uri\":\"https://s/other\",\"UriType\":\"Doc\",\"lc\":\"en\"}, 7]";
            // LangCode and CountryCode appear in the query as lc=en and cc=us.
            var finder = new SolutionFinder(provider, new SystemInfo(), new HPLauncher()) { LangCode = "en", CountryCode = "us" };
            // IsNetworkConnected true shows up as PrtrConn=NW in the query.
            var printer = new Printer { DisplayName = "P", ProductNumber = "5SE16A", SerialNumber = "CN1", FirmwareVersion = "FW1", IsNetworkConnected = true, Status = StatusType.PumpStall2 };

            var solutions = await finder.GetSolutions(printer, true, false, false);

            Assert.Equal(new[] { "https://s/1", "https://s/product" }, solutions.ConvertAll(s => s.Uri));
            Assert.Equal("Load paper", solutions[0].Title);
            // The value after PrtrOS comes from SystemInfo and varies by machine, so only the
            // prefix is compared.
            Assert.StartsWith("/embed/sfs/docl?client=PrtCtrl-01&ProductNumber=5SE16A&serialNumber=CN1&PrtrConn=NW&trgt=ts&PrtrFW=FW1&lc=en&cc=us&PrtrOS=", Assert.Single(service.Asked));
            // Statuses that share a sub-issue are asked for under that one name.
            Assert.EndsWith("&PrtrIssue=DeviceStatus&PrtrSubIssue=PumpStall", service.Asked[0]);
        }
    }
}
