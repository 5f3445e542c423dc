// Stand-in for ILOG.J2CsMapping.Util, the converter's replacements for java.lang.String and
// Integer helpers, java.util.StringTokenizer and java.util.Iterator. Written from the calls in
// seldelio.sm3.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ILOG.J2CsMapping.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// Java's String.getBytes() with UTF-8 as the default charset.
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] GetBytes(string value, string charsetName)
        {
            return Encoding.GetEncoding(charsetName).GetBytes(value);
        }

        /// <summary>
        /// Java's new String(byte[]) with UTF-8 as the default charset.
        /// </summary>
        public static string NewString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Java's String.format for the conversions %d, %s, %x and %X with flags and width, for
        /// example "0x%04x" of 10 gives "0x000a".
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            int next = 0;
            return Regex.Replace(format, "%([-0]?)(\\d*)([dsxX%])", match =>
            {
                string conversion = match.Groups[3].Value;
                if (conversion == "%")
                    return "%";
                object arg = args[next++];
                string text;
                if (conversion == "x" || conversion == "X")
                {
                    text = Convert.ToString(Convert.ToInt64(arg) & (arg is long ? -1L : 0xFFFFFFFFL), 16);
                    if (conversion == "X")
                        text = text.ToUpperInvariant();
                }
                else
                {
                    text = Convert.ToString(arg, CultureInfo.InvariantCulture);
                }
                int width = match.Groups[2].Value.Length == 0 ? 0 : int.Parse(match.Groups[2].Value);
                string flag = match.Groups[1].Value;
                if (flag == "-")
                    return text.PadRight(width);
                return text.PadLeft(width, flag == "0" ? '0' : ' ');
            });
        }
    }

    public static class NumberFormatProvider
    {
        /// <summary>
        /// Java parses numbers the same way in every locale.
        /// </summary>
        public static readonly IFormatProvider NumberFormat = CultureInfo.InvariantCulture;
    }

    public static class IlNumber
    {
        public static string ToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Java's Integer.toString(value, radix): lower-case digits with a leading minus sign for a
        /// negative value, for example -26 in radix 16 gives "-1a".
        /// </summary>
        public static string ToString(int value, int radix)
        {
            long magnitude = Math.Abs((long)value);
            string digits = "";
            do
            {
                digits = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(magnitude % radix)] + digits;
                magnitude /= radix;
            } while (magnitude > 0);
            return value < 0 ? "-" + digits : digits;
        }
    }

    /// <summary>
    /// Java's StringTokenizer: tokens separated by any of the delimiter characters, with empty
    /// tokens skipped.
    /// </summary>
    public class StringTokenizer
    {
        private readonly string[] m_tokens;
        private int m_position;

        public StringTokenizer(string text, string delimiters)
        {
            m_tokens = text.Split(delimiters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        public bool HasMoreTokens()
        {
            return m_position < m_tokens.Length;
        }

        public string NextToken()
        {
            if (!HasMoreTokens())
                throw new InvalidOperationException("no more tokens");
            return m_tokens[m_position++];
        }
    }

    /// <summary>
    /// Java's Iterator over a .NET enumerator.
    /// </summary>
    public class IteratorAdapter
    {
        private readonly IEnumerator m_enumerator;

        public IteratorAdapter(IEnumerator enumerator)
        {
            m_enumerator = enumerator;
        }

        /// <summary>
        /// The next element, or null at the end.
        /// </summary>
        public object Next()
        {
            return m_enumerator.MoveNext() ? m_enumerator.Current : null;
        }
    }
}
