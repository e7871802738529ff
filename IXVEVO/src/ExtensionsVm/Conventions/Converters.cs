using System;
using System.Text;

namespace IXVEVO.ExtensionsVm.Conventions
{
    /// <summary>
    /// Base64 helpers for the payloads exchanged with the onboarding service.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// The UTF-8 bytes of the text as Base64; null stays null.
        /// </summary>
        public static string ToBase64String(this string text)
        {
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static bool IsBase64String(this string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length % 4 != 0)
            {
                return false;
            }
            return Convert.TryFromBase64String(text, new byte[text.Length], out _);
        }
    }
}
