/*
 * Holds the payload for adding one document: base64 content, file name and media type, all
 * required to be non-blank.
 */
namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class NewDocData
    {
        public string Data { get; set; }
        public string FileName { get; set; }
        public string MediaType { get; set; }
    }
}
