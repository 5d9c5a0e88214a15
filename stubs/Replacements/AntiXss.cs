// Small replacement for the Microsoft Anti-Cross Site Scripting Library (not served here): the
// encoders the product calls, each encoding every character outside a safe set.
using System.Globalization;
using System.Text;

namespace Microsoft.Security.Application
{
    public static class AntiXss
    {
        private static bool Safe(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_';
        }

        private static string Encode(string input, string format)
        {
            if (input == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in input)
            {
                if (Safe(c)) sb.Append(c);
                else sb.AppendFormat(CultureInfo.InvariantCulture, format, (int)c);
            }
            return sb.ToString();
        }

        public static string HtmlEncode(string input) { return Encode(input, "&#{0};"); }
        public static string XmlEncode(string input) { return Encode(input, "&#{0};"); }

        /// <summary>UTF-8 bytes of unsafe characters as %XX.</summary>
        public static string UrlEncode(string input)
        {
            if (input == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in input)
            {
                if (Safe(c) && c != ' ') sb.Append(c);
                else foreach (byte b in Encoding.UTF8.GetBytes(c.ToString())) sb.AppendFormat("%{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
