using System;
using System.Collections.Generic;

namespace Chimera.Common.Serialization.SoapScan {
    /// <summary>
    /// Reads the DIME message that RetrieveImage answers with: the first record holds the SOAP
    /// envelope, the records after it the image, possibly split into chunks.
    /// </summary>
    public static class SoapDimeHelper {
        private const int HeaderLength = 12;
        private const int MessageEndFlag = 0x02;
        private const int ChunkFlag = 0x01;

        /// <summary>
        /// Returns the image bytes that follow the SOAP record, or an empty array when the reply
        /// holds no DIME records or only the envelope.
        /// </summary>
        public static byte[] DeserializeSoapDime(byte[] message) {
            var image = new List<byte>();
            int offset = 0;
            bool inEnvelope = true;

            while (message != null && offset + HeaderLength <= message.Length) {
                int flags = message[offset];
                int optionsLength = (message[offset + 2] << 8) | message[offset + 3];
                int idLength = (message[offset + 4] << 8) | message[offset + 5];
                int typeLength = (message[offset + 6] << 8) | message[offset + 7];
                int dataLength = (message[offset + 8] << 24) | (message[offset + 9] << 16) |
                                 (message[offset + 10] << 8) | message[offset + 11];

                int dataStart = offset + HeaderLength + Padded(optionsLength) + Padded(idLength) + Padded(typeLength);
                if (dataLength < 0 || dataStart + dataLength > message.Length) {
                    break;
                }

                if (!inEnvelope) {
                    image.AddRange(new ArraySegment<byte>(message, dataStart, dataLength));
                }

                // A record without the chunk flag ends its payload, so the envelope's last chunk
                // hands over to the image.
                if ((flags & ChunkFlag) == 0) {
                    inEnvelope = false;
                }
                offset = dataStart + Padded(dataLength);

                if ((flags & MessageEndFlag) != 0) {
                    break;
                }
            }

            return image.ToArray();
        }

        private static int Padded(int length) {
            return (length + 3) & ~3;
        }
    }
}
