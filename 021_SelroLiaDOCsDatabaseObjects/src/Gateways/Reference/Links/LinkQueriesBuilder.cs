/*
 * Builds the batches of queries that add and remove links between objects, both in each link
 * group's own table and in the shared CrossLinks table used by any-reference links. Public
 * builders turn the swapped flag into effective master and slave ids and append inserts, deletes
 * and updates to a Batch in the order they must run. Normalization and limit deletes are queued
 * before the insert they prepare for. When the gateway's group supports desktop, a removal becomes
 * two queries: a delete of rows this client view added, and an update that stamps committed rows
 * with DeletedClientViewID. Self-referencing double-direction links are handled by one recursive
 * call with the ids reversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
	/// <summary>
	/// Query builder for link rows; Database, Session, Group, ClientViewId and EncryptionSupported
	/// come from the base class.
	/// </summary>
	public class LinkQueriesBuilder : BaseLinkQueriesBuilder
	{
		/// <summary>
		/// All three constructors only forward their arguments to the base class.
		/// </summary>
		public LinkQueriesBuilder(DatabaseGateway database, ClientSessionData session, ParameterGroup group, int clientViewId, bool encryptionSupported)
			: base(database, session, group, clientViewId, encryptionSupported)
		{
		}

		public LinkQueriesBuilder(ReferenceGateway gateway)
			: base(gateway)
		{
		}

		public LinkQueriesBuilder(ComplexHierarchyReferenceGateway gateway, int clientViewId = -1)
			: base(gateway, clientViewId)
		{
		}

		/// <summary>
		/// Queues the queries that create one link. With adding true the insert is unconditional;
		/// otherwise it carries a not-exists select on the same key, so an already present link is
		/// not duplicated. Example: masterId 5, slaveId 9, swapped true gives a row with master 9,
		/// slave 9's partner 5, and Direction 2 on an asymmetric link.
		/// </summary>
		public void BuildAddLinkQueries(Batch batch, bool adding, ParameterGroup linkGroup, bool swapped, int masterId, int slaveId, int masterVersion = 0, int slaveVersion = 0, bool recursion = false)
		{
			// Swapping exchanges ids and versions together, so each version stays paired with its
			// own id.
			int currentMasterId = swapped ? slaveId : masterId;
			int currentSlaveId = swapped ? masterId : slaveId;
			int currentMasterVersion = swapped ? slaveVersion : masterVersion;
			int currentSlaveVersion = swapped ? masterVersion : slaveVersion;

			// Normalizes any Direction-0 rows of these objects before the new row is checked
			// against or inserted.
			if (linkGroup.IsAsymmetricLink)
				AddDuplicateRecordsQuery(batch, linkGroup, currentMasterId, currentSlaveId);

			// Limited links first have their conflicting existing rows deleted, so the insert
			// below cannot break the link type's limit.
			if (linkGroup.IsLinkLimited)
				BuildDeleteExistingLimitedLinkQuery(batch, adding, linkGroup, swapped, masterId, slaveId);

			// True only on the outer call of a double-direction link whose master and slave groups
			// are the same; the same flag triggers the mirrored call at the end and is passed
			// negated to the access helper.
			bool isParentChildLink = !recursion && linkGroup.DoubleDirectionLink && linkGroup.MasterGroupId == linkGroup.SlaveGroupId;
			LinkInheritedAccessHelper.BatchAddInsertLinkQuery(batch, Database, linkGroup, currentMasterId, currentSlaveId, 0, 0, !isParentChildLink);

			InsertQueryBuilder linkQuery = InsertQueryBuilder.Create(linkGroup, Database);
			if (adding)
			{
				// AddedClientViewID depends on the gateway's own Group, while the version columns
				// below depend on linkGroup.
				if (Group.SupportsDesktop) linkQuery.SetFieldValue(LinkSystemFields.AddedClientViewID, ClientViewId);
				linkQuery
					.SetFieldValue(LinkSystemFields.MasterID, currentMasterId)
					.SetFieldValue(LinkSystemFields.SlaveID, currentSlaveId);

				if (linkGroup.SupportsDesktop)
				{
					linkQuery
						.SetFieldValue(LinkSystemFields.MasterVersion, currentMasterVersion)
						.SetFieldValue(LinkSystemFields.SlaveVersion, currentSlaveVersion);
				}

				// Direction is 2 for a swapped link and 1 otherwise; the delete builders match
				// rows with the same rule.
				if (linkGroup.IsAsymmetricLink)
					linkQuery.SetFieldValue(LinkSystemFields.Direction, swapped ? 2 : 1);
			}
			else
			{
				linkQuery
					.SetFieldValue(LinkSystemFields.MasterID, currentMasterId)
					.SetFieldValue(LinkSystemFields.SlaveID, currentSlaveId);

				// The select returns MasterID so that a matching row exists or not; it is attached
				// below as the insert's CheckNotExistsSelect.
				SelectQueryBuilder checkQuery = SelectQueryBuilder.Create(linkGroup, Database)
					.SetQueryName("C76CFFAC-A3D6-4202-A2F8-7189812FE93D")
					.AddField(LinkSystemFields.MasterID)
					.WithTerm(LinkSystemFields.MasterID, currentMasterId)
					.WithTerm(LinkSystemFields.SlaveID, currentSlaveId);
				checkQuery.ParentQuery = linkQuery;
				checkQuery.EncryptionSupported = EncryptionSupported;

				if (linkGroup.SupportsDesktop)
				{
					checkQuery
						.WithTerm(LinkSystemFields.MasterVersion, currentMasterVersion)
						.WithTerm(LinkSystemFields.SlaveVersion, currentSlaveVersion);
					linkQuery
						.SetFieldValue(LinkSystemFields.MasterVersion, currentMasterVersion)
						.SetFieldValue(LinkSystemFields.SlaveVersion, currentSlaveVersion);
				}

				if (linkGroup.IsAsymmetricLink)
				{
					// A row counts as existing unless its Direction is the opposite value.
					// Example: swapped true inserts Direction 2, and any row with Direction other
					// than 1 (such as 2 or an unnormalized 0) blocks it.
					checkQuery.WithTerm(LinkSystemFields.Direction, OperationType.NotEqual, swapped ? 1 : 2);
					linkQuery.SetFieldValue(LinkSystemFields.Direction, swapped ? 2 : 1);
				}

				// Adds the base class's desktop terms for this single master and slave pair to the
				// check.
				AddLinkDesktopTerms(linkGroup, checkQuery, new[] { currentMasterId }, new[] { currentSlaveId }, null, true, false, false);
				linkQuery.CheckNotExistsSelect = checkQuery;
			}
				
			// The insert goes in after the normalization and limit deletes queued above, so it
			// runs after them in batch order.
			batch.AddQuery(linkQuery);

			// Mirrors the link with ids and versions reversed; recursion true stops a second
			// mirror. Example: 5 to 9 also queues 9 to 5.
			if (isParentChildLink)
				BuildAddLinkQueries(batch, adding, linkGroup, swapped, slaveId, masterId, slaveVersion, masterVersion, recursion: true);
		}

		/// <summary>
		/// Queues the queries that remove one link, using the same swap and Direction rules as
		/// BuildAddLinkQueries.
		/// </summary>
		public void BuildDeleteLinkQueries(Batch batch, ParameterGroup linkGroup, bool swapped, int masterId, int slaveId, int masterVersion = 0, int slaveVersion = 0, bool recursion = false)
		{
			int currentMasterId = swapped ? slaveId : masterId;
			int currentSlaveId = swapped ? masterId : slaveId;
			int currentMasterVersion = swapped ? slaveVersion : masterVersion;
			int currentSlaveVersion = swapped ? masterVersion : slaveVersion;

			if (linkGroup.IsAsymmetricLink)
				AddDuplicateRecordsQuery(batch, linkGroup, currentMasterId, currentSlaveId);

			// When CheckAccess is exactly 6, the ids handed to the access helper are exchanged;
			// any other value keeps the effective master and slave order.
			bool checkMasterAccess = linkGroup.CheckAccess == 6;
			int accessCheckMasterId = checkMasterAccess ? currentSlaveId : currentMasterId;
			int accessCheckSlaveId = checkMasterAccess ? currentMasterId : currentSlaveId;
			Query preparePartialLinkQuery = LinkInheritedAccessHelper.xPrepareDeleteLinkQuery(Database, linkGroup, accessCheckMasterId, accessCheckSlaveId, true, 0, 0);
			batch.TryAddQuery(preparePartialLinkQuery);

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(linkGroup, Database)
				.WithTerm(LinkSystemFields.MasterID, currentMasterId)
				.WithTerm(LinkSystemFields.SlaveID, currentSlaveId);

			// Version terms are added only when the link group itself keeps versions.
			if (linkGroup.SupportsDesktop)
				query.WithTerm(LinkSystemFields.MasterVersion, currentMasterVersion)
					.WithTerm(LinkSystemFields.SlaveVersion, currentSlaveVersion);

			if (linkGroup.IsAsymmetricLink)
				query.WithTerm(LinkSystemFields.Direction, swapped ? 2 : 1);

			batch.AddQuery(query);

			// With desktop support the delete is limited to rows this client view added, and the
			// update below marks committed rows (AddedClientViewID 0, not yet deleted by a view or
			// changelist) as deleted by this view.
			if (Group.SupportsDesktop)
			{
				query.WithTerm(LinkSystemFields.AddedClientViewID, ClientViewId);

				UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(linkGroup, Database);
				updateQuery.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);
				updateQuery
					.WithTerm(LinkSystemFields.MasterID, currentMasterId)
					.WithTerm(LinkSystemFields.SlaveID, currentSlaveId)
					.WithTerm(LinkSystemFields.AddedClientViewID, 0)
					.WithTerm(LinkSystemFields.DeletedClientViewID, 0)
					.WithTerm(LinkSystemFields.DeletedChangelistID, 0);

				if (linkGroup.SupportsDesktop)
					updateQuery.WithTerm(LinkSystemFields.MasterVersion, currentMasterVersion)
						.WithTerm(LinkSystemFields.SlaveVersion, currentSlaveVersion);

				if (linkGroup.IsAsymmetricLink)
					updateQuery.WithTerm(LinkSystemFields.Direction, swapped ? 2 : 1);

				batch.AddQuery(updateQuery);
			}

			// Removes the mirrored row of a self-referencing double-direction link, matching the
			// extra insert in BuildAddLinkQueries.
			if (!recursion && linkGroup.DoubleDirectionLink && linkGroup.MasterGroupId == linkGroup.SlaveGroupId)
				BuildDeleteLinkQueries(batch, linkGroup, swapped, slaveId, masterId, slaveVersion, masterVersion, recursion: true);
		}

		/// <summary>
		/// Splits each Direction-0 row of an asymmetric link into two directed rows: the
		/// insert-select copies the matched rows with Direction 2, then the update sets the
		/// originals to 1. Example: row (5, 9, 0) becomes (5, 9, 2) and (5, 9, 1).
		/// </summary>
		private void AddDuplicateRecordsQuery(Batch batch, ParameterGroup linkGroup, int masterId, int slaveId)
		{
			// Calling this for a symmetric link is a usage error and throws.
			if (!linkGroup.IsAsymmetricLink)
				throw new InvalidOperationException();

			InsertSelectQueryBuilder query = InsertSelectQueryBuilder.Create(linkGroup, Database)
				.SetFieldValue(LinkSystemFields.MasterID)
				.SetFieldValue(LinkSystemFields.SlaveID);
			
			if (Group.SupportsDesktop)
			{
				query.SetFieldValue(LinkSystemFields.AddedClientViewID);
				query.SetFieldValue(LinkSystemFields.DeletedClientViewID);
				query.SetFieldValue(LinkSystemFields.CreatedChangelistID);
				query.SetFieldValue(LinkSystemFields.DeletedChangelistID);
			}

			query.SetFieldValue(LinkSystemFields.Context);

			if (linkGroup.SupportsDesktop)
			{
				query.SetFieldValue(LinkSystemFields.MasterVersion);
				query.SetFieldValue(LinkSystemFields.SlaveVersion);
			}

			query.SetFieldValue(LinkSystemFields.Direction, 2.ToString());

			// Matches rows where the master is masterId or the slave is slaveId, so every
			// Direction-0 row touching either object is split.
			TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or, "", "");
			block.AddTerm(LinkSystemFields.MasterID, masterId);
			block.AddTerm(LinkSystemFields.SlaveID, slaveId);

			query.WithTerm(LinkSystemFields.Direction, 0);

			// The insert-select must be queued before the update; once the update runs, no
			// Direction-0 rows would remain to copy.
			batch.AddQuery(query);

			UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(linkGroup, Database);
			updateQuery.SetFieldValue(LinkSystemFields.Direction, 1);

			TermBlock updateBlock = updateQuery.Where.AddBlock(LogicalOperatorType.Or, "", "");
			updateBlock.AddTerm(LinkSystemFields.MasterID, masterId);
			updateBlock.AddTerm(LinkSystemFields.SlaveID, slaveId);

			updateQuery.WithTerm(LinkSystemFields.Direction, 0);

			batch.AddQuery(updateQuery);
		}

		/// <summary>
		/// Deletes existing rows that would conflict with the new link under the group's LinkType.
		/// When the id that type needs is not positive or belongs to the other direction, no delete
		/// or desktop update is queued.
		/// </summary>
		private void BuildDeleteExistingLimitedLinkQuery(Batch batch, bool adding, ParameterGroup linkGroup, bool swapped, int masterId, int slaveId)
		{
			int currentMasterId = swapped ? slaveId : masterId;
			int currentSlaveId = swapped ? masterId : slaveId;
			// Symmetric links stay TwoWay; an asymmetric link uses FromSlave when swapped and
			// FromMaster otherwise, and that value also limits which id sides are matched below.
			LinkDirection currentLinkDirection = LinkDirection.TwoWay;

			if (linkGroup.IsAsymmetricLink)
				currentLinkDirection = swapped ? LinkDirection.FromSlave : LinkDirection.FromMaster;

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(linkGroup, Database);
			// Adds the base class's desktop terms for this pair before the type-specific id terms.
			AddLinkDesktopTerms(linkGroup, query, new[] { currentMasterId }, new[] { currentSlaveId }, null, false, true, false);

			if (linkGroup.IsAsymmetricLink)
				query.WithTerm(LinkSystemFields.Direction, (int)currentLinkDirection);

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToOne:
					query.SetQueryName("91FE0D15-B78F-4740-8DCC-3C7BE37675A0");
					TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or, "", "");
					// Example: an asymmetric link with swapped false is FromMaster, so only the
					// MasterID term is added and rows sharing the slave stay.
					if (currentMasterId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromMaster))
						block.AddTerm(LinkSystemFields.MasterID, currentMasterId);

					if (currentSlaveId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromSlave))
						block.AddTerm(LinkSystemFields.SlaveID, currentSlaveId);
					
					// The master id goes to the access helper only while adding; otherwise 0 is
					// passed in its place.
					Query preparePartialLinkQuery1 = LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(Database, linkGroup, adding ? currentMasterId : 0, currentSlaveId, 0, 0);
					if (preparePartialLinkQuery1 != null)
						batch.AddQuery(preparePartialLinkQuery1);

					break;

				case LinkType.OneToMany:
					query.SetQueryName("F1CD4723-22B1-472C-9B44-6FFCD5B9ED86");
					if (currentMasterId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromMaster))
						query.WithTerm(LinkSystemFields.MasterID, currentMasterId);
					else
						query = null;

					break;

				case LinkType.ManyToOne:
					query.SetQueryName("191B21CE-5AA6-40AD-9B9D-B7D543D16FD7");
					if (currentSlaveId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromSlave))
					{
						query.WithTerm(LinkSystemFields.SlaveID, currentSlaveId);
						ParameterGroup headerGroup = linkGroup;
						// checkMasterAccess is true when bit 4 of CheckAccess is clear. Example:
						// CheckAccess 2 gives master = currentSlaveId and slave = currentMasterId
						// or 0; CheckAccess 6 gives master = currentMasterId or 0 and slave =
						// currentSlaveId, with 0 used when not adding.
						bool checkMasterAccess = (headerGroup.CheckAccess & 4) != 4;
						int accessCheckMasterId = checkMasterAccess ? currentSlaveId : adding ? currentMasterId : 0;
						int accessCheckSlaveId = !checkMasterAccess ? currentSlaveId : adding ? currentMasterId : 0;
						Query preparePartialLinkQuery2 = LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(Database, linkGroup, accessCheckMasterId, accessCheckSlaveId, 0, 0);
						if (preparePartialLinkQuery2 != null)
							batch.AddQuery(preparePartialLinkQuery2);
					}
					else
						query = null;

					break;
			}
			
			// A null query means this LinkType needed an id that was missing or on the wrong side.
			if (query == null)
				return;

			batch.AddQuery(query);

			// Receives the original ids and swapped flag; the method applies the swap itself.
			if (Group.SupportsDesktop)
				AddSetLinkDeletedUpdateQuery(batch, linkGroup, swapped, masterId, slaveId);
		}

		/// <summary>
		/// Desktop counterpart of the limit delete: stamps DeletedClientViewID on committed, not
		/// yet deleted rows, choosing id terms by the same LinkType and direction rules.
		/// </summary>
		private void AddSetLinkDeletedUpdateQuery(Batch batch, ParameterGroup linkGroup, bool swapped, int masterId, int slaveId)
		{
			int currentMasterId = swapped ? slaveId : masterId;
			int currentSlaveId = swapped ? masterId : slaveId;
			LinkDirection currentLinkDirection = LinkDirection.TwoWay;

			if (linkGroup.IsAsymmetricLink)
				currentLinkDirection = swapped ? LinkDirection.FromSlave : LinkDirection.FromMaster;

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(linkGroup, Database);
			query.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);
			query
				.WithTerm(LinkSystemFields.AddedClientViewID, 0)
				.WithTerm(LinkSystemFields.DeletedClientViewID, 0)
				.WithTerm(LinkSystemFields.DeletedChangelistID, 0);

			if (linkGroup.IsAsymmetricLink)
				query.WithTerm(LinkSystemFields.Direction, (int)currentLinkDirection);

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToOne:
					TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or, "", "");
					if (currentMasterId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromMaster))
						block.AddTerm(LinkSystemFields.MasterID, currentMasterId);

					if (currentSlaveId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromSlave))
						block.AddTerm(LinkSystemFields.SlaveID, currentSlaveId);
					break;

				case LinkType.OneToMany:
					if (currentMasterId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromMaster))
						query.WithTerm(LinkSystemFields.MasterID, currentMasterId);
					break;

				case LinkType.ManyToOne:
					if (currentSlaveId > 0 && (!linkGroup.IsAsymmetricLink || currentLinkDirection == LinkDirection.FromSlave))
						query.WithTerm(LinkSystemFields.SlaveID, currentSlaveId);
					break;
			}

			batch.AddQuery(query);
		}

		/// <summary>
		/// Records an any-reference link in CrossLinks under the link id, master group and object,
		/// and the target's group and object. With adding false, the insert is guarded by a
		/// not-exists select on those five columns.
		/// </summary>
		public void BuildAddCrossLinkQueries(Batch batch, ParameterGroup linkGroup, AnyReferenceLink link, int mainGroupId, int masterId, bool adding)
		{
			InsertQueryBuilder query = InsertQueryBuilder.Create(SystemTables.CrossLinks, Database);
			query.SetFieldValue(Fields.CrossLinks.LinkID, linkGroup.Key.Id);
			query.SetFieldValue(Fields.CrossLinks.MasterGroupID, mainGroupId);
			query.SetFieldValue(Fields.CrossLinks.SlaveGroupID, link.GroupId);
			query.SetFieldValue(Fields.CrossLinks.MasterID, masterId);
			query.SetFieldValue(Fields.CrossLinks.SlaveID, link.ObjectId);

			if (Group.SupportsDesktop)
				query.SetFieldValue(Fields.CrossLinks.AddedClientViewID, ClientViewId);

			if (!adding)
			{
				query.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.CrossLinks, Database);
				query.CheckNotExistsSelect.EncryptionSupported = EncryptionSupported;
				query.CheckNotExistsSelect
					.AddField(Fields.CrossLinks.LinkID)
					.WithTerm(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
					.WithTerm(Fields.CrossLinks.MasterGroupID, mainGroupId)
					.WithTerm(Fields.CrossLinks.MasterID, masterId)
					.WithTerm(Fields.CrossLinks.SlaveGroupID, link.GroupId)
					.WithTerm(Fields.CrossLinks.SlaveID, link.ObjectId);

				// When linked references support desktop, only rows not yet deleted by a
				// changelist or client view count as existing.
				if (GetIsLinkedReferencesSupportDesktop(linkGroup, out ParameterGroup _, false))
				{
					query.CheckNotExistsSelect.WithTerm(Fields.CrossLinks.DeleteChangeListID, 0)
						.WithTerm(Fields.CrossLinks.DeletedClientViewID, 0);
				}
			}

			batch.AddQuery(query);
			// Unlike the per-table links, the access helper also receives both group ids here.
			LinkInheritedAccessHelper.BatchAddInsertLinkQuery(batch, Database, linkGroup, masterId, link.ObjectId, mainGroupId, link.GroupId, !(linkGroup.DoubleDirectionLink && linkGroup.MasterGroupId == linkGroup.SlaveGroupId));
		}

		/// <summary>
		/// Removes one cross link. The delete is limited to rows this view added when linked
		/// references support desktop, while the marking update depends on the gateway's own Group.
		/// </summary>
		public void BuildDeleteCrossLinkQueries(Batch batch, ParameterGroup linkGroup, AnyReferenceLink link, int mainGroupId, int masterId)
		{
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database)
				.WithTerm(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
				.WithTerm(Fields.CrossLinks.MasterGroupID, mainGroupId)
				.WithTerm(Fields.CrossLinks.MasterID, masterId)
				.WithTerm(Fields.CrossLinks.SlaveGroupID, link.GroupId)
				.WithTerm(Fields.CrossLinks.SlaveID, link.ObjectId);

			batch.AddQuery(query);

			if (GetIsLinkedReferencesSupportDesktop(linkGroup, out _, false))
				query.WithTerm(Fields.CrossLinks.AddedClientViewID, ClientViewId);

			if (Group.SupportsDesktop)
			{
				UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.CrossLinks, Database);
				updateQuery.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, ClientViewId);
				updateQuery
					.WithTerm(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
					.WithTerm(Fields.CrossLinks.MasterGroupID, mainGroupId)
					.WithTerm(Fields.CrossLinks.MasterID, masterId)
					.WithTerm(Fields.CrossLinks.SlaveGroupID, link.GroupId)
					.WithTerm(Fields.CrossLinks.SlaveID, link.ObjectId)
					.WithTerm(Fields.CrossLinks.DeleteChangeListID, 0)
					.WithTerm(Fields.CrossLinks.AddedClientViewID, 0)
					.WithTerm(Fields.CrossLinks.DeletedClientViewID, 0);

				batch.AddQuery(updateQuery);
			}

			Query preparePartialLinkQuery = LinkInheritedAccessHelper.xPrepareDeleteLinkQuery(Database, linkGroup, masterId, link.ObjectId, true, mainGroupId, link.GroupId);
			batch.TryAddQuery(preparePartialLinkQuery);
		}

		/// <summary>
		/// Single-object overload; wraps the id in a one-element array.
		/// </summary>
		public void BuildDeleteLinksQueries(Batch batch, int groupId, int objectId, ParameterGroupCollection groupTree, bool getGroupTreeForSlave, bool deleting)
		{
			BuildDeleteLinksQueries(batch, groupId, new[] { objectId }, groupTree, getGroupTreeForSlave, deleting);
		}

		/// <summary>
		/// Removes every link of the given objects in group groupId, then follows the group's
		/// one-to-many tables to their child rows and removes those rows' links too. The group tree
		/// is loaded from groupId when none is passed.
		/// </summary>
		public void BuildDeleteLinksQueries(Batch batch, int groupId, IReadOnlyCollection<int> objectIds, ParameterGroupCollection groupTree, bool getGroupTreeForSlave, bool deleting)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(Database, Session);
			if (groupTree == null)
				groupTree = gateway.GetParameterGroupTree(new GuidKey(groupId), LoadChildParameterGroupsMode.All);

			foreach (ParameterGroup linkGroup in groupTree.GetLinks(groupId))
			{
				// Links of type SearchQuery are skipped.
				if (linkGroup.LinkType == LinkType.SearchQuery)
					continue;

				// The ids are split by SplitBySegments using MaxRowsPerDelete, and each segment
				// gets its own set of queries.
				foreach (IReadOnlyList<int> segmentObjectIds in objectIds.SplitBySegments(Database.Features.MaxRowsPerDelete))
					AddDeleteLinksQueryToBatch(batch, groupId, segmentObjectIds, linkGroup, deleting);
			}

			foreach (ParameterGroup parameterGroup in groupTree.GetOneToManyTables(groupId))
			{
				// Runs at once, not through the batch, to read the child row ids whose ParentRowID
				// is one of objectIds.
				SelectQueryBuilder query = SelectQueryBuilder.Create(parameterGroup, Database);
				query.EncryptionSupported = EncryptionSupported;
				query.AddField(SystemFields.ID)
					.WithOneOfTerm(SystemFields.ParentRowID, objectIds);

				// With desktop support, only child rows with AddedClientViewID 0 and
				// DeletedClientViewID equal to this client view are read.
				if (Group.SupportsDesktop)
				{
					query.WithTerm(SystemFields.AddedClientViewID, 0)
						.WithTerm(SystemFields.DeletedClientViewID, ClientViewId);
				}

				List<int> ownerIds = query.ExecuteList<int>(0, true);

				ParameterGroupCollection groupTreeForRecursion = groupTree;

				// A fresh tree is loaded for the child group only when asked; the recursive call
				// passes false, so deeper levels reuse that tree.
				if (getGroupTreeForSlave)
					groupTreeForRecursion = gateway.GetParameterGroupTree(parameterGroup.Key, LoadChildParameterGroupsMode.All);

				BuildDeleteLinksQueries(batch, parameterGroup.Key.Id, ownerIds.ToArray(), groupTreeForRecursion, false, deleting);
			}
		}
		
		/// <summary>
		/// Queues the link removals for one segment of ids in one link group. deleteAll drops the
		/// access check and the desktop split, so matching rows are deleted outright.
		/// </summary>
		private void AddDeleteLinksQueryToBatch(Batch batch, int groupId, IReadOnlyCollection<int> objectIds, ParameterGroup linkGroup, bool deleteAll)
		{
			// An empty segment adds nothing.
			if (objectIds.Count == 0)
				return;

			// Applies only when the ids belong to the gateway's own group; if LinkRemove is
			// refused, the segment is skipped without an error.
			if (linkGroup.IsAccessEnabled() && Group.Key.Id == groupId && !deleteAll)
			{
				AccessGateway accessGateway = new AccessGateway(Database, Session);
				if (!accessGateway.IsCommandAllowed(AccessCommandId.LinkRemove, Group, objectIds, out _, linkGroup.Key.Id))
					return;
			}

			// Any-reference links live in CrossLinks, where groupId is matched only as the master
			// group.
			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database)
					.WithTerm(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
					.WithTerm(Fields.CrossLinks.MasterGroupID, groupId)
					.WithOneOfTerm(Fields.CrossLinks.MasterID, objectIds);

				batch.AddQuery(query);

				if (Group.SupportsDesktop && !deleteAll)
				{
					query.WithTerm(Fields.CrossLinks.AddedClientViewID, ClientViewId);

					UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.CrossLinks, Database);
					updateQuery.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, ClientViewId);
					updateQuery
						.WithTerm(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
						.WithTerm(Fields.CrossLinks.MasterGroupID, groupId)
						.WithOneOfTerm(Fields.CrossLinks.MasterID, objectIds)
						.WithTerm(Fields.CrossLinks.DeleteChangeListID, 0)
						.WithTerm(Fields.CrossLinks.AddedClientViewID, 0)
						.WithTerm(Fields.CrossLinks.DeletedClientViewID, 0);

					batch.AddQuery(updateQuery);
				}

				int linkGroupMasterId = linkGroup.GetMasterGroupId();
				foreach (int objectId in objectIds)
				{
					// Each object goes to the access helper as master when the link's master group
					// is groupId, and as slave otherwise. Example: object 7 gives (7, 0) or (0,
					// 7).
					Query preparePartialLinkQuery = LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(Database, linkGroup, linkGroupMasterId == groupId ? objectId : 0, linkGroupMasterId != groupId ? objectId : 0, 0, 0);
					batch.TryAddQuery(preparePartialLinkQuery);
				}
			}
			else
			{
				// Link groups whose ActivityStatus is not Normal are left untouched.
				if (linkGroup.ActivityStatus != GroupActivityStatus.Normal)
					return;

				DeleteQueryBuilder query = DeleteQueryBuilder.Create(linkGroup, Database);
				// For a self-referencing link being fully deleted, rows with the objects on either
				// side go. Otherwise only the side matching groupId is matched, and a self link
				// counts as its master side.
				if (linkGroup.MasterGroupId == linkGroup.SlaveGroupId & deleteAll)
				{
					TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or, "", "");
					block.AddOneOfTerm(LinkSystemFields.MasterID, objectIds);
					block.AddOneOfTerm(LinkSystemFields.SlaveID, objectIds);
				}
				else if (linkGroup.MasterGroupId == groupId)
				{
					query.WithOneOfTerm(LinkSystemFields.MasterID, objectIds);
				}
				else
				{
					query.WithOneOfTerm(LinkSystemFields.SlaveID, objectIds);
				}

				batch.AddQuery(query);

				// For regular link tables, the access helper's partial-delete queries are queued
				// only in the deleteAll case.
				if (deleteAll)
				{
					int linkGroupMasterId = linkGroup.GetMasterGroupId();
					foreach (int objectId in objectIds)
					{
						Query preparePartialLinkQuery = LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(Database, linkGroup, linkGroupMasterId == groupId ? objectId : 0, linkGroupMasterId != groupId ? objectId : 0, 0, 0);
						batch.TryAddQuery(preparePartialLinkQuery);
					}
				}

				// Desktop split as in BuildDeleteLinkQueries, but keyed on
				// GetIsLinkedReferencesSupportDesktop rather than the gateway's Group.
				if (GetIsLinkedReferencesSupportDesktop(linkGroup, out _, false) && !deleteAll)
				{
					query.WithTerm(LinkSystemFields.AddedClientViewID, ClientViewId);

					UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(linkGroup, Database);
					updateQuery.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);

					if (linkGroup.MasterGroupId == groupId)
						updateQuery.WithOneOfTerm(LinkSystemFields.MasterID, objectIds);
					else
						updateQuery.WithOneOfTerm(LinkSystemFields.SlaveID, objectIds);

					updateQuery
						.WithTerm(LinkSystemFields.DeletedChangelistID, 0)
						.WithTerm(LinkSystemFields.AddedClientViewID, 0)
						.WithTerm(LinkSystemFields.DeletedClientViewID, 0);

					batch.AddQuery(updateQuery);
				}
			}
		}
	}
}
