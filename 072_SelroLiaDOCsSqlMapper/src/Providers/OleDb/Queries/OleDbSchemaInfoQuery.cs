/*
 * Filters the schema read from an OLE DB source by the kind of file behind it, using the file
 * extension from the connection parameters. It works out that kind once, caches it, and then uses
 * it to decide which tables and columns count as real ones. Index queries are not supported and
 * throw.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbSchemaInfoQuery : SchemaInfoQuery
    {
        /// <summary>
        /// File kind chosen from the extension in GetAppProvider.
        /// </summary>
        private enum AppProvider
        {
            Unknown,
            Excel,
            Access,
            Text,
        }

        /// <summary>
        /// Null until the first table or field check, then holds the result of GetAppProvider for
        /// this query object.
        /// </summary>
        private AppProvider? _appProvider;

        public OleDbSchemaInfoQuery(Database database)
            : base(database)
        {
        }

        protected override bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType)
        {
            // Only rows whose type is exactly "TABLE" are kept, so views and system tables are
            // dropped.
            if (tableType != "TABLE")
                return false;

            // Works out and stores the file kind on first use; later calls read the stored value.
            AppProvider appProvider = _appProvider ?? (_appProvider = GetAppProvider()).Value;
            switch (appProvider)
            {
                case AppProvider.Excel:
                    // Excel sheets end in '$', and names with spaces come quoted. For example, 'My
                    // Sheet$' is accepted because the character before the closing quote is '$'.
                    if (tableName[0] == '\'' && tableName[tableName.Length - 1] == '\'')
                        return tableName[tableName.Length - 2] == '$';
                    return tableName[tableName.Length - 1] == '$';

                case AppProvider.Text:
                    // Text tables are named like data#csv. Here the length is 8 and index 4 is
                    // '#', so the prefix "data" must equal the database name. A name needs at
                    // least six characters to be checked this way.
                    if (tableName.Length > 5 && tableName[tableName.Length - 4] == '#')
                    {
                        tableName = tableName.Substring(0, tableName.Length - 4);
                        return Database.Parameters.DatabaseName == tableName;
                    }
                    return false;

                default:
                    return true;
            }
        }

        protected override bool CanAddField(string fieldName, string columnTableSchema, string tableSchema)
        {
            // A column is kept only if its table schema matches exactly.
            if (columnTableSchema != tableSchema)
            {
                return false;
            }

            AppProvider appProvider = _appProvider ?? (_appProvider = GetAppProvider()).Value;
            switch (appProvider)
            {
                case AppProvider.Text:
                    // Text sources drop any column named exactly "NoName".
                    return fieldName != "NoName";
                default:
                    return true;
            }
        }

        /// <summary>
        /// Index information cannot be read through this query.
        /// </summary>
        protected override string GetIndexesSql(DatabaseInfo schema)
        {
            throw new NotSupportedException();
        }

        protected override string GetIndexColumnsSql(DatabaseInfo schema)
        {
            throw new NotSupportedException();
        }

        private AppProvider GetAppProvider()
        {
            // The comparison is exact and case-sensitive and expects no leading dot, so "XLSX" or
            // ".xlsx" gives Unknown, and every table then passes CanAddTable.
            switch (Database.Parameters.FileExtension)
            {
                case "xlsx":
                case "xls":
                    return AppProvider.Excel;
                case "txt":
                case "csv":
                    return AppProvider.Text;
                case "mdb":
                case "accdb":
                    return AppProvider.Access;
                default:
                    return AppProvider.Unknown;
            }
        }
    }
}
