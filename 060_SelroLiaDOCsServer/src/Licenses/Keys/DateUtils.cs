/*
 * Unpacks a 16-bit packed date: day from bits 11–15, month from bits 7–10, year from bits 0–6.
 */
namespace SelroLia.DOCs.Server.Licenses.Keys
{
    internal static class DateUtils
    {
        public static int ProtectGetDay(ushort Date) => Date >> 11;

        public static int ProtectGetMonth(ushort Date) => (Date & 0x7FF) >> 7;

        public static int ProtectGetYear(ushort Date) => Date & 0x07F;
    }
}
