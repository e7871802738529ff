/*
 * Supplies the base capabilities class with three loaders. Two return XML text read from resources
 * embedded in the assembly, and one keeps a local copy of the sorted-tiles XML in the app's local
 * storage folder. The constructor only assigns the loaders, and the base class decides when to
 * call them. The sorted-tiles loader compares the Version element of the local copy with that of
 * the copy in the app bundle. It copies the bundle files over only when the local copy is absent
 * or has a lower version.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Foundation;
using IXVEVO.ExtensionsVm.ExtensionBase;
using Storage = IXVEVO.Jarvis.Storage;


namespace Gotham_Mac
{
    public class SmartApplicationCapabilities : ApplicationCapabilitiesBase
    {
        private const string APP_CAPS_XML = "FleetApplicationCapabilities.xml";
        private const string APP_ITEMS_XML = "ApplicationItems.xml";

        const string SORTED_TILES_APP_XML = "SortedTiles.xml";
        const string SORTED_TILES_SHA_FILENAME = "SortedTilesSha1.txt";
        const string APP_SORTED_TILES_FILENAME = "app_sortedTiles.xml";
        /// <summary>
        /// Version of the local sorted-tiles copy, shared by all instances. -1 means it has not
        /// been read yet, and any real version is higher.
        /// </summary>
        private static double _curVersion = -1.0;

        public SmartApplicationCapabilities(System.Collections.Generic.IEnumerable<Lazy<IExtensionCapabilities>> extensionCapabilitiesFactory , Storage.IHPFileSystem fileSys) : base(extensionCapabilitiesFactory, fileSys)

        {
            ExtensionXmlLoader = LoadSmartXmlAsync;
            AppItemsXmlLoader = LoadApplicationItemsAsync;
            SortedAppItemsXml = CopySortedItemsAsync;
        }

        private async Task<string> LoadSmartXmlAsync()
        {
            Assembly thisAssmbly = Assembly.GetExecutingAssembly();
            string nsRootPathAssemblyNamespace = thisAssmbly.EntryPoint.DeclaringType.Namespace;
            // The resource name is the entry point's namespace, then ".AppCapabilities.", then the
            // file name. For example, when that namespace is Gotham_Mac the name is
            // "Gotham_Mac.AppCapabilities.FleetApplicationCapabilities.xml".
            using (Stream stream = thisAssmbly.GetManifestResourceStream(nsRootPathAssemblyNamespace + ".AppCapabilities." + APP_CAPS_XML))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The file is read synchronously; Task.FromResult only wraps the finished
                    // text.
                    return await Task.FromResult(reader.ReadToEnd());
                }
            }
        }

        private async Task<string> LoadApplicationItemsAsync()
        {
            Assembly thisAssmbly = Assembly.GetExecutingAssembly();
            string nsRootPathAssemblyNamespace = thisAssmbly.EntryPoint.DeclaringType.Namespace;
            using (Stream stream = thisAssmbly.GetManifestResourceStream(nsRootPathAssemblyNamespace + ".AppCapabilities." + APP_ITEMS_XML))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return await Task.FromResult(reader.ReadToEnd());
                }
            }
        }

        private async Task<string> CopySortedItemsAsync()
        {
            // Read only while the value is still -1. If the local file is missing or its version
            // does not parse, the exception is swallowed and the sentinel stays, so the next call
            // tries again.
            if (_curVersion == -1.0)
            {
                try
                {
                    var val = await GetVersionFromFile(APP_SORTED_TILES_FILENAME, false);
                    _curVersion = double.Parse(val, NumberFormatInfo.InvariantInfo);
                }
                catch (Exception) { }
            }

            try
            {
                var localPath = _fileSys.GetLocalStorageFolderPath();
                // The existence check is on the local copy under its local name, while the version
                // compared next comes from the bundle's SortedTiles.xml.
                if (File.Exists(Path.Combine(localPath, APP_SORTED_TILES_FILENAME)))
                {
                    var val = await GetVersionFromFile(SORTED_TILES_APP_XML, true);
                    var newVersion = double.Parse(val, NumberFormatInfo.InvariantInfo);

                    // Copies only for a strictly higher number. Versions are compared as doubles,
                    // so "1.10" parses to 1.1 and counts as lower than "1.2".
                    if (newVersion != _curVersion && newVersion > _curVersion)
                    {
                        await CopyBundleResourceFiles(localPath);
                    }
                }
                else
                {
                    await CopyBundleResourceFiles(localPath);
                }
                // The local file name is returned whether or not a copy was made.
                return APP_SORTED_TILES_FILENAME;
            }
            catch (FileNotFoundException)
            {
                // Only a missing file turns into null. A bundle version that fails to parse throws
                // FormatException or ArgumentNullException up to the caller.
                return null;
            }
        }

        private async Task CopyBundleResourceFiles(string localPath)
        {
            // A missing bundle file loads as an empty string, so an empty local file is written
            // and no error is raised.
            var sorted = LoadStringFromBundleTextFileName(SORTED_TILES_APP_XML);
            await File.WriteAllTextAsync(Path.Combine(localPath, APP_SORTED_TILES_FILENAME), sorted);

            var sha1Txt = LoadStringFromBundleTextFileName(SORTED_TILES_SHA_FILENAME);
            await File.WriteAllTextAsync(Path.Combine(localPath, SORTED_TILES_SHA_FILENAME), sha1Txt);
        }

        private async Task<string> GetVersionFromFile(string stfile, bool bundle)
        {
            // The lazy .+? stops at the first closing tag, so only the first Version element is
            // read.
            Regex Pattern = new Regex("<Version>(.+?)</Version>", RegexOptions.Compiled);
            string version = null;
            string content = "";
            try
            {
                if (bundle)
                {
                    content = LoadStringFromBundleTextFileName(stfile);
                }
                else
                {
                    content = await LoadStringFromLocalTextFileName(stfile);
                }

                Match m = Pattern.Match(content);
                // Match never returns null, so when there is no match the captured group is empty
                // and an empty string is returned.
                if (m != null)
                {
                    // Takes the whole text between the "<Version>" and "</Version>" tags, so
                    // "<Version>1.2</Version>" gives "1.2" and "1.10" gives "1.10".
                    version = m.Groups[1].Value;
                }
            }
            catch (Exception) { }
            // Null only when loading threw, in which case the caller's double.Parse fails.
            return version;
        }

        private string LoadStringFromBundleTextFileName(string iTextFileName)
        {
            string dataString = "";

            if ((iTextFileName != null) && (iTextFileName.Length > 0))
            {
                // Files are looked up in an AppBundleFiles folder under the main bundle's resource
                // path.
                string resFilePath = System.IO.Path.Combine("AppBundleFiles/", iTextFileName);
                var theStringData = NSData.FromFile(Path.Combine(NSBundle.MainBundle.ResourcePath, resFilePath));
                if ((theStringData != null) && (theStringData.Length > 0))
                {
                    // Returns an empty string for a null or empty name and for a missing or empty
                    // file. Contents are decoded as UTF-8.
                    dataString = NSString.FromData(theStringData, NSStringEncoding.UTF8).ToString();
                }
            }

            return dataString;
        }

        private async Task<string>LoadStringFromLocalTextFileName(string iTextFileName)
        {
            string dataString = "";
            if ((iTextFileName != null) && (iTextFileName.Length > 0))
            {
                var localPath = _fileSys.GetLocalStorageFolderPath();
                string resFilePath = Path.Combine(localPath, iTextFileName);

                // A missing local file yields an empty string. No version is then found, and the
                // parse in CopySortedItemsAsync fails inside its try.
                if (File.Exists(resFilePath))
                {
                    dataString = await File.ReadAllTextAsync(resFilePath);

                }
            }

            return dataString;
        }

    }
}
