/*
 * Builds composite cache keys for items that belong to a table, such as columns, on top of the
 * per-database cache.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.Database.Caches
{
	public abstract class BaseTableItemsExistsCache<TKey, TValue> : BaseElementExistsCache<TKey, TValue>
	{
		protected internal virtual string GetTableItemKey(string tableName, string tableItem)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			// Example: table "Orders" with item " Id " gives "ORDERS.ID"; a null or empty item
			// gives just "ORDERS", which is the same as the table key.
			return string.IsNullOrEmpty(tableItem) == false
				? GetTableKey(tableName) + "." + tableItem.Trim().ToUpperInvariant()
				: GetTableKey(tableName);
		}
	}
}
