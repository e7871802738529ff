using System;
using Pdsmq.PCL.Properties;

namespace CDMLib.PCL {
    /// <summary>
    /// Argument checks shared by the library: each throws the matching ArgumentException when the
    /// check fails and returns quietly otherwise.
    /// </summary>
    internal static class ThrowIf {
        internal static void ParamNull(object value, string paramName) {
            if (value == null) {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// A service address must be absolute and use http or https.
        /// </summary>
        internal static void ParamInvalid(Uri value, string paramName) {
            ParamNull(value, paramName);
            if (!value.IsAbsoluteUri) {
                throw new ArgumentException(string.Format(Resources.Arg1IsRelativeUri, value), paramName);
            }
            if (value.Scheme != Uri.UriSchemeHttp && value.Scheme != Uri.UriSchemeHttps) {
                throw new ArgumentException(string.Format(Resources.Arg1IsNotSupportedScheme, value.Scheme), paramName);
            }
        }
    }
}
