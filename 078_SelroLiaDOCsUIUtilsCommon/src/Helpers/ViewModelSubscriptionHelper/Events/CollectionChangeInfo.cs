/*
 * Carries a collection change as read-only lists of removed and added items, on top of the shared
 * change data. ConvertTo re-types the event to another item type. It returns null when the
 * recorded source item type fails the IsInherit check against the target.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events
{
	public class CollectionChangeInfo<TItem> : ChangeInfoBase
	{
		public readonly ReadOnlyCollection<TItem> RemovedItems;
		public readonly ReadOnlyCollection<TItem> AddedItems;

		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events.CollectionChangeInfo`1"/>.
		/// </summary>
		public CollectionChangeInfo(ChangeInfoBase sourceEvent, PropertyPath path, Type sourceItemType, ReadOnlyCollection<TItem> removedItems, ReadOnlyCollection<TItem> addedItems)
			: base(sourceEvent, path, sourceItemType)
		{
			RemovedItems = removedItems;
			AddedItems = addedItems;
		}

		/// <summary>
		/// Конвертирует данные объект в другой тип. В случае неудачи возвращает null.
		/// </summary>
		/// <returns><see cref="CollectionChangeInfo{T}"/> или null.</returns>
		public CollectionChangeInfo<T> ConvertTo<T>()
		{
			// The check uses SourceItemType, not TItem, so an event whose TItem is object can
			// still convert to a narrower T when the recorded source type allows it.
			if (SourceItemType.IsInherit<T>() == false)
			{
				return null;
			}

			var removedItems = ((IEnumerable)this.RemovedItems).SafeCast<T>().ToList().AsReadOnly();
			var addedItems =  ((IEnumerable)this.AddedItems).SafeCast<T>().ToList().AsReadOnly();
			// The converted event keeps SourceEvent, Path and SourceItemType but gets a fresh
			// ChangeId from the base constructor.
			return new CollectionChangeInfo<T>(this.SourceEvent, this.Path, this.SourceItemType, removedItems, addedItems);
		}
	}
}
