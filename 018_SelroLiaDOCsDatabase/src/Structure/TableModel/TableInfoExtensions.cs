/*
 * Turns a TableInfo into DDL and keeps the existence caches in step. BuildCreateTableBatch
 * compares the table name with the platform limit from GetSystemObjectNameMaxLen and converts the
 * model when the name is too long. It then appends the create-table, index and foreign-key queries
 * chosen by the option flags, in that order. CreateTable runs that batch, marks the table and its
 * columns as existing in the caches, and registers a rollback action that removes them. The other
 * methods build a primary key, find fields and compare index definitions between two models.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public static class TableInfoExtensions
    {
        public static void CreateTable(this TableInfo table, DatabaseGateway database, bool skipCreateIfExists = false)
        {
            // The caches are set only after Execute returns, so an execute that throws leaves them
            // untouched. Fields must be non-null, as ForEach is called on it directly.
            table.BuildCreateTableBatch(database, skipCreateIfExists: skipCreateIfExists).Execute("CreateTable");

            var tableNameOnly = database.Naming.GetTableNameOnly(table.Name);

            TableExistCache.Instance.SetTableExists(database, tableNameOnly, true);

            table.Fields.ForEach(fieldInfo => TableColumnsExistCache.Instance.SetColumnExists(database, tableNameOnly, fieldInfo.Name, true));

            database.AddAfterRollbackAction(() => // если вдруг не закоммитят, то выкинем из НД
            {
                TableColumnsExistCache.Instance.RemoveTable(database, tableNameOnly);
                TableExistCache.Instance.RemoveTable(database, tableNameOnly);
            });
        }
        
        /// <summary>
        /// Each of these three builds one phase only, so tables, indexes and foreign keys can go in
        /// separate batches, for example creating every table before any foreign key refers to it.
        /// </summary>
        public static Batch BuildCreateTableStructureOnlyBatch(this TableInfo table, DatabaseGateway database, bool skipCreateIfExists = false, bool createSequences = true)
            => table.BuildCreateTableBatch(database, TableInfoCreateOptions.CreateTable, skipCreateIfExists, createSequences);
        
        public static Batch BuildCreateTableIndexesBatch(this TableInfo table, DatabaseGateway database, bool skipCreateIfExists = false)
            => table.BuildCreateTableBatch(database, TableInfoCreateOptions.CreateIndexes, skipCreateIfExists);

        public static Batch BuildCreateTableForeignKeysBatch(this TableInfo table, DatabaseGateway database, bool skipCreateIfExists = false)
            => table.BuildCreateTableBatch(database, TableInfoCreateOptions.CreateForeignKeys, skipCreateIfExists);

        public static Batch BuildCreateTableBatch(this TableInfo table, DatabaseGateway database, TableInfoCreateOptions options = TableInfoCreateOptions.Default, bool skipCreateIfExists = false, bool createSequences = true, DatabaseServerType? fromDatabase = null)
        {
            // The limit comes from the database's platform and version. Example: Oracle between
            // V11GR1 and V12CR2 allows 30 characters, so a 35-character name sends the model
            // through TableInfoConverter.Convert. Only the local reference is replaced, not the
            // caller's object.
            var tableNameMaxLen = database.GetSystemObjectNameMaxLen();

            if (table.Name.Length > tableNameMaxLen)
            {
                table = TableInfoConverter.Convert(table, database, fromDatabase);
            }

            var batch = new Batch(database);

            // Each flag is tested on its own, so any combination of the three phases can be built
            // into one batch.
            if (0 != (options & TableInfoCreateOptions.CreateTable))
            {
                table.AppendCreateTable(batch, database, skipCreateIfExists, createSequences);
            }

            if (0 != (options & TableInfoCreateOptions.CreateIndexes))
            {
                table.AppendTableIndexes(batch, database, skipCreateIfExists);
            }

            if (0 != (options & TableInfoCreateOptions.CreateForeignKeys))
            {
                table.AppendTableForeignKeys(batch, database, skipCreateIfExists);
            }

            return batch;
        }
        
        /// <summary>
        /// Returns null when the table has no fields or none is marked InPrimaryKey; a null session
        /// throws before anything else.
        /// </summary>
        public static PrimaryKey BuildPrimaryKey(this TableInfo table, DatabaseSession session)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            if (table.Fields != null && table.Fields.Count > 0)
            {
                var primaryKeyFieldsArray = table.Fields
                    .Where(field => field.InPrimaryKey)
                    .Select(field => session.Database.Naming.GetFieldName(field.Name))
                    .ToArray();

                if (primaryKeyFieldsArray.Length != 0)
                {
                    // An empty PrimaryKey gives a null constraint name, which is passed on to
                    // PrimaryKey as it is.
                    var primaryKeyName = string.IsNullOrEmpty(table.PrimaryKey) ? null : session.Database.Naming.GetConstraintName(table.PrimaryKey);
                    var primaryKeyFields = primaryKeyFieldsArray
                        .Select(field => session.Database.Naming.GetFieldName(field))
                        .ToArray();

                    return new PrimaryKey(table.Name, primaryKeyName, primaryKeyFields);
                }
            }

            return null;
        }

        public static bool Exist(this TableInfo table, DatabaseSession session) // проверяет существование таблицы в базе
        {
            // Asks the table existence cache with the full table name from the model.
            return TableExistCache.Instance.CheckTableExists(session.Database, table.Name);
        }

        public static FieldInfo FindField(this TableInfo table, string fieldName)
        {
            // Matches names ignoring case and returns the first match, or null when none matches;
            // Fields must not be null.
            return table.Fields.FirstOrDefault(f => string.Equals(fieldName, f.Name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsFieldUnique(this TableInfo table, string fieldName)
        {
            // Only single-column unique indexes count. A field that sits in a two-column unique
            // index returns false, and so does a table whose index list is null.
            return table.Indexes?.Exists(idx => idx.Unique && idx.Fields.Count == 1 && string.Equals(fieldName, idx.Fields[0].FieldName, StringComparison.OrdinalIgnoreCase)) ?? false;
        }

        private static void AppendCreateTable(this TableInfo table, Batch batch, DatabaseGateway database, bool skipCreateIfExists = false, bool createSequences = true)
        {
            // The builder is created before the existence check. With skipCreateIfExists set and
            // the table cached as existing, nothing is added to the batch.
            CreateTableQueryBuilder query = new CreateTableQueryBuilder(batch.Table(table.Name), database, false)
            {
                CreateSequences = createSequences,
                SequenceName = table.SequenceName
            };

            if (skipCreateIfExists && TableExistCache.Instance.CheckTableExists(database, table.Name))
                return;

            // When Fields is null or empty, the query is still added, with no columns and no
            // primary key.
            if (table.Fields?.Count > 0)
            {
                var pkFields = table.Fields
                    .Where(field => field.InPrimaryKey)
                    .Select(field => batch.Field(field.Name))
                    .ToArray();

                if (pkFields.Length != 0)
                {
                    // Key columns follow the order of Fields; an empty PrimaryKey leaves the
                    // constraint name null.
                    query.SetPrimaryKey(string.IsNullOrEmpty(table.PrimaryKey) ? null : batch.Constraint(table.PrimaryKey), pkFields.Select(f => query.Field(f)).ToArray());
                }

                foreach (var field in table.Fields)
                    query.AddField(field);
            }

            batch.AddQuery(query);
        }

        public static void AppendTableIndexes(this TableInfo table, Batch batch, DatabaseGateway database, bool skipCreateIfExists = false)
        {
            // An empty field name means no filter, so every index with key columns is appended.
            AppendTableFieldIndexes(table, batch, database, string.Empty, skipCreateIfExists);
        }

        public static void AppendTableFieldIndexes(this TableInfo table, Batch batch, DatabaseGateway database, string fieldName = "", bool skipCreateIfExists = false)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (batch == null)
                throw new ArgumentNullException("batch");

            if (database == null)
                throw new ArgumentNullException("database");

            if (table.Indexes == null)
            {
                return;
            }

            // With a field name given, an index is kept when that field is among its key columns
            // or its included columns, compared ignoring case.
            bool createSpecifiedField = !string.IsNullOrEmpty(fieldName);
            
            // Indexes that are null or have no key columns are skipped; ToList takes a snapshot of
            // the rest before the loop.
            foreach (var index in table.Indexes.Where(index => index?.Fields?.Count > 0).ToList())
            {
                if (createSpecifiedField)
                {
                    if (!(index.Fields?.Exists(indexField => string.Equals(indexField.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) ?? false) && !(index.IncludedFields?.Exists(includeField => string.Equals(includeField.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) ?? false))
                        continue;
                }
                // Off SQL Server, an index is left out when any of its key columns has a type in
                // NotIndexableTypes. Here column names are matched exactly, case included; for
                // example, under PostgreSQL an index over a Text column is not created.
                if (database.DatabaseServer != DatabaseServerType.SqlServer)
                {
                    // In PostgreSQL and Oracle, the index fields can contain only base tyoes
                    if (index.Fields.Any(indexField =>
                        table.Fields.Exists(tableField =>
                            tableField.Name == indexField.FieldName && NotIndexableTypes.Contains(tableField.Type))))
                        continue;
                }

                var indexQuery = CreateIndexQueryBuilder.Create(table, index, database);
                // The exists assert is turned off, and SkipCreateIfIndexExists follows the
                // caller's flag.
                indexQuery.ShowIndexExistsAssert = false;
                indexQuery.SkipCreateIfIndexExists = skipCreateIfExists;

                batch.AddQuery(indexQuery);
            }
        }

        /// <summary>
        /// Column types that keep an index from being created on any platform other than SQL
        /// Server; included columns are not checked against this set.
        /// </summary>
        private static readonly HashSet<ParameterTypeId> NotIndexableTypes = new HashSet<ParameterTypeId>
            {
                ParameterTypeId.Image,
                ParameterTypeId.Boolean,
                ParameterTypeId.DateTime,
                ParameterTypeId.Decimal,
                ParameterTypeId.Text,
                ParameterTypeId.Date,
                ParameterTypeId.Binary,
                ParameterTypeId.Time,
                ParameterTypeId.DateTimeWithOffset
            };

        /// <summary>
        /// Both tables must be non-null, and their names must match ignoring case. The counts must
        /// agree, and each index of tableDb needs a match in tableRes. Matches are not paired off,
        /// so two alike indexes on one side can both match one index on the other. Both Indexes
        /// lists must be non-null.
        /// </summary>
        public static bool IsIdenticalTableIndexes(this TableInfo tableDb, TableInfo tableRes, bool ignoreIndexNames = false)
        {
            if (tableDb == null || tableRes == null)
                return false;

            if (string.Compare(tableDb.Name, tableRes.Name, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            return tableDb.Indexes.Count == tableRes.Indexes.Count
                && tableDb.Indexes.TrueForAll(indexDb => tableRes.Indexes.Exists(indexRes => IsIdenticalIndexes(indexDb, indexRes, ignoreIndexNames)));
        }

        /// <summary>
        /// Same test on two index sequences. Both are enumerated once for Count and again during
        /// matching, and a match is any non-null result of FirstOrDefault.
        /// </summary>
        public static bool IsIdenticalIndexLists(this IEnumerable<IndexInfo> indexesDb, IEnumerable<IndexInfo> indexesRes, bool ignoreIndexNames = false)
        {
            if (indexesDb == null || indexesRes == null)
                return false;

            return indexesDb.Count() == indexesRes.Count()
                && indexesDb.TrueForAll(indexDb => indexesRes.FirstOrDefault(indexRes => IsIdenticalIndexes(indexDb, indexRes, ignoreIndexNames)) is object);
        }

        /// <summary>
        /// Names are compared ignoring case unless ignoreIndexNames is set. Key columns must be
        /// non-empty and equal in count, and each column of indexRes needs one in indexDb with the
        /// same name and sort order. Included columns match when both lists are null, or both exist
        /// with equal counts and matching names. A null list against an empty one is not identical.
        /// </summary>
        public static bool IsIdenticalIndexes(this IndexInfo indexDb, IndexInfo indexRes, bool ignoreIndexNames = false)
        {
            if (ignoreIndexNames || string.Compare(indexRes.Name, indexDb.Name, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (indexRes.Fields.Count > 0
                && indexRes.Fields.Count == indexDb.Fields.Count
                && indexRes.Fields.TrueForAll(fieldRes => indexDb.Fields.Exists(fieldDb => IsIdenticalFields(fieldDb, fieldRes))))
                {
                    return indexDb.IncludedFields == null && indexRes.IncludedFields == null ||
                        indexDb.IncludedFields != null && indexRes.IncludedFields != null &&
                        indexDb.IncludedFields.Count == indexRes.IncludedFields.Count &&
                        indexDb.IncludedFields.TrueForAll(fieldDb => indexRes.IncludedFields.Exists(fieldRes => IsIdenticalIncludedFields(fieldDb, fieldRes)));
                }
            }

            return false;
        }

        public static bool IsIdenticalFields(IndexFieldInfo fieldDb, IndexFieldInfo fieldRes)
        {
            if (string.Compare(fieldDb.FieldName, fieldRes.FieldName, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // SortOrder uses plain string equality: exact and case-sensitive, with null equal only
            // to null, so "ASC" and "asc" differ.
            if (fieldDb.SortOrder != fieldRes.SortOrder)
                return false;

            return true;
        }

        public static bool IsIdenticalIncludedFields(IndexIncludedFieldInfo fieldDb, IndexIncludedFieldInfo fieldRes)
        {
            if (string.Compare(fieldDb.FieldName, fieldRes.FieldName, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            return true;
        }
        
        private static void AppendTableForeignKeys(this TableInfo table, Batch batch, DatabaseGateway database, bool skipCreateIfExists = false)
        {
            // Keys rejected by no are skipped. On SQL Server, a key whose master and slave tables
            // are the same (compared after ToLower) and that cascades updates gets NoAction on the
            // builder only; the ForeignKeyInfo stays unchanged.
            if (table.ForeignKeys.IsNullOrEmpty())
            {
                return;
            }
            
            foreach (var fk in table.ForeignKeys.Where(fk => !no(fk)))
            {
                CreateForeignKeyQueryBuilder builder = new CreateForeignKeyQueryBuilder(table.Name, fk, database, false);
                if (database.DatabaseServer == DatabaseServerType.SqlServer)
                {
                    if (fk.UpdateAction == ForeignKeyActionType.Cascade &&
                        builder.MasterTable.ToLower().Equals(builder.SlaveTable.ToLower()))
                    {
                        builder.UpdateAction = ForeignKeyActionType.NoAction;
                    }
                }

                // Existence is checked per key through DatabaseObjectExistQueries by constraint
                // name, not through the table caches.
                if (skipCreateIfExists && DatabaseObjectExistQueries.CheckConstraintExists(database, table.Name, builder.Name))
                    continue;

                batch.AddQuery(builder);
            }
        }

        /// <summary>
        /// True when the key has no column pairs or DisableAutoCreation is exactly 1; such keys are
        /// never added by AppendTableForeignKeys.
        /// </summary>
        internal static bool no(ForeignKeyInfo foreignKeyInfo)
        {
            return foreignKeyInfo.Fields is null
                || foreignKeyInfo.Fields.Count == 0
                || foreignKeyInfo.DisableAutoCreation == 1;
        }
        
    }
}
