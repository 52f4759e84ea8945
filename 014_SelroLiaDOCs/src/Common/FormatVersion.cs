/*
 * Integer format numbers for stored, served and exchanged data; Database and Server hold the same
 * value.
 */
namespace SelroLia.DOCs.Common
{
    public static class FormatVersion
    {
        public const int Database = 180003000;
        public const int DatabaseUserSettings = 71;
        public const int Server = 180003000;
        public const int FileServer = 19;
        public const int ExchangeFile = 17003;
        public const int FilePreview = 4;
        public const int Profiler = 15000;
    }
}
