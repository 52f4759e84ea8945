/*
 * Describes database-specific types as enums nested per platform, each tagged with
 * DatabasePlatform for MSSQL or Oracle; a trailing Count takes the number of members before it, 1
 * for xRefsIntArrayTable and 7 for T_FullAccessRight.
 */
#pragma warning disable SA1600 // Elements should be documented

using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects
{
    public static class SystemTypes
    {
        public static class SqlServer
        {
            [DatabasePlatform(DatabaseEngine.MSSQL)]
            public enum xRefsIntArrayTable
            {
                value,
                Count,
            }
        }

        public static class Oracle
        {
            [DatabasePlatform(DatabaseEngine.Oracle)]
            public enum T_FullAccessRight
            {
                ONE_, // INS
                TWO_, // UPD
                THREE_, // DEL
                FOUR_, // INV
                FIVE_, // COM
                SIX_, // VIE
                SEVEN_, // SIG
                Count,
            }
        }
    }
}
