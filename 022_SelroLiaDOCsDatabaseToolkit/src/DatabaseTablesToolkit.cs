/*
 * Builds a TableInfo description of a database table by combining the live catalog with up to four
 * other descriptions: a resource TableInfo, two SimpleParameterGroup entries taken from a
 * DdxTablesInfoCache, and a ParameterGroup row. ReadTableInfo and ReadEtalonTableInfo load these
 * inside one gateway session into a TableInfoSourcesSet. AddColumnsInfo, AddIndexesInfo and
 * AddForeignKeysInfo then run Repository queries and merge the results, using FindCachedColumnName
 * and GetColumnName to replace catalog column names with a source's spelling. The getInfoAsIs flag
 * decides whether the Db or the Ddx group is preferred, and the sources are cleared once all three
 * helpers have run. ReadTablesList separately returns a sorted list of table names filtered by
 * ReadTablesOptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Enums;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;

using DdxTablesInfoReader.Commons.Structure;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class DatabaseTablesToolkit
	{
		/// <summary>
		/// Row shape for ExecuteTypedList when reading the tables-list query; IsReference is only
		/// ever compared with 1 and 0.
		/// </summary>
		private class DbTableInfo
		{
			public string TableName { get; set; }

			public int IsReference { get; set; }
		}

		/// <summary>
		/// Holds the descriptions of one table for a single ReadTableInfo call, so the Add* helpers
		/// can fetch them by SourceType instead of taking each one as a parameter.
		/// </summary>
		public sealed class TableInfoSourcesSet
		{
			/// <summary>
			/// DdxOrDb and DbOrDdx are fallbacks resolved in GetSource: the first-named source is
			/// returned if it is non-null, otherwise the second.
			/// </summary>
			public enum SourceType
			{
				Resources,
				Ddx,
				Db,
				ParameterGroup,
				DdxOrDb,
				DbOrDdx,
				DdxCache
			}

			/// <summary>
			/// True between InitializeSources and ClearSources; GetSource throws while it is false,
			/// even if every source passed in was null.
			/// </summary>
			public bool Initialized
			{
				get;
				private set;
			}

			private TableInfo _resourceInfo;
			private SimpleParameterGroup _ddxInfo;
			private SimpleParameterGroup _dbInfo;
			private ParameterGroup _parameterGroupInfo;
			private DdxTablesInfoCache _ddxTablesInfoCache;

			/// <summary>
			/// Private so that instances are only obtained through Create.
			/// </summary>
			private TableInfoSourcesSet()
			{
			}

			public static TableInfoSourcesSet Create()
			{
				return new TableInfoSourcesSet();
			}

			/// <summary>
			/// Any argument may be null, which makes that source absent; calling this again
			/// overwrites every source, including with nulls.
			/// </summary>
			public void InitializeSources(TableInfo resourceInfo, SimpleParameterGroup ddxInfo, SimpleParameterGroup dbInfo, ParameterGroup parameterGroupInfo, DdxTablesInfoCache ddxTablesInfoCache)
			{
				_resourceInfo = resourceInfo;
				_ddxInfo = ddxInfo;
				_dbInfo = dbInfo;
				_parameterGroupInfo = parameterGroupInfo;
				_ddxTablesInfoCache = ddxTablesInfoCache;
				Initialized = true;
			}

			/// <summary>
			/// After this call the set can no longer be read: GetSource throws
			/// InvalidOperationException until InitializeSources is called again.
			/// </summary>
			public void ClearSources()
			{
				_resourceInfo = null;
				_ddxInfo = null;
				_dbInfo = null;
				_parameterGroupInfo = null;
				_ddxTablesInfoCache = null;

				Initialized = false;
			}

			/// <summary>
			/// Returns object, so callers cast by kind: TableInfo for Resources,
			/// SimpleParameterGroup for Ddx, Db and both fallbacks, ParameterGroup for
			/// ParameterGroup, and DdxTablesInfoCache for DdxCache. A mismatched hard cast throws
			/// InvalidCastException.
			/// </summary>
			public object GetSource(SourceType sourceType)
			{
				if (!Initialized)
					throw new InvalidOperationException(nameof(Initialized));

				switch (sourceType)
				{
					case SourceType.Resources:
						return _resourceInfo;

					case SourceType.Db:
						return _dbInfo;

					case SourceType.Ddx:
						return _ddxInfo;

					case SourceType.ParameterGroup:
						return _parameterGroupInfo;

					case SourceType.DdxOrDb:
						// Example: with _ddxInfo null and _dbInfo set, the Db group is returned;
						// with both null the result is null.
						return _ddxInfo ?? _dbInfo;

					case SourceType.DbOrDdx:
						return _dbInfo ?? _ddxInfo;

					case SourceType.DdxCache:
						return _ddxTablesInfoCache;

					default:
						throw new InvalidOperationException(nameof(sourceType));
				}
			}
		}

		/// <summary>
		/// Returns table names sorted, filtered by the flags in options; DatabasePlatformValidator
		/// throws for engines other than those listed in the attribute.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql | DatabaseEngine.Oracle)]
		public static List<string> ReadTablesList(DatabaseGateway gateway, ReadTablesOptions options = ReadTablesOptions.Default)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			List<string> tables = new List<string>();

			// Every SystemTables enum name is added here, whether or not that table exists in the
			// database.
			if ((options & ReadTablesOptions.SystemTables) != 0)
			{
				tables.AddRange(Enum.GetNames(typeof(SystemTables)));

				// When SystemTables is the only flag, no session is opened and no query runs.
				if (options == ReadTablesOptions.SystemTables)
				{
					tables.Sort();
					return tables;
				}
			}

			using (gateway.CreateSession())
			{
				string sql = GetTablesListSql(gateway);

				// The flag is defined as a preprocessor variable before Preprocess, so the
				// tables-list query text can depend on whether the ParameterGroups table exists.
				bool parameterGroupsExists = TableExistCache.Instance.CheckTableExists(gateway, SystemTables.ParameterGroups);

				using (Preprocessor preprocessor = new Preprocessor())
				{
					preprocessor.DefineVariable("ParameterGroupsExists", parameterGroupsExists);
					sql = preprocessor.Preprocess(sql);
				}

				Query tableList = new RawQuery(gateway, sql, true);
				// Result columns are mapped by name onto DbTableInfo.TableName and
				// DbTableInfo.IsReference.
				tableList.ExecuteTypedList<DbTableInfo>(new List<string> { "TableName", "IsReference" }).ForEach(table =>
				{
					// Rows for this table are skipped case-insensitively under every combination
					// of options.
					if (string.Equals(table.TableName, "RAMAccessRightsCache", StringComparison.OrdinalIgnoreCase))
						return;

					// Rows with IsReference 1 count as product tables and rows with 0 as user
					// tables. SystemTables accepts the IsReference 0 rows that name a system
					// table. The Contains check below keeps an enum name and a database row for
					// the same table from appearing twice.
					if (
						((options & ReadTablesOptions.DocsTables) == ReadTablesOptions.DocsTables && table.IsReference == 1) ||
						((options & ReadTablesOptions.UserTables) == ReadTablesOptions.UserTables && table.IsReference == 0) ||
						((options & ReadTablesOptions.SystemTables) == ReadTablesOptions.SystemTables && table.IsReference == 0 && Enum.IsDefined(typeof(SystemTables), table.TableName)))
					{
						// List.Contains uses ordinal, case-sensitive string equality, so two names
						// that differ only in case are both kept.
						if (!tables.Contains(table.TableName))
							tables.Add(table.TableName);
					}
				});

				// Sort uses the default string comparer, which is culture-sensitive.
				tables.Sort();
				return tables;
			}
		}

		/// <summary>
		/// Fetches the "Toolkit.Tables.TableInfo" query for the server, fills {0} with the table
		/// name without schema, {1} and {2} with empty strings and {3} with the schema, then
		/// preprocesses it with the gateway's feature variables. The returned DataTable is owned by
		/// the caller; no session is opened here.
		/// </summary>
		public static DataTable ReadTableMetadata(DatabaseGateway gateway, string tableName)
		{
			using (Preprocessor preprocessor = new Preprocessor(gateway.Features.GetPreprocessorVariables()))
			{
				string sql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.Tables.TableInfo");
				// string.Format throws FormatException if the query text uses a placeholder index
				// above 3 or has an undoubled brace.
				sql = string.Format(sql, gateway.Naming.GetTableNameOnly(tableName), string.Empty, string.Empty, gateway.Schema);

				sql = preprocessor.Preprocess(sql);

				DataTable tablesInfo = gateway.ReadDataTable(sql);

				return tablesInfo;
			}
		}

		/// <summary>
		/// Public entry that passes getInfoAsIs as true, so the non-DDX group from the cache takes
		/// precedence over the DDX group.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql | DatabaseEngine.Oracle)]
		public static TableInfo ReadTableInfo(DatabaseGateway gateway, string tableName, string tableCategory = null, bool forcedLoadFromRecourses = false, DdxTablesInfoCache ddxTablesInfo = null, bool preserveSourceDatabaseTablesStructure = false)
		{
			return ReadTableInfo(gateway, tableName, tableCategory, forcedLoadFromRecourses, ddxTablesInfo, preserveSourceDatabaseTablesStructure, true);
		}

		/// <summary>
		/// Same as ReadTableInfo but passes getInfoAsIs as false, so the DDX group takes
		/// precedence; in AddColumnsInfo this also lets system fields replace the chosen field more
		/// often.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql | DatabaseEngine.Oracle)]
		public static TableInfo ReadEtalonTableInfo(DatabaseGateway gateway, string tableName, string tableCategory = null, bool forcedLoadFromRecourses = false, DdxTablesInfoCache ddxTablesInfo = null, bool preserveSourceDatabaseTablesStructure = false)
		{
			return ReadTableInfo(gateway, tableName, tableCategory, forcedLoadFromRecourses, ddxTablesInfo, preserveSourceDatabaseTablesStructure, false);
		}

		/// <summary>
		/// Returns null when the table does not exist. Otherwise it loads every source once, builds
		/// the TableInfoSourcesSet and lets the three Add* helpers fill fields, indexes and foreign
		/// keys.
		/// </summary>
		private static TableInfo ReadTableInfo(DatabaseGateway gateway, string tableName, string tableCategory = null, bool forcedLoadFromRecourses = false, DdxTablesInfoCache ddxTablesInfo = null, bool preserveSourceDatabaseTablesStructure = false, bool getInfoAsIs = true)
		{
			if (gateway == null)
				throw new ArgumentNullException(nameof(gateway));

			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			// A blank or whitespace name throws ArgumentNullException, not ArgumentException.
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));

			// One Preprocessor is shared by the three Add* helpers and is disposed when the method
			// returns, including on the early null return.
			using (Preprocessor preprocessor = new Preprocessor(gateway.Features.GetPreprocessorVariables()))
			{
				// Name starts as the requested name and is replaced below only if some source
				// supplies its own spelling.
				TableInfo tableInfo = new TableInfo { Name = tableName };

				// The category is looked up only when the caller did not pass one.
				if (tableCategory == null)
					tableCategory = TableCategoryAttributesCache.FindTableCategory(tableName);

				using (gateway.CreateSession())
				{
					if (!TableExistCache.Instance.CheckTableExists(gateway, tableName))
						return null;

					gateway.Features.ReloadDatabaseVariables(gateway.DatabaseName);

					ParameterGroup parameterGroup = null;
					// The ParameterGroup is looked up only when the ParameterGroups system table
					// exists; otherwise it stays null and every ParameterGroup-based step below is
					// skipped.
					if (TableExistCache.Instance.CheckTableExists(gateway, SystemTables.ParameterGroups))
					{
						ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway);
						parameterGroup = parameterGroupsGateway.FindParameterGroup(tableName, true);
					}

					// The cache returns groups keyed by source name. The entry keyed "DDX" (any
					// case) becomes the Ddx source, and the first entry with any other key becomes
					// the Db source, in dictionary enumeration order. No match gives a default
					// pair whose Value is null, and a null cache leaves both null.
					Dictionary<string, SimpleParameterGroup> setupTablesInfo = ddxTablesInfo?.FindParameterGroups(tableName);
					SimpleParameterGroup setupTableInfo = setupTablesInfo?.FirstOrDefault(@group => string.Equals(@group.Key, "DDX", StringComparison.OrdinalIgnoreCase)).Value;
					SimpleParameterGroup databaseTableInfo = setupTablesInfo?.FirstOrDefault(@group => !string.Equals(@group.Key, "DDX", StringComparison.OrdinalIgnoreCase)).Value;

					// ForcedRead is tried only when the normal read found nothing and the caller
					// asked for it.
					TableInfo resourceTableInfo = TableInfoReader.Read(gateway, tableName, tableCategory);
					if (resourceTableInfo == null && forcedLoadFromRecourses)
						resourceTableInfo = TableInfoReader.ForcedRead(gateway, tableName, tableCategory);

					TableInfoSourcesSet tableSources = TableInfoSourcesSet.Create();
					tableSources.InitializeSources(resourceTableInfo, setupTableInfo, databaseTableInfo, parameterGroup, ddxTablesInfo);

					// Example: getInfoAsIs true with both groups present selects the Db group;
					// with only the DDX group present it falls back to that group.
					TableInfoSourcesSet.SourceType tableInfoSource = getInfoAsIs ? TableInfoSourcesSet.SourceType.DbOrDdx : TableInfoSourcesSet.SourceType.DdxOrDb;
					SimpleParameterGroup sourceTableInfo = (SimpleParameterGroup)tableSources.GetSource(tableInfoSource);

					// Name precedence is resource description, then the chosen group's TableName,
					// then the ParameterGroup; if none exists, the requested name stays.
					if (resourceTableInfo != null)
					{
						tableInfo.Name = resourceTableInfo.Name;
					}
					else if (sourceTableInfo != null)
					{
						tableInfo.Name = sourceTableInfo.TableName;
					}
					else if (parameterGroup != null)
					{
						tableInfo.Name = parameterGroup.TableName;
					}

					AddColumnsInfo(gateway, tableInfo, tableSources, tableName, getInfoAsIs, preserveSourceDatabaseTablesStructure, preprocessor);
					AddIndexesInfo(gateway, tableInfo, tableSources, tableName, getInfoAsIs, preprocessor);
					AddForeignKeysInfo(gateway, tableInfo, tableSources, tableName, getInfoAsIs, forcedLoadFromRecourses, preprocessor);

					// Sources are cleared only after all three helpers, since each of them reads
					// the set through GetSource.
					tableSources.ClearSources();

					return tableInfo;
				}
			}
		}

		/// <summary>
		/// Iterates the catalog rows and finds or creates one FieldInfo per column. Unless
		/// preserveSourceDatabaseTablesStructure is set, it applies the resource field, then the
		/// chosen simple field, then the ParameterGroup parameter, each overwriting the last. The
		/// catalog type is used when preservation is set or none of these matched. Oracle type
		/// casting, sequence identity, primary key, default and decimal precision are applied
		/// afterwards.
		/// </summary>
		private static void AddColumnsInfo(DatabaseGateway gateway, TableInfo tableInfo, TableInfoSourcesSet tableInfoSources, string tableName, bool getInfoAsIs, bool preserveSourceDatabaseTablesStructure, Preprocessor preprocessor)
		{
			// Existing entries are matched by name case-insensitively and updated in place rather
			// than added again.
			tableInfo.Fields ??= new List<FieldInfo>();

			string tableNameOnly = gateway.Naming.GetTableNameOnly(tableName);
			string schema = gateway.Schema;

			// Sequences are looked up by the table name without schema, the same form compared
			// against each SequenceTable below.
			TableSequences tableSequences = SequencesInfoReader.GetTableSequences(gateway, tableNameOnly);

			TableInfo resourcesTableInfo = (TableInfo)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.Resources);
			DdxTablesInfoCache ddxTablesInfo = (DdxTablesInfoCache)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.DdxCache);
			ParameterGroup parameterGroup = (ParameterGroup)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.ParameterGroup);

			bool isTable = parameterGroup?.IsTable ?? false;
			bool isLink = parameterGroup?.IsLink ?? false;

			TableInfoSourcesSet.SourceType tableInfoSource = getInfoAsIs ? TableInfoSourcesSet.SourceType.DbOrDdx : TableInfoSourcesSet.SourceType.DdxOrDb;
			SimpleParameterGroup sourceTableInfo = (SimpleParameterGroup)tableInfoSources.GetSource(tableInfoSource);

			SimpleParameterGroup setupTableInfo = (SimpleParameterGroup)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.Ddx);
			SimpleParameterGroup dbTableInfo = (SimpleParameterGroup)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.Db);

			// SystemFields applies when the ParameterGroup is a table and LinkSystemFields when it
			// is a link, with IsTable taking precedence; without a ParameterGroup there are no
			// system fields.
			Dictionary<string, SimpleFieldInfo> systemFieldsInfo = isTable ? (ddxTablesInfo?.SystemFields) : (isLink ? (ddxTablesInfo?.LinkSystemFields) : null);

			using (DataTable tableColumns = ReadTableMetadata(gateway, tableName))
			{
				foreach (DataRow row in tableColumns.Rows)
				{
					// Values are read by ordinal, so each engine's TableInfo query must keep this
					// order: 2 name, 3 type name, 4 length, 5 identity, 6 nullable, 7 default
					// value, 8 default constraint name, 9 in-primary-key, 11 maximum length, 12
					// scale, and 13 and 14 identity seed and increment, read with 1 as the
					// fallback argument.
					string columnName = row.GetStringValue(2);
					string columnTypeName = row.GetStringValue(3);
					int columnCharLength = row.GetInt32Value(4);
					bool nullable = row.GetBooleanValue(6);
					bool identity = row.GetBooleanValue(5);
					string defaultValue = row.GetStringValue(7);
					string defaultValueName = row.GetStringValue(8);
					bool inPrimaryKey = row.GetBooleanValue(9);
					int charMaximumLength = row.GetInt32Value(11);
					int numericScale = row.GetInt32Value(12);
					long identityMinValue = row.GetInt64Value(13, 1L);
					long identityIncrement = row.GetInt64Value(14, 1L);

					// Every lookup for this column, across all sources, uses this ordinal
					// case-insensitive comparison.
					Func<string, bool> searchMethod = (x) => string.Equals(x, columnName, StringComparison.OrdinalIgnoreCase);

					FieldInfo columnInfo = tableInfo.Fields.Find(@field => searchMethod(@field.Name));
					if (columnInfo == null)
					{
						// The new field takes a source's spelling via GetColumnName; for example,
						// catalog "docid" becomes "DocId" if the resource description spells it
						// that way.
						columnInfo = new FieldInfo { Name = GetColumnName(columnName, resourcesTableInfo, systemFieldsInfo, sourceTableInfo, parameterGroup) };
						tableInfo.Fields.Add(columnInfo);
					}

					FieldInfo resourcesFieldInfo = resourcesTableInfo?.Fields?.Find(@field => searchMethod(@field.Name));
					SimpleFieldInfo dbFieldInfo = dbTableInfo != null ? dbTableInfo.Fields?.Find(@field => searchMethod(@field.FieldName)) : null;
					SimpleFieldInfo ddxFieldInfo = setupTableInfo != null ? setupTableInfo.Fields?.Find(@field => searchMethod(@field.FieldName)) : null;
					ParameterInfo parameter = parameterGroup != null ? parameterGroup.Parameters?.Find(@parameter => searchMethod(@parameter.FieldName)) : null;
					SimpleFieldInfo systemField = systemFieldsInfo != null ? systemFieldsInfo.FirstOrDefault(@field => searchMethod(@field.Key)).Value : null;

					bool typeFound = false;
					if (!preserveSourceDatabaseTablesStructure)
					{
						// In as-is mode a Db field wins when present; otherwise the DDX field is
						// used, which may be null.
						SimpleFieldInfo simpleFieldInfo = getInfoAsIs && dbFieldInfo != null ? dbFieldInfo : ddxFieldInfo;
						// The system field replaces the choice only when a ParameterGroup exists
						// without this column and either etalon mode is on or no simple field was
						// found. Example: in etalon mode, a ParameterGroup lacking "Id" plus a
						// system field "Id" makes the system field win over the DDX field.
						if ((parameterGroup != null) && (parameter == null))
						{
							if (!getInfoAsIs || (simpleFieldInfo == null))
							{
								if (systemField != null)
								{
									simpleFieldInfo = systemField;
								}
							}
						}

						// Because the three blocks run in sequence, precedence is parameter over
						// simple field over resource. Only the resource block sets Scale.
						if (resourcesFieldInfo != null)
						{
							columnInfo.Type = resourcesFieldInfo.Type;
							columnInfo.Name = resourcesFieldInfo.Name;
							columnInfo.Length = resourcesFieldInfo.Length;
							columnInfo.Scale = resourcesFieldInfo.Scale;
							columnInfo.Nullable = resourcesFieldInfo.Nullable;

							typeFound = true;
						}

						if (simpleFieldInfo != null)
						{
							columnInfo.Type = simpleFieldInfo.ParameterType;
							columnInfo.Name = simpleFieldInfo.FieldName;
							columnInfo.Length = simpleFieldInfo.Length;
							columnInfo.Nullable = simpleFieldInfo.Nullable;

							typeFound = true;
						}

						if (parameter != null)
						{
							columnInfo.Type = parameter.ParameterType;
							columnInfo.Name = parameter.FieldName;
							columnInfo.Length = parameter.Length;
							columnInfo.Nullable = parameter.Nullable;

							typeFound = true;
						}
					}

					// Catalog fallback: the engine-specific mapper converts the type name, and any
					// other engine throws PlatformNotSupportedException.
					if (preserveSourceDatabaseTablesStructure || !typeFound)
					{
						if (gateway.DatabaseServer == DatabaseServerType.SqlServer)
						{
							columnInfo.Type = MsSqlExtensions.GetParameterTypeId(columnTypeName);
						}
						else if (gateway.DatabaseServer == DatabaseServerType.PostgreSql)
						{
							columnInfo.Type = PostgreSqlExtensions.GetParameterTypeId(columnTypeName);
						}
						else if (gateway.DatabaseServer == DatabaseServerType.Oracle)
						{
							columnInfo.Type = OracleExtensions.GetParameterTypeId(columnTypeName);
						}
						else
						{
							throw new PlatformNotSupportedException(gateway.DatabaseServer.EnumToString());
						}

						columnInfo.Length = columnCharLength;
						columnInfo.Nullable = nullable;

						// The catalog scale is copied here only when a resource description exists
						// for the table.
						if (resourcesTableInfo != null)
							columnInfo.Scale = numericScale;
					}

					// Runs even when preserveSourceDatabaseTablesStructure is set, so on Oracle
					// the source types can still change the catalog-derived type.
					if (gateway.DatabaseServer == DatabaseServerType.Oracle)
					{
						CastParameterTypeForOracle(columnInfo, parameter?.ParameterType, dbFieldInfo?.ParameterType, ddxFieldInfo?.ParameterType, systemField?.ParameterType, resourcesFieldInfo?.Type);
					}

					// Picks the first sequence that lists this table (name without schema) and
					// this column, both compared case-insensitively.
					Sequence columnSequence = null;

					if (tableSequences != null)
					{
						Sequence[] tableSequencesList = tableSequences.GetSequencesAsArray();
						foreach (Sequence tableSequence in tableSequencesList)
						{
							foreach (SequenceTable tableOrAlias in tableSequence.GetSequenceTables())
							{
								if (string.Equals(tableOrAlias.Name, tableNameOnly, StringComparison.OrdinalIgnoreCase) && string.Equals(tableOrAlias.Column, columnName, StringComparison.OrdinalIgnoreCase))
								{
									columnSequence = tableSequence;
									break;
								}
							}

							if (columnSequence != null)
								break;
						}
					}

					// A matched sequence replaces the catalog seed and increment. If the default
					// value or sequence indicates identity use, the column becomes identity and
					// the table's SequenceName is set, preferring the resource's SequenceName and
					// its identity field's seed and increment; otherwise only the column records
					// the sequence name.
					if (columnSequence != null)
					{
						identityMinValue = columnSequence.MinValue;
						identityIncrement = columnSequence.Increment;

						string columnSequenceName = columnSequence.Name;
						if (GetIsDefaultValueContainsIdentity(gateway, columnSequence, tableNameOnly, columnName, defaultValue))
						{
							identity = true;

						    if (resourcesTableInfo != null)
						    {
						        // Set per identity column, so with several such columns the last
						        // one processed wins.
						        tableInfo.SequenceName = resourcesTableInfo.SequenceName ?? columnSequenceName;

						        FieldInfo fieldWithIdentity = resourcesTableInfo.Fields?.Find(field => field.Identity);
						        if (fieldWithIdentity != null)
						        {
						            identityMinValue = fieldWithIdentity.IdentityMinValue;
						            identityIncrement = fieldWithIdentity.IdentityIncrement;
						        }
						    }
						    else
						    {
						        tableInfo.SequenceName = columnSequenceName;
						    }
						}
						else
						{
							columnInfo.SequenceName = columnSequenceName;
						}
					}

					// Seed and increment are copied only for identity columns; other columns keep
					// whatever FieldInfo already held.
					columnInfo.Identity = identity;
					if (identity)
					{
						columnInfo.IdentityMinValue = identityMinValue;
						columnInfo.IdentityIncrement = identityIncrement;
					}

					columnInfo.InPrimaryKey = inPrimaryKey;
					// For primary-key columns the ordinal 8 value is stored as the table's
					// PrimaryKey instead of as a default constraint, and the last primary-key
					// column processed sets it.
					columnInfo.DefaultConstraint = inPrimaryKey ? string.Empty : defaultValueName;
					columnInfo.DefaultValue = defaultValue;

					if (inPrimaryKey)
						tableInfo.PrimaryKey = defaultValueName;

					// Decimal columns always take the catalog maximum length and scale when both
					// are non-negative, overriding every source; for example, catalog values 18
					// and 4 give Length 18 and Scale 4.
					if ((columnInfo.Type == ParameterTypeId.Decimal) && (charMaximumLength >= 0) && (numericScale >= 0))
					{
						columnInfo.Scale = numericScale;
						columnInfo.Length = charMaximumLength;
					}
				}
			}
		}

		/// <summary>
		/// Collects the five candidate types from the sources. If any of them is DateTime, the
		/// field becomes DateTime; otherwise, if any is BigInt, it becomes BigInt; otherwise the
		/// type is left unchanged.
		/// </summary>
		private static void CastParameterTypeForOracle(FieldInfo fieldInfo, ParameterTypeId? dbParameterType, ParameterTypeId? dbCachedFieldType, ParameterTypeId? ddxCachedFieldType, ParameterTypeId? systemFieldType, ParameterTypeId? resourceFieldType)
		{
			ParameterTypeId?[] collection = { dbParameterType, dbCachedFieldType, ddxCachedFieldType, systemFieldType, resourceFieldType };

			if (collection.Contains(ParameterTypeId.DateTime))
			{
				fieldInfo.Type = ParameterTypeId.DateTime;
			}
			else if (collection.Contains(ParameterTypeId.BigInt))
			{
				fieldInfo.Type = ParameterTypeId.BigInt;
			}
		}

		/// <summary>
		/// Groups the index query rows by index name into IndexInfo entries, putting included
		/// columns and key columns in separate lists, with column names resolved through the cache
		/// and then the sources.
		/// </summary>
		private static void AddIndexesInfo(DatabaseGateway gateway, TableInfo tableInfo, TableInfoSourcesSet tableInfoSources, string tableName, bool getInfoAsIs, Preprocessor preprocessor)
		{
			TableInfo resourcesTableInfo = (TableInfo)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.Resources);
			ParameterGroup parameterGroup = (ParameterGroup)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.ParameterGroup);
			DdxTablesInfoCache ddxTablesInfo = (DdxTablesInfoCache)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.DdxCache);

			bool isTable = parameterGroup?.IsTable ?? false;
			bool isLink = parameterGroup?.IsLink ?? false;

			TableInfoSourcesSet.SourceType tableInfoSource = getInfoAsIs ? TableInfoSourcesSet.SourceType.DbOrDdx : TableInfoSourcesSet.SourceType.DdxOrDb;
			SimpleParameterGroup sourceTableInfo = (SimpleParameterGroup)tableInfoSources.GetSource(tableInfoSource);

			Dictionary<string, SimpleFieldInfo> systemFieldsInfo = isTable ? (ddxTablesInfo?.SystemFields) : (isLink ? (ddxTablesInfo?.LinkSystemFields) : null);

			string tableNameOnly = gateway.Naming.GetTableNameOnly(tableName);
			string schema = gateway.Schema;

			string sql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.Indexes.IndexesInfo");
			sql = string.Format(sql, tableNameOnly, schema);

			sql = preprocessor.Preprocess(sql);

			Dictionary<string, IndexInfo> indexes = new Dictionary<string, IndexInfo>();
			using (DataTable dataTable = gateway.ReadDataTable(sql))
			{
				const int sortOrderIndex = 8;

				// Ordinal 8 is optional. When the result has more than eight columns and the value
				// is not DBNull, the column name comes from ordinal 8; otherwise it comes from
				// ordinal 1.
				bool columnExists = dataTable.Columns.Count > sortOrderIndex;
				foreach (DataRow row in dataTable.Rows)
				{
					string indexName = row.GetStringValue(0);
					// Rows with an empty index name, or a name ending in "_xml" or "_xml_PATH"
					// (any case), are skipped entirely.
					if (string.IsNullOrEmpty(indexName) || indexName.EndsWith("_xml", StringComparison.OrdinalIgnoreCase) || indexName.EndsWith("_xml_PATH", StringComparison.OrdinalIgnoreCase))
						continue;

					string columnName = row.GetStringValue(columnExists && !(row[sortOrderIndex] is DBNull) ? sortOrderIndex : 1);
					// The value is read with 2 as the fallback argument, and only the value 1
					// marks the index as clustered.
					int keyOrdination = row.GetInt32Value(2, 2);
					bool isUnique = row.GetBooleanValue(3);
					bool isIncludeColumn = row.GetBooleanValue(5);
					bool isDescending = row.GetBooleanValue(6);
					bool isClustered = keyOrdination == 1;

					if (!indexes.TryGetValue(indexName, out IndexInfo index))
						indexes[indexName] = index = new IndexInfo();

					// Name, Clustered and Unique are rewritten on every row of the index, so the
					// last row's values are the ones kept.
					index.Name = indexName;
					index.Clustered = isClustered;
					index.Unique = isUnique;

					// The cache name takes precedence; GetColumnName is consulted only when the
					// cache has no match.
					string cachedColumnName = FindCachedColumnName(ddxTablesInfo, tableName, columnName);
					if (cachedColumnName == null)
					{
						columnName = GetColumnName(columnName, resourcesTableInfo, systemFieldsInfo, sourceTableInfo, parameterGroup);
					}
					else
					{
						columnName = cachedColumnName;
					}

					IndexFieldInfo indexField = null;
					IndexIncludedFieldInfo includedColumn = null;

					if (isIncludeColumn)
					{
						includedColumn = new IndexIncludedFieldInfo { FieldName = columnName };
						(index.IncludedFields ??= new List<IndexIncludedFieldInfo>()).Add(includedColumn);
					}
					else
					{
						// Columns are appended in result-row order, so the query's row order
						// defines the key column order.
						indexField = new IndexFieldInfo { FieldName = columnName, SortOrder = isDescending ? "DESC" : "ASC" };
						(index.Fields ??= new List<IndexFieldInfo>()).Add(indexField);
					}
				}

				// When every row was filtered out or none came back, tableInfo.Indexes is left
				// untouched.
				if (indexes.Count > 0)
					tableInfo.Indexes = new List<IndexInfo>(indexes.Values.ToArray());
			}
		}

		/// <summary>
		/// Groups the foreign-key query rows by constraint name. For each row it resolves the
		/// master table's own resource description, DDX group and ParameterGroup, so both the
		/// master table and its columns get a source's spelling.
		/// </summary>
		private static void AddForeignKeysInfo(DatabaseGateway gateway, TableInfo tableInfo, TableInfoSourcesSet tableInfoSources, string tableName, bool getInfoAsIs, bool forcedLoadFromResources, Preprocessor preprocessor)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway);

			TableInfo resourcesTableInfo = (TableInfo)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.Resources);
			ParameterGroup parameterGroup = (ParameterGroup)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.ParameterGroup);
			DdxTablesInfoCache ddxTablesInfo = (DdxTablesInfoCache)tableInfoSources.GetSource(TableInfoSourcesSet.SourceType.DdxCache);

			bool isTable = parameterGroup?.IsTable ?? false;
			bool isLink = parameterGroup?.IsLink ?? false;

			TableInfoSourcesSet.SourceType tableInfoSource = getInfoAsIs ? TableInfoSourcesSet.SourceType.DbOrDdx : TableInfoSourcesSet.SourceType.DdxOrDb;
			SimpleParameterGroup sourceTableInfo = (SimpleParameterGroup)tableInfoSources.GetSource(tableInfoSource);

			Dictionary<string, SimpleFieldInfo> systemFieldsInfo = isTable ? (ddxTablesInfo?.SystemFields) : (isLink ? (ddxTablesInfo?.LinkSystemFields) : null);

			string tableNameOnly = gateway.Naming.GetTableNameOnly(tableName);
			string schema = gateway.Schema;

			string sql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.Indexes.FkInfo");
			sql = string.Format(sql, tableNameOnly, schema);

			sql = preprocessor.Preprocess(sql);

			Dictionary<string, ForeignKeyInfo> foreignKeys = new Dictionary<string, ForeignKeyInfo>();
			using (DataTable dataTable = gateway.ReadDataTable(sql))
			{
				foreach (DataRow row in dataTable.Rows)
				{
					// Ordinals: 0 master table, 2 master column, 3 slave table, 4 key name, 5
					// slave column, 6 and 7 update and delete actions cast straight to
					// ForeignKeyActionType; ordinal 1 is not read.
					string masterTableName = row.GetStringValue(0);
					string masterColumnName = row.GetStringValue(2);
					string slaveTableName = row.GetStringValue(3);
					string foreignKeyName = row.GetStringValue(4);
					string slaveColumnName = row.GetStringValue(5);
					ForeignKeyActionType updateAction = (ForeignKeyActionType)row.GetInt32Value(6);
					ForeignKeyActionType deleteAction = (ForeignKeyActionType)row.GetInt32Value(7);

					// The master sources are looked up on every row, so a multi-column key repeats
					// these lookups once per column.
					string masterTableCategory = TableCategoryAttributesCache.FindTableCategory(masterTableName);
					TableInfo masterResourcesTableInfo = TableInfoReader.Read(gateway, masterTableName, masterTableCategory);
					if (masterResourcesTableInfo == null && forcedLoadFromResources)
						masterResourcesTableInfo = TableInfoReader.ForcedRead(gateway, masterTableName, masterTableCategory);

					SimpleParameterGroup masterSetupTableInfo = ddxTablesInfo?.FindParameterGroup(masterTableName);
					ParameterGroup masterParameterGroup = null;
					// As in ReadTableInfo, the ParameterGroup lookup runs only when the
					// ParameterGroups system table exists.
					if (TableExistCache.Instance.CheckTableExists(gateway, SystemTables.ParameterGroups))
						masterParameterGroup = parameterGroupsGateway.FindParameterGroup(masterTableName);

					// Same precedence as the table name in ReadTableInfo: resource, then DDX
					// group, then ParameterGroup, else the catalog name.
					if (masterResourcesTableInfo != null)
					{
						masterTableName = masterResourcesTableInfo.Name;
					}
					else if (masterSetupTableInfo != null)
					{
						masterTableName = masterSetupTableInfo.TableName;
					}
					else if (masterParameterGroup != null)
					{
						masterTableName = masterParameterGroup.TableName;
					}

					if (!foreignKeys.TryGetValue(foreignKeyName, out ForeignKeyInfo fkInfo))
						foreignKeys[foreignKeyName] = fkInfo = new ForeignKeyInfo();

					fkInfo.Name = foreignKeyName;
					fkInfo.MasterTable = masterTableName;
					fkInfo.UpdateAction = updateAction;
					fkInfo.DeleteAction = deleteAction;
					fkInfo.Fields ??= new List<ForeignKeyFieldInfo>();

					// The master lookup uses the master name after it was replaced with a source
					// spelling, while the slave lookup uses the catalog slave table name.
					string cachedMasterColumnName = FindCachedColumnName(ddxTablesInfo, masterTableName, masterColumnName);
					string cachedSlaveColumnName = FindCachedColumnName(ddxTablesInfo, slaveTableName, slaveColumnName);

					if (cachedMasterColumnName == null)
					{
						masterColumnName = GetColumnName(masterColumnName, masterResourcesTableInfo, systemFieldsInfo, masterSetupTableInfo, masterParameterGroup);
					}
					else
					{
						masterColumnName = cachedMasterColumnName;
					}

					if (cachedSlaveColumnName == null)
					{
						slaveColumnName = GetColumnName(slaveColumnName, resourcesTableInfo, systemFieldsInfo, sourceTableInfo, parameterGroup);
					}
					else
					{
						slaveColumnName = cachedSlaveColumnName;
					}

					ForeignKeyFieldInfo foreignKeyField = new ForeignKeyFieldInfo { MasterField = masterColumnName, SlaveField = slaveColumnName };
					// Duplicate detection here relies on how ForeignKeyFieldInfo defines equality.
					if (!fkInfo.Fields.Contains(foreignKeyField))
						fkInfo.Fields.Add(foreignKeyField);
				}

				if (foreignKeys.Count > 0)
					tableInfo.ForeignKeys = new List<ForeignKeyInfo>(foreignKeys.Values.ToArray());
			}
		}

		/// <summary>
		/// Returns the first spelling found in this order: resource field name, system field
		/// (matched by key, returning its FieldName), setup group field, then ParameterGroup
		/// parameter. If none match, the input is returned unchanged.
		/// </summary>
		private static string GetColumnName(string columnName, TableInfo resourcesTableInfo, Dictionary<string, SimpleFieldInfo> systemFieldsInfo, SimpleParameterGroup setupTableInfo, ParameterGroup parameterGroup)
		{
			Func<string, bool> searchMethod = (x) => string.Equals(x, columnName, StringComparison.OrdinalIgnoreCase);

			FieldInfo resourceFieldInfo = resourcesTableInfo?.Fields?.Find(@field => searchMethod(@field.Name));
			if (resourceFieldInfo != null)
				return resourceFieldInfo.Name;

			SimpleFieldInfo systemFieldInfo = systemFieldsInfo != null ? systemFieldsInfo.FirstOrDefault(@field => searchMethod(@field.Key)).Value : null;
			if (systemFieldInfo != null)
				return systemFieldInfo.FieldName;

			SimpleFieldInfo ddxFieldInfo = setupTableInfo != null ? setupTableInfo.Fields?.Find(@field => searchMethod(@field.FieldName)) : null;
			if (ddxFieldInfo != null)
				return ddxFieldInfo.FieldName;

			ParameterInfo parameter = parameterGroup != null ? parameterGroup.Parameters?.Find(@parameter => searchMethod(@parameter.FieldName)) : null;
			if (parameter != null)
				return parameter.FieldName;

			return columnName;
		}

		/// <summary>
		/// Searches SystemFields, then LinkSystemFields regardless of table kind, then the table's
		/// own group fields. It returns null when the cache is null or nothing matches, and callers
		/// then fall back to GetColumnName.
		/// </summary>
		private static string FindCachedColumnName(DdxTablesInfoCache ddxTablesInfo, string tableName, string columnName)
		{
			SimpleFieldInfo systemFieldInfo = ddxTablesInfo?.SystemFields?.FirstOrDefault(@field => string.Equals(@field.Key, columnName, StringComparison.OrdinalIgnoreCase)).Value;

			systemFieldInfo ??= ddxTablesInfo?.LinkSystemFields?.FirstOrDefault(@field => string.Equals(@field.Key, columnName, StringComparison.OrdinalIgnoreCase)).Value;

			systemFieldInfo ??= ddxTablesInfo?.FindGroupFields(tableName)?.Find(@field => string.Equals(@field.FieldName, columnName, StringComparison.OrdinalIgnoreCase));

			return systemFieldInfo?.FieldName;
		}

		/// <summary>
		/// On SQL Server and PostgreSQL this checks the default value text, which must be non-null
		/// because Contains is called on it; for example, "NEXT VALUE FOR dbo.SQ_X" returns true on
		/// SQL Server. Oracle ignores the default value and requires the sequence name to contain
		/// "SQ_" and the sequence to list this column.
		/// </summary>
		private static bool GetIsDefaultValueContainsIdentity(DatabaseGateway database, Sequence tableSequence, string tableName, string columnName, string defaultValue)
		{
			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return defaultValue.Contains("NEXT VALUE FOR", StringComparison.OrdinalIgnoreCase) && defaultValue.Contains("SQ_", StringComparison.OrdinalIgnoreCase);

				case DatabaseServerType.PostgreSql:
					return defaultValue.Contains("nextval(", StringComparison.OrdinalIgnoreCase) && defaultValue.Contains("SQ_", StringComparison.OrdinalIgnoreCase);

				case DatabaseServerType.Oracle:
					return tableSequence != null && tableSequence.Name.Contains("SQ_", StringComparison.OrdinalIgnoreCase) && tableSequence.ContainsColumn(tableName, columnName);

				default:
					throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
			}
		}

		/// <summary>
		/// The tables-list query's {0} placeholder receives the database name on SQL Server and the
		/// schema on PostgreSQL and Oracle; any other engine throws.
		/// </summary>
		private static string GetTablesListSql(DatabaseGateway database)
		{
			string sql = Repository.GetQuery(database.DatabaseServer, "Toolkit.Tables.TablesList");

			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return string.Format(sql, database.DatabaseName);

				case DatabaseServerType.PostgreSql:
					return string.Format(sql, database.Schema);

				case DatabaseServerType.Oracle:
					return string.Format(sql, database.Schema);

				default:
					throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
			}
		}
	}
}
