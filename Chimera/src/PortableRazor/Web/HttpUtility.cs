/*
 * Parses a URL query string into a name-to-value dictionary. The public overloads check arguments
 * and strip one leading '?'. The internal parser splits pairs on '&' and on the first '=', then
 * URL-decodes each part. The returned collection's ToString joins pairs back with '=' and '&'
 * without re-encoding them.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System;

namespace PortableRazor.Web
{
    public sealed class HttpUtility
    {
        public HttpUtility()
        { }

        public static Dictionary<string, string> ParseQueryString(string query)
        {
            return ParseQueryString(query, Encoding.UTF8);
        }

        public static Dictionary<string, string> ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // An empty query or a lone "?" gives an empty collection rather than an error.
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
            {
                return new HttpQSCollection();
            }
            if (query[0] == '?')
            {
                query = query.Substring(1);
            }

            var result = new HttpQSCollection();
            ParseQueryString(query, encoding, result);
            return result;
        }

        internal static void ParseQueryString(string query, Encoding encoding, Dictionary<string, string> result)
        {
            if (query.Length == 0)
            {
                return;
            }

            // The whole query is HTML-decoded before splitting, so "&amp;" becomes a pair
            // separator.
            string decoded = WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;

            while (namePos <= decodedLength)
            {
                int valuePos = -1, valueEnd = -1;
                // Scans one pair: valuePos lands just past the first '=' and the first '&' ends
                // the pair, so "a=b=c" maps a to "b=c".
                for (int q = namePos; q < decodedLength; q++)
                {
                    if (valuePos == -1 && decoded [q] == '=')
                    {
                        valuePos = q + 1;
                    }
                    else if (decoded [q] == '&')
                    {
                        valueEnd = q;
                        break;
                    }
                }

                if (first)
                {
                    first = false;
                    // A second leading '?' is skipped as well, so "??a=1" still yields the name
                    // "a".
                    if (decoded [namePos] == '?')
                        namePos++;
                }

                string name;
                // A pair with no '=' gets a null name and is not stored, since a Dictionary key
                // cannot be null.
                if (valuePos == -1)
                {
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    name = WebUtility.UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1));
                }
                // With no '&' left this is the last pair, and namePos -1 ends the loop once it is
                // stored. A trailing '&' causes one more empty pass that stores nothing.
                if (valueEnd < 0)
                {
                    namePos = -1;
                    valueEnd = decoded.Length;
                }
                else
                {
                    namePos = valueEnd + 1;
                }
                // UrlDecode also turns '+' into a space, so "q=a+b%21" gives "a b!".
                string value = WebUtility.UrlDecode(decoded.Substring(valuePos, valueEnd - valuePos));

                // A repeated name keeps both values joined with ',', so "a=1&a=2" gives "1,2".
                if (name != null)
                {
                    string existing;
                    result[name] = result.TryGetValue(name, out existing) ? existing + "," + value : value;
                }
                if (namePos == -1)
                    break;
            }
        }

        private sealed class HttpQSCollection : Dictionary<string, string>
        {
            public override string ToString()
            {
                // An empty collection gives "". Otherwise the trailing '&' left by the loop is
                // removed.
                if (Count == 0)
                    return "";
                StringBuilder sb = new StringBuilder();

                var names = Keys;
                foreach (string name in names)
                    sb.AppendFormat("{0}={1}&", name, this[name]);

                if (sb.Length > 0)
                    sb.Length--;
                return sb.ToString();
            }
        }
    }
}
