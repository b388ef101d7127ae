/*
 * String helpers: equality checks that use the invariant culture, and a splitter that breaks text
 * into words of letters and digits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FENLAVIA.ReSharperPlugin.Utils
{
    public static class StringUtil
    {
        public static bool EqualIgnoreCase(this string s1, string s2)
        {
            // Case-insensitive; two nulls compare equal, while null and a non-null string do not.
            // It can be called as an extension method.
            return string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public static bool Equal(string s1, string s2)
        {
            // Case-sensitive comparison under the invariant culture; two nulls compare equal.
            return string.Compare(s1, s2, StringComparison.InvariantCulture) == 0;
        }

        /// <summary>
        /// Splits only on whitespace and drops every other character that is not a letter or digit:
        /// "Hello, world 42!" gives Hello, world, 42, and "can't" gives cant. Runs of whitespace
        /// yield no empty words, and empty text yields an empty array.
        /// </summary>
        public static string[] GetWords(string text)
        {
            List<string> result = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach(char c in text)
            {
                if(char.IsWhiteSpace(c) && sb.Length> 0)
                {
                    result.Add(sb.ToString());
                    sb.Length = 0;
                }
                else if(char.IsLetterOrDigit(c))
                    sb.Append(c);
            }

            // Adds the last word when the text does not end in whitespace.
            if(sb.Length > 0)
                result.Add(sb.ToString());

            return result.ToArray();
        }
    }
}
