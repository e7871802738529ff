/*
 * Checks that consent and first-run values saved through DataTransmissionOptInPageViewModel,
 * ContentCommonHelper and AgreementsHelper reach the settings file and can be read back. Each test
 * builds its helper over the fixture's AppSettings with version "6.2" and the file name
 * SettingsFile. It then alternates saves and reads, so each assertion depends on the state left by
 * the one before it. xUnit creates a new instance and disposes it for each test, so every test
 * starts with an empty settings folder.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.OwsCommunication;
using Xunit;

namespace Tests.ExtDev
{
    /// <summary>
    /// The consent and first-run settings of the program's settings file, through the view models
    /// and helpers the screens use.
    /// </summary>
    [Collection("DeveloperSettings.Default")]
    public class PrinterControlContentTests : IDisposable
    {
        const string SettingsFile = "HPSmartSettings.xml";
        readonly SettingsFixture _settings = new SettingsFixture();

        public void Dispose() => _settings.Dispose();

        [Fact]
        public async Task PiiDataTransmissionChoiceIsSavedAndReadBack()
        {
            var vm = new DataTransmissionOptInPageViewModel(_settings.AppSettings, "6.2", SettingsFile, null);
            // A fresh folder holds no saved choice, so the opt-in reads as false before any save.
            Assert.False(await vm.IsPiiDataTransmissionOptedIn());

            Assert.True(await vm.SavePiiDataTransmissionOptinSetting(true));
            // A second view model reads the value, so the true it reports must come from the
            // settings file rather than from anything held in vm.
            Assert.True(await new DataTransmissionOptInPageViewModel(_settings.AppSettings, "6.2", SettingsFile, null).IsPiiDataTransmissionOptedIn());

            Assert.True(await vm.SavePiiDataTransmissionOptinSetting(false));
            Assert.False(await vm.IsPiiDataTransmissionOptedIn());
        }

        [Fact]
        public async Task OnboardingNeededKeepsTheFirstReasonUntilAnEarlierOneInTheListComes()
        {
            var helper = new ContentCommonHelper(_settings.AppSettings, "6.2") { AppSettingsXml = SettingsFile };
            var needed = OwsSetupOnboardingType.unknown;
            // With nothing saved, the helper reports that no onboarding is needed.
            Assert.False(await helper.IsOnboardingNeeded(t => needed = t));

            // Once signout is saved, a later save of printerSetup or another save of signout
            // returns false, and the stored reason stays signout.
            Assert.True(await helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.signout));
            Assert.False(await helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.printerSetup));
            Assert.False(await helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.signout));
            Assert.True(await helper.IsOnboardingNeeded(t => needed = t));
            Assert.Equal(OwsSetupOnboardingType.signout, needed);

            // A save of appUpgrade replaces signout and returns true, which places appUpgrade
            // ahead of signout in the helper's order of reasons.
            Assert.True(await helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.appUpgrade));
            Assert.True(await helper.IsOnboardingNeeded(t => needed = t));
            Assert.Equal(OwsSetupOnboardingType.appUpgrade, needed);
        }

        [Fact]
        public async Task AppUsageOptOutIsSavedAfterTheOptInWasChangedAnotherWay()
        {
            var helper = new ContentCommonHelper(_settings.AppSettings, "6.2") { AppSettingsXml = SettingsFile };
            Assert.True(await helper.SaveAppUsageDataOptinSetting(false));
            // The general SaveSetting writes the same key, changing the value to true without
            // going through the opt-out helper.
            Assert.True(await helper.SaveSetting("AppUsageDataOptin", true));

            // Saving false again must still succeed and be stored, even though this helper's own
            // last write was also false.
            Assert.True(await helper.SaveAppUsageDataOptinSetting(false));
            // The stored value is text, so it is compared with bool.FalseString ("False").
            Assert.Equal(bool.FalseString, (await helper.GetAppUsageDataOptinSetting()).SettingValue);
        }

        /// <summary>
        /// complete is true only where the second argument is equal to or above the helper's
        /// version, compared part by part as numbers: 6.10 counts as above 6.9, although it sorts
        /// below it as text.
        /// </summary>
        [Theory]
        [InlineData("6.2.1", "6.1.9", false)]
        [InlineData("6.2.1", "6.2.1", true)]
        [InlineData("6.10", "6.9", false)]
        [InlineData("6.9", "6.10", true)]
        public async Task FirstRunPagesShowAgainAfterAnUpgradeToANewerVersion(string version, string savedVersion, bool complete)
        {
            var helper = new AgreementsHelper(version, _settings.AppSettings, null) { AppSettingsXml = SettingsFile };
            // Before SetFirstLaunchComplete nothing is saved, so every row reads false here.
            Assert.False(await helper.IsFirstLaunchComplete(savedVersion, true));
            Assert.True(await helper.SetFirstLaunchComplete());

            Assert.Equal(complete, await helper.IsFirstLaunchComplete(savedVersion, true));
            // With false as the second argument, every row reads true whatever the two versions
            // are.
            Assert.True(await helper.IsFirstLaunchComplete(savedVersion, false));
        }
    }
}
