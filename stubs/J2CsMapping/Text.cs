// Stand-in for ILOG.J2CsMapping.Text, the converter's replacements for java.text.MessageFormat
// and String.split. Written from the calls in seldelio.sm3.
using System;
using System.Text.RegularExpressions;

namespace ILOG.J2CsMapping.Text
{
    public static class MessageFormat
    {
        /// <summary>
        /// Fills the positional arguments {0}, {1}, ... into the pattern.
        /// </summary>
        public static string Format(string pattern, params object[] arguments)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, pattern, arguments);
        }
    }

    public static class RegExUtil
    {
        /// <summary>
        /// Java's String.split: splits around matches of the regular expression and drops the
        /// empty strings at the end.
        /// </summary>
        public static string[] Split(string input, string regex)
        {
            if (input.Length == 0)
                return new string[] { "" };
            string[] parts = Regex.Split(input, regex);
            int count = parts.Length;
            while (count > 0 && parts[count - 1].Length == 0)
                count--;
            Array.Resize(ref parts, count);
            return parts;
        }
    }
}
