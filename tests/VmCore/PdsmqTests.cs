/*
 * Starts and shuts down two Pdsmq instances in turn, then reads AppDeployedUuid from the local
 * settings XML. The test asserts that the first start wrote a GUID and that the second start kept
 * it.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Tests.VmCore
{
    public class PdsmqTests
    {
        private static string DeployedId()
        {
            // Throws if the root has no AppDeployedUuid element, since Element then returns null.
            return XDocument.Load(Pdsmq.Api.LocalSettingsPath).Root.Element("AppDeployedUuid").Value;
        }

        [Fact]
        public async Task Startup_GivesTheInstallationAnId_ThatLaterStartsKeep()
        {
            var first = Pdsmq.Factory.CreateUniqueInstance();
            await first.StartupAsync("tests", Pdsmq.Api.WhyType.MISC, Pdsmq.Api.HowType.SOFTWARE);
            await first.ShutdownAsync(100);
            var id = DeployedId();

            var second = Pdsmq.Factory.CreateUniqueInstance();
            // A different WhyType on the second start still keeps the stored id.
            await second.StartupAsync("tests", Pdsmq.Api.WhyType.Reconfiguration, Pdsmq.Api.HowType.SOFTWARE);
            await second.ShutdownAsync(100);

            Assert.True(System.Guid.TryParse(id, out _));
            Assert.Equal(id, DeployedId());
        }
    }
}
