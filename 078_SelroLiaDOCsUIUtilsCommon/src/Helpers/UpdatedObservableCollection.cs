/*
 * Batches changes to an ObservableCollection. The range methods open an UpdateSession, which
 * raises _updateCount, and while it is above zero OnCollectionChanged only records that a change
 * happened. Disposing the last session turns any recorded change into one Reset notification, so
 * listeners must re-read the whole list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers
{
	public class UpdatedObservableCollection<T> : ObservableCollection<T>
	{
		#region Constructors

		public UpdatedObservableCollection()
		{
		}

		public UpdatedObservableCollection(IEnumerable<T> collection) : base(collection)
		{
		}

		public UpdatedObservableCollection(List<T> list) : base(list)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Clear is recorded as a change, so SetRange ends in a Reset even when items is empty.
		/// </summary>
		public void SetRange(IEnumerable<T> items)
		{
			using (new UpdateSession(this))
			{
				Clear();

				foreach (var item in items)
				{
					Add(item);
				}
			}
		}

		public void InsertRange(int index, ICollection<T> items)
		{
			// One item or none skips the session and keeps an ordinary Add event. Each item goes
			// to the same index, so inserting [a, b] at 0 gives b, a.
			if (items.Count > 1)
			{
				using (new UpdateSession(this))
				{
					foreach (var item in items)
					{
						Insert(index, item);
					}
				}
			}
			else
			{
				foreach (var item in items)
				{
					Insert(index, item);
				}
			}
		}

		public void AddRange(ICollection<T> items)
		{
			if (items.Count > 1)
			{
				using (new UpdateSession(this))
				{
					foreach (var item in items)
					{
						Add(item);
					}
				}
			}
			else
			{
				foreach (var item in items)
				{
					Add(item);
				}
			}
		}

		public void RemoveRange(ICollection<T> items)
		{
			if (items.Count > 1)
			{
				using (new UpdateSession(this))
				{
					foreach (var item in items)
					{
						Remove(item);
					}
				}
			}
			else
			{
				foreach (var item in items)
				{
					Remove(item);
				}
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Only CollectionChanged is held back; PropertyChanged for Count and the indexer still
			// fires for each item during a session.
			if (_updateCount > 0)
			{
				_modified = true;
				return;
			}

			base.OnCollectionChanged(e);
		}

		#endregion Methods

		#region Fields

		private int _updateCount;
		private bool _modified;

		#endregion Fields

		#region Nested Types, Delegates, Events

		private sealed class UpdateSession : IDisposable
		{
			#region Fields

			private UpdatedObservableCollection<T> _owner;

			#endregion Fields

			#region Constructors

			internal UpdateSession(UpdatedObservableCollection<T> owner)
			{
				_owner = owner;
				_owner._updateCount++;
			}

			#endregion Constructors

			#region Methods

			public void Dispose()
			{
				if (_owner == null)
				{
					return;
				}

				var owner = _owner;
				_owner = null;

				// Sessions can nest, and only the outermost dispose raises Reset. Clearing _owner
				// makes a second Dispose do nothing.
				if (--owner._updateCount == 0)
				{
					if (owner._modified)
					{
						owner._modified = false;
						owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					}
				}
			}

			#endregion Methods
		}

		#endregion Nested Types, Delegates, Events
	}
}
