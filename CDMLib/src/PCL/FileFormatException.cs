/*
 * An IOException subtype thrown by settings loading when a file cannot be parsed or lacks its
 * expected root element.
 */
using System;

namespace CDMLib.PCL {
    internal class FileFormatException : System.IO.IOException {
        internal FileFormatException(Uri sourceUri, string message, Exception innerException)
            : base(message, innerException) {
            return;
        }
        internal FileFormatException(Uri sourceUri, string message)
            : base(message) {
            return;
        }
    }
}
