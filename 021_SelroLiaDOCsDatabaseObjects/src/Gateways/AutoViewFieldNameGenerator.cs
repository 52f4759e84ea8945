/*
 * Builds the column name of an extended parameter inside an auto view. The name is the parameter
 * key's numeric id, quoted by the matching platform's forced-bracket helper.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Генератор имен полей представления
    /// </summary>
    internal static class AutoViewFieldNameGenerator
    {
        public static string Generate(DatabaseServerType platform, ExtendedParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
            {
                throw new ArgumentNullException(nameof(parameterInfo));
            }

            // The key id alone forms the name, so id 15 becomes "15" before quoting.
            string fieldName = $"{parameterInfo.Key.Id}";

            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    return MsSqlExtensions.AddBracketsForced(fieldName);

                case DatabaseServerType.PostgreSql:
                    return PostgreSqlExtensions.AddBracketsForced(fieldName);

                case DatabaseServerType.Oracle:
                    return OracleExtensions.AddBracketsForced(fieldName);

                // Any platform other than these three is rejected rather than given an unquoted
                // name.
                default:
                    throw new PlatformNotSupportedException($"{platform}");
            }
        }
    }
}
