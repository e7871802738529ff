using System.Collections.Generic;
using IXVEVO.Jarvis.Storage.Credentials;

namespace Tests
{
    /// <summary>
    /// Test helper: the signed-in user's credentials kept in memory, so the tests do not share the
    /// user's file.
    /// </summary>
    internal sealed class MemoryCredentials : ICredentialManager
    {
        private readonly Dictionary<string, UserCredential> _stored = new Dictionary<string, UserCredential>();

        public MemoryCredentials(string accessToken = null)
        {
            if (accessToken != null)
                StoreCredential(new UserCredential(CredentialType.UserAccount, "AccessToken", accessToken));
        }

        public void StoreCredential(UserCredential credential) => _stored[credential.Type + credential.Name] = credential;

        public UserCredential GetCredential(CredentialType type, string name) => _stored.TryGetValue(type + name, out var c) ? c : null;

        public void RemoveCredential(CredentialType type, string name) => _stored.Remove(type + name);
    }
}
