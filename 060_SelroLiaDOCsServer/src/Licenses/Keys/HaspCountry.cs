/*
 * Country codes as single-bit ushort flags, each a distinct power of two from 1 to 0x400, so
 * several can be combined with OR and tested with AND.
 */
namespace SelroLia.DOCs.Server.Licenses.Keys
{
    static class HaspCountry
    {
        internal const ushort CHINA_COUNTRY = 1;
        internal const ushort USA_COUNTRY = 2;
        internal const ushort RUSSIA_COUNTRY = 4;
        internal const ushort ROMANIA_COUNTRY = 8;
        internal const ushort GERMANY_COUNTRY = 0x10;
        internal const ushort ENGLAND_COUNTRY = 0x20;
        internal const ushort ITALY_COUNTRY = 0x40;
        internal const ushort POLAND_COUNTRY = 0x80;
        internal const ushort KOREA_COUNTRY = 0x100;
        internal const ushort JAPAN_COUNTRY = 0x200;
        /// <summary>
        /// Example: USA_COUNTRY | RUSSIA_COUNTRY gives 6.
        /// </summary>
        internal const ushort CZECH_COUNTRY = 0x400;
    }
}
