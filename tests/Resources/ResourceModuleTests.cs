/*
 * Checks the static resource module registry. Generic Register loads a module's strings into an
 * HPResourceInstance under that module's id, GetRegisteredInstance returns the instance, and
 * GetString reads a string by id. The tests cover the ids callers read, slash ids read as dots,
 * and unknown and empty ids. First registration wins unless overwrite is asked. An unregistered id
 * gives null on an empty registry but throws once others are registered. The constructor and
 * Dispose each empty the registry.
 */
using System;
using HPResourceInstance.Abstractions;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.Resources
{
    /// <summary>
    /// The module registry is static, so every test starts from an empty one and the tests of
    /// this collection never run in parallel.
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class ResourceModuleTests : IDisposable
    {
        public ResourceModuleTests() => ResourceModule.UnregisterAll();

        public void Dispose() => ResourceModule.UnregisterAll();

        [Fact]
        public void RegisteredModulesAnswerTheIdsTheirCallersRead()
        {
            // Registered as MainWindowController registers them; each id below is read by a caller
            // through GetRegisteredInstance.
            var caller = new object();
            // Each generic registration is expected under its module's own id, for example
            // OobeSetupResourceModule under ResourceModuleId.OobeSetup.
            ResourceModule.Register<OobeSetupResources.OSX.OobeSetupResourceModule, Instance>(caller);
            ResourceModule.Register<DeviceStatusResources.OSX.DeviceStatusResourceModule, Instance>(caller);
            ResourceModule.Register<ShareTargetResources.OSX.ShareTargetResourceModule, Instance>(caller);
            ResourceModule.Register<CommonUiResources.OSX.CommonUiResourceModule, Instance>(caller);

            Assert.Equal("Continue", ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup).GetString("Continue.Content"));
            Assert.Equal("Ready", ResourceModule.GetRegisteredInstance(ResourceModuleId.DeviceStatus).GetString("DeviceStatus_Ready"));
            Assert.Equal("Share printer", ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget).GetString("ShareTargetDescId"));
            // A format string keeps the placeholder that its caller fills.
            Assert.Equal("Version 1.2", string.Format(ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi).GetString("VersionFormat"), "1.2"));
        }

        [Fact]
        public void SlashIdIsReadAsDotAndAnUnknownIdGivesNull()
        {
            ResourceModule.Register<OobeSetupResources.OSX.OobeSetupResourceModule, Instance>(this);
            var resources = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            // The slash form reads the same string as the dot form, and NotNull keeps the case
            // where both are null from passing.
            Assert.Equal(resources.GetString("ConnectToWifiProgress.Text"), resources.GetString("ConnectToWifiProgress/Text"));
            Assert.NotNull(resources.GetString("ConnectToWifiProgress/Text"));
            // An unknown id gives null, while an empty id throws ArgumentException.
            Assert.Null(resources.GetString("NoSuchId.Text"));
            Assert.Throws<ArgumentException>(() => resources.GetString(""));
        }

        [Fact]
        public void FirstRegistrationWinsUnlessOverwriteIsAsked()
        {
            // Instances loaded from two different modules' assemblies, so Assert.Same can tell
            // them apart.
            var first = Load<WelcomeResources.OSX.WelcomeResourceModule>();
            var second = Load<HelpResources.OSX.HelpResourceModule>();

            ResourceModule.Register(ResourceModuleId.Welcome, first);
            ResourceModule.Register(ResourceModuleId.Welcome, second);
            // After a second registration without overwrite and a null one with overwrite, the
            // first instance is still the registered one.
            ResourceModule.Register(ResourceModuleId.Welcome, null, overwrite: true);
            Assert.Same(first, ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome));

            // A non-null instance with overwrite replaces it.
            ResourceModule.Register(ResourceModuleId.Welcome, second, overwrite: true);
            Assert.Same(second, ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome));

            // The generic form keeps the first instance as well.
            ResourceModule.Register<HelpResources.OSX.HelpResourceModule, Instance>(this);
            var help = ResourceModule.GetRegisteredInstance(ResourceModuleId.HelpAbout);
            // Registering the same module again without overwrite keeps the first instance.
            ResourceModule.Register<HelpResources.OSX.HelpResourceModule, Instance>(this);
            Assert.Same(help, ResourceModule.GetRegisteredInstance(ResourceModuleId.HelpAbout));
        }

        [Fact]
        public void UnregisteredIdThrowsOnlyWhenOthersAreRegistered()
        {
            // With nothing registered, an unregistered id gives null rather than throwing.
            Assert.Null(ResourceModule.GetRegisteredInstance(ResourceModuleId.Supplies));

            ResourceModule.Register<SupportResources.OSX.SupportResourceModule, Instance>(this);
            // Once Support is registered, looking up the unregistered Supplies id throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ResourceModule.GetRegisteredInstance(ResourceModuleId.Supplies));

            // Removing Support empties the registry again, so its own id now gives null.
            ResourceModule.Unregister(ResourceModuleId.Support);
            Assert.Null(ResourceModule.GetRegisteredInstance(ResourceModuleId.Support));
        }

        /// <summary>
        /// Loads the ".Localization.Resources" strings from TModule's assembly into a new instance
        /// without registering it.
        /// </summary>
        private static Instance Load<TModule>()
        {
            var instance = new Instance();
            instance.Initialize(typeof(TModule).Assembly, ".Localization.Resources", null);
            return instance;
        }
    }
}
