/*
 * Extension whose method passes the string to StringBuilder.Append and returns the same builder.
 */
using System.Linq;
using System.Text;

namespace InteractiveGameClientWPF.Extension
{
    internal static class StringBuilderExtension
    {
        internal static StringBuilder AppendWithEncode(this StringBuilder sb, string s)
        {
            return sb.Append(s);
        }
    }
}
