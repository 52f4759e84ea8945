/*
 * Abstract factory for provider-specific schema queries: creating schemas, tables and indexes,
 * altering and dropping tables and views, existence checks and table size. Each public method
 * converts the given name through Database.Naming, using GetName for schema and index names and
 * GetNameWithSchema for table and view names. It then hands the converted name to the matching
 * protected Core method, which a provider implements. The TableInfo overloads reject null and go
 * through the string overload, so naming is applied once; a few also attach the TableInfo to the
 * returned query. ExistsItemQuery and InfoQuery are left wholly to the provider, and this class
 * applies no naming for them.
 */
using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases {
	public abstract class DatabaseSchema {
		public Database Database { get; }
		/// <summary>
		/// Database is set once here, and every name conversion below goes through it.
		/// </summary>
		protected DatabaseSchema(Database database) => Database = database ?? throw new ArgumentNullException(nameof(database));

		public abstract ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name);
		public abstract SchemaInfoQuery InfoQuery();

		#region Schema

		#region Public Methods

		public CreateSchemaQuery CreateSchemaQuery(string schemaName) => CreateSchemaQueryCore(Database.Naming.GetName(schemaName));

		#endregion

		#region Protected Methods

		protected abstract CreateSchemaQuery CreateSchemaQueryCore(string schemaName);

		#endregion

		#endregion
		#region Tables

		#region Public Methods
		public CreateTableQuery CreateTableQuery(String tableName) => CreateTableQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public CreateTableQuery CreateTableQuery(TableInfo tableInfo)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			// Fields are added to the query before TableInfo is attached.
			var query = CreateTableQuery(tableInfo.Name).AddFields(tableInfo.Fields);
			query.TableInfo = tableInfo;
			return query;
		}

		public AlterTableQuery AlterTableQuery(String tableName) => AlterTableQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public AlterTableQuery AlterTableQuery(TableInfo tableInfo)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			// Only the name is used; the fields of tableInfo are not passed on.
			return AlterTableQuery(tableInfo.Name);
		}
		
		public DropTableQuery DropTableQuery(string tableName) => DropTableQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public DropTableQuery DropTableQuery(TableInfo tableInfo)
		{
			if (tableInfo == null)
				throw new ArgumentNullException(nameof(tableInfo));

			return DropTableQuery(tableInfo.Name);
		}

		public DropViewQuery DropViewQuery(string tableName) => DropViewQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public DropViewQuery DropViewQuery(TableInfo tableInfo)
		{
			if (tableInfo == null)
				throw new ArgumentNullException(nameof(tableInfo));

			return DropViewQuery(tableInfo.Name);
		}

		/// <summary>
		/// The table name goes through GetNameWithSchema and the index name through GetName.
		/// </summary>
		public CreateIndexQuery CreateIndexQuery(String tableName, String indexName) =>
			CreateIndexQueryCore(Database.Naming.GetNameWithSchema(tableName), Database.Naming.GetName(indexName));

		public CreateIndexQuery CreateIndexQuery(TableInfo tableInfo, String indexName)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			return CreateIndexQuery(tableInfo.Name, indexName);
		}

		public CreateIndexQuery CreateIndexQuery(IndexInfo indexInfo)
		{
			if (indexInfo == null)
				throw new ArgumentNullException(nameof(indexInfo));

			// The table name comes from the index's Table. The chain then copies the unique flag,
			// the key fields and the included fields onto the query.
			return CreateIndexQuery(indexInfo.Table.Name, indexInfo.Name).SetUnique(indexInfo.Unique)
				.AddFields(indexInfo.Fields)
				.AddIncludingFields(indexInfo.IncludingFields);
		}

		public ExistsSchemaQuery ExistsSchemaQuery(String schemaName) => ExistsSchemaQueryCore(Database.Naming.GetName(schemaName));
		
		public ExistsTableQuery ExistsTableQuery(String tableName) => ExistsTableQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public ExistsTableQuery ExistsTableQuery(TableInfo tableInfo)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			var query = ExistsTableQuery(tableInfo.Name);
			// Exists queries keep the TableInfo they were built from.
			query.TableInfo = tableInfo;
			return query;
		}

		public ExistsViewQuery ExistsViewQuery(String viewName) => ExistsViewQueryCore(Database.Naming.GetNameWithSchema(viewName));

		public ExistsViewQuery ExistsViewQuery(TableInfo tableInfo)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			var query = ExistsViewQuery(tableInfo.Name);
			// The view variant stores the same info as ViewInfo.
			query.ViewInfo = tableInfo;
			return query;
		}
		
		public TableSizeQuery TableSizeQuery(String tableName) => TableSizeQueryCore(Database.Naming.GetNameWithSchema(tableName));

		public TableSizeQuery TableSizeQuery(TableInfo tableInfo)
		{
			if(tableInfo == null) throw new ArgumentNullException(nameof(tableInfo));
			// As with the Alter and Drop overloads, only the name of tableInfo is used.
			return TableSizeQuery(tableInfo.Name);
		}

        #endregion

        #region Protected Methods

        /// <summary>
        /// Each Core method receives names already passed through Database.Naming.
        /// </summary>
        protected abstract CreateTableQuery CreateTableQueryCore(String tableName);

		protected abstract AlterTableQuery AlterTableQueryCore(String tableName);
		protected abstract DropTableQuery DropTableQueryCore(String tableName);
		protected abstract DropViewQuery DropViewQueryCore(String tableName);

		protected abstract CreateIndexQuery CreateIndexQueryCore(String tableName, String indexName);

		protected abstract ExistsSchemaQuery ExistsSchemaQueryCore(String schemaName);
		protected abstract ExistsTableQuery ExistsTableQueryCore(String tableName);
		protected abstract ExistsViewQuery ExistsViewQueryCore(String viewName);
		protected abstract TableSizeQuery TableSizeQueryCore(String tableName);

        #endregion

        #endregion
    }

}
