/*
 * Answers whether a table exists and caches each answer per database under the uppercased bare
 * table name. A lookup falls through to a catalog query only for a name not yet cached.
 * SetTableExists and SetTablesExists write answers directly, and RemoveTable forgets one name.
 * ReloadCache clears everything, then marks every table the catalog lists as existing. One shared
 * Instance is used.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.Database.Caches
{
	public class TableExistCache : BaseElementExistsCache<string, bool>
	{
		public static TableExistCache Instance { get; } = new TableExistCache();

		private TableExistCache() { }

		public bool CheckTableExists<TEnum>(DatabaseGateway database, TEnum tableNameItem) where TEnum : Enum
		{
			return CheckTableExists(database, tableNameItem.EnumToString());
		}

		public bool CheckTableExists(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);

			var tableLevelDictionary = GetOrAddItemsExistsDictionary(database);
			string tableKey = GetTableKey(tableName);
			// A missing name is queried and the result, true or false, stays cached; concurrent
			// first calls may run the query more than once.
			return tableLevelDictionary.GetOrAdd(tableKey,
				(tableKeyName) => ReadTableExistsInfo(database, tableName));
		}

		public void RemoveTable(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);

			// Removes the table's key from the dictionary of every database held in the cache.
			foreach (var fieldsDictionary in ItemsExistsDictionaries.Values)
			{
				string tableKey = GetTableKey(tableName);
				fieldsDictionary.TryRemove(tableKey, out _);
			}
		}

		public void SetTableExists(DatabaseGateway database, string tableName, bool exists)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);

			var tableLevelDictionary = GetOrAddItemsExistsDictionary(database);
			string tableKey = GetTableKey(tableName);
			tableLevelDictionary[tableKey] = exists;
		}

		public void SetTablesExists(DatabaseGateway database, System.Collections.Generic.IEnumerable<string> tablesName, bool exists)
		{
			// Each name is reduced and uppercased the same way as in CheckTableExists, so later
			// lookups hit these entries. A null or empty name makes GetTableKey throw part-way
			// through, leaving the earlier names set.
			ArgumentsValidator.CheckArguments(database, tablesName);

			var tableLevelDictionary = GetOrAddItemsExistsDictionary(database);
			var namingConvention = database.Naming;

			foreach (string tableName in tablesName)
			{
				string tableNameOnly = namingConvention.GetTableNameOnly(tableName);
				string tableKey = GetTableKey(tableNameOnly);
				tableLevelDictionary[tableKey] = exists;
			}
		}

		public void ReloadCache(DatabaseGateway database)
		{
			ReloadCache(database, this);
		}

		private static bool ReadTableExistsInfo(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			return DatabaseObjectExistQueries.CheckTableExists(database, database.Naming.GetTableNameOnly(tableName));
		}

		private static void ReloadCache(DatabaseGateway database, TableExistCache cache)
		{
			ArgumentsValidator.CheckArguments(database, cache);

			// Clear empties the cache for all databases before this database's table list is
			// reloaded.
			cache.Clear();

			var tables = DatabaseObjectExistQueries.GetAllTablesName(database);
			// Only the listed tables get entries; any other name is queried on its next lookup,
			// which then caches false if the table is absent.
			cache.SetTablesExists(database, tables, true);
		}
	}
}
