/*
 * Builds and parses the web view resource path that names a doc as baseUrl/docSetId/docId.
 */
using System;

namespace IXVEVO.Jarvis.DocProvider
{
    static class DocProviderResourceFormatter
    {
        public static string Encode(string baseUrl, string docSetId, string docId)
        {
            return $"{baseUrl}/{docSetId}/{docId}";
        }

        public static (string docSetId, string docId) Decode(string resource)
        {
            var split = resource.Split('/');
            return (split[split.Length - 2], split[split.Length - 1]);
        }
    }
}
