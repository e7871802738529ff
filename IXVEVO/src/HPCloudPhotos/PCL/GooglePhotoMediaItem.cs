/*
 * Plain data classes that Newtonsoft.Json fills from Google Photos media-item listings and Google
 * Drive file, folder and folder-child listings. Each property is bound to its JSON key through
 * JsonProperty, so the C# member names don't have to match the wire names. The list types each
 * hold one page of items together with a nextPageToken, the cursor those listings use for the next
 * page. A key missing from the JSON leaves its property at its default: null for strings and
 * lists, false for bools.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace HPCloudPhotos.PCL
{
    public class GooglePhotoMediaItem
    {
        [JsonProperty("id")]
        public string id { get; set; } 
        [JsonProperty("productUrl")]
        public string productUrl { get; set; } 
        [JsonProperty("baseUrl")]
        public string baseUrl { get; set; } 
        [JsonProperty("mimeType")]
        public string mimeType { get; set; } 
        [JsonProperty("mediaMetadata")]
        public MediaMetaData mediaMetadata { get; set; } 
        [JsonProperty("filename")]
        public string filename { get; set; } 
    }
    public class GooglePhotoMediaItemsList
    {
        /// <summary>
        /// Null, not empty, when the response carries no mediaItems key, so callers must null-check
        /// before iterating.
        /// </summary>
        [JsonProperty("mediaItems")]
        public List<GooglePhotoMediaItem> mediaItems { get; set; }
        [JsonProperty("nextPageToken")]
        public string nextPageToken { get; set; } 
    }
    public class GoogleDriveFileItem
    {
        [JsonProperty("kind")]
        public string kind { get; set; } 
        [JsonProperty("id")]
        public string id { get; set; } 
        [JsonProperty("name")]
        public string name { get; set; } 
        [JsonProperty("mimeType")]
        public string mimeType { get; set; } 
    }
    public class GoogleDriveFolderItem
    {
        [JsonProperty("kind")]
        public string kind { get; set; } 
        [JsonProperty("id")]
        public string id { get; set; } 
        /// <summary>
        /// This type binds "title", "thumbnailLink" and "downloadUrl" rather than "name", so it
        /// fits a different response shape than GoogleDriveFileItem.
        /// </summary>
        [JsonProperty("title")]
        public string title { get; set; } 
        [JsonProperty("thumbnailLink")]
        public string thumbnailLink { get; set; } 
        [JsonProperty("downloadUrl")]
        public string downloadUrl { get; set; } 
        [JsonProperty("mimeType")]
        public string mimeType { get; set; } 
    }

    public class GoogleDriveFileItemsList
    {
        [JsonProperty("kind")]
        public string kind { get; set; } 
        [JsonProperty("nextPageToken")]
        public string nextPageToken { get; set; } 
        [JsonProperty("incompleteSearch")]
        public bool incompleteSearch { get; set; } 
        [JsonProperty("files")]
        public List<GoogleDriveFileItem> files { get; set; }
    }

    public class GoogleDriveFolderChild
    {
        [JsonProperty("kind")]
        public string kind { get; set; }

        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("selfLink")]
        public string selfLink { get; set; }

        [JsonProperty("childLink")]
        public string childLink { get; set; }
    }

    public class GoogleDriveFolderChildrenList
    {
        [JsonProperty("kind")]
        public string kind { get; set; }

        [JsonProperty("eTag")]
        public string eTag { get; set; }

        [JsonProperty("selfLink")]
        public string selfLink { get; set; }

        [JsonProperty("nextPageToken")]
        public string nextPageToken { get; set; }

        [JsonProperty("nextLink")]
        public string nextLink { get; set; }

        /// <summary>
        /// Each child holds only the child's id and links, not its name or type.
        /// </summary>
        [JsonProperty("items")]
        public List<GoogleDriveFolderChild> items { get; set; }
    }
}
