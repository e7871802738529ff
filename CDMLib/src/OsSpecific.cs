/*
 * Answers the library's platform questions from the runtime, the file system and environment
 * facts. Folders are worked out again on every call, and only the local settings folder is created
 * on the way. Machine id and model name read Linux system files first and fall back to values any
 * platform provides.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using CDMLib.PCL;

namespace CDMLib
{
    /// <summary>
    /// Desktop implementation: the factory settings and schemas ship beside the program, local
    /// settings go to the user's local application data.
    /// </summary>
    internal class OsSpecific : IOsSpecific
    {
        public string GetConfigFilePath()
        {
            return AppContext.BaseDirectory;
        }

        public string GetLocalSettingsFolder()
        {
            // SpecialFolderOption.Create makes the base folder if it is missing, and
            // CreateDirectory makes the CDM subfolder. Both leave an existing folder alone, so
            // every call can run them.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CDM");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string GetSchemasFolder()
        {
            return Path.Combine(AppContext.BaseDirectory, "Schemas");
        }

        public string GetTempFolder()
        {
            return Path.GetTempPath();
        }

        public string GetExecutableName()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(OsSpecific).Assembly).GetName().Name;
        }

        public string GetAppVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(OsSpecific).Assembly).GetName().Version?.ToString() ?? "0.0.0.0";
        }

        /// <summary>
        /// The machine id where the system keeps one, else a UUID made from the host name.
        /// </summary>
        public string GetPcUuid()
        {
            // A machine-id file holds 32 hex digits, which Guid.TryParse reads in undashed form;
            // the result comes back dashed, and a file that does not parse moves on to the next
            // path.
            foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    string id = File.ReadAllText(file).Trim();
                    if (Guid.TryParse(id, out Guid guid))
                    {
                        return guid.ToString();
                    }
                }
            }
            // MD5 gives exactly the 16 bytes a Guid is built from, so one host name always maps to
            // the same UUID.
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
            }
        }

        public string GetPcModelName()
        {
            const string productName = "/sys/devices/virtual/dmi/id/product_name";
            if (File.Exists(productName))
            {
                return File.ReadAllText(productName).Trim();
            }
            return RuntimeInformation.OSDescription;
        }

        public SysInfo GetSysInfo()
        {
            return new SysInfo
            {
                OsName = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS" : RuntimeInformation.OSDescription,
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                ModelName = GetPcModelName(),
                ProcessorCount = Environment.ProcessorCount,
                Locale = CultureInfo.CurrentCulture.Name,
                TimeZone = TimeZoneInfo.Local.Id
            };
        }
    }
}
