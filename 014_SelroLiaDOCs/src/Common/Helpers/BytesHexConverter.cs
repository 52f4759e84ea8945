/*
 * Converts bytes to uppercase hex text using a table built once. Each table entry packs a byte's
 * two hex characters into one uint.
 */
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers
{
    public static class BytesHexConverter
    {
        private static uint[] CreateLookup32()
        {
            var result = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2");
                // The first character sits in the low 16 bits and the second above it. For 0xAB
                // the entry is 'A' + ('B' << 16).
                result[i] = ((uint)s[0]) + ((uint)s[1] << 16);
            }
            return result;
        }

        private static readonly uint[] _lookup32 = CreateLookup32();

        public static string BytesToHex(byte[] bytes)
        {
            uint[] lookup32 = _lookup32;
            // The output has two characters per byte, so an empty array gives an empty string.
            var result = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                uint val = lookup32[bytes[i]];
                result[2 * i] = (char)val;
                result[2 * i + 1] = (char)(val >> 16);
            }
            return new string(result);
        }
    }
}
