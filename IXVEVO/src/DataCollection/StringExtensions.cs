namespace IXVEVO.DataCollection
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text with its first character in lower case, e.g. "AppFlow" gives "appFlow".
        /// </summary>
        public static string FirstCharToLower(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }
    }
}
