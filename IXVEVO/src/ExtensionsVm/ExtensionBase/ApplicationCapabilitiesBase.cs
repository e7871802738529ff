using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.ExtensionsVm.ExtensionBase
{
    /// <summary>
    /// The application's capabilities: the extensions the container hands in, the app items (tiles
    /// and their rules) and the user's sorted tiles. The platform class sets the three loaders: the
    /// extensions' XML, the app items' XML, and the name of the sorted tiles file that it has put
    /// in local storage.
    /// </summary>
    public abstract class ApplicationCapabilitiesBase : IApplicationCapabilities
    {
        protected readonly IHPFileSystem _fileSys;
        private readonly IEnumerable<Lazy<IExtensionCapabilities>> _extensionCapabilitiesFactory;
        private ILogHelper _logHelper;
        private IDeviceManager _deviceManager;

        protected ApplicationCapabilitiesBase(IEnumerable<Lazy<IExtensionCapabilities>> extensionCapabilitiesFactory, IHPFileSystem fileSys)
        {
            _extensionCapabilitiesFactory = extensionCapabilitiesFactory ?? Enumerable.Empty<Lazy<IExtensionCapabilities>>();
            _fileSys = fileSys;
        }

        public List<IExtensionCapabilities> ExtensionCapabilities { get; private set; }

        public List<AppItem> AppItemsList { get; private set; }

        public ApplicationItems AppItems { get; private set; }

        public Func<Task<string>> ExtensionXmlLoader { get; set; }

        public Func<Task<string>> AppItemsXmlLoader { get; set; }

        public Func<Task<string>> SortedAppItemsXml { get; set; }

        /// <summary>
        /// Creates the extensions and gives each the commands that the extensions' XML lists for
        /// it, then reads the app items.
        /// </summary>
        public async Task InitializeAsync(IDeviceManager deviceManager, ILogHelper logHelper, IAppStorage appStorage, IDeveloperSettings developerSettings)
        {
            _deviceManager = deviceManager;
            _logHelper = logHelper;
            _logHelper?.LogEnter();

            ExtensionCapabilities = _extensionCapabilitiesFactory.Select(factory => factory.Value).Where(ext => ext != null).ToList();
            // The extensions' XML only adds commands to extensions, so it is read when there are some.
            if (ExtensionCapabilities.Count > 0 && ExtensionXmlLoader != null)
            {
                AddCommands(XDocument.Parse(await ExtensionXmlLoader()));
            }

            await GetSupportedAppItems();
            _logHelper?.LogExit(() => $"extensions:{ExtensionCapabilities.Count} items:{AppItemsList?.Count}");
        }

        /// <summary>
        /// The app items this application supports: every item of every group of the app items'
        /// XML, read once.
        /// </summary>
        public async Task<List<AppItem>> GetSupportedAppItems()
        {
            if (AppItems == null)
            {
                var xml = AppItemsXmlLoader != null ? await AppItemsXmlLoader() : null;
                if (string.IsNullOrEmpty(xml))
                {
                    _logHelper?.LogError("no app items");
                    AppItems = new ApplicationItems { Groups = new List<Group>() };
                }
                else
                {
                    using (var reader = new StringReader(xml))
                    {
                        AppItems = (ApplicationItems)new XmlSerializer(typeof(ApplicationItems)).Deserialize(reader);
                    }
                    AppItems.Groups = AppItems.Groups ?? new List<Group>();
                }
                AppItemsList = AppItems.Groups.Where(group => group.GroupedItems != null).SelectMany(group => group.GroupedItems).ToList();
            }
            return AppItemsList;
        }

        /// <summary>
        /// The user's sorted tiles, from the file that SortedAppItemsXml names in local storage;
        /// null when there is none.
        /// </summary>
        public async Task<SortedTiles> GetSortedTiles()
        {
            var path = await GetSortedTilesPath();
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            try
            {
                using (var reader = new StringReader(await File.ReadAllTextAsync(path)))
                {
                    return (SortedTiles)new XmlSerializer(typeof(SortedTiles)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                _logHelper?.LogException("sorted tiles unreadable", e);
                return null;
            }
        }

        /// <summary>
        /// Puts the hidden tiles back at the places they were taken from (the keys), and saves the
        /// new tiles when they differ from the old ones. True when they were saved.
        /// </summary>
        public async Task<bool> UpdateTiles(SortedTiles oldTiles, SortedTiles newTiles, Dictionary<int, FunctionTile> hiddenTiles)
        {
            if (newTiles == null)
            {
                return false;
            }
            newTiles.Tiles = newTiles.Tiles ?? new List<FunctionTile>();
            if (hiddenTiles != null)
            {
                foreach (var hidden in hiddenTiles.OrderBy(kv => kv.Key))
                {
                    newTiles.Tiles.Insert(Math.Min(hidden.Key, newTiles.Tiles.Count), hidden.Value);
                }
            }

            var newXml = Serialize(newTiles);
            if (oldTiles != null && Serialize(oldTiles) == newXml)
            {
                return false;
            }
            var path = await GetSortedTilesPath();
            if (path == null)
            {
                _logHelper?.LogError("no sorted tiles file");
                return false;
            }
            await File.WriteAllTextAsync(path, newXml);
            _logHelper?.LogInfo(LogLevel.Info, () => $"saved {newTiles}");
            return true;
        }

        private async Task<string> GetSortedTilesPath()
        {
            var fileName = SortedAppItemsXml != null ? await SortedAppItemsXml() : null;
            return string.IsNullOrEmpty(fileName) ? null : Path.Combine(_fileSys.GetLocalStorageFolderPath(), fileName);
        }

        private static string Serialize(SortedTiles tiles)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(SortedTiles)).Serialize(writer, tiles);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The extensions' XML: &lt;Extension KeyName="…"&gt; elements holding &lt;Command
        /// KeyName="…"&gt; elements, whose attributes other than KeyName are the command's
        /// properties.
        /// </summary>
        private void AddCommands(XDocument extensionsXml)
        {
            foreach (var extensionElement in extensionsXml.Descendants("Extension"))
            {
                var extension = ExtensionCapabilities.FirstOrDefault(ext => ext.KeyName == (string)extensionElement.Attribute("KeyName"));
                if (extension == null)
                {
                    _logHelper?.LogError(() => $"no extension {(string)extensionElement.Attribute("KeyName")}");
                    continue;
                }
                foreach (var commandElement in extensionElement.Elements("Command"))
                {
                    var properties = commandElement.Attributes().Where(a => a.Name != "KeyName").ToDictionary(a => a.Name.LocalName, a => a.Value);
                    var command = extension.CreateCommand((string)commandElement.Attribute("KeyName"), properties, _deviceManager);
                    if (command != null)
                    {
                        extension.Commands.Add(command);
                    }
                }
            }
        }
    }
}
