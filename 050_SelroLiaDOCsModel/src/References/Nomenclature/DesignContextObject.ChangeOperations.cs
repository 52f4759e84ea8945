/*
 * Performs shift, copy, delete and conflict-confirmation operations on design-context changes for
 * a design context object, each in a synchronous and an asynchronous form, for hierarchy links or
 * for reference objects. The shift and copy entry points turn their input into a dictionary that
 * flags each item as a move (false) or a copy (true), and both then run through the shared
 * CopyMoveChanges path. That path validates the items, reduces them to ids with their flags,
 * resolves the target reference and sends one request to the server. The delete operations also
 * purge the removed items from local collections or caches. In every operation, validation runs
 * before the server call, so a failed check sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
	{
		#region Операции

		#region Сдвиг

		/// <summary>
		/// Shift flags every link false, and the shared CopyMoveChanges path forwards that flag to
		/// the server as a move rather than a copy. Null or empty input returns without validation
		/// or a server call.
		/// </summary>
		public void MoveChanges( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return;

			// ToDictionary throws ArgumentException if the collection holds the same link twice,
			// and this happens before any validation runs.
			var links = hierarchyLinks.ToDictionary( l => l, l => false );
			CopyMoveChanges( links );
		}

		/// <summary>
		/// On null or empty input this returns a default ValueTask, which is already completed, so
		/// callers can await it without a server round trip.
		/// </summary>
		public ValueTask MoveChangesAsync( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return default;

			var links = hierarchyLinks.ToDictionary( l => l, l => false );
			return CopyMoveChangesAsync( links, token );
		}

		public void MoveChanges( IReadOnlyCollection<ReferenceObject> referenceObjects )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return;

			var objects = referenceObjects.ToDictionary( l => l, l => false );
			CopyMoveChanges( objects );
		}

		public ValueTask MoveChangesAsync( IReadOnlyCollection<ReferenceObject> referenceObjects, CancellationToken token = default )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return default;

			var objects = referenceObjects.ToDictionary( l => l, l => false );
			return CopyMoveChangesAsync( objects, token );
		}

		#endregion

		#region Копирование

		/// <summary>
		/// The single-item overloads throw ArgumentNullException on null, then wrap the item in a
		/// one-element list so it takes the same collection path as a batch.
		/// </summary>
		public void CopyChanges( ComplexHierarchyLink hierarchyLink )
		{
			CopyChanges( new List<ComplexHierarchyLink> { hierarchyLink ?? throw new ArgumentNullException( nameof( hierarchyLink ) ) } );
		}

		public ValueTask CopyChangesAsync( ComplexHierarchyLink hierarchyLink, CancellationToken token = default )
		{
			return CopyChangesAsync( new List<ComplexHierarchyLink> { hierarchyLink ?? throw new ArgumentNullException( nameof( hierarchyLink ) ) }, token );
		}

		public void CopyChanges( ReferenceObject referenceObject )
		{
			CopyChanges( new List<ReferenceObject> { referenceObject ?? throw new ArgumentNullException( nameof( referenceObject ) ) } );
		}

		public ValueTask CopyChangesAsync( ReferenceObject referenceObject, CancellationToken token = default )
		{
			return CopyChangesAsync( new List<ReferenceObject> { referenceObject ?? throw new ArgumentNullException( nameof( referenceObject ) ) }, token );
		}

		public void CopyChanges( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return;

			// Flagging each link true marks it as a copy; for example, links A and B become {A:
			// true, B: true}.
			var links = hierarchyLinks.ToDictionary( l => l, _ => true );
			CopyMoveChanges( links );
		}

		public ValueTask CopyChangesAsync( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return default;

			var links = hierarchyLinks.ToDictionary( l => l, _ => true );
			return CopyMoveChangesAsync( links, token );
		}

		public void CopyChanges( IReadOnlyCollection<ReferenceObject> referenceObjects )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return;

			var objects = referenceObjects.ToDictionary( l => l, _ => true );
			CopyMoveChanges( objects );
		}

		public ValueTask CopyChangesAsync( IReadOnlyCollection<ReferenceObject> referenceObjects, CancellationToken token = default )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return default;

			var objects = referenceObjects.ToDictionary( l => l, _ => true );
			return CopyMoveChangesAsync( objects, token );
		}

		#endregion

		#region Сдвиг и копирование

		/// <summary>
		/// Shared path for links. The three validations run before anything is built, so a failing
		/// check leaves the server untouched. A mixed dictionary such as {A: false, B: true} moves
		/// A and copies B in a single server request.
		/// </summary>
		public void CopyMoveChanges( Dictionary<ComplexHierarchyLink, bool> links )
		{
			if ( links.IsNullOrEmpty() )
				return;

			ValidateCopyMoveChangesInCustomContext();
			ValidateHierarchyLinksForMoveChanges( links.Keys );
			ValidateCanEditInStructureType( this, links.Keys );

			var copyMoveLinkIds = new Dictionary<int, bool>();
			// Add throws if two distinct links share an Id, because the ids are the keys sent to
			// the server.
			links.ForEach( l => copyMoveLinkIds.Add( l.Key.Id, l.Value ) );

			var targetReference = GetReference( links.Keys );
			// The design context of this object is sent with the link ids as the context the
			// changes are taken from.
			int sourceDesignContextId = GetObjectDesignContextId( this );
			// .Date drops the time of day. When the target reference has no configuration settings
			// or no filter date, today's date is sent instead, so the server always receives a
			// date.
			DateTime? filterDate = targetReference.ConfigurationSettings?.FilterDate?.Date;
			Reference.Connection.Server.CopyMoveDesignContextChanges( targetReference.Id, copyMoveLinkIds, sourceDesignContextId, filterDate ?? DateTime.Today );
		}

		public async ValueTask CopyMoveChangesAsync( Dictionary<ComplexHierarchyLink, bool> links, CancellationToken token = default )
		{
			if ( links.IsNullOrEmpty() )
				return;

			ValidateCopyMoveChangesInCustomContext();
			ValidateHierarchyLinksForMoveChanges( links.Keys );
			ValidateCanEditInStructureType( this, links.Keys );

			var copyMoveLinkIds = new Dictionary<int, bool>();
			links.ForEach( l => copyMoveLinkIds.Add( l.Key.Id, l.Value ) );

			var targetReference = GetReference( links.Keys );
			int sourceDesignContextId = GetObjectDesignContextId( this );
			DateTime? filterDate = targetReference.ConfigurationSettings?.FilterDate?.Date;
			// ConfigureAwait(false) lets the continuation run off the caller's synchronization
			// context, which is fine because no work follows the await.
			await Reference.Connection.Server.CopyMoveDesignContextChangesAsync( targetReference.Id, copyMoveLinkIds, sourceDesignContextId, filterDate ?? DateTime.Today ).ConfigureAwait( false );
		}

		/// <summary>
		/// Object path. Beyond the checks done for links, it also validates parents and lock state,
		/// checks uniqueness in the destination context, and dispatches the events the server
		/// returns.
		/// </summary>
		public void CopyMoveChanges( Dictionary<ReferenceObject, bool> objects )
		{
			if ( objects.IsNullOrEmpty() )
				return;

			ValidateCopyMoveChangesInCustomContext();
			ValidateReferenceObjectsForMoveChanges( objects.Keys );
			ValidateParentsForCopyMove( objects.Keys );
			ValidateLockState( objects.Keys );
			ValidateCanEditInStructureType( this, objects.Keys );

			var copyMoveObjectsIds = new Dictionary<int, bool>();
			objects.ForEach( o => copyMoveObjectsIds.Add( o.Key.Id, o.Value ) );

			var targetReference = GetReference( objects.Keys, createNewInstance: false, throwOnError: true );

			int destDesignContextId = GetObjectDesignContextId( this );
			// Uniqueness is checked before the server call, so a clash in the destination context
			// stops the operation before any change is sent.
			CheckUnique( objects.Keys, destDesignContextId );

			DateTime? filterDate = targetReference.ConfigurationSettings?.FilterDate?.Date;
			var result = Reference.Connection.Server.CopyMoveDesignContextChanges( targetReference.Id, copyMoveObjectsIds, destDesignContextId, filterDate ?? DateTime.Today );

			// Events are dispatched only when the target reference implements
			// IDesignContextEventDispatcher and the server returned at least one result. Each
			// result is converted with ConvertDesignContextEvent and handed over in one array.
			if ( targetReference is IDesignContextEventDispatcher dispatcher && result.Any() )
				dispatcher.Dispatch( result.Select( ConvertDesignContextEvent ).ToArray() );
		}

		/// <summary>
		/// Mirrors the synchronous object overload step for step, awaiting only the server call.
		/// </summary>
		public async ValueTask CopyMoveChangesAsync( Dictionary<ReferenceObject, bool> objects, CancellationToken token = default )
		{
			if ( objects.IsNullOrEmpty() )
				return;

			ValidateCopyMoveChangesInCustomContext();
			ValidateReferenceObjectsForMoveChanges( objects.Keys );
			ValidateParentsForCopyMove( objects.Keys );
			ValidateLockState( objects.Keys );
			ValidateCanEditInStructureType( this, objects.Keys );

			var copyMoveObjectsIds = new Dictionary<int, bool>();
			objects.ForEach( o => copyMoveObjectsIds.Add( o.Key.Id, o.Value ) );

			var targetReference = GetReference( objects.Keys, createNewInstance: false, throwOnError: true );

			int destDesignContextId = GetObjectDesignContextId( this );
			CheckUnique( objects.Keys, destDesignContextId );

			DateTime? filterDate = targetReference.ConfigurationSettings?.FilterDate?.Date;
			var result = await Reference.Connection.Server.CopyMoveDesignContextChangesAsync( targetReference.Id, copyMoveObjectsIds, destDesignContextId, filterDate ?? DateTime.Today ).ConfigureAwait( false );

			if ( targetReference is IDesignContextEventDispatcher dispatcher && result.Any() )
				dispatcher.Dispatch( result.Select( ConvertDesignContextEvent ).ToArray() );
		}

		/// <summary>
		/// Builds one data map, shared by all objects, that carries the target context id, and asks
		/// each object's base object to check uniqueness with it. An object is skipped only when it
		/// is flagged as deleted in a design context and the target is the empty context. For
		/// example, a deleted object is checked for any target other than _emptyDesignContextId.
		/// </summary>
		private static void CheckUnique( IEnumerable<ReferenceObject> referenceObjects, int targetContextId )
		{
			var data = new Dictionary<int, object> { { -41, targetContextId } };

			foreach ( var referenceObject in referenceObjects )
				if ( !referenceObject.SystemFields.DeletedInDesignContext || targetContextId != _emptyDesignContextId )
					referenceObject._baseObject.CheckUnique( data, true );
		}

		#endregion

		#region Удаление

		public void DeleteChanges( ComplexHierarchyLink hierarchyLink )
		{
			DeleteChanges( new List<ComplexHierarchyLink> { hierarchyLink ?? throw new ArgumentNullException( nameof( hierarchyLink ) ) } );
		}

		public ValueTask DeleteChangesAsync( ComplexHierarchyLink hierarchyLink, CancellationToken token = default )
		{
			return DeleteChangesAsync( new List<ComplexHierarchyLink> { hierarchyLink ?? throw new ArgumentNullException( nameof( hierarchyLink ) ) }, token );
		}

		public void DeleteChanges( ReferenceObject referenceObject )
		{
			DeleteChanges( new List<ReferenceObject> { referenceObject ?? throw new ArgumentNullException( nameof( referenceObject ) ) } );
		}

		public ValueTask DeleteChangesAsync( ReferenceObject referenceObject, CancellationToken token = default )
		{
			return DeleteChangesAsync( new List<ReferenceObject> { referenceObject ?? throw new ArgumentNullException( nameof( referenceObject ) ) }, token );
		}

		/// <summary>
		/// Deletion also requires that the changes belong to this context. The server delete comes
		/// first, and each link is then removed from its object collections so the local state
		/// matches.
		/// </summary>
		public void DeleteChanges( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return;

			ValidateHierarchyLinksForMoveChanges( hierarchyLinks );
			ValidateChangesBelongToCurrentContext( hierarchyLinks );
			ValidateCanEditInStructureType( this, hierarchyLinks );

			var targetReference = GetReference( hierarchyLinks );
			Reference.Connection.Server.DeleteDesignContextChanges( targetReference.Id, hierarchyLinks.Select( l => l.Id ).ToList() );
			hierarchyLinks.ForEach( l => l.RemoveFromObjectCollections() );
		}

		public async ValueTask DeleteChangesAsync( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default )
		{
			if ( hierarchyLinks.IsNullOrEmpty() )
				return;

			ValidateHierarchyLinksForMoveChanges( hierarchyLinks );
			ValidateChangesBelongToCurrentContext( hierarchyLinks );
			ValidateCanEditInStructureType( this, hierarchyLinks );

			// In this overload the links leave the local object collections before the server
			// call, which is the reverse of the synchronous overload's order.
			hierarchyLinks.ForEach( l => l.RemoveFromObjectCollections() );
			var targetReference = GetReference( hierarchyLinks );
			await Reference.Connection.Server.DeleteDesignContextChangesAsync( targetReference.Id, hierarchyLinks.Select( l => l.Id ).ToList(), token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Object deletion adds a check for objects locked by another user, which the link path
		/// does not have.
		/// </summary>
		public void DeleteChanges( IReadOnlyCollection<ReferenceObject> referenceObjects )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return;

			ValidateReferenceObjectsForMoveChanges( referenceObjects );
			ValidateChangesBelongToCurrentContext( referenceObjects );
			ValidateLockedByOtherUser( referenceObjects );
			ValidateCanEditInStructureType( this, referenceObjects );

			var targetReference = GetReference( referenceObjects, createNewInstance: false, throwOnError: true );
			Reference.Connection.Server.DeleteDesignContextChanges( targetReference.Id, referenceObjects.Select( l => l.Id ).ToList() );

			// Each deleted object is removed from both the reference's loader and its cache, so
			// later reads through the reference do not return it.
			foreach ( var referenceObject in referenceObjects )
			{
				targetReference.Objects._loader.RemoveObject( referenceObject );
				targetReference.Cache.Remove( referenceObject );
			}

			// Revision names are refreshed only for parameter groups that support revisions, and
			// only after the objects have been removed locally.
			if ( targetReference.ParameterGroup.SupportsRevisions )
				SelroLia.DOCs.Model.References.Reference.UpdateLastRevisionNames( referenceObjects );
		}

		public async ValueTask DeleteChangesAsync( IReadOnlyCollection<ReferenceObject> referenceObjects, CancellationToken token = default )
		{
			if ( referenceObjects.IsNullOrEmpty() )
				return;

			ValidateReferenceObjectsForMoveChanges( referenceObjects );
			ValidateChangesBelongToCurrentContext( referenceObjects );
			ValidateLockedByOtherUser( referenceObjects );
			ValidateCanEditInStructureType( this, referenceObjects );

			var targetReference = GetReference( referenceObjects, createNewInstance: false, throwOnError: true );
			await Reference.Connection.Server.DeleteDesignContextChangesAsync( targetReference.Id, referenceObjects.Select( l => l.Id ).ToList(), token ).ConfigureAwait( false );

			foreach ( var referenceObject in referenceObjects )
			{
				targetReference.Objects._loader.RemoveObject( referenceObject );
				targetReference.Cache.Remove( referenceObject );
			}

			if ( targetReference.ParameterGroup.SupportsRevisions )
				await SelroLia.DOCs.Model.References.Reference.UpdateLastRevisionNamesAsync( referenceObjects, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Kept for compatibility; forwards the arguments unchanged to DeleteChangesAsync.
		/// </summary>
		[Obsolete( "Use DeleteChangesAsync" )]
		public ValueTask CloseEndDateChangesAsync( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default )
		{
			return DeleteChangesAsync( hierarchyLinks, token );
		}

		[Obsolete( "Use DeleteChangesAsync" )]
		public ValueTask CloseEndDateChangesAsync( IReadOnlyCollection<ReferenceObject> referenceObjects, CancellationToken token = default )
		{
			return DeleteChangesAsync( referenceObjects, token );
		}

		#endregion

		#region Подтверждение конфликтных изменений

		/// <summary>
		/// Confirming conflicts checks only structure-type edit rights, with no context or lock
		/// validation, and sends the link ids to the server.
		/// </summary>
		public void ConfirmConflictChanges( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks )
		{
			if ( hierarchyLinks == null || hierarchyLinks.Count == 0 )
				return;

			ValidateCanEditInStructureType( this, hierarchyLinks );
			var targetReference = GetReference( hierarchyLinks );
			Reference.Connection.Server.ConfirmConflictChanges( targetReference.Id, hierarchyLinks.Select( l => l.Id ).ToList() );
		}

		public void ConfirmConflictChanges( IReadOnlyCollection<ReferenceObject> referenceObjects )
		{
			if ( referenceObjects == null || referenceObjects.Count == 0 )
				return;

			ValidateCanEditInStructureType( this, referenceObjects );
			var targetReference = GetReference( referenceObjects, createNewInstance: false, throwOnError: true );
			Reference.Connection.Server.ConfirmConflictChanges( targetReference.Id, referenceObjects.Select( l => l.Id ).ToList() );
		}

		public ValueTask ConfirmConflictChangesAsync( IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default )
		{
			// Null is handled by the first operand, so the null-conditional on Count acts the same
			// as a plain Count check.
			if ( hierarchyLinks == null || hierarchyLinks?.Count == 0 )
				return default;

			ValidateCanEditInStructureType( this, hierarchyLinks );
			var targetReference = GetReference( hierarchyLinks );
			return Reference.Connection.Server.ConfirmConflictChangesAsync( targetReference.Id, hierarchyLinks.Select( l => l.Id ).ToList(), token );
		}

		public ValueTask ConfirmConflictChangesAsync( IReadOnlyCollection<ReferenceObject> referenceObjects, CancellationToken token = default )
		{
			if ( referenceObjects == null || referenceObjects?.Count == 0 )
				return default;

			ValidateCanEditInStructureType( this, referenceObjects );
			var targetReference = GetReference( referenceObjects, createNewInstance: false, throwOnError: false );
			return Reference.Connection.Server.ConfirmConflictChangesAsync( targetReference.Id, referenceObjects.Select( l => l.Id ).ToList(), token );
		}

		#endregion

		#endregion
	}
}
