/*
 * Chooses the IdentityReader for a platform, or builds the fixed-value and search-by-GUID readers;
 * of these, only the GUID variant is public.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.ChangingData
{
    public static class IdentityReadersFactory
    {
        internal static IdentityReader Create(DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    return new MsSqlIdentityReader();

                case DatabaseServerType.PostgreSql:
                    return new PostgreSqlIdentityReader();

                case DatabaseServerType.Oracle:
                    return new OracleIdentityReader();

                default:
                    // Any platform other than SQL Server, PostgreSQL and Oracle is rejected, with
                    // its enum text as the message.
                    throw new System.PlatformNotSupportedException(platform.EnumToString());
            }
        }

        internal static IdentityReader CreateForFixedValue(object forFixedValue)
        {
            return new FixedValueIdentityReader(forFixedValue);
        }

        public static IdentityReader CreateByGuid(string idField, string guidField, System.Guid searchGuidValue)
        {
            // This reader does not use identity or sequence state; it looks the key up by the GUID
            // column value.
            return new SearchByGuidReader
            {
                IdField = idField,
                GuidField = guidField,
                SearchGuidValue = searchGuidValue
            };
        }
    }
}
