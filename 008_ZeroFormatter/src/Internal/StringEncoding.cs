/*
 * Shares one UTF-8 encoding that emits no byte-order mark.
 */
using System.Text;

namespace ZeroFormatter.Internal
{
    internal static class StringEncoding
    {
        public static Encoding UTF8 = new UTF8Encoding(false);
    }
}
