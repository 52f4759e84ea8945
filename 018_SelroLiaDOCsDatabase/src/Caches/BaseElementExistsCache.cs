/*
 * Keeps a two-level concurrent cache of per-database answers. The outer dictionary maps a key
 * built from the connection string and schema to an inner dictionary of TKey to TValue. Subclasses
 * normalize names with GetTableKey and fetch the inner dictionary with
 * GetOrAddItemsExistsDictionary when a lookup may fill it, or with TryGetItemsExistsDictionary
 * when a removal must not create one.
 */
using System;
using System.Collections.Concurrent;

namespace SelroLia.DOCs.Database.Caches
{
	public abstract class BaseElementExistsCache<TKey, TValue>
	{
		/// <summary>
		/// Outer keys compare ignoring case; inner keys use TKey's default comparer, so string keys
		/// are uppercased before they reach them.
		/// </summary>
		protected internal ConcurrentDictionary<string, ConcurrentDictionary<TKey, TValue>> ItemsExistsDictionaries { get; } = 
			new ConcurrentDictionary<string, ConcurrentDictionary<TKey, TValue>>(8, 2, StringComparer.OrdinalIgnoreCase);

		public virtual void Clear()
		{
			// Drops the cached entries of every database at once.
			ItemsExistsDictionaries.Clear();
		}

		protected string GetDatabaseKey(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			// For Oracle the user name takes the place of Schema; for example, connection string
			// "cs" with schema "dbo" gives the key "cs.dbo".
			string scheme = (database.DatabaseServer == Common.DatabaseServerType.Oracle) ? database.UserName : database.Schema;
			return database.ConnectionString + "." + scheme;
		}

		protected internal virtual string GetTableKey(string tableName)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			return tableName.ToUpperInvariant();
		}

		protected internal virtual ConcurrentDictionary<TKey, TValue> TryGetItemsExistsDictionary(DatabaseGateway database)
		{
			ItemsExistsDictionaries.TryGetValue(GetDatabaseKey(database), out ConcurrentDictionary<TKey, TValue> levelDictionary);
			return levelDictionary;
		}

		protected internal virtual ConcurrentDictionary<TKey, TValue> GetOrAddItemsExistsDictionary(DatabaseGateway database)
		{
			return ItemsExistsDictionaries.GetOrAdd(GetDatabaseKey(database),
				(value) => new ConcurrentDictionary<TKey, TValue>(8, 256));
		}
	}
}
