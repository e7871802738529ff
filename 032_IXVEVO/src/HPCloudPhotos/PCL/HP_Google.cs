// Stands in for the Google Photos / Google Drive client: Google's sign-in and content services
// cannot be reached from here, so sign-in does not succeed and nothing is listed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace HPCloudPhotos.PCL
{
    public class HP_Google : ICloudSource
    {
        public enum Platform
        {
            Photos,
            Drive
        }

        private readonly Platform _platform;
        private readonly ILogHelper _logger;

        public HP_Google(Platform platform, ILogHelper logger)
        {
            _platform = platform;
            _logger = logger;
        }

        public List<CloudContent> CloudContents { get; } = new List<CloudContent>();

        public bool SignedIn { get; private set; }

        public bool MoreItems => false;

        public bool NewsFeed { get; set; }

        public Task<bool> StartAuthentication(string clientId, string secret, string redirect_uri)
        {
            _logger?.LogInfo($"HP_Google {_platform}: Google sign-in is not available");
            SignedIn = false;
            return Task.FromResult(false);
        }

        public Task<CloudProfile> GetUserProfileAsync() => Task.FromResult<CloudProfile>(null);

        public void LogoutUser()
        {
            SignedIn = false;
            CloudContents.Clear();
        }

        public void CancelCurrentOperation()
        {
        }

        public Task<List<CloudContent>> GetItemsAsync(int pageSize, CloudContent selectedContainer = null) => Task.FromResult(new List<CloudContent>(CloudContents));

        public Task<List<CloudContent>> GetContainersAsync(int pageSize) => Task.FromResult(new List<CloudContent>());

        public Task<List<CloudContent>> GetMoreItemsAsync() => Task.FromResult(new List<CloudContent>());

        public Task<byte[]> DownloadItemAsync(CloudContent item) => Task.FromResult<byte[]>(null);
    }
}
