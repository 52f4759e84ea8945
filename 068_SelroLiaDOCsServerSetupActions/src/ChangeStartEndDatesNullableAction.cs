/*
 * Makes the start-date and end-date columns of reference parameter group tables non-nullable,
 * replacing nulls with the minimum and maximum date values. Run collects the groups that support
 * activity dates, substituting the hierarchy group for complex-hierarchy groups, and converts each
 * group whose table has both columns nullable. For each such table UpdateGroup first rejects SQL
 * Server tables with user-created statistics, then drops indexes and, on SQL Server, views that
 * involve the date columns, fills the nulls, alters both columns, and finally recreates the
 * indexes and views. Index and view handling is split into per-server processors created by
 * factory methods; each keeps what its Collect step read so that Restore can rebuild it, so the
 * same instance must be used for dropping and restoring.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Expressions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Делает поля "Дата начала" и "Дата окончания" действия не nullable, заменяя null значениями по умолчанию
    /// </summary>
    internal sealed class ChangeStartEndDatesNullableAction : SetupAction
    {
        /// <summary>
        /// Делает поля "Дата начала" и "Дата окончания" действия не nullable, заменяя null значениями по умолчанию
        /// </summary>
        public ChangeStartEndDatesNullableAction()
        {
            // Fixed identifier assigned to every instance of this action.
            ActionGuid = new Guid("BFBCFBE0-86F3-4767-B2B8-320798189C17");
        }

        /// <summary>
        /// Выполняет операцию
        /// </summary>
        /// <param name="session">Сессия с БД</param>
        /// <exception cref="System.InvalidOperationException">В таблице существует пользовательская статистика</exception>
        protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
        {
            var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            var configurationParameterGroups = new List<ParameterGroup>();
            // Each group is converted with queries executed at once, unlike batches, so groups are
            // processed one after another in list order.
            groupsGateway.GetParameterGroups(ParameterGroupType.Reference)
                .Where(d => d.SupportsActivityDates)
                .ForEach(d =>
                {
                    // For a complex hierarchy the table converted is that of the group returned by
                    // GetHierarchyGroup for the group's id, not the group itself.
                    if (d.HierarchyType == ParameterGroupHierarchyType.Complex)
                    {
                        configurationParameterGroups.Add(groupsGateway.GetHierarchyGroup(d.Key.Id, false));
                    }
                    else
                    {
                        configurationParameterGroups.Add(d);
                    }
                });

            foreach (var group in configurationParameterGroups)
            {
                if (NeedProcessParameterGroup(group))
                {
                    UpdateGroup(group);
                }
            }
        }

        private void UpdateGroup(ParameterGroup group)
        {
            // The check runs before anything is dropped, so a table with user statistics throws
            // while its indexes and views are still in place.
            ThrowIfExistsUserStatistics(group.TableName);

            // SQL Server rejects ALTER COLUMN on a column an index depends on, so the indexes
            // holding either date column are read and dropped before the alteration and recreated
            // after it.
            IndexProcessor indexProcessor = IndexProcessor.Create(Database, group.TableName);
            indexProcessor.CollectAndDropIndexes();

            ViewProcessor viewProcessor = ViewProcessor.Create(Database, group.TableName);
            // On Oracle and PostgreSQL the view processors do nothing; only SQL Server views are
            // dropped here.
            viewProcessor.CollectAndDropViews();            

            DatabaseNaming naming = Database.Naming;
            string startDateFieldName = naming.GetFieldName(SystemFields.StartDate.EnumToString());
            string endDateFieldName = naming.GetFieldName(SystemFields.EndDate.EnumToString());

            UpdateQueryBuilder query = UpdateQueryBuilder.Create(group, Database);

            var startDateParameter = new ParameterInfo()
            {
                FieldName = startDateFieldName,
                ParameterType = ParameterTypeId.Time,
                Length = -1,
                Nullable = false
            };
            // The start date becomes CASE WHEN start IS NULL THEN minimum date ELSE start; a null
            // start gets DateTimeMinValue, and an existing value is written back unchanged.
            CaseField startDateField = CaseFieldBuilder.BuildTemplate(query);
            startDateField = startDateField
                .WhenIsNull(startDateFieldName)
                .Then(query.Database.ValuesManager.DateTimeMinValue);
            startDateField.ElseField(startDateFieldName);
            query.SetFieldValue(startDateParameter, startDateField);

            var endDateParameter = new ParameterInfo()
            {
                FieldName = endDateFieldName,
                ParameterType = ParameterTypeId.Time,
                Length = -1,
                Nullable = false
            };
            // Same pattern for the end date, but nulls get DateTimeMaxValue, so a row with no end
            // date stays open to the latest date.
            CaseField endDateField = CaseFieldBuilder.BuildTemplate(query);
            endDateField = endDateField
                .WhenIsNull(endDateFieldName)
                .Then(query.Database.ValuesManager.DateTimeMaxValue);
            endDateField.ElseField(endDateFieldName);
            query.SetFieldValue(endDateParameter, endDateField);

            // The update must finish before the alterations, since making a column non-nullable
            // needs every row to have a value.
            query.ExecuteNonQuery();

            // The start column becomes non-nullable with the minimum date as its default, matching
            // the value used for nulls in the update.
            new AlterFieldQueryBuilder(group.TableName, startDateFieldName, ParameterTypeId.Time, Database)
            {
                Add = false,
                Size = -1,
                Nullable = false,
                Type = ParameterTypeId.Date,
                DefaultValue = Database.ValuesManager.DateTimeMinValue
            }.ExecuteNonQuery();

            // The end column gets the maximum date as its default, matching the value used for
            // nulls in the update.
            new AlterFieldQueryBuilder(group.TableName, endDateFieldName, ParameterTypeId.Time, Database)
            {
                Add = false,
                Size = -1,
                Nullable = false,
                Type = ParameterTypeId.Date,
                DefaultValue = Database.ValuesManager.DateTimeMaxValue
            }.ExecuteNonQuery();

            // Restoring runs only after both alterations, so the recreated indexes and views see
            // the new column definitions.
            indexProcessor.RestoreIndexes();
            viewProcessor.RestoreViews();            
        }

        /// <summary>
        /// Returns true only when the table info can be read and both date columns, matched by name
        /// ignoring case, are nullable; if either is already non-nullable the whole group is
        /// skipped.
        /// </summary>
        private bool NeedProcessParameterGroup(ParameterGroup parameterGroup)
        {
            TableInfo info = DatabaseTablesToolkit.ReadTableInfo(
                Database,
                parameterGroup.TableName);

            if (info == null)
            {
                return false;
            }

            string startDateFieldName = SystemFieldNames.GetName(SystemFields.StartDate);
            string endDateFieldName = SystemFieldNames.GetName(SystemFields.EndDate);

            FieldInfo startDateField = info.Fields.Find(f => string.Equals(f.Name, startDateFieldName, StringComparison.OrdinalIgnoreCase));
            FieldInfo endDateField = info.Fields.Find(f => string.Equals(f.Name, endDateFieldName, StringComparison.OrdinalIgnoreCase));

            return startDateField.Nullable && endDateField.Nullable;
        }

        private void ThrowIfExistsUserStatistics(string tableName)
        {
            // Oracle and PostgreSQL return without checking; every other server type falls through
            // to the SQL Server catalog query.
            switch (Database.DatabaseServer)
            {
                case DatabaseServerType.Oracle:
                case DatabaseServerType.PostgreSql:
                    return;
            }

            // Lists the user-created statistics (user_created = 1) on the table with the given
            // name.
            string query = $@"select s.name
from sys.stats s, sys.tables t
where t.name = '{EscapeSqlLiteral(tableName)}'
	and s.object_id = t.object_id
	and s.user_created = 1";
            RawQuery queryBuilder = new RawQuery(Database, query);

            var userStatisticsNames = new List<string>();
            using (DbDataReader reader = queryBuilder.ExecuteReader())
            {
                while (reader.Read())
                {
                    userStatisticsNames.Add(reader.GetString(0));
                }
            }

            // Any statistics found abort the action; the message gets the table name, the
            // statistic names joined by newlines, and a newline as its third argument.
            if (userStatisticsNames.Count > 0)
            {
                throw new InvalidOperationException(string.Format(
                    Strings.Texts.UserStaticsticsExists,
                    tableName,
                    userStatisticsNames.Join(Environment.NewLine),
                    Environment.NewLine));
            }
        }

        /// <summary>
        /// Экранирует строковый литерал для вставки в SQL
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote, so O'Brien becomes O''Brien inside a quoted literal;
            // null input returns null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Комментарий к действию
        /// </summary>
        public override string ActionComment
        {
            get
            {
                return Strings.Texts.SetDefaultNotNullValuesStartDateEndDate;
            }
        }

        /// <summary>
        /// Контейнер индекса
        /// </summary>
        private sealed class IndexInfoExt : IndexInfo
        {
            /// <summary>
            /// Holds the full index DDL read from the catalog; the Oracle and PostgreSQL processors
            /// replay it to recreate the index.
            /// </summary>
            public string IndexScript { get; set; }
            /// <summary>
            /// SQL Server index_id, used with the table's object id to read the index columns.
            /// </summary>
            public int IndexId { get; set; }
        }

        /// <summary>
        /// Работа с индексами
        /// </summary>
        private abstract class IndexProcessor
        {
            /// <summary>
            /// Создаёт обработчик индексов для сервера БД
            /// </summary>
            public static IndexProcessor Create(DatabaseGateway database, string tableName)
            {
                // Unknown server types throw PlatformNotSupportedException; UpdateGroup calls this
                // after the statistics check and before any drop.
                switch (database.DatabaseServer)
                {
                    case DatabaseServerType.SqlServer:
                        return new SqlServerIndexProcessor(database, tableName);
                    case DatabaseServerType.Oracle:
                        return new OracleIndexProcessor(database, tableName);
                    case DatabaseServerType.PostgreSql:
                        return new PostgreSqlIndexProcessor(database, tableName);
                    default:
                        throw new PlatformNotSupportedException();
                }
            }
            
            /// <summary>
            /// Filled by Collect and read by RestoreIndexes; Collect appends without clearing, so
            /// each processor is meant for one collect-and-restore cycle.
            /// </summary>
            protected readonly List<IndexInfoExt> _indexes = new List<IndexInfoExt>();
            /// <summary>
            /// Set by each subclass constructor; the base class has no constructor that takes them.
            /// </summary>
            protected DatabaseGateway _database;
            protected string _tableName;

            public abstract void CollectAndDropIndexes();
            public abstract void RestoreIndexes();
        }

        /// <summary>
        /// Работа с индексами для MSSQL
        /// </summary>
        private sealed class SqlServerIndexProcessor : IndexProcessor
        {
            public SqlServerIndexProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            public override void CollectAndDropIndexes()
            {
                // Definitions are read before dropping, since afterwards the catalog no longer
                // holds them.
                Collect();

                foreach (var index in _indexes)
                {
                    new DropIndexQueryBuilder(_tableName, index.Name, index.Unique, _database)
                        .ExecuteNonQuery();
                }
            }

            public override void RestoreIndexes()
            {
                foreach (var index in _indexes)
                {
                    // SQL Server has no stored script here, so each index is rebuilt from the
                    // collected name, uniqueness, clustering, key columns with sort order, and
                    // included columns.
                    var queryBuilder = CreateIndexQueryBuilder
                        .Create(index.Name, _tableName, _database)
                        .SetUnique(index.Unique);
                    queryBuilder.Clustered = index.Clustered;

                    foreach (var field in index.Fields)
                    {
                        queryBuilder.AddField(field.FieldName, field.SortOrder, needPrepareFieldName: true);
                    }

                    // Included columns are added only when the list has entries; Collect always
                    // creates the list, so it is empty rather than null for indexes without
                    // included columns.
                    if (!index.IncludedFields.IsNullOrEmpty())
                    {
                        queryBuilder
                            .AddIncludeFields(index.IncludedFields.Select(f => f.FieldName).ToArray());
                    }

                    queryBuilder.ExecuteNonQuery();
                }
            }

            private void Collect()
            {
                // Selects the non-primary-key indexes of the table that have the start or end date
                // column among their columns, key or included; primary keys are left out, so they
                // are never dropped or recreated.
                string indexesQuery = $@"
SELECT 
  idx.object_id, 
  idx.name, 
  idx.is_unique, 
  idx.type_desc, 
  idx.index_id 
FROM 
  sys.indexes idx 
WHERE 
  idx.object_id = (
    SELECT object_id 
    FROM sys.objects 
    WHERE name = '{EscapeSqlLiteral(_tableName)}'
  ) 
  AND idx.is_primary_key = 0 
  AND EXISTS (
    SELECT 1 
    FROM 
      sys.index_columns ic, 
      sys.columns col 
    WHERE 
      ic.object_id = idx.object_id 
      AND ic.index_id = idx.index_id 
      AND col.object_id = ic.object_id 
      AND col.column_id = ic.column_id 
      AND (
        col.name = '{SystemFields.StartDate.EnumToString()}' 
        OR col.name = '{SystemFields.EndDate.EnumToString()}'
      )
  )
";
                using (var reader = new RawQuery(_database, indexesQuery).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 is the table's object_id, not an index number; it is used as
                        // ic.object_id in the column query, while IndexId holds index_id from
                        // column 4.
                        int indexId = reader.GetInt32(0);

                        var indexInfo = new IndexInfoExt()
                        {
                            Name = reader.GetString(1),
                            Unique = !reader.IsDBNull(2) ? reader.GetBoolean(2) : false,
                            Clustered = !reader.IsDBNull(3) ? reader.GetString(3).Equals("CLUSTERED", StringComparison.OrdinalIgnoreCase) : false,
                            IndexId = reader.GetInt32(4),
                            IncludedFields = new List<IndexIncludedFieldInfo>(),
                            Fields = new List<IndexFieldInfo>()
                        };

                        // The column query runs through a cloned gateway, not the one whose reader
                        // is still open over the index list.
                        using (var databaseClone = _database.Clone())
                        using (var session = databaseClone.CreateSession())
                        {
                            // Ordering by index_column_id keeps the columns in their original
                            // index order, so the recreated index has the same key sequence.
                            string fieldsQuery = $@"
SELECT col.name, ic.is_descending_key, ic.is_included_column
FROM [sys].[index_columns] [ic]
INNER JOIN [sys].[columns] [col]
    ON ((col.object_id = ic.object_id) AND (col.column_id = ic.column_id))
WHERE (ic.object_id = {indexId}) AND (ic.index_id = {indexInfo.IndexId})
ORDER BY ic.index_column_id";
                            using (var fieldReader = new RawQuery(databaseClone, fieldsQuery).ExecuteReader())
                            {
                                while (fieldReader.Read())
                                {
                                    // Included columns go to IncludedFields without sort order;
                                    // key columns get DESC when is_descending_key is set,
                                    // otherwise ASC.
                                    if (fieldReader.GetBoolean(2))
                                    {
                                        indexInfo.IncludedFields.Add(new IndexIncludedFieldInfo()
                                        {
                                            FieldName = fieldReader.GetString(0)
                                        });
                                    }                            
                                    else
                                    {
                                        indexInfo.Fields.Add(new IndexFieldInfo()
                                        {
                                            FieldName = fieldReader.GetString(0),
                                            SortOrder = fieldReader.GetBoolean(1) ? "DESC" : "ASC"
                                        });
                                    }
                                }
                            }
                        }

                        _indexes.Add(indexInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Работа с индексами для Oracle
        /// </summary>
        private sealed class OracleIndexProcessor : IndexProcessor
        {
            public OracleIndexProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            public override void CollectAndDropIndexes()
            {
                Collect();

                foreach (var index in _indexes)
                {
                    new DropIndexQueryBuilder(_tableName, index.Name, index.Unique, _database)
                        .ExecuteNonQuery();
                }
            }

            public override void RestoreIndexes()
            {
                foreach (var index in _indexes)
                {
                    // Oracle indexes are recreated by running the DDL text that
                    // dbms_metadata.get_ddl returned during Collect.
                    new RawQuery(_database, index.IndexScript).ExecuteNonQuery();
                }
            }

            private void Collect()
            {
                // Table name, owner and column names are compared in upper case, and only indexes
                // owned by the gateway's user name are read; the third column is the index DDL.
                string indexesQuery = $@"
SELECT 
  idx.INDEX_NAME, 
  idx.UNIQUENESS, 
  dbms_metadata.get_ddl (
    'INDEX', idx.INDEX_NAME, idx.OWNER
  ) 
FROM 
  all_indexes idx 
WHERE 
  idx.TABLE_NAME = upper('{EscapeSqlLiteral(_tableName)}') 
  AND idx.OWNER = upper('{EscapeSqlLiteral(_database.UserName)}')
  AND EXISTS (
    SELECT 
      1 
    FROM 
      all_ind_columns col 
    WHERE 
      col.index_name = idx.INDEX_NAME 
      AND col.INDEX_OWNER = idx.OWNER 
      AND col.table_name = idx.TABLE_NAME 
      AND (
        col.column_name = upper('{SystemFields.StartDate.EnumToString()}') 
        OR col.column_name = upper('{SystemFields.EndDate.EnumToString()}')
      )
  )
";
                using (var reader = new RawQuery(_database, indexesQuery).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var indexInfo = new IndexInfoExt()
                        {
                            Name = reader.GetString(0),
                            Unique = reader.GetString(1) == "UNIQUE",
                            IndexScript = reader.GetString(2)
                        };
                        _indexes.Add(indexInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Работа с индексами для PostgreSQL
        /// </summary>
        private sealed class PostgreSqlIndexProcessor : IndexProcessor
        {
            public PostgreSqlIndexProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            public override void CollectAndDropIndexes()
            {
                Collect();

                foreach (var index in _indexes)
                {
                    new DropIndexQueryBuilder(_tableName, index.Name, index.Unique, _database)
                        .ExecuteNonQuery();
                }
            }

            public override void RestoreIndexes()
            {
                foreach (var index in _indexes)
                {
                    // PostgreSQL indexes are recreated by running the indexdef text stored during
                    // Collect.
                    new RawQuery(_database, index.IndexScript).ExecuteNonQuery();
                }
            }

            private void Collect()
            {
                // Finds indexes on the table whose index relation, looked up in pg_class by index
                // name, has an attribute named after the start or end date column; indexdef is the
                // full CREATE INDEX statement.
                string indexesQuery = $@"
SELECT idx.indexname, idx.indexdef 
FROM pg_indexes idx 
WHERE 
  idx.tablename = '{EscapeSqlLiteral(_tableName)}' 
  AND exists (
    SELECT 
      1 
    FROM 
      pg_attribute a 
    WHERE 
      a.attrelid = (
        SELECT ns.oid 
        FROM PG_CATALOG.PG_CLASS ns 
        WHERE ns.relname = idx.indexname
      ) 
      AND (
        a.attname = '{SystemFields.StartDate.EnumToString()}' 
        OR a.attname = '{SystemFields.EndDate.EnumToString()}'
      )
  )";
                using (var reader = new RawQuery(_database, indexesQuery).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Uniqueness is not read here, so Unique stays false and the drop builder
                        // always gets false for PostgreSQL indexes.
                        var indexInfo = new IndexInfoExt()
                        {
                            Name = reader.GetString(0),
                            IndexScript = reader.GetString(1)
                        };
                        _indexes.Add(indexInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Работа с представлениями
        /// </summary>
        private abstract class ViewProcessor
        {
            /// <summary>
            /// Создаёт обработчик представлений для сервера БД
            /// </summary>
            public static ViewProcessor Create(DatabaseGateway database, string tableName)
            {
                switch (database.DatabaseServer)
                {
                    case DatabaseServerType.SqlServer:
                        return new SqlServerViewProcessor(database, tableName);
                    case DatabaseServerType.Oracle:
                        return new OracleViewProcessor(database, tableName);
                    case DatabaseServerType.PostgreSql:
                        return new PostgreSqlViewProcessor(database, tableName);
                    default:
                        throw new PlatformNotSupportedException();
                }
            }

            /// <summary>
            /// Maps each formatted view name to its definition text; Add throws if the same name is
            /// collected twice.
            /// </summary>
            protected Dictionary<string, string> _viewInfo = new Dictionary<string, string>();
            protected DatabaseGateway _database;
            protected string _tableName;

            public abstract void CollectAndDropViews();
            public abstract void RestoreViews();
        }

        /// <summary>
        /// Работа с представлениями для MSSQL
        /// </summary>
        private class SqlServerViewProcessor : ViewProcessor
        {
            public SqlServerViewProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            public override void CollectAndDropViews()
            {
                Collect();

                foreach (var view in _viewInfo)
                {
                    // The key already went through Naming.GetTableName, so it is used as written
                    // in the drop statement.
                    new RawQuery(_database, $"drop view {view.Key}")
                        .ExecuteNonQuery();                   
                }
            }

            public override void RestoreViews()
            {
                foreach (var view in _viewInfo)
                {
                    // The stored view_definition holds the view's CREATE VIEW statement, so
                    // running it recreates the view.
                    new RawQuery(_database, view.Value)
                        .ExecuteNonQuery();
                }
            }

            private void Collect()
            {
                // Finds views that use the table and expose a column named after the start or end
                // date, with their schema and definition.
                string viewsQuery = $@"
select d.table_schema, v.name, d.view_definition
from  information_schema.view_table_usage u, information_schema.views d, sys.all_views v
where u.table_name = '{EscapeSqlLiteral(_tableName)}'
	and d.table_name = u.view_name
	and v.name = u.view_name
	and exists 
	(select 1 from sys.all_columns c where c.object_id = v.object_id and (c.name = '{SystemFields.StartDate.EnumToString()}' or c.name = '{SystemFields.EndDate.EnumToString()}'))
";
                // Views whose schema differs from the gateway's schema (parentheses removed,
                // compared ignoring case) are ignored and are neither dropped nor restored.
                var currentSchemaName = _database.Schema.RemoveParentheses();

                using (var reader = new RawQuery(_database, viewsQuery).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (string.Equals(reader.GetString(0), currentSchemaName, StringComparison.OrdinalIgnoreCase))
                        {
                            _viewInfo.Add(_database.Naming.GetTableName(reader.GetString(1)), reader.GetString(2));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Работа с представлениями для Oracle
        /// </summary>
        private class OracleViewProcessor : ViewProcessor
        {
            public OracleViewProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            /// <summary>
            /// Oracle views are left alone: nothing is collected or dropped, so RestoreViews has
            /// nothing to rebuild.
            /// </summary>
            public override void CollectAndDropViews()
            {
                return;
            }

            public override void RestoreViews()
            {
                return;
            }
        }

        /// <summary>
        /// Работа с представлениями для PostgreSQL
        /// </summary>
        private class PostgreSqlViewProcessor : ViewProcessor
        {
            public PostgreSqlViewProcessor(DatabaseGateway database, string tableName)
            {
                _database = database;
                _tableName = tableName;
            }

            /// <summary>
            /// PostgreSQL views are left alone: nothing is collected or dropped, so RestoreViews
            /// has nothing to rebuild.
            /// </summary>
            public override void CollectAndDropViews()
            {
                return;
            }

            public override void RestoreViews()
            {
                return;
            }
        }
    }
}
