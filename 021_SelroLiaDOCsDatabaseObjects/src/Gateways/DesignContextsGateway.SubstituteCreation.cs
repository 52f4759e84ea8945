/*
 * Supports creating and removing substitute objects that stand in for original reference objects
 * inside a design context. Lookups resolve a context id, falling back to the default context, and
 * find substitutes by original id. CreateReferenceObjectForSubstitute copies an original into a
 * new record, then AddLinkedObjectLists, GetLinkedObject and CreateNewLinkedObject copy nested
 * object-list entries, recursing through CreateNewLinkedObject. The check-out, undo-check-out,
 * check-in and recycle-bin helpers do nothing unless ReferenceGroup supports the desktop.
 * DeleteDesignContextChanges sends hierarchy links and plain reference objects down separate
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Resources.Strings;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesignContextsGateway : Gateway
	{
		/// <summary>
		/// Returns the given context's value when it is not Empty; otherwise it resolves the
		/// default context through the DesignContexts system parameter group.
		/// </summary>
		private static int GetDesignContextObjectId( DesignContextsGateway.ObjectDesignContextId designContext, DatabaseGateway database, ClientSessionData sessionData )
		{
			if( designContext != DesignContextsGateway.ObjectDesignContextId.Empty )
				return designContext.Value;

			return DesignContextsGateway.GetDefaultDesignContextObjectId( new ParameterGroupsGateway( database, sessionData ).GetParameterGroup( SystemParameterGroups.DesignContexts, true ), database );
		}

		private static int GetDefaultDesignContextObjectId( ParameterGroup designContextsGroup, DatabaseGateway database )
		{
			// Selects Id from rows whose Guid equals the escaped DefaultContextGuid; when several
			// rows match, only the first is returned.
			List<int> list = SelectQueryBuilder.Create( designContextsGroup, database ).AddField( SystemFields.Id ).WithTerm( SystemFields.Guid, OperationType.Equal, database.Escape( DesignContextsGateway.DefaultContextGuid ), LogicalOperatorType.And ).ExecuteList<int>( 0, true );

			if( !list.IsNullOrEmpty() )
				return list[ 0 ];

			// Reaching here means no default context row exists, which is reported as a
			// CannotFindDefaultDesignContext fault rather than returning zero.
			throw Fault.Build( FaultType.CannotFindDefaultDesignContext );
		}

		/// <summary>
		/// Определяет идентификаторы объектов которые замещают объекты в вариантах составов, находящиеся в соответствующем ветвлении
		/// </summary>
		/// <param name="original">Идентификтор первоначального объекта</param>
		private List<int> GetSubstitutes( int original )
		{
			// An id of zero means there is no original, so an empty list is returned without
			// running a query.
			if( original == 0 )
				return new List<int>();

			// With a hierarchy group the query reads Object1 from that group; without one it reads
			// Id from the reference group itself.
			ParameterGroup group = HierarchyGroup ?? ReferenceGroup;
			SystemFields field = HierarchyGroup != null ? SystemFields.Object1 : SystemFields.Id;

			string alias = ReferenceGateway.Alias( group );

			SelectQueryBuilder query = SelectQueryBuilder.Create( group, alias, Database )
				.SetQueryName( "996CCF6A-787D-4289-AE39-EC9552B61EB9" )
				.WithNoLock()
				.AddField( field )
				.WithTerm( SystemFields.OriginalId, OperationType.Equal, original );

			// For desktop-enabled groups, the where clause also gets the actual-version conditions
			// for ClientViewId.
			if( ReferenceGroup != null && ReferenceGroup.SupportsDesktop )
				ReferenceTermsBuilder.AddActualVersionTerms( alias, query.Where, ClientViewId );

			List<int> sourceObjectId = query.Get<List<int>>( true );

			return sourceObjectId;
		}

		/// <summary>
		/// Batch form of the single-id lookup: zeros are dropped first, and a null sequence or one
		/// holding only zeros returns an empty list with no query.
		/// </summary>
		private List<int> GetSubstitutes( IEnumerable<int> originals )
		{
			var origList = originals?.Where( o => o != 0 ).ToArray();

			if( origList.IsNullOrEmpty() )
				return new List<int>();

			ParameterGroup group = HierarchyGroup ?? ReferenceGroup;
			SystemFields field = HierarchyGroup != null ? SystemFields.Object1 : SystemFields.Id;

			string alias = ReferenceGateway.Alias( group );

			SelectQueryBuilder query = SelectQueryBuilder.Create( group, alias, Database )
				.SetQueryName( "C47F0434-AA6C-4CD4-8BE9-B26C3B038CF0" )
				.WithNoLock()
				.AddField( field )
				.WithOneOfTerm( SystemFields.OriginalId, origList );

			if( ReferenceGroup != null && ReferenceGroup.SupportsDesktop )
				ReferenceTermsBuilder.AddActualVersionTerms( alias, query.Where, ClientViewId );

			List<int> sourceObjectId = query.Get<List<int>>( true );

			return sourceObjectId;
		}

		/// <summary>
		/// Only objects with ClientViewId above zero are sent; given objects with ClientViewId 0, 5
		/// and 7, two are undone, and if none qualify no gateway call is made.
		/// </summary>
		private void UndoCheckOutIfNeed( List<ReferenceDataObject> objects )
		{
			if( ReferenceGroup.SupportsDesktop == false || objects.IsNullOrEmpty() )
				return;

			var gateway = new DesktopUndoCheckOutGateway( this.Database, Session );
			var operation = new PacketOperationInfo();
			objects.Where( o => o.ClientViewId > 0 ).ForEach( o => operation.AddObject( ReferenceGroup.Key.Id, o.Key.Id, false ) );

			if( operation.Objects.Count > 0 )
				gateway.UndoCheckOut( operation );
		}

		/// <summary>
		/// Checks out every given object with standard parameters built from the delete flag and
		/// appends the checked-out objects to the caller-owned checkOutObjects list.
		/// </summary>
		private void CheckOutIfNeed( List<ReferenceDataObject> objects, List<ReferenceDataObject> checkOutObjects, bool delete = false )
		{
			if( ReferenceGroup.SupportsDesktop == false || objects.IsNullOrEmpty() )
				return;

			var gateway = new DesktopCheckOutGateway( this.Database, Session );
			var parameters = CheckOutParameters.CreateStandard( delete, false );
			var operation = new PacketOperationInfo();
			objects.ForEach( o => operation.AddObject( ReferenceGroup.Key.Id, o.Key.Id, false ) );
			List<GroupObjects<ReferenceDataObject>> result = gateway.CheckOut( operation, parameters );

			// Only the first result group is read, since every object was added under the single
			// ReferenceGroup key.
			if( !result.IsNullOrEmpty() )
				checkOutObjects.AddRange( result.First().Objects );
		}

		/// <summary>
		/// Returns before wrapping the object in a list when the desktop is not supported.
		/// </summary>
		private void CheckOutIfNeed( ReferenceDataObject @object, List<ReferenceDataObject> checkOutObjects, bool delete = false )
		{
			if( ReferenceGroup.SupportsDesktop == false )
				return;

			CheckOutIfNeed( new List<ReferenceDataObject>() { @object }, checkOutObjects, delete );
		}

		private void CheckInIfNeed( ICollection<ReferenceDataObject> objects )
		{
			if( ReferenceGroup.SupportsDesktop == false || objects.IsNullOrEmpty() )
				return;

			var gateway = new DesktopCheckInGateway( this.Database, Session, false );
			var operation = new PacketOperationInfo();

			objects.ForEach( o => operation.AddObject( ReferenceGroup.Key.Id, o.Key.Id, false ) );

			// Checks in all given objects in one operation, using the copy-design-context-changes
			// caption text.
			gateway.CheckIn( operation, Texts.CopyDesignContextChangesDialogCaption );
		}

		/// <summary>
		/// Empties the desktop recycle bin for the given objects, all keyed under ReferenceGroup.
		/// </summary>
		private void DeleteFromRecycleBin( List<ReferenceDataObject> objects )
		{
			if( ReferenceGroup.SupportsDesktop == false || objects.IsNullOrEmpty() )
				return;

			var gateway = new DesktopGateway( this.Database, Session );
			var operation = new PacketOperationInfo();
			objects.ForEach( o => operation.AddObject( ReferenceGroup.Key.Id, o.Key.Id, false ) );

			gateway.EmptyRecycleBin( operation );
		}

		/// <summary>
		/// Builds a substitute with a fresh Guid that copies the original's class, group, revision
		/// data, end date and parameters, then inserts it with the given context and start date,
		/// copies owner, nested lists and access, and returns it.
		/// </summary>
		private ReferenceDataObject CreateReferenceObjectForSubstitute( ReferenceDataObject originalObjectData, int contextId, DateTime date )
		{
			ReferenceDataObject newObjectData = new ReferenceDataObject();

			newObjectData.Key.Guid = Guid.NewGuid();

			newObjectData.Parameters = new List<Parameter>( originalObjectData.Parameters.Count );

			newObjectData.ClassId = originalObjectData.ClassId;
			newObjectData.GroupId = originalObjectData.GroupId;
			newObjectData.LogicalObjectGuid = originalObjectData.LogicalObjectGuid;
			newObjectData.RevisionName = originalObjectData.RevisionName;
			newObjectData.IsActualRevision = originalObjectData.IsActualRevision;
			newObjectData.SourceRevisionName = originalObjectData.SourceRevisionName;
			newObjectData.LastRevisionName = originalObjectData.LastRevisionName;
			newObjectData.EndDate = originalObjectData.EndDate;

			// Each parameter becomes a new Parameter instance, so the substitute's list holds no
			// Parameter objects of the original.
			foreach( Parameter parameter in originalObjectData.Parameters )
				newObjectData.Parameters.Add( new Parameter( parameter.ParameterId, parameter.Value ) );

			// A deleted original yields a substitute that is itself not deleted but flagged
			// DeletedInDesignContext; its links and parameter values are not copied.
			if( originalObjectData.Deleted )
			{
				newObjectData.DeletedInDesignContext = true;
				newObjectData.Deleted = false;
			}
			else
			{
				foreach( Parameter parameter in originalObjectData.Parameters )
				{
					SetParameterValue( newObjectData, parameter.ParameterId, parameter.Value );
				}

				// Keeps link groups where this group is master and the link is not from-one, or
				// slave and not to-one, or the link is asymmetric; one-to-many and many-to-one
				// groups are excluded in every case.
				foreach( ParameterGroup linkGroup in ReferenceLinkGroups.Where( l => ( l.MasterGroupId == ReferenceGroup.Key.Id && l.IsLinkFromOne == false
					|| l.SlaveGroupId == ReferenceGroup.Key.Id && l.IsLinkToOne == false || l.IsAsymmetricLink ) && l.LinkType != LinkType.OneToMany && l.LinkType != LinkType.ManyToOne ) )
				{
					// Deleted links of the original are removed from any entry the substitute
					// already has for this group before the original's current links are added.
					GroupObjects<int> insertObjects = newObjectData.Links?.Find( gr => gr.GroupId == linkGroup.Key.Id );
					GroupObjects<int> deletedLinks = originalObjectData.DeletedLinks?.Find( gr => gr.GroupId == linkGroup.Key.Id );

					if( deletedLinks is not null )
					{
						foreach( int link in deletedLinks.Objects )
						{
							insertObjects?.Objects.Remove( link );
						}
					}

					GroupObjects<int> links = originalObjectData.Links?.Find( gr => gr.GroupId == linkGroup.Key.Id );
					if( links is not null )
					{
						foreach( var linkData in links.Objects )
						{
							newObjectData.AddLink( linkGroup.Key.Id, linkData, false );
						}
					}
				}

				// Links to any reference are copied separately from the typed link groups above.
				CopyLinksToAnyReference( originalObjectData, newObjectData );
				newObjectData.DeletedInDesignContext = originalObjectData.DeletedInDesignContext;
			}
			// These values are set after both branches, so deleted and non-deleted substitutes
			// alike get the context, date, original id, conflict flag and structure type.
			newObjectData.DesignContextId = contextId;
			newObjectData.StartDate = date;
			newObjectData.OriginalId = originalObjectData.OriginalId;
			newObjectData.ConflictWithOriginal = originalObjectData.ConflictWithOriginal;
			newObjectData.StructureTypeId = originalObjectData.StructureTypeId;
			// State New makes AddRecord insert the substitute; Key.Id is read after the call for
			// the owner, nested lists and access.
			newObjectData.State = ReferenceDataObject.States.New;
			newObjectData.SkipAccessUpdate = true;

			ReferenceGateway.AddRecord(
				newObjectData,
				null,
				null,
				null,
				true,
				false
				);

			// Owner is copied from the original only when the group has the Checker system field.
			if( CheckSystemFieldsAreExists( ReferenceGateway.Group, SystemFields.Checker ) )
			{
				ReferenceGateway.SetObjectsOwner( new[] { newObjectData.Key.Id }, originalObjectData.OwnerId );
			}

			// The record is updated again only when object-list link groups exist, because only
			// then may nested list objects have been attached.
			if( AddLinkedObjectLists( newObjectData ) )
			{
				ReferenceGateway.UpdateRecord( newObjectData, null, true );
			}

			// Access settings are copied from the original only when the group checks access.
			if( ReferenceGateway.Group.CheckAccess > 0 )
			{
				Reference.AddRecordsWriter.CopyAccessForDesignContextSubstitute( this.ReferenceGateway.AccessGateway, this.ReferenceGateway.Database, newObjectData, ReferenceGroup, originalObjectData.Key.Id );
			}

			return newObjectData;
		}

		/// <summary>
		/// Добавляет данные объекта во вложенные списки
		/// </summary>
		/// <returns>Удачно или нет (нет дополнительных групп или нет вложенных списков (представление используется компонентами))</returns>
		private bool AddLinkedObjectLists( ReferenceDataObject objectData )
		{
			// Returns false only when no object-list link groups exist; otherwise it returns true
			// even if no nested object was added.
			var groups = ReferenceLinkGroups.Where( g => g.IsObjectsList );

			if( groups.IsNullOrEmpty() )
				return false;

			// Uses object-list groups whose slave is this reference group and that are symmetric,
			// not visible to the master only and not many-to-one.
			foreach( ParameterGroup group in groups.Where( l => l.SlaveGroupId == ReferenceGroup.Key.Id && l.IsAsymmetricLink == false && l.LinkVisibility != LinkVisibility.MasterOnly && l.LinkType != LinkType.ManyToOne ) )
			{
				GroupObjects<int> links = objectData.Links?.Find( gr => gr.GroupId == group.Key.Id );

				if( links is not null )
				{
					foreach( var link in links.Objects )
					{
						// Each listed item is reloaded in full, copied under the new owner's id
						// and attached to the owner as a linked object.
						ReferenceDataObject linkedObjectData = GetLinkedObject( link, group );
						ReferenceDataObject newLinkedObjectData = CreateNewLinkedObject( linkedObjectData, group, objectData.Key.Id );
						objectData.AddLinkedObject( group.Key.Id, newLinkedObjectData );
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Loads a record using the given group plus any non-basic groups and throws
		/// InvalidOperationException when it is not found, then fills its links.
		/// </summary>
		private ReferenceDataObject GetLinkedObject( int id, ParameterGroup group )
		{
			List<ParameterGroup> groupList = new()
			{
				group
			};
			if( NotBasicParameterGroups.IsNullOrEmpty() == false )
			{
				groupList.AddRange( NotBasicParameterGroups );
			}
			DataLoadSettings settings = new DataLoadSettings( groupList );

			ReferenceGateway gateway = new ReferenceGateway( Database, Session, group.Key.Id );
			ReferenceDataObject data = gateway.GetRecord( id, settings ) ?? throw new InvalidOperationException( nameof( gateway.GetRecord ) );
			// For each non-object-list link group, SlaveID values of rows whose MasterID is the
			// loaded id are added as the record's links in that group.
			foreach( var linkGroup in ReferenceLinkGroups.Where( g => g.IsObjectsList == false ) )
			{
				string linkField, objectField;
				if( linkGroup.IsObjectsList == false )
				{
					linkField = Field( LinkSystemFields.MasterID );
					objectField = Field( LinkSystemFields.SlaveID );
				}
				else
				{
					linkField = Field( SystemFields.MasterId );
					objectField = Field( SystemFields.Id );
				}

				SelectQueryBuilder.Create( linkGroup, Database ).AddField( objectField )
					.WithTerm( linkField, OperationType.Equal, data.Key.Id )
					.Get<List<int>>( false ).ForEach( id => data.AddLink( linkGroup.Key.Id, id, false ) );
			}

			// The record is wrapped in a collection so links to any reference can be read for the
			// object-list groups.
			var dataCollection = new ReferenceDataObjectCollection() { data };
			ReadLinksToAnyReference(
				dataCollection,
				ReferenceLinkGroups.Where( l => l.IsObjectsList )
				);

			return data;
		}

		/// <summary>
		/// Copies a nested list item with a fresh Guid, setting MasterId to the new owner's id, and
		/// copies links from groups where the item's group is master.
		/// </summary>
		private ReferenceDataObject CreateNewLinkedObject( ReferenceDataObject data, ParameterGroup group, int masterId )
		{
			var newData = new ReferenceDataObject();

			newData.Key.Guid = Guid.NewGuid();

			newData.Parameters = new List<Parameter>( data.Parameters.Count );

			newData.MasterId = masterId;
			newData.ClassId = data.ClassId;
			newData.GroupId = data.GroupId;

			foreach( Parameter parameter in data.Parameters )
				newData.Parameters.Add( new Parameter( parameter.ParameterId, parameter.Value ) );

			var linkGroups = ReferenceLinkGroups.Where( l => l.MasterGroupId == group.Key.Id );
			foreach( ParameterGroup linkGroup in linkGroups )
			{
				GroupObjects<int> insertObjects = newData.Links?.Find( gr => gr.GroupId == linkGroup.Key.Id );
				GroupObjects<int> deletedLinks = data.DeletedLinks?.Find( gr => gr.GroupId == linkGroup.Key.Id );

				if( deletedLinks is not null )
				{
					foreach( int link in deletedLinks.Objects )
					{
						insertObjects?.Objects.Remove( link );
					}
				}

				GroupObjects<int> links = data.Links?.Find( gr => gr.GroupId == linkGroup.Key.Id );


				if( links != null )
				{
					foreach( var linkData in links.Objects )
					{
						newData.AddLink( linkGroup.Key.Id, linkData, false );
					}
				}
			}

			CopyLinksToAnyReference( data, newData );

			// When any group mastered by the item's group is an object list, the nested lists are
			// copied too, recursing one level per nesting depth.
			if( linkGroups.Any( g => g.IsObjectsList ) )
			{
				AddLinkedObjectLists( newData );
			}

			return newData;
		}

		/// <summary>
		/// When a complex hierarchy gateway is set, the ids are treated as hierarchy link ids;
		/// otherwise they are treated as reference object ids.
		/// </summary>
		public void DeleteDesignContextChanges( List<int> objectIds )
		{
			if( ComplexHierarchyReferenceGateway != null )
			{
				DeleteHierarchyLinkChanges( objectIds );
			}
			else
			{
				DeleteReferenceObjectChanges( objectIds );
			}
		}

		private void DeleteHierarchyLinkChanges( List<int> linkIds )
		{
			using( DatabaseSession session = new DatabaseSession( Database, "DeleteHierarchyLinkChanges", true, IsolationLevel.Unspecified ) )
			{
				// Only links that belong to a design context, with DesignContextId above zero, are
				// marked Deleted and saved.
				List<HierarchyLinkData> originalLinks = GetLinkData( linkIds ).Where( l => l.DesignContextId > 0 ).ToList();
				var insertLinks = new List<HierarchyLinkData>();

				foreach( HierarchyLinkData link in originalLinks )
				{
					link.Deleted = true;
					insertLinks.Add( link );
				}

				ComplexHierarchyReferenceGateway.SaveLinks( insertLinks, false );

				RemoveProductCategoriesLinks( linkIds );
				UpdateSubstituteLinks( originalLinks );
				// Commit comes after the link save, the category-link removal and the
				// substitute-link update have all returned.
				session.Commit();
			}
		}
	}
}
