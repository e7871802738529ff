using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage.Credentials
{
    public enum CredentialType
    {
        DeviceAccess,
        UserAccount
    }

    [DataContract]
    public class UserCredential
    {
        public UserCredential(CredentialType type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }

        [DataMember]
        public CredentialType Type { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Value { get; private set; }
    }

    public interface ICredentialManager
    {
        void StoreCredential(UserCredential credential);

        UserCredential GetCredential(CredentialType type, string name);

        void RemoveCredential(CredentialType type, string name);
    }

    /// <summary>
    /// Credentials kept in a file in the local storage folder that only the user can read and
    /// write; a credential of the same type and name is replaced.
    /// </summary>
    public class CredentialManager : ICredentialManager
    {
        public const string CredentialsFileName = "Credentials.xml";

        private static readonly object _lock = new object();
        private readonly ILogHelper _logger;

        public CredentialManager(ILogHelper logger)
        {
            _logger = logger;
        }

        private static string FilePath => Path.Combine(
            DeveloperSettings.Default?.GetLocalStorageFolder() ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            CredentialsFileName);

        public void StoreCredential(UserCredential credential)
        {
            lock (_lock)
            {
                Save(Load().Where(c => c.Type != credential.Type || c.Name != credential.Name).Append(credential).ToList());
                _logger?.LogInfo(LogLevel.Debug, () => $"Stored {credential.Type} credential {credential.Name}");
            }
        }

        public void RemoveCredential(CredentialType type, string name)
        {
            lock (_lock)
            {
                var all = Load();
                if (all.RemoveAll(c => c.Type == type && c.Name == name) > 0)
                {
                    Save(all);
                }
            }
        }

        /// <summary>
        /// The stored credential of that type and name, or null.
        /// </summary>
        public UserCredential GetCredential(CredentialType type, string name)
        {
            lock (_lock)
            {
                return Load().FirstOrDefault(c => c.Type == type && c.Name == name);
            }
        }

        private static void Save(List<UserCredential> all)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (!OperatingSystem.IsWindows())
                {
                    File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                new DataContractSerializer(typeof(List<UserCredential>)).WriteObject(stream, all);
            }
        }

        private static List<UserCredential> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new List<UserCredential>();
            }
            using (var reader = XmlReader.Create(FilePath))
            {
                return (List<UserCredential>)new DataContractSerializer(typeof(List<UserCredential>)).ReadObject(reader);
            }
        }
    }
}
