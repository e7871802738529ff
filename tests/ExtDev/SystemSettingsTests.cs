/*
 * Checks that SystemSettingsViewModel reads and writes the country/region and language of a
 * PrinterStandIn through ManagerOf, and which flags it shows once the printer stops answering. The
 * constructor registers both resource modules before each test, with the test instance as their
 * owner.
 */
using System.Linq;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.PrinterInformation;
using Stubs.Printer;
using Xunit;

namespace Tests.ExtDev
{
    /// <summary>
    /// The printer's language and country/region, read from and written to the printer stand-in.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class SystemSettingsTests
    {
        public SystemSettingsTests()
        {
            ResourceModule.Register<PrinterInformationResources.OSX.PrinterInformationResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
            ResourceModule.Register<PrinterSettingsResources.OSX.PrinterSettingsResourceModule, IXVEVO.ResourceInstance.HPResourceInstance>(this);
        }

        [Fact]
        public async Task ChosenCountryAndLanguageAreWrittenToThePrinterAndReadBack()
        {
            using var printer = PrinterStandIn.Start();
            var deviceManager = PrinterServiceTests.ManagerOf(printer);
            var vm = new SystemSettingsViewModel(deviceManager, null, null);

            Assert.True(await vm.Initialize());
            // On first read the printer reports USA, the last country entry is empty, and the
            // first language is selected.
            Assert.Equal("USA", vm.SelectedCountryAndRegion);
            Assert.True(vm.ShowSetCountry && vm.SetCountryEnabled && vm.ShowSetLanguage && vm.SetLanguageEnabled);
            Assert.Equal(string.Empty, vm.CountriesSource.Last());
            Assert.Equal(vm.LanguagesSource[0], vm.SelectedLang);
            // The entry at index 1 is saved and then expected back, in place of the selected entry
            // at index 0.
            var german = vm.LanguagesSource[1];

            vm.SelectedCountryAndRegion = "Germany";
            vm.SelectedLang = german;
            Assert.True(await vm.SaveSettings());

            // A new view model over a new manager reads the values, so they must come from the
            // printer and not from vm.
            var again = new SystemSettingsViewModel(PrinterServiceTests.ManagerOf(printer), null, null);
            Assert.True(await again.Initialize());
            Assert.Equal("Germany", again.SelectedCountryAndRegion);
            Assert.Equal(german, again.SelectedLang);
            Assert.False(again.ShowErrorDialog);
        }

        [Fact]
        public async Task APrinterThatCannotBeReachedShowsNoSettingsAndAFailedSaveShowsTheError()
        {
            // Not in a using block, because the printer is stopped partway through by Dispose.
            var printer = PrinterStandIn.Start();
            var deviceManager = PrinterServiceTests.ManagerOf(printer);
            var vm = new SystemSettingsViewModel(deviceManager, null, null);
            Assert.True(await vm.Initialize());
            printer.Dispose();

            vm.SelectedCountryAndRegion = "Germany";
            // With the printer gone the save fails, the error dialog is shown, and setting the
            // country stays enabled.
            Assert.False(await vm.SaveSettings());
            Assert.True(vm.ShowErrorDialog);
            Assert.True(vm.SetCountryEnabled);

            // Initializing again also fails, which shows the not-supported state and hides the
            // preferences.
            Assert.False(await vm.Initialize());
            Assert.True(vm.ShowSystemSettingsNotSupported);
            Assert.False(vm.ShowPreference);
        }
    }
}
