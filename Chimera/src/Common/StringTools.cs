/*
 * Extension helpers that turn collections into single display strings.
 */
using System.Collections.Generic;
using System.Linq;


namespace Chimera.Common
{
    internal static class StringTools
    {
        public static string QuoteAndJoin(this IEnumerable<string> filenames)
		{
			// For example, ["a", "b"] becomes "a", "b" with each name wrapped in double quotes.
			return string.Join(", ", filenames.Select(name => "\"" + name + "\""));
		}

        public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return "{" + string.Join(",", dictionary.Select(kv => kv.Key.ToString() + "=" + kv.Value.ToString()).ToArray()) + "}";
        }
    }

}
