using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.OwsContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Sockets;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using Newtonsoft.Json.Linq;
using Stubs.Cloud;
using Stubs.Printer;
using Tests.ExtDev;
using Tests.ExtOobe;
using Tests.Jarvis.Web;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.ExtOws
{
    /// <summary>
    /// The online set-up page as the set-up wizard opens it: OobeStartOwsViewModel with the
    /// program's online set-up client, against the cloud and printer stand-ins on 127.0.0.1.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class OnlineSetUpTests : IDisposable
    {
        /// <summary>
        /// One settings object per test instance; the end-to-end test initializes it under a unique
        /// name, and Dispose deletes its local storage folder.
        /// </summary>
        readonly DeveloperSettings _devSettings = new DeveloperSettings();
        /// <summary>
        /// Read when the test instance is built, before a test registers its own device
        /// authentication, so Dispose can put this instance back afterwards.
        /// </summary>
        readonly DeviceAuthenticationVm _deviceAuthentication = DeviceAuthenticationRegister.Instance;

        public void Dispose()
        {
            // Clears the active device manager and logon service a test may have registered, so
            // the next test does not see this test's printer or user.
            DeviceManagerActive.Register(null);
            LogonServiceActive.Register(null);
            DeviceAuthenticationRegister.Register(_deviceAuthentication);
            if (System.IO.Directory.Exists(_devSettings.GetLocalStorageFolder()))
            {
                // Removes the storage folder made for this instance's settings; if the folder is
                // absent, nothing is deleted.
                System.IO.Directory.Delete(_devSettings.GetLocalStorageFolder(), true);
            }
        }

        [Fact]
        public async Task TheOnboardingDirectorsPrinterStage_OpensTheInstallSession_AndEndsCompleted()
        {
            using var settings = new SettingsFixture();
            using var printer = PrinterStandIn.Start();
            using var cloud = CloudStandIn.Start();
            using var signIn = new SignInStandIn();
            // Starts from an empty resource registry and registers only the set-up, web content
            // and printer settings modules this test uses.
            ResourceModule.UnregisterAll();
            ResourceModule.Register<OobeSetupResources.OSX.OobeSetupResourceModule, Instance>(this);
            ResourceModule.Register<OwsWebContentResources.OSX.OwsWebContentResourceModule, Instance>(this);
            ResourceModule.Register<PrinterSettingsResources.OSX.PrinterSettingsResourceModule, Instance>(this);
            var logger = new LogHelper(null);
            var devSettings = _devSettings;
            // A fresh name for each run keeps this test's settings and storage apart from the
            // running program's file and from other runs.
            await devSettings.Initialize("ExtOwsTests-" + Guid.NewGuid().ToString("N"));
            await devSettings.UpdateCustomString(DeveloperSettings.CloudServiceBaseUrlKey, cloud.BaseAddress);
            await devSettings.UpdateCustomString(DeveloperSettings.SignInServiceBaseUrlKey, signIn.BaseUrl);
            CommonConventionsPerServer.Init(devSettings, new SystemInfo(), false);

            var deviceManager = PrinterServiceTests.ManagerOf(printer);
            DeviceManagerActive.Register(deviceManager);
            // A fresh DeviceAuthenticationVm with this test's logger stays registered until
            // Dispose restores the saved instance.
            DeviceAuthenticationRegister.Register(new DeviceAuthenticationVm { Logger = logger });
            var connectionHelper = new ConnectionHelper(new TcpStreamClient(), logger);
            var sysUtils = new HPSystemUtilities();
            var shell = new List<string>();
            // The set-up helper carries the wizard's state; its CurrentState, AppSessionIdFromOD
            // and FirstPrintUrl are checked at the end of the test.
            var helper = new OobeSetupHelper(null, null, devSettings)
            {
                Logger = logger,
                DeveloperSettings = devSettings,
                DeviceManager = deviceManager,
                ConnectionHelper = connectionHelper,
                SetupUtils = new IXVEVO.SetupUtils.SetupUtils(deviceManager, connectionHelper, sysUtils, logger),
                ShellTitleBar = OobeSetupTests.RecordingShell.Create(shell),
                CurrentDevice = (IXVEVO.CoreVm.SmartAppDeviceDataContract)deviceManager.SelectedItem,
                ConnectionTypeSelected = ConnectionType.Wifi,
            };
            // The recording shell also serves as the navigation service, so navigations and
            // title-bar changes land in the same shell list.
            helper.NavigationService = helper.ShellTitleBar;
            var fileSystem = new HPFileSystem(devSettings, null);
            // The user signed in to the app before setting the printer up.
            var logonService = new LogonServiceHpid(new OAuthHpcApi(new OAuthHpcAuthenticatorWrapper(), devSettings), new MemoryCredentials());
            var owsLib = new OwsCommunications(new HPHttpProvider(), new ILogonService[] { logonService }, connectionHelper, sysUtils, settings.AppSettings, fileSystem, logger, devSettings);
            await owsLib.InitializeLogonService();
            Assert.True(await logonService.ShowLoginScreen(null, false, null));
            // The onboarding director hands the printer stage its session context.
            var args = new OobeExtCommandEventArgs
            {
                OobeSetupHelper = helper,
                LaunchFrom = string.Empty,
                additionalArgs = new Dictionary<string, object>
                {
                    ["appSessionId"] = "od-1",
                    ["onboardingContext"] = JObject.Parse("{\"sessionContext\":{\"flow\":\"printerSetup\"}}")
                }
            };

            var page = new OobeStartOwsViewModel(deviceManager, new HPLauncher(), settings.AppSettings, sysUtils, logger, devSettings);
            // FirstTimeInit takes the arguments and the online set-up client before Initialize
            // runs the flow; Initialize is awaited to its end, so every assertion below sees the
            // finished session.
            page.FirstTimeInit(args, owsLib);
            await page.Initialize();

            // One install session, with the printer's identity and claim postcard and the app that
            // sets it up, polled until the service had no actions left.
            var session = Assert.Single(cloud.OwsSessions);
            // The checks on Data follow the JSON the page sent: the printer's identity and claim
            // postcard under "device", and the app's details under "setupApp".
            Assert.Equal("installs", session.Kind);
            Assert.Equal(PrinterStandIn.SerialNumber, (string)session.Data["device"]["cdmSystemIdentity"]["serialNumber"]);
            Assert.False(string.IsNullOrEmpty((string)session.Data["device"]["cdmClaimPostcard"]));
            // The "flow" value is the one given in the onboardingContext argument above, so the
            // session context reaches the cloud.
            Assert.Equal("printerSetup", (string)session.Data["setupApp"]["onboardingDirectorSessionContext"]["flow"]);
            Assert.Equal(CommonConventionsPerServer.Singleton.OWS_CID, (string)session.Data["setupApp"]["clientID"]);
            Assert.False(string.IsNullOrEmpty((string)session.Data["setupApp"]["version"]));
            Assert.True(session.Polls >= 1);
            // The service claimed the printer for the signed-in user.
            var claimed = Assert.Single(cloud.Printers);
            Assert.Equal(SignInStandIn.UserId, claimed.OwnerId);
            Assert.Equal(PrinterStandIn.SerialNumber, claimed.SerialNumber);
            // OwsCmplt is the state the helper must be left in once the flow ends.
            Assert.Equal(OobeProgressStates.OwsCmplt, helper.CurrentState);
            Assert.Equal("od-1", helper.AppSessionIdFromOD);
            // Built from the cloud base address, "/ows/v9/installs/", the recorded session's id
            // and "/firstprint".
            Assert.Equal(cloud.BaseAddress + "/ows/v9/installs/" + session.Id + "/firstprint", helper.FirstPrintUrl);
        }

        /// <summary>
        /// Flags for private instance members, used by the reflection calls below to reach fields
        /// and methods that OwsWebContentVm does not expose.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The online set-up page's view model for the printer, as the set-up page makes it, with
        /// a session; each action completion it reports is recorded as command and result.
        /// </summary>
        (OwsWebContentVm Vm, OwsSessionData Session, List<string> Completions) WebContent(SettingsFixture settings, PrinterStandIn printer)
        {
            ResourceModule.UnregisterAll();
            ResourceModule.Register<OwsWebContentResources.OSX.OwsWebContentResourceModule, Instance>(this);
            ResourceModule.Register<PrinterSettingsResources.OSX.PrinterSettingsResourceModule, Instance>(this);
            var deviceManager = PrinterServiceTests.ManagerOf(printer);
            DeviceAuthenticationRegister.Register(new DeviceAuthenticationVm());
            var completions = new List<string>();
            // The completions list is shared with the proxy, so the caller reads each recorded
            // completion from the returned tuple.
            var vm = new OwsWebContentVm(deviceManager, new HPLauncher(), settings.AppSettings, new HPSystemUtilities(), OwsCompletions.Create(completions), new LogHelper(null), _devSettings)
            {
                CurrentDevice = (IXVEVO.CoreVm.SmartAppDeviceDataContract)deviceManager.SelectedItem
            };
            var session = new OwsSessionData();
            // Sets the private _sessionData field by reflection, so actions write into the session
            // object returned here, which the tests then inspect.
            typeof(OwsWebContentVm).GetField("_sessionData", Private).SetValue(vm, session);
            return (vm, session, completions);
        }

        [Fact]
        public async Task SupportedLocalesAskedForBeforeAnyAreKnown_AreReadFromThePrinter()
        {
            using var settings = new SettingsFixture();
            using var printer = PrinterStandIn.Start();
            var (vm, session, completions) = WebContent(settings, printer);
            var action = new OwsAction
            {
                command = OwsSupportedActionsEnum.GetSupportedLocales,
                Params = new Dictionary<string, object> { ["includeCountries"] = "true", ["includeLanguages"] = "true" }
            };

            // PerformGetSupportedLocales is private and async; its Task is awaited so the
            // assertions run after the printer was read.
            await (Task)typeof(OwsWebContentVm).GetMethod("PerformGetSupportedLocales", Private).Invoke(vm, new object[] { action });

            // Exactly one completion, built by OwsCompletions as the command, a space and the
            // result.
            Assert.Equal(new[] { "GetSupportedLocales Success" }, completions);
            // Countries land in session.device and languages in session.nonData, and the view
            // model's SupportedCountries must equal the session's list.
            Assert.Contains("unitedKingdom", session.device.supportedCountries);
            Assert.Contains("de", session.nonData.supportedLanguages);
            Assert.Equal(session.device.supportedCountries, vm.SupportedCountries);
        }

        [Fact]
        public async Task FirmwareUpdateThatThePrinterCompletes_IsReportedAsDone()
        {
            using var settings = new SettingsFixture();
            using var printer = PrinterStandIn.Start();
            printer.StepTime = TimeSpan.FromMilliseconds(200);
            var (vm, _, _) = WebContent(settings, printer);
            // Looked up by its exact parameter types, which selects this overload of
            // TriggerAndCheckFwStatus by signature.
            var trigger = typeof(OwsWebContentVm).GetMethod("TriggerAndCheckFwStatus", Private, new[] { typeof(IXVEVO.CoreVm.SmartAppDeviceDataContract),
                typeof(IXVEVO.Jarvis.DeviceSvcs.Definitions.FWUpdateStatus), typeof(Action<IXVEVO.Jarvis.DeviceSvcs.Definitions.FWUpdateStatus>), typeof(System.Threading.CancellationToken), typeof(Action<string>) });

            // Started from Idle with no callbacks and no cancellation; the method's Task<bool>
            // must come back true.
            Assert.True(await (Task<bool>)trigger.Invoke(vm, new object[] { vm.CurrentDevice, IXVEVO.Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.Idle, null, System.Threading.CancellationToken.None, null }));
            // The printer must have received a setting on the web firmware update state path whose
            // body contains ">pending<".
            Assert.Contains(printer.SettingsReceived, r => r.Path == "/FirmwareUpdate/WebFWUpdate/State" && r.Body.Contains(">pending<"));
        }

        [Fact]
        public async Task ResultOfAnActionShownOnThePage_IsAParameterOfItsFragmentOrQuery()
        {
            using var settings = new SettingsFixture();
            using var printer = PrinterStandIn.Start();
            var (vm, _, _) = WebContent(settings, printer);
            var updateWebview = typeof(OwsWebContentVm).GetMethod("UpdateWebview", Private);

            // With a fragment in the address, completionCode=1 for Success is joined to the
            // fragment with "&".
            await (Task)updateWebview.Invoke(vm, new object[] { "http://127.0.0.1/setup#step=2", CompletionCodeEnum.Success });
            Assert.Equal("#step=2&completionCode=1", new Uri(vm.NavigateUri).Fragment);

            // With a query instead, the same parameter is joined to the query.
            await (Task)updateWebview.Invoke(vm, new object[] { "http://127.0.0.1/setup?step=2", CompletionCodeEnum.Success });
            Assert.Equal("?step=2&completionCode=1", new Uri(vm.NavigateUri).Query);
        }

        /// <summary>
        /// The online set-up client: every action completion is taken and recorded.
        /// </summary>
        public class OwsCompletions : DispatchProxy
        {
            /// <summary>
            /// The list handed in by Create; each SetActionCompletion call appends to it.
            /// </summary>
            List<string> _completions;

            public static IOwsCommunication Create(List<string> completions)
            {
                // DispatchProxy.Create makes an object implementing IOwsCommunication whose every
                // call goes through Invoke below; the cast through object reaches the proxy
                // instance to set its list.
                var owsLib = DispatchProxy.Create<IOwsCommunication, OwsCompletions>();
                ((OwsCompletions)(object)owsLib)._completions = completions;
                return owsLib;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Only SetActionCompletion is recorded, as the action's command and the result
                // argument joined by a space, and it answers a completed task of true.
                if (targetMethod.Name == nameof(IOwsCommunication.SetActionCompletion))
                {
                    _completions.Add(((OwsAction)args[0]).command + " " + args[1]);
                    return Task.FromResult(true);
                }
                var type = targetMethod.ReturnType;
                // Any other call returns the default of a value return type, and null for void and
                // for reference types, tasks included.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
