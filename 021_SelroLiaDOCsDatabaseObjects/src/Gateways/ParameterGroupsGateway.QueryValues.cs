/*
 * Fills query builders with a parameter group's column values and its author access-rights row,
 * checks whether the current session may change a group, and deletes groups. SetQueryValues copies
 * each group property into the main builder as a column value, and writes optional columns only
 * when the column cache reports them in the target table. Per-GUID restriction dictionaries can
 * override some of the group's own flags. CheckSaveParameterGroupAccess logs an access record
 * before throwing on denial. DeleteParameterGroup runs those checks, deletes the group, then
 * reloads link references, notifies clients and publishes a full-text search event, in that order.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
	{
		#region Правильное создание запроса

		/// <summary>
		/// Either builder may be null, and that half of the work is then skipped. The xQuery half
		/// can change group.AuthorAccessGroupId, so the caller's group object is modified.
		/// </summary>
		private void SetQueryValues(ParameterGroup group, FieldValuesQueryBuilder query = null, FieldValuesQueryBuilder xQuery = null)
		{
			// Captures query from the enclosing method, so it is only called inside the query !=
			// null branch; it checks the column against query.TableName through the shared column
			// cache.
			bool FieldExists(Fields.ParameterGroups fieldName)
			{
				return _columnsCache.CheckColumnExists(Database, query.TableName, fieldName, true);
			}

			if (query != null)
			{
				// Caption and LogDataTableName pass 255 to Escape, while the other text values are
				// escaped without a length argument.
				query.SetFieldValue(Fields.ParameterGroups.Caption, query.Escape(group.Caption, 255));
				query.SetFieldValue(Fields.ParameterGroups.MasterGroupID, group.MasterGroupId);
				query.SetFieldValue(Fields.ParameterGroups.SlaveGroupID, group.SlaveGroupId);
				query.SetFieldValue(Fields.ParameterGroups.Type, (int)group.GroupType);
				query.SetFieldValue(Fields.ParameterGroups.Visible, (int)group.Visibility);
				query.SetFieldValue(Fields.ParameterGroups.Comment, query.Escape(group.Description));
				query.SetFieldValue(Fields.ParameterGroups.DefaultParameterID, group.DefaultParameterId);

				// Columns wrapped in FieldExists are left out of the query when the table lacks
				// them. A null ObjectFormat is written as an escaped empty string.
				if (FieldExists(Fields.ParameterGroups.ObjectFormat))
				{
					query.SetFieldValue(Fields.ParameterGroups.ObjectFormat, query.Escape(group.ObjectFormat ?? string.Empty));
				}

				query.SetFieldValue(Fields.ParameterGroups.HierarchyType, (int)group.HierarchyType);
				// Always written as Normal, whatever group.ActivityStatus holds.
				query.SetFieldValue(Fields.ParameterGroups.ActivityStatus, (int)GroupActivityStatus.Normal);

				bool supportsDesktop;
				// A restriction entry for the group's GUID takes priority over the group's own
				// flag. For example, an entry of false writes 0 even when group.SupportsDesktop is
				// true. Only a missing entry falls back to the group value.
				if (!ReferenceSettingsRestrictions.SupportsDesktop.TryGetValue(group.Key.Guid, out supportsDesktop))
				{
					supportsDesktop = group.SupportsDesktop;
				}

				// Boolean properties are stored as 1 or 0 throughout this method.
				query.SetFieldValue(Fields.ParameterGroups.SupportsDesktop, supportsDesktop ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.SupportsRecycleBin, group.SupportsRecycleBin ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.SupportsSystemObjects, group.SupportsSystemObjects ? 1 : 0);
				// A null or empty icon is written as the database's null value string rather than
				// as an escaped empty string.
				if (group.Icon.IsNullOrEmpty())
				{
					query.SetFieldValue(Fields.ParameterGroups.Icon, Database.ValuesManager.NullValueString);
				}
				else
				{
					query.SetFieldValue(Fields.ParameterGroups.Icon, query.Escape(group.Icon));
				}

				query.SetFieldValue(Fields.ParameterGroups.SupportsObjectsInstances, group.SupportsObjectsInstances ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.SupportsStructureTypes, group.SupportsStructureTypes ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.IsObjectsInstancesImpl, group.IsObjectsInstancesImpl ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.LogData, group.LogData ? 1 : 0);
				// A blank or whitespace-only name leaves this column unset by this method instead
				// of writing an empty value.
				if (!String.IsNullOrWhiteSpace(group.LogDataTableName))
				{
					query.SetFieldValue(Fields.ParameterGroups.LogDataTableName, query.Escape(group.LogDataTableName, 255));
				}

				var convertToInt32 = Convert.ToInt32(group.CheckAccess);
				query.SetFieldValue(Fields.ParameterGroups.CheckAccess, convertToInt32);
				if (FieldExists(Fields.ParameterGroups.SupportsEncryption))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsEncryption, group.SupportsEncryption ? 1 : 0);
				}

				query.SetFieldValue(Fields.ParameterGroups.SupportsPrototypes, group.SupportsPrototype ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.LinkType, (int)group.LinkType);
				query.SetFieldValue(Fields.ParameterGroups.LinkVisibility, (int)group.LinkVisibility);

				bool supportsOrder;
				if (!ReferenceSettingsRestrictions.SupportsOrder.TryGetValue(group.Key.Guid, out supportsOrder))
				{
					supportsOrder = group.SupportsOrder;
				}

				query.SetFieldValue(Fields.ParameterGroups.SupportsOrder, supportsOrder ? 1 : 0);
				query.SetFieldValue(Fields.ParameterGroups.SystemType, (int)group.SystemType);
				query.SetFieldValue(Fields.ParameterGroups.SupportsSignature, group.SupportsSignature ? 1 : 0);

				if (FieldExists(Fields.ParameterGroups.UseAllSignatureTypes))
				{
					query.SetFieldValue(Fields.ParameterGroups.UseAllSignatureTypes, group.UseAllSignatureTypes ? 1 : 0);
				}

				query.SetFieldValue(Fields.ParameterGroups.SupportsStages, group.SupportsStages ? 1 : 0);

				// The SupportsRevisions restriction lookup only runs when the column exists, so
				// the override has no effect on older tables.
				if (FieldExists(Fields.ParameterGroups.SupportsRevisions))
				{
					bool supportsRevisions;
					if (!ReferenceSettingsRestrictions.SupportsRevisions.TryGetValue(group.Key.Guid, out supportsRevisions))
					{
						supportsRevisions = group.SupportsRevisions;
					}

					query.SetFieldValue(Fields.ParameterGroups.SupportsRevisions, supportsRevisions ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.RevisionNamingRuleGuid))
				{
					query.SetFieldValue(Fields.ParameterGroups.RevisionNamingRuleGuid, query.Escape(group.RevisionNamingRuleGuid));
				}

				if (FieldExists(Fields.ParameterGroups.ConfiguratorGuid))
				{
					query.SetFieldValue(Fields.ParameterGroups.ConfiguratorGuid, query.Escape(group.ConfiguratorGuid));
				}

				query.SetFieldValue(Fields.ParameterGroups.UniqueIndexID, group.UniqueIndexId);
				query.SetFieldValue(Fields.ParameterGroups.SchemeID, group.SchemeId);
				query.SetFieldValue(Fields.ParameterGroups.DefaultStageID, group.DefaultStageId);
				query.SetFieldValue(Fields.ParameterGroups.PrivateFolderPrototypeID, group.PrivateFolderPrototypeId);

				if (FieldExists(Fields.ParameterGroups.DoubleDirectionLink))
				{
					query.SetFieldValue(Fields.ParameterGroups.DoubleDirectionLink, group.DoubleDirectionLink ? 1 : 0);
				}

				query.SetFieldValue(Fields.ParameterGroups.UserControl, query.Escape(group.UserControl));
				query.SetFieldValue(Fields.ParameterGroups.SelectionPath, query.Escape(group.SelectionPath));
				query.SetFieldValue(Fields.ParameterGroups.CanChangeClass, group.CanChangeClass ? 1 : 0);

				if (FieldExists(Fields.ParameterGroups.LinkRequired))
				{
					query.SetFieldValue(Fields.ParameterGroups.LinkRequired, (int)group.LinkRequired);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsExtendedParameters))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsExtendedParameters, group.SupportsExtendedParameters ? 1 : 0);
				}

				query.SetFieldValue(Fields.ParameterGroups.SupportsClasses, group.SupportsClasses ? 1 : 0);

				if (FieldExists(Fields.ParameterGroups.SupportsMandatoryAccess))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsMandatoryAccess, group.SupportsMandatoryAccess ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.DefaultAccessLevel))
				{
					query.SetFieldValue(Fields.ParameterGroups.DefaultAccessLevel, group.DefaultAccessLevel);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsOwner))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsOwner, group.SupportsOwner ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsConfigurationSettings))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsConfigurationSettings, group.SupportsConfigurationSettings ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsDesignContexts))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsDesignContexts, group.SupportsDesignContexts ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsActivityDates))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsActivityDates, group.SupportsActivityDates ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.SupportsApplicability))
				{
					query.SetFieldValue(Fields.ParameterGroups.SupportsApplicability, group.SupportsApplicability ? 1 : 0);
				}

				if (FieldExists(Fields.ParameterGroups.IsAsymmetricLink))
				{
					// The Direction column is checked in the same table. If it is absent, both
					// true and false are written. If it exists, only true is written, as 1, and a
					// false value leaves the column unset.
					var linkSystemFieldsExist = _columnsCache.CheckColumnExists(Database, query.TableName, LinkSystemFields.Direction, true);
					if (!linkSystemFieldsExist)
					{
						query.SetFieldValue(Fields.ParameterGroups.IsAsymmetricLink, group.IsAsymmetricLink ? 1 : 0);
					}
					else if (group.IsAsymmetricLink)
					{
						query.SetFieldValue(Fields.ParameterGroups.IsAsymmetricLink, 1);
					}
				}

				if (FieldExists(Fields.ParameterGroups.SearchQueryLinkFilter))
				{
					query.SetFieldValue(Fields.ParameterGroups.SearchQueryLinkFilter, query.Escape(group.SearchQueryLinkFilter ?? string.Empty));
				}

				if (FieldExists(Fields.ParameterGroups.SearchQueryLinkPathToFilter))
				{
					query.SetFieldValue(Fields.ParameterGroups.SearchQueryLinkPathToFilter, query.Escape(group.SearchQueryLinkPathToFilter ?? string.Empty));
				}
			}

			if (xQuery != null)
			{
				// The access-group id is resolved from its GUID only when the id is 0 and a GUID
				// is set. If the lookup returns null, the id stays 0 and the row is written with
				// 0.
				if (group.AuthorAccessGroupId == 0 && group.AuthorAccessGroup != Guid.Empty)
				{
					var accessGateway = new AccessGateway(this);
					var accessGroup = accessGateway.GetGroup(new SelroLia.DOCs.Data.GuidKey(group.AuthorAccessGroup));
					if (accessGroup != null)
					{
						group.AuthorAccessGroupId = accessGroup.Key.Id;
					}
				}

				// These three values are repeated as the terms of CheckNotExistsSelect below, so a
				// change to one must be made to both. group.Key.Id is read as it stands when this
				// method is called.
				xQuery.SetFieldValue(Fields.xAccessRights.AccessTypeID, 7);
				xQuery.SetFieldValue(Fields.xAccessRights.AccessGroupID, group.AuthorAccessGroupId);
				xQuery.SetFieldValue(Fields.xAccessRights.ReferenceID, group.Key.Id);

				// Selects the primary key of any xAccessRights row matching exactly the access
				// type, group id and reference id set above.
				xQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.xAccessRights, Database).
						AddField(Fields.xAccessRights.PrimaryKey).
						WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, 7).
						WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, group.AuthorAccessGroupId).
						WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, group.Key.Id);
			}
		}

		#endregion

		#region Проверки доступа к группам параметров

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, the check is skipped when there is no session,
		/// or when the user is an administrator and AccessRightsChecksAdmins is false.
		/// </summary>
		public void CheckSaveParameterGroupAccess(ParameterGroup group, AccessCommandId commandId)
		{
			if (Session == null || Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
			{
				return;
			}

			var accessGateway = new AccessGateway(this);
			var access = false;
			AllowedObjectInfo accessToFolderProto;
			// A reference group is checked for the requested command on itself. Any other group
			// type is checked for ObjectRead on its master group, whatever commandId was passed.
			// If there is no master group, access stays false and the fault is thrown.
			if (group.GroupType == ParameterGroupType.Reference)
			{
				access = accessGateway.IsCommandAllowed(commandId, group, 0, out accessToFolderProto);
			}
			else
			{
				var masterGroup = GetMasterGroup(group);
				if (masterGroup != null)
				{
					access = accessGateway.IsCommandAllowed(AccessCommandId.ObjectRead, masterGroup, 0, out accessToFolderProto);
				}
			}

			if (!access)
			{
				// ChangeReferenceStructureDeniedError is the default for any other command.
				// ObjectRead and ReferenceVisible get their own faults, but ReferenceVisible still
				// logs ChangeReferenceDenied.
				var faultType = FaultType.ChangeReferenceStructureDeniedError;
				var logEventType = AccessesLog.AccessesLogEventType.ChangeReferenceDenied;
				if (commandId == AccessCommandId.ObjectRead)
				{
					faultType = FaultType.ReadReferenceObjectDeniedError;
					logEventType = AccessesLog.AccessesLogEventType.ReadReferenceObjectDenied;
				}
				else if (commandId == AccessCommandId.ReferenceVisible)
				{
					faultType = FaultType.ActivateReferenceAccessDenied;
					logEventType = AccessesLog.AccessesLogEventType.ChangeReferenceDenied;
				}

				// Session is non-null here because of the early return above. The record is
				// written before the throw, so the denial is logged even though the caller only
				// sees the fault.
				var accessesLogRecord = new DatabaseObjects.Logging.AccessesLogRecord(logEventType,
					Session.UserId, Session.HostId, group.Key.Guid, 0);
				var logWriter = new DatabaseObjects.Logging.WriterAccessesLogRecord();
				logWriter.WriteLogRecord(accessesLogRecord);
				throw Fault.Build(faultType);
			}
		}

		#endregion

		/// <summary>
		/// Loads the group with the true flag and passes the result on. A null result becomes
		/// ParameterGroupNotFound in the overload.
		/// </summary>
		public bool DeleteParameterGroup(int groupId, bool forceDeleteSystem)
		{
			ParameterGroup deletingGroup = GetParameterGroup(groupId, true);
			return DeleteParameterGroup(deletingGroup, forceDeleteSystem);
		}

		public bool DeleteParameterGroup(ParameterGroup deletingGroup, bool forceDeleteSystem)
		{
			if (deletingGroup == null)
			{
				throw Fault.Build(FaultType.ParameterGroupNotFound);
			}

			int groupId = deletingGroup.Key.Id;
			IReadOnlyCollection<Guid> referencesWithLinksToDelete;

			// Access and archive checks run only when a session exists. Without one, only the
			// system-protection check below applies.
			if (Session != null)
			{
				if (deletingGroup.IsTable)
				{
					// A table group whose status is AccessDenied cannot be deleted and is reported
					// as archived.
					if (deletingGroup.ActivityStatus == GroupActivityStatus.AccessDenied)
					{
						throw Fault.Build(FaultType.ObjectIsArchived);
					}
				}

				if (deletingGroup.GroupType == ParameterGroupType.Reference)
				{
					AccessGateway accessGateway = new AccessGateway(this);
					AllowedObjectInfo accessToFolderProto;
					// Reference groups are checked for ReferenceDelete by id. A denial is logged
					// with the group GUID before the fault is thrown.
					if (!accessGateway.IsCommandAllowed(AccessCommandId.ReferenceDelete, groupId, 0, out accessToFolderProto))
					{
						var r = new DatabaseObjects.Logging.AccessesLogRecord(
							AccessesLog.AccessesLogEventType.DeleteReferenceDenied,
							Session.UserId,
							Session.HostId,
							deletingGroup.Key.Guid,
							0);
						var logWriter = new DatabaseObjects.Logging.WriterAccessesLogRecord();
						logWriter.WriteLogRecord(r);
						throw Fault.Build(FaultType.DeleteParameterGroupDeniedError);
					}
				}
				else
				{
					// Other group types reuse the save check with ObjectRead, which checks read
					// access on the master group.
					CheckSaveParameterGroupAccess(deletingGroup, AccessCommandId.ObjectRead);
				}
			}

			// System groups are deleted only when forceDeleteSystem is true, and this applies with
			// or without a session.
			if (!forceDeleteSystem && deletingGroup.SystemType != SystemObjectType.NotSystem)
			{
				throw Fault.Build(FaultType.ParameterGroupSystemProtected);
			}

			// On a false result the method returns before the reload, the notification and the
			// search event, so none of them happen for a failed delete.
			if (!DeleteParameterGroupFromDB(deletingGroup, groupId, out referencesWithLinksToDelete))
				return false;

			// Runs after the database delete so that link references no longer include the removed
			// group. Notification follows only for reference groups.
			ReloadReferencesWithLinks(Database);

			if (deletingGroup.GroupType == ParameterGroupType.Reference)
				NotificationManager.Notify(NotificationType.Objects, groupId, ChangeType.Deleted, ClientViewId, true);

			// Passes on the references with links that the database delete reported, so full-text
			// search handlers receive the affected references.
			Readers.FullTextSearching.Events.GatewayEventBus.Publish(
				new Readers.FullTextSearching.Events.ParameterGroupsDeletedEventArgs(referencesWithLinksToDelete),
				new Readers.FullTextSearching.Events.GatewayEventContext(this));

			return true;
		}

	}
}
