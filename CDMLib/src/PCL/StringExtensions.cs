/*
 * String helpers; each rejects null arguments through ThrowIf before doing its work.
 */
using System;
using System.Text;

namespace CDMLib.PCL {
    internal static class StringExtensions {
        /// <summary>
        /// Inserts a space wherever a lowercase letter is followed by an uppercase one:
        /// "camelCaseText" becomes "camel Case Text", while "HTTPServer" is unchanged because no
        /// lowercase letter precedes an uppercase one.
        /// </summary>
        internal static string CamelCaseToHuman(this string instance) {
            ThrowIf.ParamNull(instance, nameof(instance));

            StringBuilder sb = new StringBuilder();
            bool prevLower;
            for (int i = 0; i < instance.Length; i++) {
                char charI = instance[i];
                sb.Append(charI);
                prevLower = char.IsLower(charI);
                if (prevLower && i + 1 < instance.Length && char.IsUpper(instance[i + 1])) {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// An empty value always matches, since IndexOf returns 0 for it.
        /// </summary>
        public static bool Contains(this string instance, string value, StringComparison comparisonType) {
            ThrowIf.ParamNull(instance, nameof(instance));
            ThrowIf.ParamNull(value, nameof(value));

            return instance.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Tracks nesting depth and fails as soon as a closer has no opener: "(a))(" fails at the
        /// second ")" even though the counts are equal.
        /// </summary>
        internal static bool IsBalanced(this string instance, char startChar, char endChar) {
            ThrowIf.ParamNull(instance, nameof(instance));

            if (startChar == endChar) {
                throw new ArgumentOutOfRangeException(nameof(endChar));
            }
            int count = 0;
            foreach (char c in instance) {
                if (c == startChar) {
                    count++;
                }
                else if (c == endChar) {
                    count--;
                }
                if (count < 0) {
                    return false;
                }
            }
            return count == 0;
        }

        /// <summary>
        /// Replaces each occurrence of any listed character with one replaceWith: "a/b:c" with '/'
        /// and ':' gives "a_b_c". An empty array makes Split break on whitespace instead.
        /// </summary>
        internal static string ReplaceAny(this string instance, char[] illegalChars, char replaceWith = '_') {
            ThrowIf.ParamNull(instance, nameof(instance));
            ThrowIf.ParamNull(illegalChars, nameof(illegalChars));

            var parts = instance.Split(illegalChars);
            return string.Join(replaceWith.ToString(), parts);
        }
    }
}
