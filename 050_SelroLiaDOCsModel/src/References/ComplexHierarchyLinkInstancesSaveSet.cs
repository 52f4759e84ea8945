/*
 * Holds hierarchy links wrapped in ComplexHierarchyLinkInstanceData, but shows callers only the
 * plain ComplexHierarchyLink values, so enumeration, CopyTo, Contains and Remove all unwrap
 * through HierarchyLink. Adding requires both the set and each link to be open for change, and
 * points the link's SaveSet at this set. Writes to the inner list take _writingLock and the list
 * is created on the first add. EndChanges and CancelChanges pass the links on and then close the
 * set through OnEndChanges, after which mutators throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.References
{
	public class ComplexHierarchyLinkInstancesSaveSet : ComplexHierarchyLinkSaveSet
	{
		#region Перегрузки

		/// <summary>
		/// Wraps each link in a new ComplexHierarchyLinkInstanceData and routes the batch to the
		/// typed overload, so the links land in this class's own list rather than the base one.
		/// Null or empty input returns before any validation, so a closed set does not reject it.
		/// </summary>
		public override void AddRange( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
			{
				return;
			}

			AddRange( hierarchyLinks.Select( x => new ComplexHierarchyLinkInstanceData( x ) ) );
		}

		#endregion

		/// <summary>
		/// Changing must be set before AddRange, otherwise ValidateChanging throws on the first
		/// batch.
		/// </summary>
		internal ComplexHierarchyLinkInstancesSaveSet( IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks )
		{
			Changing = true;
			AddRange( hierarchyLinks );
		}

		public void AddRange( IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks )
		{
			ValidateChanging();

			if ( hierarchyLinks.IsNullOrEmpty() )
			{
				return;
			}

			// Runs before the lock, and the input is enumerated again below, so a lazily built
			// sequence is iterated more than once for the same links.
			OnAddingHierarchyLinks( hierarchyLinks.Select( x => x.HierarchyLink ) );

			lock ( _writingLock )
			{
				if ( _hierarchyLinks == null )
				{
					// The first batch becomes the list itself; later batches are appended.
					_hierarchyLinks = hierarchyLinks.ToList();
					return;
				}

				_hierarchyLinks.AddRange( hierarchyLinks );
			}
		}

		public override void Clear()
		{
			ValidateChanging();

			lock ( _writingLock )
			{
				_hierarchyLinks.Clear();
			}
		}

		public override bool Remove( ComplexHierarchyLink item )
		{
			if ( item is null )
				return false;

			ValidateChanging();

			lock ( _writingLock )
			{
				// Matches by Id, so every stored wrapper whose link shares the Id is removed; true
				// means at least one was.
				return _hierarchyLinks.RemoveAll( x => x.HierarchyLink.Id == item.Id ) > 0;
			}
		}

		public override void CancelChanges()
		{
			// An empty or uncreated list returns without OnEndChanges, so Changing stays set.
			if ( _hierarchyLinks.IsNullOrEmpty() )
			{
				return;
			}

			// Every link's cancel is attempted even after a failure; the errors are thrown
			// together only after OnEndChanges has closed the set and detached the links.
			List<Exception> exceptions = new List<Exception>();
			foreach ( ComplexHierarchyLinkInstanceData linkWithInstanceData in _hierarchyLinks )
			{
				try
				{
					linkWithInstanceData.HierarchyLink.CancelChangesCore();
				}
				catch ( Exception exception )
				{
					exceptions.Add( exception );
				}
			}

			OnEndChanges( _hierarchyLinks.Select( x => x.HierarchyLink ) );

			if ( exceptions.Count > 0 )
			{
				throw new AggregateException( exceptions );
			}
		}

		public override async ValueTask CancelChangesAsync( CancellationToken token = default )
		{
			if ( _hierarchyLinks.IsNullOrEmpty() )
			{
				return;
			}

			List<Exception> exceptions = new List<Exception>();
			foreach ( ComplexHierarchyLinkInstanceData linkWithInstanceData in _hierarchyLinks )
			{
				try
				{
					// Links are cancelled one after another, each awaited before the next starts.
					await linkWithInstanceData.HierarchyLink.CancelChangesCoreAsync( token ).ConfigureAwait( false );
				}
				catch ( Exception exception )
				{
					exceptions.Add( exception );
				}
			}

			OnEndChanges( _hierarchyLinks.Select( x => x.HierarchyLink ) );

			if ( exceptions.Count > 0 )
			{
				throw new AggregateException( exceptions );
			}
		}

		public override bool EndChanges()
		{
			try
			{
				// Hands the manager the wrapper list rather than this set; the finally closes the
				// set even when saving throws.
				return ComplexHierarchyLinkSaveSetManager.EndChanges( _hierarchyLinks );
			}
			finally
			{
				OnEndChanges( _hierarchyLinks.Select( x => x.HierarchyLink ) );
			}
		}

		public override async ValueTask<bool> EndChangesAsync( CancellationToken token = default )
		{
			try
			{
				return await ComplexHierarchyLinkSaveSetManager.EndChangesAsync( _hierarchyLinks, token ).ConfigureAwait( false );
			}
			finally
			{
				OnEndChanges( _hierarchyLinks.Select( x => x.HierarchyLink ) );
			}
		}

		#region Обязательная реализация

		private List<ComplexHierarchyLinkInstanceData> _hierarchyLinks;
		private readonly object _writingLock = new object();

		public override int Count => _hierarchyLinks.Count;

		public override void Add( ComplexHierarchyLink hierarchyLink )
		{
			ValidateChanging();
			hierarchyLink.ValidateChanging();
			hierarchyLink.SaveSet = this;

			lock ( _writingLock )
			{
				if ( _hierarchyLinks == null )
					_hierarchyLinks = new List<ComplexHierarchyLinkInstanceData>();
				// The plain-link overload wraps the link here; the overload below stores the
				// caller's wrapper as it is.
				_hierarchyLinks.Add( new ComplexHierarchyLinkInstanceData( hierarchyLink ) );
			}
		}

		/// <summary>
		/// Finishes synchronously; default is an already completed ValueTask.
		/// </summary>
		public override ValueTask AddAsync( ComplexHierarchyLink hierarchyLink, CancellationToken token = default )
		{
			Add( hierarchyLink );
			return default;
		}

		public void Add( ComplexHierarchyLinkInstanceData linkWithInstanceData )
		{
			ValidateChanging();
			linkWithInstanceData.HierarchyLink.ValidateChanging();
			linkWithInstanceData.HierarchyLink.SaveSet = this;

			lock ( _writingLock )
			{
				if ( _hierarchyLinks == null )
					_hierarchyLinks = new List<ComplexHierarchyLinkInstanceData>();
				_hierarchyLinks.Add( linkWithInstanceData );
			}
		}

		public ValueTask AddAsync( ComplexHierarchyLinkInstanceData linkWithInstanceData, CancellationToken token = default )
		{
			Add( linkWithInstanceData );
			return default;
		}

		public override bool Contains( ComplexHierarchyLink hierarchyLink )
		{
			// Compares by Id rather than by reference, unlike the base class.
			return _hierarchyLinks.Any( x => x.HierarchyLink.Id == hierarchyLink?.Id );
		}

		public override void CopyTo( ComplexHierarchyLink[] array, int arrayIndex )
		{
			// A null or zero-length array returns without copying anything.
			if ( array.IsNullOrEmpty() )
				return;

			// arrayIndex must lie within the target array.
			if ( arrayIndex < 0 || arrayIndex > array.Length )
				throw new ArgumentOutOfRangeException( nameof(arrayIndex) );

			for ( int i = 0; i < _hierarchyLinks.Count; i++ )
			{
				// Copies the set's links into the array starting at arrayIndex.
				array[arrayIndex + i] = _hierarchyLinks[i].HierarchyLink;
			}
		}

		public override IEnumerator<ComplexHierarchyLink> GetEnumerator()
		{
			// Unwraps each entry lazily, without taking the lock.
			return _hierarchyLinks.Select( x => x.HierarchyLink ).GetEnumerator();
		} 

		#endregion
	}
}
