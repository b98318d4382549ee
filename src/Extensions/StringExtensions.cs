/*
 * Extension methods on string that encode to and decode from Base64 in a chosen encoding, UTF-8 by
 * default, and that cut text before or after a marker. Null or empty input comes back as it was,
 * except that TryParseBase64 also reports false for it.
 */
using System;
using System.Text;

namespace MonitoringAgent.JMX.App.Extensions
{
    public static class StringExtensions
    {
        public static string ToBase64(this string text)
        {
            return ToBase64(text, Encoding.UTF8);
        }

        /// <summary>
        /// Turns the text into bytes in the given encoding and then into Base64. For example, "hi"
        /// in UTF-8 gives "aGk=".
        /// </summary>
        public static string ToBase64(this string text, Encoding encoding)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            byte[] textAsBytes = encoding.GetBytes(text);
            string base64 = Convert.ToBase64String(textAsBytes);
            return base64;
        }

        public static bool TryParseBase64(this string text, out string decodedText)
        {
            return TryParseBase64(text, Encoding.UTF8, out decodedText);
        }

        /// <summary>
        /// Null or empty input returns false and hands the input back. Malformed Base64, or bytes
        /// the encoding cannot decode, return false with null output, so check the return value
        /// before using decodedText.
        /// </summary>
        public static bool TryParseBase64(this string text, Encoding encoding, out string decodedText)
        {
            if (string.IsNullOrEmpty(text))
            {
                decodedText = text;
                return false;
            }

            try
            {
                byte[] textAsBytes = Convert.FromBase64String(text);
                decodedText = encoding.GetString(textAsBytes);
                return true;
            }
            catch (Exception)
            {
                decodedText = null;
                return false;
            }
        }

        /// <summary>
        /// Gets the until.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="stopAt">The stop at.</param>
        /// <returns></returns>
        public static string GetUntil(this string text, string stopAt)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Uses an ordinal search. A match at index 0 and no match (-1) both return the
                // whole text. For example, "host:8080" with ":" gives "host".
                int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (charLocation > 0)
                {
                    return text.Substring(0, charLocation);
                }
            }

            return text;
        }

        /// <summary>
        /// Covert all chars after a char. 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startAfter"></param>
        /// <returns></returns>
        public static string GetAfter(this string text, string startAfter)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // Returns everything after the first character of the first match, so "key=value"
                // with "=" gives "value". With no match, IndexOf gives -1, plus 1 is 0, and the
                // whole text is returned.
                var response = text.Substring(text.IndexOf(startAfter) + 1);
                return response;
            }
            return text;
        }

    }
}
