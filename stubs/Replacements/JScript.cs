// Small replacement for Microsoft.JScript's GlobalObject (Mono has no Microsoft.JScript): the two
// JavaScript global functions the product calls, with their ECMAScript rules.
using System;
using System.Text;

namespace Microsoft.JScript
{
    public static class GlobalObject
    {
        /// <summary>JavaScript escape(): %XX for Latin-1, %uXXXX above, letters, digits and @*_+-./ kept.</summary>
        public static string escape(object @string)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in Convert.ToString(@string))
            {
                if (char.IsLetterOrDigit(c) && c < 128 || "@*_+-./".IndexOf(c) >= 0) sb.Append(c);
                else if (c < 256) sb.AppendFormat("%{0:X2}", (int)c);
                else sb.AppendFormat("%u{0:X4}", (int)c);
            }
            return sb.ToString();
        }

        /// <summary>JavaScript encodeURIComponent(): UTF-8 %XX, letters, digits and -_.!~*'() kept.</summary>
        public static string encodeURIComponent(object encodedURIString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(Convert.ToString(encodedURIString)))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || "-_.!~*'()".IndexOf(c) >= 0)) sb.Append(c);
                else sb.AppendFormat("%{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
