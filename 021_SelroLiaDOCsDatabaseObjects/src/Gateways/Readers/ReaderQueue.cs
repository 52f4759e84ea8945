/*
 * Non-generic front that finds a collection's item type, creates the matching ReaderQueue<T> by
 * reflection, builds it at once and forwards every member to it.
 */
using System;
using System.Collections;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal sealed class ReaderQueue : IReaderQueue
	{
		internal ReaderQueue(BaseReferenceDataReader reader, ICollection items)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			// A collection with no generic argument type cannot be batched and is rejected.
			Type itemType = items.GetType().GetGenericArgumentType();

			if (itemType == null)
			{
				throw new ArgumentException(nameof(itemType));
			}

			// The reader is passed as the constructor's single argument, so callers holding only
			// an ICollection still get typed batching.
			_innerReader = (IReaderQueue)Activator.CreateInstance(typeof(ReaderQueue<>).MakeGenericType(itemType), new Object[]{reader});
			_innerReader.Build(items);
		}

		public BaseReferenceDataReader Reader => _innerReader.Reader;
		public ICollection Current => _innerReader.Current;
		public void Build(ICollection items) => _innerReader.Build(items);
		public Boolean Dequeue() => _innerReader.Dequeue();

		private readonly IReaderQueue _innerReader;
	}
}
