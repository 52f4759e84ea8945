/*
 * Fills insert and update query builders with system-column values for reference data objects,
 * then passes the objects' user parameters to UserParametersWriter. One SetFieldValues overload
 * handles a single object by switching over the group's system parameters. The other handles a
 * batch by testing each system field in a fixed order and mostly emitting one value sequence per
 * column. Both resolve the same import-mode flags and write defaults back onto the data objects
 * before the values go into the query. The remaining methods create object ids, and create primary
 * keys only where CanCreatePrimaryKeyValue allows sequence-based keys; the only shared state is a
 * column-existence cache singleton and a cached equality operator string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class QueryFieldValuesManager
	{
		/// <summary>
		/// Shared singleton used to ask whether optional columns such as OnBehalfOf, CredentialId
		/// and MasterServerId exist in the group's table before they are written.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// Equality operator text resolved once and reused in the parent-row lookups for
		/// PrivateFolderOwnerId.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();

		/// <summary>
		/// Writes one object's system fields into the query. Values defaulted here, such as guids,
		/// author, editor, dates, state and private-folder owner, are stored on the data object
		/// first, so after the call the object holds what the statement will write.
		/// </summary>
		public static void SetFieldValues( BuildersContext context, FieldValuesQueryBuilder query, TempDataObject tempDataObject )
		{
			bool isInsertQuery = query is InsertQueryBuilder;
			// Besides plain inserts, an update query carrying an object flagged New also counts,
			// which lets author and creation date be filled for that object.
			bool isInsertOrUpdateQuery = isInsertQuery || tempDataObject.ObjectState.HasFlag( ReferenceDataObject.States.New );
			ReferenceDataObject dataObject = tempDataObject.DataObject;
			ReferenceGateway gateway = context.ReferenceGateway;
			DatabaseGateway database = gateway.Database;
			// One timestamp from the gateway's provider serves every date in this call, so a
			// freshly stamped CreationDate and EditDate are equal.
			DateTime now = gateway.ObjectActionDateTimeProvider.GetDateTimeNow();
			int userId = gateway.UserId;
			// UpdateSystemFieldsMode.All turns on restamping of version, editor and edit date even
			// on updates.
			bool updateAllSystemFields = gateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.All;
			ParameterGroup parameterGroup = context.ParameterGroup;
			var systemParameters = parameterGroup.SystemParameters;
			string tableName = parameterGroup.TableName;

			ImportContext importContext = context.ImportContext;
			// With no import context every import flag below is false except notConvertMode, which
			// is true; this is the ordinary, non-import path.
			bool isMergeMode = importContext?.IsMergeMode == true;
			bool isDuplicateMode = importContext?.IsDuplicateMode == true;
			bool notConvertMode = importContext?.IsConvertMode != true;
			bool hasVersionAndDatesValues = importContext?.SendVersionAndDates == true;
			bool hasStageValues = importContext?.SendStages == true;

			// Only the insert branch uses this; see CanCreatePrimaryKeyValue for when a key is
			// generated here at all.
			bool canCreatePrimaryKeyValue = CanCreatePrimaryKeyValue( context, query );
			if ( isInsertQuery )
			{
				// Only sequence-backed keys are produced here; otherwise no primary key is written
				// by this method.
				if ( canCreatePrimaryKeyValue )
					CreatePrimaryKeyValue( context, query, tempDataObject );

				// A desktop-capable gateway with a nonzero client view writes 0, and every other
				// case writes 1; e.g. SupportsDesktop true and ClientViewId 3 gives 0.
				var isActualVersion = gateway.SupportsDesktop && gateway.ClientViewId != 0 ? 0 : 1;
				query.SetFieldValue( SystemFields.IsActualVersion, isActualVersion );
			}

			// Version and ClientViewId are written on every insert, and on updates only when the
			// gateway updates all system fields.
			if ( isInsertQuery || updateAllSystemFields )
			{
				// When the import supplies versions and dates, the object's own Version is kept.
				// Otherwise duplicate mode restarts at 1 and any other case takes the temp
				// object's Version.
				if ( !hasVersionAndDatesValues )
					dataObject.Version = isDuplicateMode ? 1 : tempDataObject.Version;
				query.SetFieldValue( SystemFields.Version, dataObject.Version );

				dataObject.ClientViewId = tempDataObject.ClientViewId;
				query.SetFieldValue( SystemFields.ClientViewId, dataObject.ClientViewId );
			}

			// Only fields listed in the group's SystemParameters are visited, in that list's
			// order; since the switch has no default, unlisted fields stay out of the statement.
			foreach ( var itemField in systemParameters )
			{
				switch ( itemField )
				{
					case SystemFields.ObjectGuid:
						if ( isInsertQuery )
						{
							// A caller-supplied object guid is kept; only an empty one is
							// replaced, and only on insert.
							if ( dataObject.Key.Guid == Guid.Empty )
								dataObject.Key.Guid = Guid.NewGuid();
							query.SetFieldValue( itemField, query.Escape( dataObject.Key.Guid ) );
						}
						break;

					case SystemFields.AuthorId:
						if ( isInsertOrUpdateQuery )
						{
							// In convert mode, or for objects with a nonzero DesignContextId, the
							// author is written unchanged. Otherwise a non-administrator always
							// becomes the author, while an administrator's explicit author is kept
							// unless it is 0.
							if ( notConvertMode && dataObject.DesignContextId == 0 )
							{
								if ( dataObject.AuthorId == 0 || !gateway.Session.Access.IsAdministrator )
									dataObject.AuthorId = userId;
							}
							query.SetFieldValue( itemField, dataObject.AuthorId );
						}
						break;

					case SystemFields.EditorId:
						// The user becomes editor on a full-field update unless merge mode keeps
						// an existing editor, or, outside convert mode, whenever EditorId is 0;
						// e.g. merge mode with EditorId 12 on a full update keeps 12. EditorId is
						// written on every query.
						if ( ( updateAllSystemFields && !isInsertQuery && ( !isMergeMode || dataObject.EditorId == 0 ) ) || ( notConvertMode && dataObject.EditorId == 0 ) )
							dataObject.EditorId = userId;
						query.SetFieldValue( itemField, dataObject.EditorId );
						break;

					case SystemFields.AccessLevel:
						if ( isInsertQuery )
						{
							int systemParameterValue = dataObject.AccessLevel;
							query.SetFieldValue( itemField, systemParameterValue );
						}
						break;

					case SystemFields.OwnerId:
						// Owner is written only on insert; GetOwnerId chooses between the stored
						// owner, the author and the current user.
						if ( isInsertQuery )
							query.SetFieldValue( itemField, GetOwnerId( dataObject, userId, isMergeMode, notConvertMode ) );
						break;

					case SystemFields.CreationDate:
						if ( isInsertOrUpdateQuery )
						{
							// Duplicated or version-carrying imports write the incoming creation
							// date as is, without Correct().
							if ( isDuplicateMode || hasVersionAndDatesValues )
							{
								query.SetFieldValue( itemField, query.Escape( dataObject.CreationDate ) );
							}
							else
							{
								// Outside convert mode a non-administrator always gets the current
								// time, and an administrator gets it only when the date is unset
								// (DateTime.MinValue).
								if ( notConvertMode && ( dataObject.CreationDate == DateTime.MinValue || !gateway.Session.Access.IsAdministrator ) )
									dataObject.CreationDate = now;
								query.SetFieldValue( itemField, query.Escape( dataObject.CreationDate.Correct() ) );
							}
						}
						else if ( hasVersionAndDatesValues )
						{
							// On a plain update the creation date is written only when the import
							// carries dates.
							query.SetFieldValue( itemField, query.Escape( dataObject.CreationDate ) );
						}
						break;

					case SystemFields.EditDate:
						if ( isDuplicateMode || hasVersionAndDatesValues )
						{
							query.SetFieldValue( itemField, query.Escape( dataObject.EditDate ) );
						}
						else
						{
							// && binds tighter than ||, so this reads updateAll || (unset && not
							// converting): a full update always restamps, otherwise only an unset
							// EditDate outside convert mode is filled.
							if ( updateAllSystemFields || dataObject.EditDate == DateTime.MinValue && notConvertMode )
								dataObject.EditDate = now;
							query.SetFieldValue( itemField, query.Escape( dataObject.EditDate.Correct() ) );
						}
						break;

					case SystemFields.ParentId:
						// ParentId is written on every query, so moves are carried too.
						query.SetFieldValue( itemField, dataObject.ParentId );

						// When an object that had a parent becomes a root in an access-controlled
						// group, AccessObjId is reset. It stays the object's own id if the object
						// was already its own access object, and becomes 0 otherwise.
						if ( dataObject.ParentId == 0 && parameterGroup.IsAccessEnabled() && tempDataObject.OldParentId != 0 )
							query.SetFieldValue( SystemFields.AccessObjId, dataObject.Key.Id == tempDataObject.AccessObjectId ? dataObject.Key.Id : 0 );
						break;

					case SystemFields.ClassId:
						query.SetFieldValue( itemField, dataObject.ClassId );
						break;

					case SystemFields.State:
						// Duplicate imports are always written in the Normal state, whatever state
						// the source carried.
						if ( isDuplicateMode )
							dataObject.State = ReferenceDataObject.States.Normal;
						query.SetFieldValue( SystemFields.State, (int) dataObject.State );
						break;

					case SystemFields.SystemType:
						query.SetFieldValue( SystemFields.SystemType, (int) dataObject.SystemType );
						break;

					case SystemFields.Order:
						{
							List<int> preparedOrderValues = GetPreparedOrderValues( new[] { tempDataObject }, parameterGroup.GroupType == ParameterGroupType.TableOneToMany );
							// A single-element batch reuses the batch helper, and its first entry
							// is this object's order.
							query.SetFieldValue( SystemFields.Order, preparedOrderValues[0] );
						}
						break;

					case SystemFields.PrivateFolderOwnerId:
						// Private folders keep their own owner value and write nothing here; other
						// objects take the owner from their parent row.
						if ( !dataObject.IsPrivateFolder )
						{
							if ( dataObject.ParentId > 0 )
							{
								// Reads the parent row's PrivateFolderOwnerId by Id, which costs
								// one database round trip for this object.
								SelectQueryBuilder q = SelectQueryBuilder.Create( parameterGroup, database )
									.AddField( SystemFields.PrivateFolderOwnerId )
									.WithTerm( SystemFields.Id, _equal, dataObject.ParentId );
								// The lookup inherits the gateway's encryption setting and reads
								// at most one row.
								q.EncryptionSupported = gateway.EncryptionSupported;
								q.Top = 1;
								dataObject.PrivateFolderOwnerId = q.ExecuteInt( true );

								// A negative result is stored and written as 0.
								if ( dataObject.PrivateFolderOwnerId < 0 )
									dataObject.PrivateFolderOwnerId = 0;
							}
							else
							{
								// Root objects get no folder owner.
								dataObject.PrivateFolderOwnerId = 0;
							}

							query.SetFieldValue( SystemFields.PrivateFolderOwnerId, dataObject.PrivateFolderOwnerId );
						}
						break;

					case SystemFields.AccessObjId:
						// Only inserts into simple-hierarchy, access-enabled groups inherit the
						// parent's access object.
						if ( isInsertQuery && parameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple && parameterGroup.IsAccessEnabled() )
						{
							if ( dataObject.ParentId > 0 )
							{
								int accessObjId = ObjectAccessManager.GetAccessObjectId( context, dataObject.ParentId );
								// A negative id is never written. In that case 0 is written only
								// when the builder has MultipleOptions, and without them the
								// column is omitted.
								if ( accessObjId >= 0 )
									query.SetFieldValue( SystemFields.AccessObjId, accessObjId );
								else if ( query.MultipleOptions != null )
									query.SetFieldValue( SystemFields.AccessObjId, value: 0 );
							}
							else if ( query.MultipleOptions != null )
							{
								query.SetFieldValue( SystemFields.AccessObjId, value: 0 );
							}
						}
						break;

					case SystemFields.Deleted:
						// Every row written here is marked as not deleted.
						query.SetFieldValue( itemField, value: 0 );
						break;

					case SystemFields.LogicalObjectGuid:
						// Revisions containers take their own object guid as logical guid, and
						// other objects get a fresh one; existing non-empty values are kept. This
						// relies on Key.Guid already being set, which the ObjectGuid case does on
						// insert when it comes earlier in SystemParameters.
						if ( isInsertQuery && dataObject.LogicalObjectGuid == Guid.Empty )
							dataObject.LogicalObjectGuid = dataObject.IsRevisionsContainer ? dataObject.Key.Guid : Guid.NewGuid();
						query.SetFieldValue( fieldName: SystemFields.LogicalObjectGuid, query.Escape( dataObject.LogicalObjectGuid ) );
						break;

					case SystemFields.RevisionName:
						// Revisions containers never write revision names; other objects get a
						// default name on insert, and only when theirs is empty.
						if ( !dataObject.IsRevisionsContainer )
						{
							if ( isInsertQuery )
								dataObject.SetRevisionNameIfEmpty();

							query.SetFieldValue( fieldName: SystemFields.RevisionName, query.Escape( dataObject.RevisionName ) );
						}
						break;

					case SystemFields.IsActualRevision:
						if ( isInsertQuery )
						{
							// Objects without an OriginalId are always marked as the actual
							// revision; derived objects keep their flag.
							if ( dataObject.OriginalId == 0 )
								dataObject.IsActualRevision = true;

							query.SetFieldValue( fieldName: SystemFields.IsActualRevision, dataObject.IsActualRevision ? 1 : 0 );
						}
						break;

					case SystemFields.SourceRevisionName:
						if ( !dataObject.IsRevisionsContainer )
						{
							// Written as stored, with no defaulting.
							query.SetFieldValue( fieldName: SystemFields.SourceRevisionName, query.Escape( dataObject.SourceRevisionName ) );
						}
						break;

					case SystemFields.LastRevisionName:
						if ( !dataObject.IsRevisionsContainer )
						{
							query.SetFieldValue( fieldName: SystemFields.LastRevisionName, query.Escape( dataObject.LastRevisionName ) );
						}
						break;

					case SystemFields.OnBehalfOf:
						// The optional column is checked softly through the cache and skipped if
						// absent. An OnBehalfOf equal to the current user is written as 0.
						if ( _columnsCache.CheckColumnExists( database, tableName, SystemFields.OnBehalfOf, true ) )
						{
							query.SetFieldValue( itemField, dataObject.OnBehalfOf != userId ? dataObject.OnBehalfOf : 0 );
						}
						break;

					case SystemFields.CredentialId:
						if ( _columnsCache.CheckColumnExists( database, tableName, SystemFields.CredentialId, true ) )
						{
							// CredentialId is carried only when acting on behalf of another user;
							// e.g. OnBehalfOf 5 with userId 5 writes 0.
							query.SetFieldValue( itemField, dataObject.OnBehalfOf != userId ? dataObject.CredentialId : 0 );
						}
						break;

					case SystemFields.StartDate:
						// An unset start date becomes the values manager's default minimum date.
						query.SetFieldValue( itemField, query.Escape( dataObject.StartDate ?? DatabaseValuesManager.DefaultMinDateTime ) );
						break;

					case SystemFields.EndDate:
						// An unset end date becomes the database's maximum date value.
						query.SetFieldValue( itemField, dataObject.EndDate.HasValue ? query.Escape( dataObject.EndDate, ParameterTypeId.DateTime, true ) : query.Database.ValuesManager.DateTimeMaxValue );
						break;

					case SystemFields.DesignContextId:
						// Design-context and original ids are written on every query, 0 included.
						query.SetFieldValue( itemField, query.Escape( dataObject.DesignContextId ) );
						break;

					case SystemFields.OriginalId:
						query.SetFieldValue( itemField, query.Escape( dataObject.OriginalId ) );
						break;

					case SystemFields.DeletedInDesignContext:
						query.SetFieldValue( itemField, dataObject.DeletedInDesignContext ? 1 : 0 );
						break;

					case SystemFields.ConflictWithOriginal:
						query.SetFieldValue( itemField, query.Escape( dataObject.ConflictWithOriginal ) );
						break;

					case SystemFields.MasterServerId:
						if ( _columnsCache.CheckColumnExists( database, tableName, SystemFields.MasterServerId, softlyCheck: true ) )
						{
							query.SetFieldValue( itemField, dataObject.MasterServerId );
						}
						break;

					case SystemFields.SourceVersion:
						// SourceVersion is written only by imports that send versions and dates.
						if ( hasVersionAndDatesValues )
						{
							query.SetFieldValue( itemField, dataObject.SourceVersion );
						}
						break;

					case SystemFields.StageId:
						// Stage values are written only on updates from imports that send stages,
						// and never on inserts.
						if ( hasStageValues && !isInsertQuery )
						{
							query.SetFieldValue( itemField, dataObject.StageId );
						}
						break;

					case SystemFields.StageEditDate:
						if ( hasStageValues && !isInsertQuery )
						{
							query.SetFieldValue( itemField, value: query.Escape( dataObject.StageEditDate ) );
						}
						break;

					case SystemFields.IsRevisionsContainer:
						if ( isInsertQuery )
						{
							query.SetFieldValue( itemField, dataObject.IsRevisionsContainer ? 1 : 0 );
						}
						break;

					case SystemFields.StructureTypeId:
						query.SetFieldValue( SystemFields.StructureTypeId, value: dataObject.StructureTypeId );
						break;

					case SystemFields.InstanceGroupGuid:
						// On any query an empty InstanceGroupGuid becomes the object's own guid,
						// which is generated first if needed; unlike the batch overload, this is
						// not limited to inserts.
						if ( dataObject.InstanceGroupGuid == Guid.Empty )
						{
							if ( dataObject.Key.Guid == Guid.Empty )
								dataObject.Key.Guid = Guid.NewGuid();

							dataObject.InstanceGroupGuid = dataObject.Key.Guid;
						}
						query.SetFieldValue( fieldName: SystemFields.InstanceGroupGuid, query.Escape( dataObject.InstanceGroupGuid ) );
						break;

					case SystemFields.InstanceSequenceNumbers:
						query.SetFieldValue( fieldName: SystemFields.InstanceSequenceNumbers, query.Escape( dataObject.InstanceSequenceNumbers ) );
						break;

					case SystemFields.IsStandaloneProduct:
						query.SetFieldValue( fieldName: SystemFields.IsStandaloneProduct, dataObject.IsStandaloneProduct ? 1 : 0 );
						break;

					case SystemFields.InstanceMappingType:
						query.SetFieldValue( fieldName: SystemFields.InstanceMappingType, query.Escape( dataObject.InstanceMappingType ) );
						break;
				}
			}

			// User parameters follow the system fields. The creation date resolved above is passed
			// only on inserts, and null otherwise.
			UserParametersWriter.SetFieldValues( gateway, query, parameterGroup, dataObject.Parameters, isInsertQuery ? (DateTime?) dataObject.CreationDate : null, importContext );
		}

		/// <summary>
		/// Batch form of the overload above: each field is handled once for all objects, and the
		/// value sequences follow the order of tempDataObjects.
		/// </summary>
		public static void SetFieldValues( BuildersContext context, FieldValuesQueryBuilder query, IReadOnlyCollection<TempDataObject> tempDataObjects )
		{
			bool isInsertQuery = query is InsertQueryBuilder;
			// True for inserts, or when any object is flagged New; the author and creation-date
			// defaults then still check each object's own flag.
			bool isInsertOrUpdateQuery = isInsertQuery || tempDataObjects.Any( d => d.ObjectState.HasFlag( ReferenceDataObject.States.New ) );

			ReferenceGateway gateway = context.ReferenceGateway;
			DatabaseGateway database = gateway.Database;
			DateTime now = gateway.ObjectActionDateTimeProvider.GetDateTimeNow();
			int userId = gateway.UserId;
			bool updateAllSystemFields = gateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.All;
			ParameterGroup parameterGroup = context.ParameterGroup;
			var systemParameters = parameterGroup.SystemParameters;
			string tableName = parameterGroup.TableName;

			ImportContext importContext = context.ImportContext;
			bool isMergeMode = importContext?.IsMergeMode == true;
			bool isDuplicateMode = importContext?.IsDuplicateMode == true;
			bool notConvertMode = importContext?.IsConvertMode != true;
			bool hasVersionAndDatesValues = importContext?.SendVersionAndDates == true;
			bool hasStageValues = importContext?.SendStages == true;

			if ( isInsertQuery )
			{
				var isActualVersion = gateway.SupportsDesktop && gateway.ClientViewId != 0 ? 0 : 1;
				// One value for all objects, passed with the object count rather than as a
				// sequence.
				query.SetFieldOneValues( SystemFields.IsActualVersion, isActualVersion, tempDataObjects.Count );
			}

			if ( isInsertQuery || updateAllSystemFields )
			{
				foreach ( var item in tempDataObjects )
				{
					ReferenceDataObject dataObject = item.DataObject;
					// Same version rule as the single overload, applied to each object in turn.
					if ( !hasVersionAndDatesValues )
					{
						dataObject.Version = isDuplicateMode ? 1 : item.Version;
					}
					dataObject.ClientViewId = item.ClientViewId;
				}
				// Both sequences are built after the loop, so they read the values just stored on
				// the objects.
				query.SetFieldValues( SystemFields.Version, tempDataObjects.Select( d => d.DataObject.Version ) );
				query.SetFieldValues( SystemFields.ClientViewId, tempDataObjects.Select( d => d.DataObject.ClientViewId ) );
			}

			// This block and the ones after it test SystemParameters explicitly and run in this
			// fixed order, whatever the order of that list.
			if ( isInsertQuery && systemParameters.Contains( SystemFields.ObjectGuid ) )
			{
				foreach ( var guidKey in tempDataObjects.Select( d => d.DataObject.Key ) )
				{
					if ( guidKey.Guid == Guid.Empty )
						guidKey.Guid = Guid.NewGuid();
				}
				// The sequence is built after the loop, so newly generated guids are included.
				query.SetFieldValues( SystemFields.ObjectGuid, tempDataObjects.Select( d => query.Escape( d.DataObject.Key.Guid ) ) );
			}

			if ( isInsertOrUpdateQuery && systemParameters.Contains( SystemFields.AuthorId ) )
			{
				if ( notConvertMode )
				{
					// Set to the negation of IsAdministrator, so it is true for a
					// non-administrator. A non-administrator's new or inserted objects therefore
					// always get the current user as author, and an administrator's only when the
					// author is 0.
					bool isAdministrator = !gateway.Session.Access.IsAdministrator;
					foreach ( var tempDataObject in tempDataObjects )
					{
						// Objects that are neither inserted nor flagged New keep their author.
						if ( ( isInsertQuery || tempDataObject.ObjectState.HasFlag( ReferenceDataObject.States.New ) ) &&
						     ( tempDataObject.DataObject.AuthorId == 0 || isAdministrator ) )
						{
							tempDataObject.DataObject.AuthorId = userId;
						}
					}
				}

				query.SetFieldValues( SystemFields.AuthorId, tempDataObjects.Select( d => d.DataObject.AuthorId ) );
			}

			// Access level is taken as stored and written only on insert.
			if ( isInsertQuery && systemParameters.Contains( SystemFields.AccessLevel ) )
			{
				query.SetFieldValues( SystemFields.AccessLevel, tempDataObjects.Select( d => d.DataObject.AccessLevel ) );
			}

			if ( isInsertQuery && systemParameters.Contains( SystemFields.OwnerId ) )
			{
				foreach ( var item in tempDataObjects.Select( x => x.DataObject ) )
				{
					// OwnerId goes into the query one object at a time through SetFieldValue, in
					// the objects' order, rather than as one sequence.
					query.SetFieldValue( SystemFields.OwnerId, GetOwnerId( item, userId, isMergeMode, notConvertMode ) );
				}
			}

			if ( systemParameters.Contains( SystemFields.CreationDate ) )
			{
				if ( isInsertOrUpdateQuery )
				{
					if ( isDuplicateMode || hasVersionAndDatesValues )
					{
						query.SetFieldValues( SystemFields.CreationDate, tempDataObjects.Select( d => query.Escape( d.DataObject.CreationDate ) ) );
					}
					else
					{
						if ( notConvertMode )
						{
							// The same negated flag as for AuthorId: a non-administrator's new
							// objects get the current time, and an administrator's only when the
							// date is unset.
							bool isAdministrator = !gateway.Session.Access.IsAdministrator;
							foreach ( var item in tempDataObjects )
							{
								if ( ( isInsertQuery || item.ObjectState.HasFlag( ReferenceDataObject.States.New ) ) &&
								     ( ( item.DataObject.CreationDate == DateTime.MinValue || isAdministrator ) ) )
								{
									item.DataObject.CreationDate = now;
								}
							}
						}
						// Correct() is applied only on this path, never to imported dates.
						query.SetFieldValues( SystemFields.CreationDate, tempDataObjects.Select( d => query.Escape( d.DataObject.CreationDate.Correct() ) ) );
					}
				}
				else if ( hasVersionAndDatesValues )
				{
					query.SetFieldValues( SystemFields.CreationDate, tempDataObjects.Select( d => query.Escape( d.DataObject.CreationDate ) ) );
				}
			}

			if ( systemParameters.Contains( SystemFields.EditorId ) )
			{
				// A full update stamps the user on every object, except that merge mode keeps
				// nonzero editors. Otherwise, outside convert mode, only editors equal to 0 are
				// filled.
				if ( updateAllSystemFields && !isInsertQuery )
				{
					foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
					{
						if ( !isMergeMode || dataObject.EditorId == 0 )
							dataObject.EditorId = userId;
					}
				}
				else if ( notConvertMode )
				{
					foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
					{
						if ( dataObject.EditorId == 0 )
							dataObject.EditorId = userId;
					}
				}

				query.SetFieldValues( SystemFields.EditorId, tempDataObjects.Select( d => d.DataObject.EditorId ) );
			}

			if ( systemParameters.Contains( SystemFields.EditDate ) )
			{
				if ( isDuplicateMode || hasVersionAndDatesValues )
				{
					query.SetFieldValues( SystemFields.EditDate, tempDataObjects.Select( d => query.Escape( d.DataObject.EditDate ) ) );
				}
				else
				{
					// A full update restamps every object. Otherwise only unset dates are filled,
					// and only outside convert mode.
					if ( updateAllSystemFields )
					{
						foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
							dataObject.EditDate = now;
					}
					else if ( notConvertMode )
					{
						foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
						{
							if ( dataObject.EditDate == DateTime.MinValue )
								dataObject.EditDate = now;
						}
					}

					query.SetFieldValues( SystemFields.EditDate, tempDataObjects.Select( d => query.Escape( d.DataObject.EditDate.Correct() ) ) );
				}
			}

			if ( systemParameters.Contains( SystemFields.ParentId ) )
			{
				// Parent and class ids are written on every query.
				query.SetFieldValues( SystemFields.ParentId, tempDataObjects.Select( d => d.DataObject.ParentId ) );
			}

			if ( systemParameters.Contains( SystemFields.ClassId ) )
			{
				query.SetFieldValues( SystemFields.ClassId, tempDataObjects.Select( d => d.DataObject.ClassId ) );
			}

			if ( systemParameters.Contains( SystemFields.State ) )
			{
				// Duplicate imports reset every object to Normal before the states are written.
				if ( isDuplicateMode )
				{
					foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
						item.State = ReferenceDataObject.States.Normal;
				}
				query.SetFieldValues( SystemFields.State, tempDataObjects.Select( d => (int) d.DataObject.State ) );
			}

			if ( systemParameters.Contains( SystemFields.SystemType ) )
			{
				query.SetFieldValues( SystemFields.SystemType, tempDataObjects.Select( d => (int) d.DataObject.SystemType ) );
			}

			if ( systemParameters.Contains( SystemFields.Order ) )
			{
				// The list can be shorter than tempDataObjects, because objects without an order
				// value contribute nothing to it.
				List<int> preparedOrderValues = GetPreparedOrderValues( tempDataObjects, parameterGroup.GroupType == ParameterGroupType.TableOneToMany );
				query.SetFieldValues( SystemFields.Order, preparedOrderValues );
			}

			if ( systemParameters.Contains( SystemFields.PrivateFolderOwnerId ) )
			{
				// Same parent lookup as the single overload: one query for each non-private object
				// that has a parent.
				foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
				{
					if ( !dataObject.IsPrivateFolder )
					{
						if ( dataObject.ParentId > 0 )
						{
							var q = SelectQueryBuilder.Create( parameterGroup, database );
							q.EncryptionSupported = gateway.EncryptionSupported;
							q.Top = 1;
							q.AddField( SystemFields.PrivateFolderOwnerId );
							q.Where.AddTerm( SystemFields.Id, _equal, dataObject.ParentId );

							using ( new DatabaseSession( database ) )
							{
								// Unlike the single overload, the lookup runs inside its own
								// DatabaseSession and passes false to ExecuteInt; the result is
								// cast to int.
								dataObject.PrivateFolderOwnerId = (int) q.ExecuteInt( false );
							}

							if ( dataObject.PrivateFolderOwnerId < 0 )
								dataObject.PrivateFolderOwnerId = 0;
						}
						else
						{
							dataObject.PrivateFolderOwnerId = 0;
						}

						query.SetFieldValue( SystemFields.PrivateFolderOwnerId, dataObject.PrivateFolderOwnerId );
					}
				}
			}

			if ( systemParameters.Contains( SystemFields.AccessObjId ) && parameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple && parameterGroup.IsAccessEnabled() )
			{
				// Parent ids, including 0 for roots, are deduplicated so that access object ids
				// for the whole batch come from one GetAccessObjectIds call.
				IEnumerable<int> parentIds = tempDataObjects.Select( d => d.DataObject.ParentId ).Distinct();
				Dictionary<int, int> accessObjectIdMap = ObjectAccessManager.GetAccessObjectIds( context, parentIds );

				if ( isInsertQuery )
				{
					foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
					{
						if ( item.ParentId > 0 )
						{
							// A parent missing from the map leaves accessObjId at 0, which is then
							// written like a real id.
							accessObjectIdMap.TryGetValue( item.ParentId, out int accessObjId );
							if ( accessObjId >= 0 )
								query.SetFieldValue( SystemFields.AccessObjId, accessObjId );
							else if ( query.MultipleOptions != null )
								query.SetFieldValue( SystemFields.AccessObjId, value: 0 );
						}
						else if ( query.MultipleOptions != null )
						{
							query.SetFieldValue( SystemFields.AccessObjId, value: 0 );
						}
					}
				}
				else
				{

					// On updates every object gets the id mapped from its parent, or 0 when none
					// is mapped.
					tempDataObjects.ForEach( tmpDataObject =>
					{
						accessObjectIdMap.TryGetValue( tmpDataObject.DataObject.ParentId, out int accessObjId );
						query.SetFieldValue( SystemFields.AccessObjId, accessObjId );
					} );
				}
			}

			if ( systemParameters.Contains( SystemFields.Deleted ) )
			{
				// The not-deleted value is written once for all objects, with the object count.
				query.SetFieldOneValues( SystemFields.Deleted, value: 0, tempDataObjects.Count );
			}

			if ( systemParameters.Contains( SystemFields.LogicalObjectGuid ) )
			{
				if ( isInsertQuery )
				{
					foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
					{
						if ( item.LogicalObjectGuid == Guid.Empty )
							item.LogicalObjectGuid = item.IsRevisionsContainer ? item.Key.Guid : Guid.NewGuid();
					}
				}
				// Written on any query; objects that are not being inserted keep whatever guid
				// they have, including an empty one.
				query.SetFieldValues( SystemFields.LogicalObjectGuid, tempDataObjects.Select( d => query.Escape( d.DataObject.LogicalObjectGuid ) ) );
			}

			if ( systemParameters.Contains( SystemFields.RevisionName ) )
			{
				if ( isInsertQuery )
				{
					foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
					{
						item.SetRevisionNameIfEmpty();
					}
				}
				// Written for revisions containers too, unlike the single overload.
				query.SetFieldValues( SystemFields.RevisionName, tempDataObjects.Select( d => query.Escape( d.DataObject.RevisionName ) ) );
			}

			if ( systemParameters.Contains( SystemFields.IsActualRevision ) )
			{
				if ( isInsertQuery )
				{
					// Only objects without an OriginalId are forced to actual, but the flag is
					// written for all of them.
					foreach ( var item in tempDataObjects.Where( d => d.DataObject.OriginalId == 0 ).Select( d => d.DataObject ) )
						item.IsActualRevision = true;

					query.SetFieldValues( SystemFields.IsActualRevision, tempDataObjects.Select( d => d.DataObject.IsActualRevision ? 1 : 0 ) );
				}
			}

			if ( systemParameters.Contains( SystemFields.IsRevisionsContainer ) )
			{
				if ( isInsertQuery )
				{

					// Written as escaped Int values with an explicit Int type, as are the
					// design-context, original-id, flag and conflict columns below.
					query.SetFieldValues( SystemFields.IsRevisionsContainer, tempDataObjects.Select( d => query.Escape( d.DataObject.IsRevisionsContainer ? 1 : 0, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );

				}
			}

			if ( systemParameters.Contains( SystemFields.StartDate ) )
			{
				query.SetFieldValues( SystemFields.StartDate, tempDataObjects.Select( x => query.Escape( x.DataObject.StartDate ?? DatabaseValuesManager.DefaultMinDateTime ) ), ParameterTypeId.DateTime );
			}

			if ( systemParameters.Contains( SystemFields.EndDate ) )
			{
				// Null end dates become the database's escaped maximum date.
				query.SetFieldValues( SystemFields.EndDate, tempDataObjects.Select( d => d.DataObject.EndDate == null ? database.ValuesManager.DateTimeMaxEscapedValue : query.Escape( d.DataObject.EndDate, ParameterTypeId.DateTime, true ) ), ParameterTypeId.DateTime );
			}

			if ( systemParameters.Contains( SystemFields.DesignContextId ) )
			{
				query.SetFieldValues( SystemFields.DesignContextId, tempDataObjects.Select( d => query.Escape( d.DataObject.DesignContextId, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );
			}

			if ( systemParameters.Contains( SystemFields.OriginalId ) )
			{
				query.SetFieldValues( SystemFields.OriginalId, tempDataObjects.Select( d => query.Escape( d.DataObject.OriginalId, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );
			}

			if ( systemParameters.Contains( SystemFields.DeletedInDesignContext ) )
			{
				query.SetFieldValues( SystemFields.DeletedInDesignContext, tempDataObjects.Select( d => query.Escape( d.DataObject.DeletedInDesignContext ? 1 : 0, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );
			}

			if ( systemParameters.Contains( SystemFields.ConflictWithOriginal ) )
			{
				query.SetFieldValues( SystemFields.ConflictWithOriginal, tempDataObjects.Select( d => query.Escape( d.DataObject.ConflictWithOriginal, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );
			}

			if ( systemParameters.Contains( SystemFields.SourceRevisionName ) )
			{
				// Revisions containers get SourceRevisionName set to null on the object before the
				// column is written for all objects; the single overload omits the column for them
				// instead.
				foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
				{
					if ( item.IsRevisionsContainer )
					{
						item.SourceRevisionName = null;
					}
				}
				query.SetFieldValues( SystemFields.SourceRevisionName, tempDataObjects.Select( d => query.Escape( d.DataObject.SourceRevisionName ) ) );
			}

			if ( systemParameters.Contains( SystemFields.LastRevisionName ) )
			{
				foreach ( var item in tempDataObjects.Select( d => d.DataObject ) )
				{
					if ( item.IsRevisionsContainer )
					{
						item.LastRevisionName = null;
					}
				}
				query.SetFieldValues( SystemFields.LastRevisionName, tempDataObjects.Select( d => query.Escape( d.DataObject.LastRevisionName ) ) );
			}

			// Both OnBehalfOf and CredentialId depend on the OnBehalfOf column check. CredentialId
			// is written only when acting for another user, and is 0 otherwise.
			if ( _columnsCache.CheckColumnExists( database, tableName, SystemFields.OnBehalfOf, true ) )
			{
				if ( systemParameters.Contains( SystemFields.OnBehalfOf ) )
				{
					query.SetFieldValues( SystemFields.OnBehalfOf,
						tempDataObjects.Select( d => d.DataObject.OnBehalfOf != userId ? d.DataObject.OnBehalfOf : 0 ) );
				}

				if ( systemParameters.Contains( SystemFields.CredentialId ) )
				{
					query.SetFieldValues( SystemFields.CredentialId,
						tempDataObjects.Select( d => d.DataObject.OnBehalfOf != userId ? d.DataObject.CredentialId : 0 ) );
				}
			}

			// MasterServerId is written whenever the column exists, without consulting
			// SystemParameters.
			if ( _columnsCache.CheckColumnExists( database, tableName, SystemFields.MasterServerId, softlyCheck: true ) )
			{
				query.SetFieldValues( SystemFields.MasterServerId,
					tempDataObjects.Select( x => x.DataObject.MasterServerId ) );
			}

			if ( hasVersionAndDatesValues && systemParameters.Contains( SystemFields.SourceVersion ) )
			{
				query.SetFieldValues( SystemFields.SourceVersion, tempDataObjects.Select( x => x.DataObject.SourceVersion ) );
			}

			// Stage columns are written only on updates from imports that send stages.
			if ( hasStageValues && !isInsertQuery )
			{
				if ( systemParameters.Contains( SystemFields.StageId ) )
				{
					query.SetFieldValues( SystemFields.StageId,
						tempDataObjects.Select( d => d.DataObject.StageId ) );
				}

				if ( systemParameters.Contains( SystemFields.StageEditDate ) )
				{
					query.SetFieldValues( SystemFields.StageEditDate,
						tempDataObjects.Select( d => query.Escape( d.DataObject.StageEditDate ) ) );
				}
			}

			if ( systemParameters.Contains( SystemFields.StructureTypeId ) )
			{
				// StructureTypeId is escaped here but written unescaped in the single overload.
				query.SetFieldValues( SystemFields.StructureTypeId, tempDataObjects.Select( d => query.Escape( d.DataObject.StructureTypeId ) ) );
			}
			if ( systemParameters.Contains( SystemFields.InstanceGroupGuid ) )
			{
				// Instance group guids are generated here only on inserts that also carry ObjectGuid.
				// Otherwise the existing values are written, including empty ones.
				if ( isInsertQuery && systemParameters.Contains( SystemFields.ObjectGuid ) )
				{
					foreach ( var dataObject in tempDataObjects.Select( d => d.DataObject ) )
					{
						if ( isInsertQuery && dataObject.InstanceGroupGuid == Guid.Empty )
						{
							if ( dataObject.Key.Guid == Guid.Empty )
								dataObject.Key.Guid = Guid.NewGuid();

							dataObject.InstanceGroupGuid = dataObject.Key.Guid;
						}
					}
				}

				query.SetFieldValues( SystemFields.InstanceGroupGuid, tempDataObjects.Select( d => query.Escape( d.DataObject.InstanceGroupGuid ) ) );
			}
			if ( systemParameters.Contains( SystemFields.InstanceMappingType ) )
			{
				query.SetFieldValues( SystemFields.InstanceMappingType, tempDataObjects.Select( d => query.Escape( d.DataObject.InstanceMappingType ) ) );
			}
			if ( systemParameters.Contains( SystemFields.InstanceSequenceNumbers ) )
			{
				query.SetFieldValues( SystemFields.InstanceSequenceNumbers, tempDataObjects.Select( d => query.Escape( d.DataObject.InstanceSequenceNumbers ) ) );
			}
			if ( systemParameters.Contains( SystemFields.IsStandaloneProduct ) )
			{
				query.SetFieldValues( SystemFields.IsStandaloneProduct, tempDataObjects.Select( d => query.Escape( d.DataObject.IsStandaloneProduct ? 1 : 0, ParameterTypeId.Int, false ) ), ParameterTypeId.Int );
			}

			// DataInstance rows link back to the parent context's group id and to each object's
			// own id; the row's object id is its object's too (the writer finds and updates one-to-one
			// rows by it, and its version index is unique).
			if ( isInsertQuery && parameterGroup.GroupType == ParameterGroupType.CommonTableOneToOne )
			{
				query.SetFieldValues( SystemFields.LinkedParameterGroupId,
					tempDataObjects.Select( d => context.Parent.ParameterGroup.Key.Id ) );

				query.SetFieldValues( SystemFields.LinkedInstanceId,
					tempDataObjects.Select( d => d.DataObject.Key.Id ) );

				query.SetFieldValues( SystemFields.ObjectId,
					tempDataObjects.Select( d => d.DataObject.Key.Id ) );
			}

			// Each object's parameters and, on inserts only, a creation-date selector go to the
			// batch overload of UserParametersWriter.
			UserParametersWriter.SetFieldValues( gateway, query, parameterGroup, tempDataObjects.Select( d => d.DataObject ), obj => obj.Parameters, isInsertQuery ? (Func<ReferenceDataObject, DateTime>) ( obj => obj.CreationDate ) : null, importContext );
		}

		/// <summary>
		/// Picks each object's order: an explicit NewOrder wins, one-to-many tables otherwise use
		/// the stored Order, and anything else is skipped, with -1 meaning no value. E.g. NewOrder
		/// 5 gives 5; NewOrder -1 with Order 3 in a one-to-many table gives 3; NewOrder -1 in
		/// another group type adds nothing.
		/// </summary>
		private static List<int> GetPreparedOrderValues( IReadOnlyCollection<TempDataObject> tempDataObjects, bool isTableOneToMany )
		{
			List<int> preparedOrderValues = new List<int>( tempDataObjects.Count );
			foreach ( var item in tempDataObjects )
			{
				int orderValue = -1;
				int newOrder = item.NewOrder;
				if ( newOrder != -1 )
				{
					orderValue = newOrder;
				}
				else if ( isTableOneToMany )
				{
					orderValue = item.DataObject.Order;
				}
				if ( orderValue != -1 )
					preparedOrderValues.Add( orderValue );
			}
			return preparedOrderValues;
		}

		/// <summary>
		/// Merge mode keeps a nonzero stored owner, and design-context objects always keep theirs,
		/// even 0. Otherwise the author becomes owner, falling back to the current user outside
		/// convert mode; e.g. AuthorId 0 with userId 9 gives 9, but gives 0 in convert mode.
		/// </summary>
		private static int GetOwnerId( ReferenceDataObject dataObject, int userId, bool isMergeMode, bool notConvertMode )
		{
			if ( ( isMergeMode && dataObject.OwnerId != 0 ) || dataObject.DesignContextId > 0 )
				return dataObject.OwnerId;

			int ownerId = dataObject.AuthorId;
			if ( ownerId == 0 && notConvertMode ) ownerId = userId;
			return ownerId;
		}

		/// <summary>
		/// Создает и устанавливает новые ссылки объектов.
		/// </summary>
		/// <param name="context">Контекст операции.</param>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		/// <param name="dataList">Объекты данных.</param>
		public static void CreateObjectIdValues( BuildersContext context, FieldValuesQueryBuilder query, IReadOnlyList<TempDataObject> dataList )
		{
			// Only inserts get ids; other builders return after the argument checks. Objects are
			// processed in segments bounded by the database's MaxRecursion, and each segment
			// receives one generated range of ids.
			ArgumentsValidator.ThrowIfContextIsNull( context, nameof(context) );
			ArgumentsValidator.ThrowIfParameterGroupIsNull( context.ParameterGroup, nameof(BuildersContext.ParameterGroup) );

			if ( dataList == null )
				throw new ArgumentNullException( nameof(dataList) );

			if ( !( query is InsertQueryBuilder ) ) return;

			var itemIndex = 0;
			foreach ( var segment in dataList.SplitBySegments( context.Database.Features.MaxRecursion ) )
			{
				var keys = ObjectIdsGenerator.GenerateObjectIdsRange( context.ParameterGroup, context.Database, segment.Count );
				// A segment's ids go into the query as one sequence.
				query.SetFieldValues( SystemFields.Id, keys );
				// For DataInstance groups the generated ids go only into the query and are never
				// copied back to the objects.
				if ( context.ParameterGroup.GroupType == ParameterGroupType.CommonTableOneToOne ) continue;

				// itemIndex runs across segments, so the k-th generated id lands on the k-th
				// object in the list; this needs the generator to return exactly segment.Count
				// keys.
				foreach ( var key in keys )
					dataList[itemIndex++].DataObject.Key.Id = key;
			}
		}

		/// <summary>
		/// Создает и устанавливает новую ссылку объекта.
		/// </summary>
		/// <param name="dataObject">Объект данных.</param>
		/// <param name="database">Экземпляр базы данных.</param>
		/// <param name="parameterGroup">Тип объекта данных.</param>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		public static void CreateObjectIdValue( TempDataObject dataObject, DatabaseGateway database, ParameterGroup parameterGroup, FieldValuesQueryBuilder query )
		{
			// Generates one id and writes it into the query; for CommonTableOneToOne groups the
			// object's Key.Id is left unchanged.
			if ( dataObject == null )
				throw new ArgumentNullException( nameof(dataObject) );

			if ( database == null )
				throw new ArgumentNullException( nameof(database) );

			if ( parameterGroup == null )
				throw new ArgumentNullException( nameof(parameterGroup) );

			if ( query == null )
				throw new ArgumentNullException( nameof(query) );

			var key = ObjectIdsGenerator.GenerateObjectId( parameterGroup, database );
			SetObjectIdValue( query, key );
			if ( parameterGroup.GroupType == ParameterGroupType.CommonTableOneToOne ) return;

			dataObject.DataObject.Key.Id = key;
		}

		/// <summary>
		/// Создает и устанавливает новые ссылки объектов.
		/// </summary>
		/// <param name="context">Контекст операции.</param>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		/// <param name="dataList">Объекты данных.</param>
		public static void SetObjectIdValues( BuildersContext context, FieldValuesQueryBuilder query, IEnumerable<TempDataObject> dataList )
		{
			// For CommonTableOneToOne groups every object gets a freshly generated id that is not
			// copied to the object; for other groups each object's existing Key.Id is written.
			if ( dataList == null )
				throw new ArgumentNullException( nameof(dataList) );

			foreach ( var data in dataList )
			{
				// The group type is checked for each object, but it is the same for all of them.
				if ( context.ParameterGroup.GroupType == ParameterGroupType.CommonTableOneToOne )
				{
					CreateObjectIdValue( data, context.Database, context.ParameterGroup, query );
				}
				else
				{
					SetObjectIdValue( query, data.DataObject.Key.Id );
				}
			}
		}

		/// <summary>
		/// Создает и устанавливает новые первичные ключи объектов.
		/// </summary>
		/// <param name="context">Контекст операции.</param>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		/// <param name="dataList">Объекты данных.</param>
		public static void CreatePrimaryKeyValues( BuildersContext context, FieldValuesQueryBuilder query, IReadOnlyCollection<TempDataObject> dataList )
		{
			// Validates the arguments, then returns without effect for non-insert builders and
			// when sequence keys cannot be created; a null ParameterGroup throws
			// InvalidOperationException rather than ArgumentNullException.
			if ( context == null )
				throw new ArgumentNullException( nameof(context) );

			if ( context.ParameterGroup == null )
				throw new InvalidOperationException( nameof(ParameterGroup) );

			if ( dataList == null )
				throw new ArgumentNullException( nameof(dataList) );

			if ( !( query is InsertQueryBuilder ) )
				return;

			if ( !CanCreatePrimaryKeyValue( context, query ) )
				return;

			foreach ( TempDataObject item in dataList )
				CreatePrimaryKeyValue( context, query, item );
		}

		/// <summary>
		/// For an object of another group than the context's, a fresh key is generated and not kept
		/// on the object. For the context's own group, the object's PrimaryKey is reused if
		/// nonzero, or generated and stored. In both cases the key is also given to an insert
		/// builder as its fixed identity value.
		/// </summary>
		private static void CreatePrimaryKeyValue( BuildersContext context, FieldValuesQueryBuilder query, TempDataObject data )
		{
			if ( data.DataObject.GroupId != context.ParameterGroup.Key.Id )
			{
				CreatePrimaryKeyValue( context, query );
			}
			else
			{
				CreatePrimaryKeyValue( data, context.Database, context.ParameterGroup.TableName );
				SetPrimaryKeyValue( query, data.PrimaryKey );
				(query as InsertQueryBuilder)?.SetIntFixedIdentityValue( data.PrimaryKey );
			}
		}

		/// <summary>
		/// Создает и устанавливает новый первичный ключ объекта.
		/// </summary>
		/// <param name="context">Контекст операции.</param>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		private static void CreatePrimaryKeyValue( BuildersContext context, FieldValuesQueryBuilder query )
		{
			// The key is generated from the context group's table and exists only in the query.
			int primaryKey = PrimaryKeysGenerator.GeneratePrimaryKey( context.Database, context.ParameterGroup.TableName );
			SetPrimaryKeyValue( query, primaryKey );
			(query as InsertQueryBuilder)?.SetIntFixedIdentityValue( primaryKey );
		}

		/// <summary>
		/// Создает и устанавливает новый первичный ключ объекта.
		/// </summary>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		/// <param name="table">Таблица.</param>
		/// <param name="primaryKeyField">Научинание поля первичного ключа.</param>
		public static int CreatePrimaryKeyValue<TTableEnum, TFieldEnum>(
			this FieldValuesQueryBuilder query,
			TTableEnum table,
			TFieldEnum primaryKeyField ) where TTableEnum : Enum where TFieldEnum : Enum
		{
			// Converts the table enum to its name and delegates to the string overload, returning
			// the generated key.
			return CreatePrimaryKeyValue( query, table.EnumToString(), primaryKeyField );
		}

		/// <summary>
		/// Создает и устанавливает новый первичный ключ объекта.
		/// </summary>
		/// <param name="query">Построитель запроса на запись или изменение информации в таблице.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="primaryKeyField">Научинание поля первичного ключа.</param>
		public static int CreatePrimaryKeyValue<TEnum>( this FieldValuesQueryBuilder query, string tableName, TEnum primaryKeyField )
			where TEnum : Enum
		{
			// An empty table name also throws ArgumentNullException. The generated key goes into
			// the given field and, for inserts, becomes the fixed identity value.
			if ( query == null )
				throw new ArgumentNullException( nameof(query) );

			if ( String.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof(tableName) );

			if ( query.Database == null )
				throw new InvalidOperationException( nameof(query.Database) );

			int primaryKey = PrimaryKeysGenerator.GeneratePrimaryKey( query.Database, tableName );
			query.SetFieldValue( primaryKeyField, primaryKey );
			(query as InsertQueryBuilder)?.SetIntFixedIdentityValue( primaryKey );

			return primaryKey;
		}

		/// <summary>
		/// Generates count keys for one column. The Select is lazy, so keys are generated and
		/// registered as fixed identity values only as SetFieldValues enumerates them, and
		/// enumerating again would generate new keys. A count of 0 yields an empty sequence, and a
		/// negative count makes Enumerable.Range throw.
		/// </summary>
		public static void CreatePrimaryKeyValues<TEnum>( this FieldValuesQueryBuilder query, string tableName, TEnum primaryKeyField, int count )
			where TEnum : Enum
		{
			if ( query == null )
				throw new ArgumentNullException( nameof(query) );

			if ( String.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof(tableName) );

			if ( query.Database == null )
				throw new InvalidOperationException( nameof(query.Database) );

			query.SetFieldValues( primaryKeyField, Enumerable.Range( 0, count ).Select( i =>
				{
					int primaryKey = PrimaryKeysGenerator.GeneratePrimaryKey( query.Database, tableName );
					(query as InsertQueryBuilder)?.SetIntFixedIdentityValue( primaryKey );
					return primaryKey;
				} ) );
		}

		/// <summary>
		/// A key that is already set is kept; only 0 triggers generation.
		/// </summary>
		private static void CreatePrimaryKeyValue( TempDataObject dataObject, DatabaseGateway database, string tableName )
		{
			if ( dataObject.PrimaryKey == 0 ) dataObject.PrimaryKey = PrimaryKeysGenerator.GeneratePrimaryKey( database, tableName );
		}

		internal static bool CanCreatePrimaryKeyValue( BuildersContext context, ChangingDataQueryBuilder query )
		{
			return CanCreatePrimaryKeyValue( context?.ParameterGroup, query );
		}

		/// <summary>
		/// True only for PostgreSQL databases that support sequences, for groups with a primary
		/// key, and for insert or insert-select builders; any null input gives false instead of
		/// throwing.
		/// </summary>
		internal static bool CanCreatePrimaryKeyValue( ParameterGroup parameterGroup, ChangingDataQueryBuilder query )
		{
			// Последовательность(Sequence) - это специальный объект базы данных, который является источником номеров,
			// обладает способностью возвращать по очереди уже использованные номера.
			if ( parameterGroup == null || query == null || query.Database == null )
				return false;

			if ( !parameterGroup.ContainsPrimaryKey )
				return false;

			return query.Database.DatabaseServer == DatabaseServerType.PostgreSql &&
			       query.Database.Features.IsSupported_Sequences &&
			       ( query is InsertQueryBuilder ||
			         query is InsertSelectQueryBuilder );
		}

		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
		private static void SetPrimaryKeyValue( FieldValuesQueryBuilder query, int primaryKeyValue )
		{
			query.SetFieldValue( SystemFields.Key, primaryKeyValue );
		}

		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
		private static void SetObjectIdValue( FieldValuesQueryBuilder query, int objectIdValue )
		{
			query.SetFieldValue( SystemFields.Id, objectIdValue );
		}
	}
}
