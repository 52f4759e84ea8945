/*
 * Gathers ComplexHierarchyLink objects into one change session. The Changing flag gates every
 * mutator through ValidateChanging, and each link that joins gets its SaveSet pointed at this set.
 * EndChanges passes the whole set to ComplexHierarchyLinkSaveSetManager. Both ending and
 * cancelling finish in OnEndChanges, which clears Changing and detaches each link. Disposing a set
 * that is still changing cancels it, and IsReadOnly mirrors Changing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.References
{
	public class ComplexHierarchyLinkSaveSet : DesktopObjectPacketSet<ComplexHierarchyLink>
	{
		/// <summary>
		/// Leaves Changing false, so the set rejects all changes until a derived class sets it
		/// through the protected setter.
		/// </summary>
		internal ComplexHierarchyLinkSaveSet()
		{
		}

		/// <summary>
		/// Changing is set first so that AddRange passes validation.
		/// </summary>
		internal ComplexHierarchyLinkSaveSet( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			Changing = true;
			AddRange( hierarchyLinks );
		}

		/// <summary>
		/// Возвращает или задает состояние загрузки иерархических связей.
		/// </summary>
		public bool Changing { get; protected set; }

		#region Перегрузки

		public virtual void AddRange( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			ValidateChanging();
			// Links are validated and attached before the list is touched, outside any lock.
			OnAddingHierarchyLinks( hierarchyLinks );

			// Appending to an existing list is guarded by the same lock as creating the list.
			if ( _hierarchyLinks != null )
			{
				lock ( _innerListInitializationlock )
				{
					_hierarchyLinks.AddRange( hierarchyLinks );
				}
				return;
			}

			lock ( _innerListInitializationlock )
			{
				// Checked again inside the lock because another thread may have created the list
				// after the outer check; in that case this batch is appended instead.
				if ( _hierarchyLinks == null )
				{
					_hierarchyLinks = hierarchyLinks.ToList();
					return;
				}

				_hierarchyLinks.AddRange( hierarchyLinks );
			}
		}

		public virtual void Clear()
		{
			ValidateChanging();
			_hierarchyLinks.Clear();
		}

		public virtual bool Remove( ComplexHierarchyLink item )
		{
			ValidateChanging();
			// List.Remove drops only the first entry equal to item under the type's default
			// equality.
			return _hierarchyLinks.Remove( item );
		}

		public virtual void CancelChanges()
		{
			// Each link is cancelled even after another fails; failures are thrown together after
			// the set is closed.
			List<Exception> exceptions = new List<Exception>();
			foreach ( ComplexHierarchyLink hierarchyLink in _hierarchyLinks )
			{
				try
				{
					hierarchyLink.CancelChangesCore();
				}
				catch ( Exception exception )
				{
					exceptions.Add( exception );
				}
			}

			OnEndChanges( _hierarchyLinks );

			if ( exceptions.Count > 0 )
			{
				throw new AggregateException( exceptions );
			}
		}

		public virtual async ValueTask CancelChangesAsync( CancellationToken token = default )
		{
			List<Exception> exceptions = new List<Exception>();
			foreach ( ComplexHierarchyLink hierarchyLink in _hierarchyLinks )
			{
				try
				{
					await hierarchyLink.CancelChangesCoreAsync( token ).ConfigureAwait( false );
				}
				catch ( Exception exception )
				{
					exceptions.Add( exception );
				}
			}

			OnEndChanges( _hierarchyLinks );

			if ( exceptions.Count > 0 )
			{
				throw new AggregateException( exceptions );
			}
		}

		public virtual bool EndChanges()
		{
			try
			{
				// The manager receives the set itself; the finally closes the set whether saving
				// succeeds or throws.
				return ComplexHierarchyLinkSaveSetManager.EndChanges( this );
			}
			finally
			{
				OnEndChanges( _hierarchyLinks );
			}
		}

		public virtual async ValueTask<bool> EndChangesAsync( CancellationToken token = default )
		{
			try
			{
				return await ComplexHierarchyLinkSaveSetManager.EndChangesAsync( this, token ).ConfigureAwait( false );
			}
			finally
			{
				OnEndChanges( _hierarchyLinks );
			}
		}

		#endregion

		protected void ValidateChanging()
		{
			if ( !Changing )
			{
				throw new InvalidOperationException( SelroLia.DOCs.Resources.Strings.Messages.SaveSetChangesWereEndedOrCanceled );
			}
		}

		protected void OnAddingHierarchyLinks( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			// Two passes: every link is validated before any SaveSet is assigned, so one failing
			// link leaves none of the batch attached.
			foreach ( ComplexHierarchyLink hierarchyLink in hierarchyLinks )
			{
				hierarchyLink.ValidateChanging();
			}

			foreach ( ComplexHierarchyLink hierarchyLink in hierarchyLinks )
			{
				hierarchyLink.SaveSet = this;
			}
		}

		protected void OnEndChanges( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			// Clearing Changing first makes IsReadOnly true and makes later mutators throw.
			Changing = false;

			foreach ( ComplexHierarchyLink hierarchyLink in hierarchyLinks )
			{
				hierarchyLink.SaveSet = null;
			}
		}

		#region Обязательная реализация

		private List<ComplexHierarchyLink> _hierarchyLinks;

		private readonly object _innerListInitializationlock = new object();

		public override int Count => _hierarchyLinks.Count;

		/// <summary>
		/// Read-only exactly when the session has ended or was never opened.
		/// </summary>
		public override bool IsReadOnly => !Changing;

		public override void Add( ComplexHierarchyLink hierarchyLink )
		{
			ValidateChanging();
			hierarchyLink.ValidateChanging();
			hierarchyLink.SaveSet = this;

			_hierarchyLinks.Add( hierarchyLink );
		}

		public override ValueTask AddAsync( ComplexHierarchyLink hierarchyLink, CancellationToken token = default )
		{
			Add( hierarchyLink );
			return default;
		}

		public override bool Contains( ComplexHierarchyLink hierarchyLink )
		{
			return _hierarchyLinks.Contains( hierarchyLink );
		}

		public override void CopyTo( ComplexHierarchyLink[] array, int arrayIndex )
		{
			_hierarchyLinks.CopyTo( array, arrayIndex );
		}

		public override IEnumerator<ComplexHierarchyLink> GetEnumerator()
		{
			return _hierarchyLinks.GetEnumerator();
		}

		/// <summary>
		/// Cancels only while still changing, so a set already ended or cancelled is not cancelled
		/// again on dispose.
		/// </summary>
		protected override void OnDispose()
		{
			if ( Changing )
			{
				CancelChanges();
			}
		}

		#endregion
	}
}
