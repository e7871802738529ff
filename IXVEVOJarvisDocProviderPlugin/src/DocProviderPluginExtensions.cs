/*
 * Copies the unread rest of a stream into a new byte array.
 */
using System;
using System.IO;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public static class DocProviderPluginExtensions
    {
        public static byte[] StreamToByteArray(this Stream input)
        {
            // A null stream yields an empty array instead of throwing.
            if (input == null)
            {
                return Array.Empty<byte>();
            }

            var buffer = new byte[16 * 1024];
            using var ms = new MemoryStream();
            int read;
            // Reading starts at the current position and continues in 16 KiB chunks until Read
            // returns 0.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }

            return ms.ToArray();
        }
    }
}
