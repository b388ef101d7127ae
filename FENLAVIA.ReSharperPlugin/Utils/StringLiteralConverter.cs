/*
 * Converts between C# literal source text and the characters it denotes. UnescapeStringLiteral and
 * UnescapeCharLiteral check the surrounding quotes, then hand the inner text to UnescapeLiteral,
 * which decodes backslash escapes, or to UnescapeVerbatimLiteral, which only collapses doubled
 * quotes. Hex and Unicode escapes are measured by GetEscapeSequence through three wrappers that
 * fix the allowed digit counts. Escape goes the other way for a fixed set of control characters.
 * Malformed input surfaces as InvalidOperationException from the quote checks and as
 * UnrecognizedEscapeSequence from the escape decoder.
 */
using System;
using System.Text;

namespace FENLAVIA.ReSharperPlugin.Utils
{
    internal class StringLiteralConverter
    {
        /// <summary>
        /// A null value yields an empty string; any other text must end in a quote and begin with
        /// @" or ", else InvalidOperationException is thrown. Verbatim literals skip two leading
        /// characters and regular ones skip one, and both drop the closing quote.
        /// </summary>
        public static string UnescapeStringLiteral(string value)
        {
            if (value != null)
            {
                if (value.EndsWith("\""))
                {
                    if (value.StartsWith(@"@"""))
                        return UnescapeVerbatimLiteral(value, 2, 1);

                    if (value.StartsWith("\""))
                        return UnescapeLiteral(value, 1, 1);
                }

                throw new InvalidOperationException("Invalid C# string literal.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Character literals follow the same contract: null gives an empty string, text that does
        /// not both start and end with ' throws, and the inner text is decoded with the regular
        /// escape rules.
        /// </summary>
        public static string UnescapeCharLiteral(string value)
        {
            if (value != null)
            {
                if (value.EndsWith("'") && value.StartsWith("'"))
                    return UnescapeLiteral(value, 1, 1);

                throw new InvalidOperationException("Invalid C# character literal.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Unescapes string.
        /// </summary>
        /// <param name="start">Start offset.</param>
        /// <param name="end">End offset.</param>
        /// <exception cref="UnrecognizedEscapeSequence">Universal character name, decimal digit, 
        /// or any specific or implicit members of the basic source character set contained in an 
        /// escape sequence corresponds to an unrecognizable member of the basic character set.</exception>
        public static string UnescapeLiteral(string value, int start, int end)
        {
            if (value == null)
                return string.Empty;

            // start and end are counts of characters cut from each side, so valueLength is the
            // exclusive end index: for the four-character text "ab" including its quotes, start 1
            // and end 1 give valueLength 3, and the loop reads indexes 1 and 2.
            int valueLength = value.Length - end;
            StringBuilder builder = new StringBuilder(valueLength - start);

            for (int i = start; i < valueLength; i++)
            {
                char ch = value[i];

                int next = i + 1;
                // A backslash that is the last character before the cut-off has no escape letter
                // after it and is copied as is.
                if (ch == '\\' && next < valueLength)
                {
                    char nextChar = value[next];
                    switch (nextChar)
                    {
                        case '0':
                            builder.Append('\0');
                            // Each simple escape consumes two characters: i++ moves onto the
                            // letter and the loop increment moves past it.
                            i++;
                            break;

                        case 'a':
                            builder.Append('\a');
                            i++;
                            break;

                        case 'b':
                            builder.Append('\b');
                            i++;
                            break;

                        case 'f':
                            builder.Append('\f');
                            i++;
                            break;

                        case 'v':
                            builder.Append('\v');
                            i++;
                            break;

                        case 'n':
                            builder.Append('\n');
                            i++;
                            break;

                        case 'r':
                            builder.Append('\r');
                            i++;
                            break;

                        case 't':
                            builder.Append('\t');
                            i++;
                            break;

                        case '"':
                        case '\'':
                        case '\\':
                            builder.Append(nextChar);
                            i++;
                            break;

                        case 'x':
                            try
                            {
                                CharSequence hexEscapeSequence = GetHexEscapeSequence(value, next + 1);
                                // The character the hex digits denote is appended, so "\x41"
                                // yields "A".
                                builder.Append(hexEscapeSequence.Value);
                                // i moves onto the last hex digit and the loop increment steps
                                // past it; with two hex digits, i advances by 3 for the x plus
                                // both digits.
                                i += hexEscapeSequence.Hex.Length + 1;
                            }
                            catch (Exception)
                            {
                                throw new UnrecognizedEscapeSequence(@"Unrecognized escape sequence: \x.", i, 2);
                            }
                            break;

                        case 'u':
                            try
                            {
                                CharSequence uEscapeSequence = GetUnicodeSmallEscapeSequence(value, next + 1);
                                builder.Append(uEscapeSequence.Value);
                                i += uEscapeSequence.Hex.Length + 1;
                            }
                            catch (Exception)
                            {
                                throw new UnrecognizedEscapeSequence(@"Unrecognized escape sequence: \u.", i, 2);
                            }
                            break;

                        case 'U':
                            try
                            {
                                // \U requires exactly eight hex digits.
                                CharSequence capitalUEscapeSequence = GetUnicodeLargeEscapeSequence(value, next + 1);
                                builder.Append(capitalUEscapeSequence.Value);
                                i += capitalUEscapeSequence.Hex.Length + 1;
                            }
                            catch (Exception)
                            {
                                throw new UnrecognizedEscapeSequence(@"Unrecognized escape sequence: \U.", i, 2);
                            }
                            break;

                        // string
                        case 's':
                        // regex
                        case 'q':
                        case 'o':
                        case 'p':
                        case 'w':
                        default:
                            // Every other character after a backslash, including the letters
                            // listed above, is rejected, and that character is named in the
                            // message.
                            throw new UnrecognizedEscapeSequence(
                                string.Format(@"Unrecognized escape sequence: \{0}.", nextChar), i, 2);
                    }
                }
                else
                {
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Unescapes verbatim string.
        /// </summary>
        /// <param name="start">Start offset.</param>
        /// <param name="end">End offset.</param>
        public static string UnescapeVerbatimLiteral(string value, int start, int end)
        {
            if (value == null)
                return string.Empty;

            // Uses the same start/end cut as UnescapeLiteral. Backslashes are copied unchanged and
            // a doubled quote becomes one, so @"a""b" yields a"b.
            int valueLength = value.Length - end;
            StringBuilder builder = new StringBuilder(valueLength - start);
            for (int i = start; i < valueLength; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    case '"':
                        if (i + 1 < valueLength && value[i + 1] == '\"')
                        {
                            builder.Append('\"');
                            i++;
                        }
                        else
                        {
                            // A lone quote inside the cut range is copied as it stands.
                            builder.Append(ch);
                        }

                        break;

                    default:
                        builder.Append(ch);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets hex escape string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="start">Start offset.</param>
        /// <returns></returns>
        public static CharSequence GetHexEscapeSequence(string value, int start)
        {
            // \x accepts from one to four hex digits.
            return GetEscapeSequence(value, start, 1, 4);
        }

        /// <summary>
        /// Gets unicode smallest u escape string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="start">Start offset.</param>
        /// <returns></returns>
        public static CharSequence GetUnicodeSmallEscapeSequence(string value, int start)
        {
            return GetEscapeSequence(value, start, 4, 4);
        }

        /// <summary>
        /// Gets unicode capital U escape string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="start">Start offset.</param>
        /// <returns></returns>
        public static CharSequence GetUnicodeLargeEscapeSequence(string value, int start)
        {
            return GetEscapeSequence(value, start, 8, 8);
        }

        private static CharSequence GetEscapeSequence(string value, int start, int min, int max)
        {
            // Scans from start up to the end of the whole string, not the cut range, counting hex
            // digits of either case until max is reached or a non-digit appears.
            int length = value.Length;
            int count = 0;
            for (int i = start; i < length; i++)
            {
                if (count == max)
                    break;

                char ch = value[i];
                if ((ch >= '0') && (ch <= '9') || (ch >= 'A') && (ch <= 'F') || (ch >= 'a') && (ch <= 'f'))
                {
                    count++;
                    continue;
                }

                break;
            }

            if (!(count >= min) || !(count <= max))
                throw new InvalidOperationException("Unrecognized escape sequence");

            return new CharSequence(value.Substring(start, count));
        }

        public static string Escape(string value)
        {
            // Null yields an empty string; otherwise each character is replaced by Escape(char),
            // so the output is at least as long as the input.
            if (value != null)
            {
                int length = value.Length;
                StringBuilder builder = new StringBuilder(length);

                for (int i = 0; i < length; i++)
                {
                    char ch = value[i];
                    builder.Append(Escape(ch));
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        public static string Escape(char c)
        {
            // Only the eight control characters below become two-character escapes, such as \n for
            // a line feed; every other character, quotes and backslashes included, is returned as
            // a one-character string.
            switch (c)
            {
                case '\0':
                    return @"\0";

                case '\a':
                    return @"\a";

                case '\b':
                    return @"\b";

                case '\f':
                    return @"\f";

                case '\v':
                    return @"\v";

                case '\n':
                    return @"\n";

                case '\r':
                    return @"\r";

                case '\t':
                    return @"\t";

                default:
                    return c.ToString();
            }
        }
    }
}
