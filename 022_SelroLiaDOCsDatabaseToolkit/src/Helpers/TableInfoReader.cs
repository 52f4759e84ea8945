/*
 * Loads a table's structure description. It builds a resource name from the table and category,
 * fetches the platform-specific script from Repository, runs it through the target database's SQL
 * preprocessor, and deserializes the resulting XML into TableInfo. The Read overloads take the
 * platform from the gateway. ForcedRead falls back to the SqlServer copy when the platform's own
 * resource is missing or empty. A null category argument is replaced by the category looked up for
 * the table.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers
{
    public static class TableInfoReader
    {
        private const string _tableExtension = "tbl";

        public static TableInfo Read<T>(DatabaseGateway database, T table, string tableCategory) where T : Enum
        {
            // Only null triggers the lookup; an empty string is kept and leads to the resource
            // path without a category.
            string categoryName = tableCategory ?? TableCategoryReader.GetTableCategoryName(table);

            return InternalRead(database.DatabaseServer, database, table.ToString(), categoryName);
        }

        public static TableInfo Read(DatabaseGateway database, string tableName, string tableCategory)
        {
            string categoryName = tableCategory ?? TableCategoryReader.GetTableCategoryName(tableName);

            return InternalRead(database.DatabaseServer, database, tableName, categoryName);
        }

        public static TableInfo ForcedRead(DatabaseGateway database, string tableName, string tableCategory)
        {
            string categoryName = tableCategory ?? TableCategoryReader.GetTableCategoryName(tableName);

            // The fallback runs only when the first read returned null because no script was found
            // for the gateway's platform.
            return InternalRead(database.DatabaseServer, database, tableName, categoryName) ??
                   InternalRead(DatabaseServerType.SqlServer, database, tableName, categoryName);
        }

        private static TableInfo InternalRead(DatabaseServerType platform, DatabaseGateway destDatabase, string tableName, string tableCategoryName)
        {
            if (destDatabase == null)
            {
                throw new ArgumentNullException(nameof(destDatabase));
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            string resourceName = GetTableResourceName(tableName, tableCategoryName);

            var tableScript = Repository.GetFile(platform, resourceName);
            if (string.IsNullOrEmpty(tableScript))
            {
                return null;
            }

            // Uses the destination gateway's preprocessor even when the script came from the
            // SqlServer fallback.
            tableScript = destDatabase.Preprocessor.PreprocessSql(tableScript, null);

            return XmlHelper.Deserialize<TableInfo>(tableScript);
        }

        private static string GetTableResourceName(string tableName, string categoryName)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                // Table "Users" with category "Core" gives "Setup.Tables.Core.Users.tbl"; with a
                // null or empty category it gives "Setup.Tables.Users.tbl".
                return $"Setup.Tables.{tableName}.{_tableExtension}";
            }
            return $"Setup.Tables.{categoryName}.{tableName}.{_tableExtension}";
        }
    }
}
