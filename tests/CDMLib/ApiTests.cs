/*
 * Checks that an opt-in choice set per category reads back per category, both on the same CDMLib
 * instance and on a second one made by the factory.
 */
using System.Threading.Tasks;
using Xunit;

namespace Tests.CDMLib
{
    public class ApiTests
    {
        [Fact]
        public async Task OptInIsKeptPerCategoryAndStored()
        {
            var api = global::CDMLib.Factory.CreateUniqueInstance();
            await api.SetUserOptInAsync(true, "analytics");
            // A different category, so setting it false must leave analytics true.
            await api.SetUserOptInAsync(false, "logging");

            Assert.True(await api.GetUserOptInAsync("analytics"));
            Assert.False(await api.GetUserOptInAsync("logging"));

            // A new instance reads the choices back from the local settings file.
            var later = global::CDMLib.Factory.CreateUniqueInstance();
            Assert.True(await later.GetUserOptInAsync("analytics"));
            Assert.False(await later.GetUserOptInAsync("logging"));
        }
    }
}
