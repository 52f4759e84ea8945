/*
 * Adapts a table description to a destination database. Convert reads the destination's maximum
 * object name length once and passes it to three steps: ConvertTableInfo fixes the table, primary
 * key and sequence names and, when the source server is given and differs, converts each field's
 * default value; then index and foreign key names that are too long are replaced. The last two
 * steps change the object that ConvertTableInfo returns, not the argument.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;

// ReSharper disable CheckNamespace
namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public static class TableInfoConverter
    {
        /// <summary>Преобразует объект TableInfo для указанной базы данных.</summary>
        /// <param name="tableInfo">Объект TableInfo.</param>
        /// <param name="destinationDatabase">База данных.</param>
        /// <param name="fromDatabase">Сервер, для которого был создан <see cref="tableInfo"/>. Если null, то
        /// <see cref="tableInfo"/> уже создан для текущей (destinationDatabase) базы.</param>
        /// <returns>Преобразованный объект TableInfo.</returns>
        /// <exception cref="ArgumentNullException">В качестве <paramref name="tableInfo"/> или
        /// <paramref name="destinationDatabase"/> был передан <see langword="null"/>.</exception>
        public static TableInfo Convert(this TableInfo tableInfo, DatabaseGateway destinationDatabase,
            DatabaseServerType? fromDatabase = null)
        {
            if (tableInfo == null)
                throw new ArgumentNullException(nameof(tableInfo));

            if (destinationDatabase == null)
                throw new ArgumentNullException(nameof(destinationDatabase));

            // One limit is shared by every step, so the table, key, index and foreign key names
            // are all checked against the same length.
            int maxObjectNameLen = destinationDatabase.GetSystemObjectNameMaxLenUnsafe();

            TableInfo newTableInfo = ConvertTableInfo(tableInfo, destinationDatabase, maxObjectNameLen, fromDatabase);

            ConvertTableIndexes(newTableInfo, destinationDatabase, maxObjectNameLen);
            ConvertTableForeignKeys(newTableInfo, destinationDatabase, maxObjectNameLen);

            return newTableInfo;
        }

        private static TableInfo ConvertTableInfo(TableInfo tableInfo, DatabaseGateway destinationDatabase,
            int maxObjectNameLen, DatabaseServerType? fromDatabase = null)
        {
            // With a limit of 30, a 35-character table name keeps only its first 30 characters.
            string newTableName = tableInfo.Name.Length <= maxObjectNameLen
                ? tableInfo.Name
                : tableInfo.Name.Substring(0, maxObjectNameLen);

            // A null, empty or short enough key name is kept; only a longer one is replaced by a
            // generated name with the "PK_" prefix.
            string newPrimaryKey = string.IsNullOrEmpty(tableInfo.PrimaryKey) ||
                                   tableInfo.PrimaryKey.Length <= maxObjectNameLen
                ? tableInfo.PrimaryKey
                : DbSystemObjectsNameFactory.GeneratePkConstraintName(
                    destinationDatabase.Schema, destinationDatabase.DatabaseServer,
                    destinationDatabase.ServerVersion, tableInfo.PrimaryKey,
                    "PK_");

            // Unlike the key name, any non-empty sequence name is regenerated with the "SQ_"
            // prefix, whatever its length.
            string newSequenceName = string.IsNullOrEmpty(tableInfo.SequenceName)
                ? tableInfo.SequenceName
                : DbSystemObjectsNameFactory.GenerateSequenceName(
                    destinationDatabase.Schema, destinationDatabase.DatabaseServer,
                    destinationDatabase.ServerVersion, tableInfo.SequenceName,
                    "SQ_");

            // The new names are set on the object returned by Clone rather than on tableInfo.
            var newTableInfo = tableInfo.Clone() as TableInfo;
            newTableInfo.Name = newTableName;
            newTableInfo.PrimaryKey = newPrimaryKey;
            newTableInfo.SequenceName = newSequenceName;
            
            // With no source server, or the same server on both sides, fields are left untouched,
            // including the SQL Server length change below.
            if (fromDatabase != null && fromDatabase.Value != destinationDatabase.DatabaseServer)
            {
                var valuesManager = destinationDatabase.ValuesManager;
                for (int i = 0; i < newTableInfo.Fields.Count; i++)
                {
                    FieldInfo fieldInfo = newTableInfo.Fields[i];
                    var fieldDefValue = fieldInfo.DefaultValue;
                    fieldDefValue = CommonSqlExtensions.ConvertDefaultValue(
                        fromDatabase.Value, destinationDatabase, 
                        fieldInfo.Type, fieldDefValue);
                    
                    if (!string.IsNullOrEmpty(fieldDefValue))
                    {
                        // A default that calls nextval, in any case, clears the field's
                        // DefaultConstraint, but the converted text is still stored in
                        // DefaultValue below.
                        if (fieldDefValue.IndexOf("nextval", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            fieldInfo.DefaultConstraint = null;
                        }
                        else
                        {
                            var fieldName = fieldInfo.Name;
                            // ValidFrom and ValidTo defaults are replaced by the destination's
                            // minimum and maximum date values, matched by field name without
                            // regard to case.
                            if (string.Equals(fieldName, 
                                SystemFields.ValidFrom.EnumToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                fieldDefValue = valuesManager.DateTimeMinValue;
                            }
                            else if (string.Equals(
                                fieldName, SystemFields.ValidTo.EnumToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                fieldDefValue = valuesManager.DateTimeMaxValue;
                            }
                        }
                    }

                    // INFO `MsSqlAlterTableQueryBuilder` автоматически меняет тип mediumtext на nvarchar(max),
                    // но это работает только при создании/пересоздании существующих таблиц. Поэтому тут чисто для
                    // таблиц, которые создаются с нуля через миграцию.
                    if (destinationDatabase.DatabaseServer == DatabaseServerType.SqlServer && fieldInfo.Length > 8000)
                        fieldInfo.Length = 0;

                    // The converted value is written back even when it is null or empty.
                    fieldInfo.DefaultValue = fieldDefValue;
                }
            }

            return newTableInfo;
        }

        private static void ConvertTableIndexes(TableInfo tableInfo, DatabaseGateway destinationDatabase,
            int maxObjectNameLen)
        {
            // A null index list means nothing to rename.
            if (tableInfo.Indexes == null)
                return;
            for (int i = 0; i < tableInfo.Indexes.Count; i++)
            {
                IndexInfo indexInfo = tableInfo.Indexes[i];
                // Only names longer than the limit are replaced; shorter ones stay as they are.
                if (indexInfo.Name.Length <= maxObjectNameLen)
                    continue;

                // The new name is built from the table name and the index position, so the third
                // index passes "2".
                indexInfo.Name = DbSystemObjectsNameFactory.GenerateIndexName(destinationDatabase.Schema,
                    destinationDatabase.DatabaseServer, destinationDatabase.ServerVersion, tableInfo.Name,
                    i.ToString(), true);
            }
        }

        private static void ConvertTableForeignKeys(TableInfo tableInfo, DatabaseGateway destinationDatabase,
            int maxObjectNameLen)
        {
            if (tableInfo.ForeignKeys == null)
                return;
            for (int i = 0; i < tableInfo.ForeignKeys.Count; i++)
            {
                ForeignKeyInfo foreignKeyInfo = tableInfo.ForeignKeys[i];
                if (foreignKeyInfo.Name.Length <= maxObjectNameLen)
                    continue;

                // Foreign keys use the same generator as indexes but with the "FK_" prefix and
                // their own positions.
                foreignKeyInfo.Name = DbSystemObjectsNameFactory.GenerateIndexName(destinationDatabase.Schema,
                    destinationDatabase.DatabaseServer, destinationDatabase.ServerVersion, tableInfo.Name,
                    i.ToString(), true, "FK_");
            }
        }
    }
}
