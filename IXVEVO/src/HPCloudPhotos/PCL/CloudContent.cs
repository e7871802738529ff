using System.IO;

namespace HPCloudPhotos.PCL
{
    /// <summary>
    /// One item or container of a cloud source: a photo, document, file, album or folder.
    /// </summary>
    public class CloudContent
    {
        public string Name { get; set; }

        public ContentType Type { get; set; }

        /// <summary>
        /// Where the item is read from.
        /// </summary>
        public string BaseUrl { get; set; }

        public Stream IconStream { get; set; }

        /// <summary>
        /// Photos, documents and files can be downloaded; albums and folders only listed.
        /// </summary>
        public bool IsDownloadable => Type == ContentType.Photo || Type == ContentType.Document || Type == ContentType.File;
    }
}
