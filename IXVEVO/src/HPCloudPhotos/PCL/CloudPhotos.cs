/*
 * Defines the contract and vocabulary for browsing cloud content: ICloudSource signs in, lists
 * containers and items one page at a time, continues paging, and downloads an item's bytes.
 * CloudService and ContentType both default to None (0).
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HPCloudPhotos.PCL
{
	public enum CloudService
	{
		None,
		GooglePhotos,
		GoogleDrive,
		Dropbox,
		Facebook,
		Instagram,
		OneDrive
	}

	public enum ContentType
	{
		None,
		AllPhotos,
		Album,
		Photo,
		Document,
		File,
		Folder
	}

	public interface ICloudSource
	{
		List<CloudContent> CloudContents { get; }
		bool SignedIn { get; }
		bool MoreItems { get; }
		bool NewsFeed { get; set; }

		Task<bool> StartAuthentication(string clientId, string secret, string redirect_uri);
		Task<CloudProfile> GetUserProfileAsync();
		void LogoutUser();
		void CancelCurrentOperation();

		Task<List<CloudContent>> GetItemsAsync(int pageSize, CloudContent selectedContainer = null);
		Task<List<CloudContent>> GetContainersAsync(int pageSize);
		/// <summary>
		/// This takes no page size or container, so the source itself has to hold whatever it
		/// continues from between calls.
		/// </summary>
		Task<List<CloudContent>> GetMoreItemsAsync();

		Task<byte[]> DownloadItemAsync(CloudContent item);
	}
}
