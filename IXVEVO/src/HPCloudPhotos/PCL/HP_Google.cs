// Stands in for the program's own Google Photos / Google Drive client (Google sign-in, then album,
// folder and item listing and download), which is missing. It does not talk to
// Google: sign-in answers "not signed in" (as when the user cancels), listings answer empty and
// nothing downloads, so the picker runs with "On my Mac" only.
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

		readonly Platform _platform;
		readonly ILogHelper _logHelper;

		public HP_Google(Platform platform, ILogHelper logHelper)
		{
			_platform = platform;
			_logHelper = logHelper;
			CloudContents = new List<CloudContent>();
		}

		public List<CloudContent> CloudContents { get; private set; }
		public bool SignedIn { get; private set; }
		public bool MoreItems => false;
		public bool NewsFeed { get; set; }

		public Task<bool> StartAuthentication(string clientId, string secret, string redirect_uri)
		{
			_logHelper?.LogInfo("Google " + _platform + " sign-in is not available; not signed in.");
			SignedIn = false;
			return Task.FromResult(false);
		}

		public Task<CloudProfile> GetUserProfileAsync()
		{
			return Task.FromResult<CloudProfile>(null);
		}

		public void LogoutUser()
		{
			SignedIn = false;
			CloudContents.Clear();
		}

		public void CancelCurrentOperation()
		{
		}

		public Task<List<CloudContent>> GetItemsAsync(int pageSize, CloudContent selectedContainer = null)
		{
			return Task.FromResult(new List<CloudContent>());
		}

		public Task<List<CloudContent>> GetContainersAsync(int pageSize)
		{
			return Task.FromResult(new List<CloudContent>());
		}

		public Task<List<CloudContent>> GetMoreItemsAsync()
		{
			return Task.FromResult(new List<CloudContent>());
		}

		public Task<byte[]> DownloadItemAsync(CloudContent item)
		{
			return Task.FromResult<byte[]>(null);
		}
	}
}
