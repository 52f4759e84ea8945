/*
 * Copies one row of an ObjectsMapping table into a BaseObject's ObjectInfo and RevisionInfo
 * through a chain of read actions. Create builds the chain from a ParameterGroup's flags.
 * MainObjectReadAction is placed first and ends the chain; each enabled feature then wraps the
 * current chain in an action that reads its own columns and then calls Next.Set. Because of this
 * wrapping, the action added last runs first and MainObjectReadAction always runs last. Update
 * compares the row's version and edit date with the values the object already held, then runs the
 * whole chain.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using System;
	using Data;
	using SelroLia.DOCs.Model.Structure;
	using Parameters;
	using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

	abstract class ObjectReadAction
	{
		/// <summary>
		/// Each implementation writes only its own fields and then forwards the same object, table
		/// and row to Next; MainObjectReadAction has no Next and ends the chain.
		/// </summary>
		public abstract void Set( BaseObject baseObject, ObjectsMapping table, int row );

		protected ObjectReadAction( ObjectReadAction next )
		{
			Next = next;
		}

		/// <summary>
		/// Null only for MainObjectReadAction; every other action receives its Next from Create.
		/// </summary>
		public ObjectReadAction Next
		{
			get;
		}

		/// <summary>
		/// Example: a reference group that supports stages and order produces Order → Stages →
		/// Reference → Main, and Set runs in that order. A group whose type is not a reference gets
		/// only the system-object and order wrappers around Main.
		/// </summary>
		public static ObjectReadAction Create( ParameterGroup parameterGroup )
		{
			ObjectReadAction action = new MainObjectReadAction();

			if( parameterGroup.Type.IsReference )
			{
				action = new ReferenceObjectReadAction( action );

				if( parameterGroup.SupportsStages )
				{
					action = new SupportsStagesObjectReadAction( action );
				}

				if( parameterGroup.HierarchyType == ReferenceHierarchyType.Simple )
				{
					action = new SimpleHierarchyObjectReadAction( action );
				}

				if( parameterGroup.SupportsPrivateFolders )
				{
					action = new SupportsPrivateFoldersObjectReadAction( action );
				}

				if( parameterGroup.SupportsRevisions )
				{
					action = new SupportsRevisionsObjectReadAction( action );
				}

				if( parameterGroup.SupportsMandatoryAccess )
				{
					action = new SupportsMandatoryAccessObjectReadAction( action );
				}

				if( parameterGroup.SupportsOwner )
				{
					action = new SupportsOwnerObjectReadAction( action );
				}

				// Design contexts, activity dates, structure types and instance data are read only
				// when the hierarchy type is not Complex.
				if( parameterGroup.HierarchyType != ReferenceHierarchyType.Complex )
				{
					if( parameterGroup.SupportsDesignContexts )
					{
						action = new SupportsDesignContextsObjectReadAction( action );
					}
					if( parameterGroup.SupportsActivityDates )
					{
						action = new SupportsActivityDatesObjectReadAction( action );
					}

					if( parameterGroup.SupportsStructureTypes )
					{
						action = new SupportsStructureTypesObjectReadAction( action );
					}

					// Both flags are required, so this action is only added when the plain
					// structure-type action was also added just before it.
					if( parameterGroup.IsObjectsInstancesImpl && parameterGroup.SupportsStructureTypes )
					{
						action = new SupportsStructureTypesAndInstanceImplObjectReadAction( action );
					}
				}

				if( parameterGroup.SupportsObjectsInstances )
				{
					action = new SupportsObjectInstancesObjectReadAction( action );
				}
			}

			if( parameterGroup.SupportsSystemObjects )
			{
				action = new SupportsSystemObjectsObjectReadAction( action );
			}

			if( parameterGroup.SupportsOrder )
			{
				action = new SupportsOrderObjectReadAction( action );
			}

			return action;
		}

		/// <summary>
		/// Returns true when the row's version and edit date equal those already on the object. The
		/// comparison must happen before the new values are assigned, or the result would always be
		/// true. Set runs in either case, so all fields are refreshed even when nothing changed.
		/// </summary>
		public bool Update( BaseObject baseObject, ObjectsMapping table, int row )
		{
			int version = table.GetVersion( row );
			DateTime editDate = table.GetEditDate( row );

			var info = baseObject.ObjectInfo;
			bool result = info.Version == version && info.EditDate == editDate;

			info.Version = version;
			info.EditDate = editDate;

			Set( baseObject, table, row );

			return result;
		}
	}

	sealed class MainObjectReadAction : ObjectReadAction
	{
		public MainObjectReadAction() : 
			base( null )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			ReferenceObjectInfo info = baseObject.ObjectInfo;
			info.Id = table.GetObjectId( row );
			info.Guid = table.GetGuid( row );
			info.IsActualVersion = table.GetIsActualVersion( row );
			info.ClientViewId = table.GetClientViewId( row );

			info.AuthorId = table.GetAuthorId( row );
			info.CreationDate = table.GetCreationDate( row );
			info.EditorId = table.GetEditorId( row );
			info.Deleted = table.GetIsDeleted( row );
			info.State = table.GetState( row );
			info.OnBehalfOf = table.GetOnBehalfOf( row );
			info.CredentialId = table.GetCredentialId( row );

			// A negative value leaves both flags as they were. Otherwise, 0 clears both, 1 sets
			// only HasChildren, and 2 sets HasChildren and HasSubfolders.
			int hasChildren = table.GetHasChildren( row );
			if( hasChildren >= 0 )
			{
				info.HasChildren = hasChildren > 0;
				info.HasSubfolders = ( hasChildren == 2 );
			}
		}
	}

	/// <summary>
	/// Added first for every reference group, so it always runs just before MainObjectReadAction.
	/// </summary>
	sealed class ReferenceObjectReadAction : ObjectReadAction
	{
		public ReferenceObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			ReferenceObjectInfo info = baseObject.ObjectInfo;
			info.SourceVersion = table.GetSourceVersion( row );
			info.MasterServerId = table.GetMasterServerId( row );

			// Skipping this call would drop every action deeper in the chain, including the base
			// fields set by MainObjectReadAction.
			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsStagesObjectReadAction : ObjectReadAction
	{
		public SupportsStagesObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			ReferenceObjectInfo info = baseObject.ObjectInfo;
			info.StageId = table.GetStageId( row );
			info.StageEditDate = table.GetStageEditDate( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SimpleHierarchyObjectReadAction : ObjectReadAction
	{
		public SimpleHierarchyObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.ParentId = table.GetParentId( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsPrivateFoldersObjectReadAction : ObjectReadAction
	{
		public SupportsPrivateFoldersObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.PrivateFolderOwnerId = table.GetPrivateFolderOwnerId( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsRevisionsObjectReadAction : ObjectReadAction
	{
		public SupportsRevisionsObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			// Unlike the other actions, these values go to RevisionInfo instead of ObjectInfo.
			RevisionInfo info = baseObject.RevisionInfo;
			info.LogicalObjectGuid = table.GetLogicalObjectGuid( row );
			info.RevisionName = table.GetRevisionName( row );
			info.IsActualRevision = table.GetIsActualRevision( row );
			info.LastRevisionName = table.GetLastRevisionName( row );
			info.SourceRevisionName = table.GetSourceRevisionName( row );
			info.IsRevisionsContainer = table.GetIsRevisionsContainer( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsMandatoryAccessObjectReadAction : ObjectReadAction
	{
		public SupportsMandatoryAccessObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.AccessLevelId = table.GetAccessLevel( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsOwnerObjectReadAction : ObjectReadAction
	{
		public SupportsOwnerObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.OwnerId = table.GetOwnerId( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsDesignContextsObjectReadAction : ObjectReadAction
	{
		public SupportsDesignContextsObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			ReferenceObjectInfo info = baseObject.ObjectInfo;
			info.DesignContextId = table.GetDesignContextId( row );
			info.OriginalId = table.GetOriginalId( row );
			info.DeletedInDesignContext = table.GetDeletedInDesignContext( row );
			info.ConflictWithOriginal = table.GetConflictWithOriginal( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsActivityDatesObjectReadAction : ObjectReadAction
	{
		public SupportsActivityDatesObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			ReferenceObjectInfo info = baseObject.ObjectInfo;
			info.StartDate = table.GetStartDate( row );
			info.EndDate = table.GetEndDate( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsSystemObjectsObjectReadAction : ObjectReadAction
	{
		public SupportsSystemObjectsObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.SystemType = table.GetSystemObject( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsOrderObjectReadAction : ObjectReadAction
	{
		public SupportsOrderObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.Order = table.GetOrder( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsStructureTypesObjectReadAction : ObjectReadAction
	{
		public SupportsStructureTypesObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.StructureTypeId = table.GetStructureTypeId( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsStructureTypesAndInstanceImplObjectReadAction : ObjectReadAction
	{
		public SupportsStructureTypesAndInstanceImplObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.InstanceGroupGuid = table.GetInstanceGroupGuid( row );
			baseObject.ObjectInfo.InstanceSequenceNumbers = table.GetInstanceSequenceNumbers( row );
			baseObject.ObjectInfo.InstanceMappingType = table.GetInstanceMappingType( row );

			Next.Set( baseObject, table, row );
		}
	}

	sealed class SupportsObjectInstancesObjectReadAction : ObjectReadAction
	{
		public SupportsObjectInstancesObjectReadAction( ObjectReadAction next ) :
			base( next )
		{
		}

		public sealed override void Set( BaseObject baseObject, ObjectsMapping table, int row )
		{
			baseObject.ObjectInfo.IsStandaloneProduct = table.GetIsStandaloneProduct( row );

			Next.Set( baseObject, table, row );
		}
	}
}
