/*
 * Answers whether a column exists in a table and remembers each answer per database, so each
 * distinct table and column is queried from the catalog once until it is removed or overwritten.
 * Names are reduced by the database's naming convention and combined into a key such as
 * "ORDERS.ID" inside that database's inner dictionary. The enum overloads turn enum values into
 * names and pass them to the string overload. A single shared Instance is exposed. After a schema
 * change, callers correct entries with SetColumnExists or drop them with RemoveColumn or
 * RemoveTable.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.Database.Caches
{
	public class TableColumnsExistCache : BaseTableItemsExistsCache<string, bool>, ITableColumnsExistCache
	{
		public static TableColumnsExistCache Instance { get; } = new TableColumnsExistCache();

		private TableColumnsExistCache() { }

		public bool CheckColumnExists<TEnumTable, TEnumColumn>(DatabaseGateway database, TEnumTable tableNameItem, TEnumColumn columnNameItem, bool cloneConnection = true)
			where TEnumTable : Enum where TEnumColumn : Enum
		{
			return CheckColumnExists
			(
				database,
				tableNameItem.EnumToString(),
				columnNameItem.EnumToString(),
				cloneConnection
			);
		}

		public bool CheckColumnExists<TEnumTable>(DatabaseGateway database, TEnumTable tableNameItem, string columnName, bool cloneConnection = true)
			where TEnumTable : Enum
		{
			return CheckColumnExists(database, tableNameItem.EnumToString(), columnName, cloneConnection);
		}

		/// <summary>
		/// With <paramref name="softlyCheck"/> a check that fails (no access to the catalogue, a
		/// lost connection) answers false instead of throwing.
		/// </summary>
		public bool CheckColumnExists<TEnumColumn>(DatabaseGateway database, string tableName, TEnumColumn columnNameItem, bool cloneConnection = true, bool softlyCheck = false)
			where TEnumColumn : Enum
		{
			if (!softlyCheck)
				return CheckColumnExists(database, tableName, columnNameItem.EnumToString(), cloneConnection);

			// Any exception turns into false here. A failed lookup adds nothing to the dictionary,
			// so the next call queries again.
			try
			{
				return CheckColumnExists(database, tableName, columnNameItem.EnumToString(), cloneConnection);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool CheckColumnExists(DatabaseGateway database, string tableName, string columnName, bool cloneConnection = true)
		{
			ArgumentsValidator.CheckArguments(database, tableName, columnName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);
			// The column name goes through the same naming function as the table name before it
			// becomes part of the key.
			columnName = namingConvention.GetTableNameOnly(columnName);

			var columnsLevelDictionary = GetOrAddItemsExistsDictionary(database);

			string columnKey = GetTableItemKey(tableName, columnName);
			// Both true and false answers are cached, so a column added after a false answer stays
			// false until SetColumnExists or RemoveColumn is called. Concurrent first calls for
			// the same key may each run the query, and only one result is kept.
			return columnsLevelDictionary.GetOrAdd(columnKey,
				(columnKeyName) => ReadTableColumnExistsInfo(database, tableName, columnName, cloneConnection));
		}

		public void RemoveTable(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);

			// Drops the table's column entries from the dictionaries of all databases held by the
			// cache; database is used only for its naming convention.
			foreach (var fieldsDictionary in ItemsExistsDictionaries.Values)
			{
				string tableKey = GetTableKey(tableName);
				// Keys of the form table.column start with the table key; the matching keys are
				// collected first and then removed one by one.
				var keys = fieldsDictionary.Keys.Where(key => key.StartsWith(tableKey)).ToList();
				keys.ForEach(key => fieldsDictionary.TryRemove(key, out _));
			}
		}

		public void RemoveColumn(DatabaseGateway database, string tableName, string columnName)
		{
			ArgumentsValidator.CheckArguments(database, tableName, columnName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);
			columnName = namingConvention.GetTableNameOnly(columnName);

			// TryGet is used rather than GetOrAdd, so removing from a database that was never seen
			// does not create an empty dictionary for it.
			var columnsLevelDictionary = TryGetItemsExistsDictionary(database);
			if (columnsLevelDictionary != null)
			{
				string columnKey = GetTableItemKey(tableName, columnName);
				columnsLevelDictionary.TryRemove(columnKey, out _);
			}
		}

		public bool CanReadFromField<TEnumColumn>(DatabaseGateway database, string tableName, TEnumColumn columnName) where TEnumColumn : Enum
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			// When NeedsToCheckFieldExists returns false, the field is taken as readable and no
			// cache lookup or query happens.
			if (!NeedsToCheckFieldExists(columnName))
			{
				return true;
			}

			return CheckColumnExists(database, tableName, columnName);
		}

		public static bool NeedsToCheckFieldExists<TEnumColumn>(TEnumColumn columnName) where TEnumColumn : Enum
		{
			return CheckColumnExistsAttributeHelper.NeedsToCheckFieldExists(columnName);
		}

		public void SetColumnExists(DatabaseGateway database, string tableName, string columnName, bool exists)
		{
			ArgumentsValidator.CheckArguments(database, tableName, columnName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);
			columnName = namingConvention.GetTableNameOnly(columnName);

			var columnLevelDictionary = GetOrAddItemsExistsDictionary(database);
			string columnKey = GetTableItemKey(tableName, columnName);
			// The indexer overwrites any cached answer, including one that was read from the
			// catalog.
			columnLevelDictionary[columnKey] = exists;
		}

		private static bool ReadTableColumnExistsInfo(DatabaseGateway database, string tableName, string columnName, bool cloneConnection)
		{
			ArgumentsValidator.CheckArguments(database, tableName, columnName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);
			columnName = namingConvention.GetTableNameOnly(columnName);

			// Names are reduced again here even though callers already did so; cloneConnection is
			// passed through unchanged.
			return DatabaseObjectExistQueries.CheckFieldExists(database, tableName, columnName, cloneConnection);
		}
	}
}
