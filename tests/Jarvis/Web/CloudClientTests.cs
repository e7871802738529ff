/*
 * Tests that the cloud client maps a JSON answer from a loopback HTTP responder into typed
 * features and builds the request query. It also tests that a 503 answer becomes an ApiException
 * that keeps the status and the body.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using IXVEVO.MosaicService;
using Xunit;

namespace Tests.Jarvis.Web
{
    public class CloudClientTests
    {
        [Fact]
        public async Task ClientCallIsMappedFromTheServiceJson_AFailureBecomesTheServiceApiException()
        {
            using (var cloud = new CloudResponder())
            {
                cloud.Answer("/mosaic/v1/printers/features", body => (200,
                    "[{\"modelName\":\"Model 1\",\"features\":[{\"featureName\":\"SmartTasks\"},{\"featureName\":\"OCR\"}]}]"));
                cloud.Answer("/mosaic/v1/services/SmartTasks/features", body => (503, "{\"error\":\"down\"}"));
                // BaseUrl ends in /mosaic/, so the client's v1 paths land on the /mosaic/v1 paths
                // answered above.
                var client = new MosaicSwaggerClient(new HPHttpProvider()) { BaseUrl = cloud.BaseUrl + "/mosaic/" };

                var features = await client.PrinterFeaturesAsync(new[] { "Model 1", "Model 2" }, "en_US", "client-1");
                // A non-success status makes the call throw rather than return a result.
                var failure = await Assert.ThrowsAsync<IXVEVO.MosaicService.ApiException>(() => client.ServiceFeaturesAsync(ServiceName.SmartTasks, "en-US", "client-1"));

                Assert.Equal(200, features.StatusCode);
                Assert.Equal(new[] { PrinterFeatureItemFeatureName.SmartTasks, PrinterFeatureItemFeatureName.Ocr }, features.Result.Single().Features.Select(f => f.FeatureName));
                // The model list is joined with a comma and URL-encoded, so Model 1 and Model 2
                // become Model%201%2CModel%202.
                Assert.Contains("GET /mosaic/v1/printers/features?models=Model%201%2CModel%202&locale=en_US&clientId=client-1", cloud.Requests.Select(r => r.Request));
                Assert.Equal(503, failure.StatusCode);
                Assert.Contains("down", failure.Response);
            }
        }
    }
}
