/*
 * Splits a collection of items into segments of BatchCount, the database's in-list item limit, and
 * exposes them one batch at a time through Current. Build first trims the items to the reader's
 * Count setting when no filter is set, then either queues the segments and takes the first one, or
 * uses the whole collection as the only batch. Dequeue then advances through the remaining
 * segments. The non-generic interface members adapt ICollection input and output to the typed
 * members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal sealed class ReaderQueue<T> : IReaderQueue
	{
		public ReaderQueue(BaseReferenceDataReader reader)
		{
			Reader = reader ?? throw new ArgumentNullException(nameof(reader));
			BatchCount = reader.Database.Features.MaxInListItemsCount;
		}

		public BaseReferenceDataReader Reader { get; }

		public Int32 BatchCount { get; set; }

		public IReadOnlyCollection<T> Current { get; private set; }

		public void Build(IReadOnlyCollection<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			ReferenceLoadSettings settings = Reader.Settings;

			// The trim applies only without a filter and with a positive Count: with Count 100 and
			// 250 items, only the first 100 are kept.
			if (settings.Filter == null && settings.Count > 0 && items.Count > settings.Count)
			{
				items = items.Take(settings.Count).ToList();
			}

			// With BatchCount 1000 and 2500 items, the segments are queued and the first is moved
			// into Current at once, so Dequeue returns only the segments after it.
			if (items.Count > BatchCount)
			{
				_scalingQueue = new Queue<IReadOnlyCollection<T>>();

				foreach (IReadOnlyList<T> part in items.SplitBySegments(BatchCount))
				{
					_scalingQueue.Enqueue(part);
				}

				Current = _scalingQueue.Dequeue();
			}
			else
			{
				_scalingQueue = null;
				Current = items;
			}
		}

		public Boolean Dequeue()
		{
			// Returns false when everything fit in one batch or all segments are used, and Current
			// keeps the last batch.
			if (_scalingQueue == null || _scalingQueue.Count == 0)
			{
				return false;
			}

			Current = _scalingQueue.Dequeue();
			return true;
		}

		ICollection IReaderQueue.Current => Current.IReadOnlyCollectionToList();

		void IReaderQueue.Build(ICollection items)
		{
			Build(items as List<T> ?? ((IEnumerable<T>)items).ToList());
		}

		private Queue<IReadOnlyCollection<T>> _scalingQueue;
	}
}
