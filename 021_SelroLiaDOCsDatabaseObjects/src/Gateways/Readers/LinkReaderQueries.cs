/*
 * Builds and runs SQL selects that follow a path of link and group ids outward from a main group
 * and reads the link rows into a table. InitQueue and BuildQueue prepare a batching queue of ids.
 * OnAddingQueryTerms attaches the linked-objects select to a caller's query, either as a join or
 * as a one-of filter. BuildLinkedObjectsSelect walks the path step by step through BuildLinkGroup,
 * which passes the current group, select, aliases and id fields from step to step through ref
 * parameters. GetLinks and GetAnyLinksReferences drive ReadLinkData, which runs one select per
 * batch and then stores the slave ids it collected in reader.QueryData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.NLog.Extensions;
using Search = SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	/// <summary>
	/// Stateless helpers. Every value that must survive between steps travels through ref and out
	/// parameters or through the reader.
	/// </summary>
	internal static class LinkReaderQueries
	{
		/// <summary>
		/// For any-reference links the queue only gets BatchCount 1 and is never built from ids.
		/// For other links it is built by BuildQueue.
		/// </summary>
		public static ReaderQueue<int> InitQueue(BaseReferenceDataReader reader, bool isAnyReferenceLink, IReadOnlyCollection<int> resultSlaveIds, IReadOnlyCollection<int> masterIds)
		{
			var linksQueue = new ReaderQueue<int>(reader);
			if(isAnyReferenceLink)
				linksQueue.BatchCount = 1;
			else
				BuildQueue(linksQueue, resultSlaveIds, masterIds);
			return linksQueue;
		}

		public static void BuildQueue(ReaderQueue<int> linksQueue, IReadOnlyCollection<int> resultSlaveIds, IReadOnlyCollection<int> masterIds)
		{
			// Only a null resultSlaveIds falls back to masterIds. An empty, non-null collection is
			// used as it is, so the queue is built from no ids.
			var resultIdsToUse = resultSlaveIds ?? masterIds;
			linksQueue.Build(resultIdsToUse);
		}

		/// <summary>
		/// Takes one of three paths. With ignoreDesktopTerms, the linked select is joined to the
		/// main query on Id. With a non-empty resultSlaveIds batch on a normal link, the main query
		/// is filtered directly by that batch. In every other case the main key column is limited
		/// by a one-of subquery over the linked select. When a builder sets returnEmpty, the method
		/// returns at once and leaves the query without the linked terms.
		/// </summary>
		public static void OnAddingQueryTerms(BaseReferenceDataReader reader, SelectQueryBuilder query, ParameterGroup mainGroup, bool ignoreDesktopTerms, ref bool returnEmpty,
			ParameterGroup linkGroup, ReaderQueue<int> linksQueue, bool isAnyReferenceLink, IReadOnlyCollection<int> masterIds, IReadOnlyCollection<int> resultSlaveIds,
			List<int> linkPath, bool readContext = true, bool notLoadObjects = false)
		{
			var groupsGateway = reader.GroupsGateway;
			if(ignoreDesktopTerms)
			{
				// setTopOffset asks the linked select to apply the reader's Count and Offset
				// paging.
				var linkedObjectsSelect = BuildLinkedObjectsSelect(mainGroup, query, false, reader, linkPath, ref returnEmpty, linksQueue, isAnyReferenceLink,
					notLoadObjects, masterIds, readContext, out var objectIdField, setTopOffset: true);
				if(returnEmpty)
					return;
				// The linked select becomes a derived table, and its exposed id column
				// (objectIdField) is matched to the main group's Id.
				var join = query.AddJoinQuery(linkedObjectsSelect, linkedObjectsSelect.SelectAlias);
				join.On.AddTerm(mainGroup, SystemFields.Id, Search.OperationType.Equal, join.Alias, objectIdField);
				// Any-reference joins get no IsDeleted and version pairing.
				if(isAnyReferenceLink)
					return;
				// This pairs with the version column that BuildLinkGroup adds when link fields are
				// off. An id column of SlaveID means the select exposed MasterVersion; otherwise
				// it exposed SlaveVersion. IsDeleted is matched against that column.
				if(objectIdField == LinkSystemFields.SlaveID.EnumToString())
				{
					var slaveGroup = groupsGateway.GetParameterGroup(linkGroup.SlaveGroupId, true);
					if(slaveGroup.SupportsDesktop)
						join.On.AddTerm(mainGroup, SystemFields.IsDeleted, Search.OperationType.Equal, join.Alias, LinkSystemFields.MasterVersion);
				}
				else
				{
					if(mainGroup.SupportsDesktop)
						join.On.AddTerm(mainGroup, SystemFields.IsDeleted, Search.OperationType.Equal, join.Alias, LinkSystemFields.SlaveVersion);
				}
				return;
			}
			// A previous link read has produced slave ids, so the current batch of them filters
			// the main query directly and no linked select is built.
			if(isAnyReferenceLink == false && !resultSlaveIds.IsNullOrEmpty())
			{
				var masterGroup = groupsGateway.GetParameterGroup(linkGroup.MasterGroupId, true);
				// In this case the link's master group is a hierarchy table owned by the main
				// group. The hierarchy table is left-joined on Id, and its ObjectId is filtered by
				// the batch.
				if(masterGroup.GroupType == ParameterGroupType.HierarchyTable && masterGroup.MasterGroupId == mainGroup.Key.Id)
				{
					//Выборка из справочника на основе подчинённой иерархии
					query.AddJoin(reader.Table(masterGroup, true), JoinType.LeftOuter).JoinWithNoLock().On
						.AddTerm(masterGroup, SystemFields.Id, Search.OperationType.Equal, query.TableAlias, SystemFields.Id);
					query.WithOneOfTerm(masterGroup, SystemFields.ObjectId, linksQueue.Current);
					return;
				}

				OneOfTerm oneOfTerm;
				// When QueryData reports the LinkedSelectedRevisions table, the filter becomes an
				// EXISTS on that table matching Ref_s_ObjectID to the main Id, and the id batch is
				// not used.
				if(reader.QueryData.HasLinkedSelectedRevisionsCte)
				{
					var alias = reader.Table("LinkedSelectedRevisions", true);
					var existsSelect = SelectQueryBuilder.Create(alias, alias, reader.Database, true, true)
						.AddValueField(1)
						.WithTerm(mainGroup, SystemFields.Id, Search.OperationType.Equal, alias, "Ref_s_ObjectID");

					oneOfTerm = query.Where.AddOneOfExistsTerm(existsSelect);
				}
				else
				{
					// Hierarchy rows are filtered by their ObjectId; all other groups are filtered
					// by Id.
					oneOfTerm = query.Where.AddOneOfTerm(mainGroup, mainGroup.GroupType == ParameterGroupType.HierarchyTable ? SystemFields.ObjectId : SystemFields.Id, linksQueue.Current);
				}

				// Records in the query context how the one-of term was realised: the table name
				// for a platform term, or the id batch for a range term.
				if(oneOfTerm is PlatformOneOfTerm<int> platformOneOfTerm)
					query.Context.Add("FilterWithTable", platformOneOfTerm.FullTableName);
				else if(oneOfTerm is RangeOneOfTerm)
					query.Context.Add("FilterWithValues", linksQueue.Current);
			}
			else
			{
				// Here no paging is requested, so the subquery returns every linked id that passes
				// the master-id filter.
				var linkedObjectsSelect = BuildLinkedObjectsSelect(mainGroup, query, false, reader, linkPath, ref returnEmpty, linksQueue, isAnyReferenceLink,
					notLoadObjects, masterIds, readContext, out var objectIdField);
				if(returnEmpty)
					return;
				// Hierarchy objects are matched on ParentID and list entries on MasterId, so rows under
				// the linked parent are selected instead of the parent itself.
				var mainGroupFieldName = mainGroup.GroupType == ParameterGroupType.HierarchyTable ? SystemFields.ParentID
					: mainGroup.GroupType == ParameterGroupType.TableOneToMany ? SystemFields.MasterId : SystemFields.Id;
				query.WithOneOfTerm(mainGroup, mainGroupFieldName, linkedObjectsSelect);
			}
		}

		/// <summary>
		/// Runs BuildLinkGroup once for each entry of linkPath. Each call extends the same select
		/// and updates group, linkGroup and aliases for the next step. Returns null whenever
		/// returnEmpty is set. It also returns null when AddMasterIds finds no allowed ids. idField
		/// reports the column name that the select exposes as its id. When useDistinct nests the
		/// rest of the path into a subquery, that subquery has already applied the master-id
		/// filter, so paging and AddMasterIds are skipped.
		/// </summary>
		internal static SelectQueryBuilder BuildLinkedObjectsSelect(ParameterGroup mainGroup, SelectQueryBuilder rootQuery, bool addLinkFields, BaseReferenceDataReader reader,
			List<int> linkPath, ref bool returnEmpty, ReaderQueue<int> linksQueue, bool isAnyReferenceLink, bool notLoadObjects, IReadOnlyCollection<int> masterIds,
			bool readContext, out string idField, bool useDistinct = false, bool checkVersion = false, bool readReferences = false,
			ReadActionGroup readActions = null, bool setTopOffset = false)
		{
			// Assigned first so the out parameter has a value even when the path stops early.
			idField = string.Empty;
			// Starts as the main group and moves to the far-side group after each step.
			var group = mainGroup;
			ParameterGroup linkGroup = null;
			SelectQueryBuilder select = null;
			string selectAlias = null;
			string prevGroupAlias = null;
			// Becomes true once BuildLinkGroup has folded the remaining steps into a DISTINCT
			// subquery.
			var distinctAdded = false;

			for(var i = 0; i < linkPath.Count; i++)
			{
				var isBreakRequired = BuildLinkGroup(reader, linkPath, ref returnEmpty, linksQueue, isAnyReferenceLink, masterIds, readContext, notLoadObjects, i,
					rootQuery, ref linkGroup, ref group, ref select, ref idField, ref selectAlias, ref distinctAdded, ref prevGroupAlias, addLinkFields, useDistinct,
					checkVersion, readReferences, readActions);

				// A step returns true either when the result will be empty or when a nested
				// subquery has already handled the rest of the path.
				if(isBreakRequired)
					break;
			}

			// The name is set even on a select that is about to be discarded because returnEmpty
			// is set.
			if(select != null)
				select.SetQueryName(nameof(BuildLinkedObjectsSelect));

			if(returnEmpty)
				return null;

			// The master-id filter was applied inside the nested subquery, so the select is
			// returned unchanged.
			if(distinctAdded)
				return select;

			//Надстройка над BuildLinkedObjectsSelect
			if(setTopOffset && !isAnyReferenceLink)
			{
				// Paging applies only when the reader asks for a Count or an Offset and the
				// select's id is a raw link column. Ordering by MasterID and then SlaveID gives
				// Top and Offset a fixed row order, so successive pages do not overlap.
				if(reader.Settings.Count > 0 || reader.Settings.Offset > 0)
				{
					if(idField == "MasterID" || idField == "SlaveID")
					{
						if(select == null)
							throw new ArgumentNullException("linkedObjectsSelect");

						select.Top = reader.Settings.Count;
						select.Offset = reader.Settings.Offset;
						select.AddOrder(LinkSystemFields.MasterID);
						select.AddOrder(LinkSystemFields.SlaveID);
					}
				}
			}

			// Adds the filter on the far group's id, using selectAlias, which carries the last
			// objectIdField from the loop.
			if(!AddMasterIds(reader, isAnyReferenceLink, masterIds, linksQueue, ref returnEmpty, select, selectAlias, linkGroup, group))
				return null;

			return select;
		}

		/// <summary>
		/// Decides whether the current group is on the master side of the link at this step. A
		/// master side means the path moves on to the slave group. Any-reference links always count
		/// as slave side. For a link whose master and slave are the same group, the sign of the
		/// path entry decides instead. For example, an entry of -12 for link 12 between group 5 and
		/// group 5 gives true, and +12 gives false.
		/// </summary>
		private static bool GetIsMasterGroup(BaseReferenceDataReader reader, List<int> linkPath, int index, ParameterGroup group, ParameterGroup linkGroup)
		{
			if(linkGroup.LinkType == LinkType.AnyReference)
				return false;

			//если начало ссылки - родительская иерархия справочника - то ссылка берётся по подчинённому ключу а не по родительскому
			bool isMasterGroup;

			if(group.GroupType == ParameterGroupType.HierarchyTable)
			{
				// A hierarchy table counts as master when its owning group is the link's master
				// group.
				isMasterGroup = group.MasterGroupId == linkGroup.MasterGroupId;
			}
			else if(group.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				// For a complex hierarchy, both the group and its hierarchy group may stand at the
				// master end.
				var masterHierarchyGroup = reader.GroupsGateway.GetHierarchyGroup(group.Key.Id, false);
				isMasterGroup = group.Key.Id == linkGroup.MasterGroupId || masterHierarchyGroup.Key.Id == linkGroup.MasterGroupId;
			}
			else
			{
				isMasterGroup = group.Key.Id == linkGroup.MasterGroupId;
			}

			//если начало/конец ссылки указывает на обратную ссылку, то направление определяется по ее знаку (а не по началу/концу ссылки)
			if(linkGroup.MasterGroupId == linkGroup.SlaveGroupId)
				isMasterGroup = linkPath[index] < 0;

			return isMasterGroup;
		}

		/// <returns>Break or cycle continue</returns>
		private static bool BuildLinkGroup(BaseReferenceDataReader reader, List<int> linkPath, ref bool returnEmpty, ReaderQueue<int> linksQueue, bool isAnyReferenceLink,
			IReadOnlyCollection<int> masterIds, bool readContext, bool notLoadObjects, int index, SelectQueryBuilder rootQuery, ref ParameterGroup linkGroup, ref ParameterGroup group,
			ref SelectQueryBuilder select, ref string idField, ref string objectIdField, ref bool distinctAdded, ref string prevGroupAlias, bool addLinkFields, bool useDistinct, bool checkVersion,
			bool readReferences, ReadActionGroup readActions, bool isSubquery = false)
		{
			// Handles linkPath[index]. A link step crosses the link table to the other group,
			// while a group step joins that group itself. The absolute value is used because the
			// sign only encodes direction. A missing group throws an exception.
			linkGroup = reader.GroupsGateway.GetParameterGroup(Math.Abs(linkPath[index]), true) ??
				throw new InvalidOperationException($"{nameof(linkGroup)} (id: {linkPath[index]}) is null");
			// Aliases carry the step index, so the same table joined at several steps keeps
			// distinct names, for example masterRef_0 and masterRef_1.
			var linkAlias = "masterRef_" + index;
			// Keeps the group this step starts from. Search terms are later built against this
			// near side.
			var prevGroup = group;

			if(linkGroup.IsLink)
			{
				// A following non-link hierarchy step reads ParentID through this alias.
				prevGroupAlias = linkAlias;
				var linkedGroupAlias = "links_" + index;
				var isMasterGroup = GetIsMasterGroup(reader, linkPath, index, group, linkGroup);
				var nextGroupId = isMasterGroup ? linkGroup.SlaveGroupId : linkGroup.MasterGroupId;
				// A missing far group is logged and ends the read with an empty result instead of
				// an exception.
				group = reader.GroupsGateway.GetParameterGroup(nextGroupId, true, true, true);
				if(group == null)
				{
					NLogHelper.Log.Error(
						$"[LinkReader] group (id: {nextGroupId}) is null{Environment.NewLine}" +
						$"linkGroup '{linkGroup.Caption}' id:{linkGroup.Key.Id} type:{linkGroup.LinkType} isMaster: {isMasterGroup}");
					returnEmpty = true;
					return true;
				}

				// The step ends empty when the far group is not in Normal status. It also ends
				// empty for a Reference group that has no object instances, has access disabled
				// and is denied ObjectRead for object 0. Because && binds tighter than ||, the
				// status check stands on its own.
				if(group.ActivityStatus != GroupActivityStatus.Normal
					|| group.GroupType == ParameterGroupType.Reference && !group.IsObjectsInstancesImpl && group.IsAccessDisabled()
					&& !reader.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectRead, @group, 0, out _))
				{
					returnEmpty = true;
					return true;
				}

				// Any-reference links are read from the CrossLinks table. They are supported only
				// as the first step that builds the select; a later step throws
				// NotSupportedException.
				if(linkGroup.LinkType == LinkType.AnyReference)
				{
					if(select == null)
					{
						select = SelectQueryBuilder.Create(SystemTables.CrossLinks, linkedGroupAlias, reader.Database);
						var terms = select.Where;
						if(rootQuery == null)
							rootQuery = select;
						// Keeps rows of this link that have no delete changelist and were added
						// either globally (view 0) or in the reader's client view.
						select.Where.AddTerm(linkedGroupAlias, Fields.CrossLinks.LinkID, Search.OperationType.Equal, (int) linkGroup.Key.Id);
						select.Where.AddTerm(linkedGroupAlias, Fields.CrossLinks.DeleteChangeListID, Search.OperationType.Equal, 0);
						select.Where.AddOneOfTerm(linkedGroupAlias, Fields.CrossLinks.AddedClientViewID, 0, reader.ClientViewId);

						// NotLoad also hides rows deleted in the current client view.
						if(reader.Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
							select.Where.AddTerm(linkedGroupAlias, Fields.CrossLinks.DeletedClientViewID, Search.OperationType.NotEqual, reader.ClientViewId);

						// AddField registers a read action at the current field count before the
						// column is added. Here the LinkDataReferenceField table column is
						// therefore filled from CrossLinks.SlaveGroupID, and DISTINCT keeps one
						// row per value.
						if(readReferences)
						{
							select.Distinct = true;
							AddField(SystemDataSetTables.LinkDataReferenceField, typeof(int), select, readActions);
							select.AddField(linkedGroupAlias, Fields.CrossLinks.SlaveGroupID);
						}
						else
						{
							if(addLinkFields)
							{
								AddField(SystemDataSetTables.LinkDataReferenceField, typeof(int), select, readActions);
								select.AddField(linkedGroupAlias, Fields.CrossLinks.SlaveGroupID);
							}
							else
							{
								// Without link fields, the first value of the current batch is
								// used as the slave group filter.
								var groupForTerm = linksQueue.Current.First();
								select.Where.AddTerm(linkedGroupAlias, Fields.CrossLinks.SlaveGroupID, Search.OperationType.Equal, (int) groupForTerm);
							}

							AddField(LinkSystemFields.SlaveID, typeof(int), select, readActions);
							idField = reader.Field(Fields.CrossLinks.SlaveID);
							select.AddField(linkedGroupAlias, idField);
							if(addLinkFields)
							{
								AddField(LinkSystemFields.MasterID, typeof(int), select, readActions);
								select.AddField(linkedGroupAlias, Fields.CrossLinks.MasterID);
								if(readContext)
								{
									AddField(LinkSystemFields.Context, typeof(byte[]), select, readActions);
									select.AddField(linkedGroupAlias, Fields.CrossLinks.Context);
								}
							}
						}


						// Joins the far group on CrossLinks.MasterID and applies the group's own
						// reader terms. Later filtering then targets CrossLinks.MasterID through
						// objectIdField.
						AddAnyReferenceLinkTerms(reader, rootQuery, select, terms, group, linkedGroupAlias, linkAlias, index);
						objectIdField = reader.Field(linkedGroupAlias, Fields.CrossLinks.MasterID);
					}
					else
					{
						throw new NotSupportedException();
					}
				}
				else
				{
					if(select == null)
					{
						// The near-side link column: MasterID when the current group is the master
						// end, SlaveID otherwise.
						idField = (isMasterGroup ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID).EnumToString();
						select = SelectQueryBuilder.Create(linkGroup, linkedGroupAlias, reader.Database); //form select
						if(rootQuery == null)
							rootQuery = select;

						// The result table column named SlaveID receives the near-side id, and the
						// column named MasterID receives the opposite link column. In the read
						// table these names therefore follow the path direction, not the link's
						// own master and slave ends.
						AddField(LinkSystemFields.SlaveID, typeof(int), select, readActions);
						select.AddField(linkedGroupAlias, idField);

						if(addLinkFields)
						{
							AddField(LinkSystemFields.MasterID, typeof(int), select, readActions);
							select.AddField(linkedGroupAlias, isMasterGroup ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID);
							if(readContext)
							{
								AddField(LinkSystemFields.Context, typeof(byte[]), select, readActions);
								select.AddField(linkedGroupAlias, LinkSystemFields.Context);
							}
						}
						else if(linkGroup.SupportsDesktop)
						{
							select.AddField(linkedGroupAlias, isMasterGroup ? LinkSystemFields.SlaveVersion : LinkSystemFields.MasterVersion);
						}

						// Adds the link-row filters and joins the far group under linkAlias.
						AddLinkTerms(reader, rootQuery, select, select.Where, group, linkedGroupAlias, linkAlias, isMasterGroup, index, linkGroup);
						// From here the far group's key (ObjectId for hierarchy tables) is what
						// the next step or AddMasterIds ties to.
						objectIdField = group.GroupType == ParameterGroupType.HierarchyTable ? reader.Field(linkAlias, SystemFields.ObjectId) : reader.Field(linkAlias, SystemFields.Id);

						if(addLinkFields)
						{
							if(checkVersion)
								AddVersionSubQuery(reader, rootQuery, select, group, linkAlias, linkGroup, linkedGroupAlias, readActions);

							// The non-short-circuit & evaluates both operands. Search terms are
							// added only when a filter exists and notLoadObjects is set.
							if(reader.Settings.Filter != null & notLoadObjects)
								AddLinkSearchTerms(reader, select, prevGroup, linkGroup, linkedGroupAlias, isMasterGroup);
						}
					}
					else
					{
						// The first later step under useDistinct builds the rest of the path as a
						// DISTINCT subquery, inner-joins it to the outer select, and returns true
						// so the caller's loop stops.
						if(useDistinct && !distinctAdded)
						{
							distinctAdded = true;
							var tempSelect = SelectQueryBuilder.Create(linkGroup, linkedGroupAlias, reader.Database);
							tempSelect.Distinct = true;
							tempSelect.EnableOptimizationOneOfTermWithTempTable = false;
							// The subquery exposes the near-side link column, which the outer
							// select's previous far-side id is matched to.
							tempSelect.AddField(linkedGroupAlias, isMasterGroup ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
							AddLinkTerms(reader, rootQuery, tempSelect, tempSelect.Where, group, linkedGroupAlias, linkAlias, isMasterGroup, index, linkGroup);
							// Saved before it is overwritten, because the join at the end of this
							// block needs the outer select's id.
							var tempSelectObjectIdField = objectIdField;
							objectIdField = group.GroupType == ParameterGroupType.HierarchyTable ? reader.Field(linkAlias, SystemFields.ObjectId) : reader.Field(linkAlias, SystemFields.Id);

							// The filter has to be placed here because returning with
							// distinctAdded set makes BuildLinkedObjectsSelect skip its own
							// AddMasterIds.
							if(index + 1 == linkPath.Count) //Add AddMasterIds before we place select into subSelect
							{
								if(!AddMasterIds(reader, isAnyReferenceLink, masterIds, linksQueue, ref returnEmpty, tempSelect, objectIdField, linkGroup, group))
									return true;
							}
							else
							{
								// The remaining steps extend tempSelect. Since distinctAdded is
								// already true they take the plain join path, and isSubquery makes
								// the last of them apply the master-id filter.
								for(var i = index + 1; i < linkPath.Count; i++)
								{
									if(BuildLinkGroup(reader, linkPath, ref returnEmpty, linksQueue, isAnyReferenceLink, masterIds, readContext, notLoadObjects, i, rootQuery, ref linkGroup,
										ref group, ref tempSelect, ref idField, ref objectIdField, ref distinctAdded, ref prevGroupAlias, addLinkFields, useDistinct, checkVersion,
										readReferences, readActions, isSubquery: true))
										return true;
								}
							}

							// For example, step 1 yields links_1a.
							var subSelect = linkedGroupAlias + "a";

							select.AddJoinQuery(tempSelect, subSelect, JoinType.Inner).On
								.AddTerm(subSelect, isMasterGroup ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, Search.OperationType.Equal, tempSelectObjectIdField);
							return true;
						}

						// A plain later step joins the next link table, matching its near-side
						// column to the previous far group's id.
						var nextJoin = select.AddJoin(linkGroup, linkedGroupAlias, JoinType.Inner);
						nextJoin.On.AddTerm(linkedGroupAlias, isMasterGroup ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, Search.OperationType.Equal, objectIdField);
						AddLinkTerms(reader, rootQuery, select, nextJoin.On, group, linkedGroupAlias, linkAlias, isMasterGroup, index, linkGroup);
						objectIdField = group.GroupType == ParameterGroupType.HierarchyTable ? reader.Field(linkAlias, SystemFields.ObjectId) : reader.Field(linkAlias, SystemFields.Id);

						if(isSubquery && index + 1 == linkPath.Count) //Add AddMasterIds (last condition) before we place select into subSelect
						{
							if(!AddMasterIds(reader, isAnyReferenceLink, masterIds, linksQueue, ref returnEmpty, select, objectIdField, linkGroup, group))
								return true;
						}
					}
				}
			}
			else
			{
				// A group step naming the group already reached is skipped, and the loop
				// continues.
				if(group.Key.Id == linkGroup.Key.Id)
					return false;
				if(select == null)
				{
					// A group as the first step starts the select from that group, exposing Id.
					select = SelectQueryBuilder.Create(linkGroup, linkAlias, reader.Database);
					select.AddField(linkAlias, SystemFields.Id);
					idField = SystemFields.Id.EnumToString();
					if(rootQuery == null)
						rootQuery = select;
				}
				else
				{
					// Coming from a hierarchy table, the next group is joined through the
					// hierarchy row's ParentID, so the parent row is reached.
					if(group.GroupType == ParameterGroupType.HierarchyTable)
					{
						objectIdField = reader.Field(prevGroupAlias, SystemFields.ParentID);
					}

					var join = select.AddJoin(linkGroup, linkAlias, JoinType.Inner);
					join.On.AddTerm(linkAlias, SystemFields.Id, Search.OperationType.Equal, objectIdField);
				}

				reader.AddTerms(linkGroup, linkAlias, rootQuery, select.Where, index > 0, true, select);
				objectIdField = group.GroupType == ParameterGroupType.HierarchyTable ? reader.Field(linkAlias, SystemFields.ObjectId) : reader.Field(linkAlias, SystemFields.Id);
				// This group and its alias become the starting point for the next step.
				group = linkGroup;
				prevGroupAlias = linkAlias;
			}

			return false;
		}

		/// <summary>
		/// Adds a LinkDataVersionField column taken from the link's slave group IsDeleted. When the
		/// slave group is the group already joined (compared by reference), that join's alias is
		/// reused. Otherwise the slave group is joined on the link's SlaveID and its reader terms
		/// are applied.
		/// </summary>
		private static void AddVersionSubQuery(BaseReferenceDataReader reader, SelectQueryBuilder rootQuery, SelectQueryBuilder query, ParameterGroup group, string groupAlias, ParameterGroup linkGroup, string linkAlias, ReadActionGroup readActions)
		{
			var slaveGroup = reader.GroupsGateway.GetParameterGroup(linkGroup.SlaveGroupId, true);
			string slaveGroupAlias;
			if(ReferenceEquals(slaveGroup, group))
			{
				slaveGroupAlias = groupAlias;
			}
			else
			{
				slaveGroupAlias = reader.Alias(linkGroup, slaveGroup);
				query.AddJoin(slaveGroup, slaveGroupAlias, JoinType.Inner).On.AddTerm(slaveGroupAlias, SystemFields.Id, Search.OperationType.Equal, linkAlias, LinkSystemFields.SlaveID);
				reader.AddTerms(slaveGroup, slaveGroupAlias, rootQuery, query.Where, true, true, null);
			}

			AddField(SystemDataSetTables.LinkDataVersionField, typeof(int), query, readActions);
			query.AddField(slaveGroupAlias, SystemFields.IsDeleted);
		}

		/// <summary>
		/// Applies two parts of the reader's filter to a link read. A DigitalStructure term group
		/// adds configuration terms, and any Default term adds a search on the near-side group.
		/// </summary>
		private static void AddLinkSearchTerms(BaseReferenceDataReader reader, SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroup linkGroup, string linkAlias, bool isMaster)
		{
			var terms = reader.Settings.Filter?.Terms;
			if(terms == null)
				return;

			var digitalStructureTerms = terms.FindTermGroup(termGroup => termGroup.ItemType == TermGroupItemType.DigitalStructure, true);
			if(digitalStructureTerms != null)
				AddConfigurationSettingsTerms(reader, query, mainGroup, linkGroup, linkAlias, isMaster, digitalStructureTerms);

			var searchTerm = terms.Find(t => t.ItemType == TermGroupItemType.Default);
			if(searchTerm != null)
				AddSearchTerms(reader, query, mainGroup, linkAlias, isMaster);
		}

		/// <summary>
		/// Builds digital-structure queries for a link. The hierarchy id field is used when the
		/// link's near-side end is the complex hierarchy group of mainGroup. A hierarchy join on
		/// the link column is added only if the initializer did not already join that alias and a
		/// digital structure name exists.
		/// </summary>
		private static void AddConfigurationSettingsTerms(BaseReferenceDataReader reader, SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroup linkGroup, string linkAlias,
			bool isMaster, TermGroup digitalStructureTerms)
		{
			var id = mainGroup.Key.Id;
			ParameterGroup hierarchyGroup = null;
			if(mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
				hierarchyGroup = reader.GroupsGateway.GetHierarchyGroup(id, false) ?? throw new InvalidOperationException(nameof(ParameterGroupsGateway.GetHierarchyGroup));
			// When mainGroup is not a complex hierarchy, hierarchyGroup stays null and the
			// comparison with a null id gives false.
			var isHierarchyField = !isMaster ? linkGroup.SlaveGroupId == hierarchyGroup?.Key.Id : linkGroup.MasterGroupId == hierarchyGroup?.Key.Id;

			var linkField = isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;

			var digitalStructureInitializer = NonRecursiveQueryInitializersFactory.GetDigitalStructureInitializer(reader, mainGroup, digitalStructureTerms);
			digitalStructureInitializer.BuildLegacyQueries(query, null, buildForLink: true, addHierarchyIdField: isHierarchyField);

			var groupAlias = isHierarchyField ? query.Alias(hierarchyGroup) : query.Alias(mainGroup);
			var field = isHierarchyField ? "Ref_s_HierarchyLinkID" : "Ref_s_ObjectID";

			// The initializer may already have joined this alias; a second join is avoided.
			if(query.GetJoin(groupAlias) == null)
			{
				var digitalStructureName = reader.GetDigitalStructureName(id);
				if(!String.IsNullOrEmpty(digitalStructureName))
				{
					var alias = AliasBuilder.BuildForDigitalStructure(mainGroup);
					CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(query, mainGroup, linkAlias, null, digitalStructureName, alias,
						reader.Field(linkField), field);
				}
			}
		}

		/// <summary>
		/// Joins the near-side group to the link row if it is not already joined, and builds a link
		/// search query keyed on that group's Id. When the builder returns a separate query, the
		/// link column is limited to its results.
		/// </summary>
		private static void AddSearchTerms(BaseReferenceDataReader reader, SelectQueryBuilder query, ParameterGroup mainGroup, string linkAlias, bool isMaster)
		{
			var settingsFilter = reader.Settings.Filter;
			var mainGroupAlias = query.Alias(mainGroup);
			var mainGroupField = query.Field(SystemFields.Id);
			if(query.GetJoin(mainGroupAlias) == null)
			{
				query.AddJoin(mainGroup, mainGroupAlias, JoinType.Inner).On.AddTerm(linkAlias, isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID,
					Search.OperationType.Equal, mainGroupAlias, mainGroupField);
				reader.AddTerms(mainGroup, mainGroupAlias, query, query.Where, true, true, null);
			}

			var args = new BuildSearchQueryArgs
			{
				MainGroup = mainGroup,
				Filter = settingsFilter,
				MainQuery = query,
				LinkSearchQuery = true,
				KeyTableName = mainGroupAlias,
				KeyField = mainGroupField
			};

			var searchQueryResult = reader.BuildSearchQuery(args);
			if(searchQueryResult.Success)
			{
				// Top optimisation is applied only when desktop terms are not ignored.
				if(!reader.IgnoreDesktopTerms)
					reader.TopOptimizeQuery(searchQueryResult.SearchQuery, settingsFilter);
				// The same query instance means the search terms were added in place and need no
				// extra filter.
				if(query != searchQueryResult.SearchQuery)
					query.Where.AddOneOfTerm(searchQueryResult.RelinkTableAlias ?? linkAlias, isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, searchQueryResult.SearchQuery);
			}
		}

		/// <summary>
		/// linkAlias here is the link table's alias and groupAlias is the far group's alias. The
		/// method filters link rows by direction, delete state and client view, joins the far
		/// group, and adds an OR block for deleted rows.
		/// </summary>
		private static void AddLinkTerms(BaseReferenceDataReader reader, SelectQueryBuilder rootQuery, SelectQueryBuilder query, TermBlock terms, ParameterGroup group, string linkAlias,
			string groupAlias, bool isMaster, int i, ParameterGroup linkGroup)
		{
			// Asymmetric links exclude Direction 1 from the master side and Direction 2 otherwise.
			if(linkGroup.IsAsymmetricLink)
				terms.AddTerm(linkAlias, LinkSystemFields.Direction, Search.OperationType.NotEqual, isMaster ? 1 : 2);

			// Only rows deleted in a changelist and not belonging to any client view are read.
			if(reader.Settings.LoadDeleted == DeletedLoadSettings.DeletedOnly) // in RecyclerBin
			{
				terms.AddTerm(linkAlias, LinkSystemFields.DeletedChangelistID, Search.OperationType.NotEqual, 0);
				terms.AddTerm(linkAlias, LinkSystemFields.AddedClientViewID, Search.OperationType.Equal, 0);
				terms.AddTerm(linkAlias, LinkSystemFields.DeletedClientViewID, Search.OperationType.Equal, 0);
			}
			else
			{
				// Outside the recycle bin only live rows are read.
				terms.AddTerm(linkAlias, LinkSystemFields.DeletedChangelistID, Search.OperationType.Equal, 0);

				// With a client view, rows added globally or in this view are kept. NotLoad also
				// hides rows deleted in this view, except for object-instance links.
				if(reader.ClientViewId > 0)
				{
					terms.AddOneOfTerm(linkAlias, LinkSystemFields.AddedClientViewID, 0, reader.ClientViewId);
					if(!reader.IsObjectInstanceLink(group, linkGroup) && reader.Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
						terms.AddTerm(linkAlias, LinkSystemFields.DeletedClientViewID, Search.OperationType.NotEqual, reader.ClientViewId);
				}
				else
				{
					terms.AddTerm(linkAlias, LinkSystemFields.AddedClientViewID, Search.OperationType.Equal, 0);
				}
			}

			var idField = group.GroupType == ParameterGroupType.HierarchyTable ? SystemFields.ObjectId : SystemFields.Id;

			// The link column that points at the far group: SlaveID from the master side, MasterID
			// otherwise.
			var linkField = isMaster ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
			var statusField = isMaster ? LinkSystemFields.MasterVersion : LinkSystemFields.SlaveVersion;
			var join = query.AddJoin(group, groupAlias, JoinType.Inner);
			join.On.AddTermEquals(groupAlias, idField, linkAlias, linkField);
			// For desktop-supporting links the far group's IsDeleted must equal the version stored
			// in the link row.
			if(linkGroup.SupportsDesktop)
				join.On.AddTermEquals(groupAlias, SystemFields.IsDeleted, linkAlias, statusField);

			reader.AddTerms(group, groupAlias, rootQuery, query.Where, i > 0, true, query);

			//Для удаленных объектов в связях (под корзиной)
			var orBlock = terms.AddBlock(LogicalOperatorType.Or);
			// A row passes if it is live, or if no live row exists for the same master and slave
			// pair. In DeletedOnly mode this means a deleted row appears only when no live
			// duplicate of that pair exists.
			orBlock.AddTerm(linkAlias, LinkSystemFields.DeletedChangelistID, Search.OperationType.Equal, 0);

			var existsAlias = "NotExistsNullChangeListIdLink";
			var existsSelect = SelectQueryBuilder.Create(linkGroup, existsAlias, query.Database)
				.AddValueField(1)
				.WithTerm(existsAlias, LinkSystemFields.MasterID, Search.OperationType.Equal, linkAlias, LinkSystemFields.MasterID)
				.WithTerm(existsAlias, LinkSystemFields.SlaveID, Search.OperationType.Equal, linkAlias, LinkSystemFields.SlaveID)
				.WithTerm(existsAlias, LinkSystemFields.DeletedChangelistID, Search.OperationType.Equal, 0);
			orBlock.AddOneOfNotExistsTerm(existsSelect);
		}

		/// <summary>
		/// Any-reference version of the link-row filters. It keeps rows with no delete changelist
		/// in the global or current client view, then joins the far group on CrossLinks.MasterID.
		/// </summary>
		private static void AddAnyReferenceLinkTerms(BaseReferenceDataReader reader, SelectQueryBuilder rootQuery, SelectQueryBuilder query, TermBlock terms, ParameterGroup group,
			string linkAlias, string groupAlias, int i)
		{
			terms.AddTerm(linkAlias, Fields.CrossLinks.DeleteChangeListID, Search.OperationType.Equal, 0);
			if(reader.ClientViewId > 0)
			{
				terms.AddOneOfTerm(linkAlias, Fields.CrossLinks.AddedClientViewID, 0, reader.ClientViewId);
				if(reader.Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
					terms.AddTerm(linkAlias, Fields.CrossLinks.DeletedClientViewID, Search.OperationType.NotEqual, reader.ClientViewId);
			}
			else
			{
				terms.AddTerm(linkAlias, Fields.CrossLinks.AddedClientViewID, Search.OperationType.Equal, 0);
			}

			query.AddJoin(group, groupAlias, JoinType.Inner).On.AddTerm(groupAlias, SystemFields.Id, Search.OperationType.Equal, linkAlias, Fields.CrossLinks.MasterID);
			reader.AddTerms(group, groupAlias, rootQuery, query.Where, i > 0, true, query);
		}

		/// <summary>
		/// Uses masterIds for any-reference links and the queue's current batch otherwise. When the
		/// link has access enabled, the ids are narrowed to those allowed for LinkRead. For
		/// example, a batch {1,2,3} with only 2 allowed filters on 2. If none are allowed,
		/// returnEmpty is set and false is returned without touching the query.
		/// </summary>
		private static bool AddMasterIds(BaseReferenceDataReader reader, bool isAnyReferenceLink, IReadOnlyCollection<int> masterIds, ReaderQueue<int> linksQueue, ref bool returnEmpty,
			SelectQueryBuilder query, string objectIdField, ParameterGroup linkGroup, ParameterGroup group)
		{
			// Если нет результатов выборки линков → не выбираем назначения
			var effectiveMasterIds = isAnyReferenceLink ? masterIds : linksQueue.Current;

			if(linkGroup != null && linkGroup.IsLink && linkGroup.IsAccessEnabled())
				effectiveMasterIds = new AccessGateway(reader).GetAllowedObjects(AccessCommandId.LinkRead, group, effectiveMasterIds, linkGroup.Key.Id, AccessTypeID.Object, false).Select(allowedObject => allowedObject.ObjectId).ToList();

			if(effectiveMasterIds.Count == 0)
			{
				returnEmpty = true;
				return false;
			}

			query.Where.AddOneOfTerm(objectIdField, effectiveMasterIds, false, false, true);
			return true;
		}

		/// <summary>
		/// Reads link rows for the path into a new LinkDataTable, using batches from the queue. On
		/// an empty result the empty table is returned. Otherwise distinct slave ids are collected
		/// and stored in QueryData. Any-reference links take them from the reference column. Other
		/// links take them from the SlaveID column, and only when desktop terms are not ignored.
		/// </summary>
		public static DynamicDataTable GetLinks(BaseReferenceDataReader reader, List<int> linkPath, ref bool returnEmpty, ReaderQueue<int> linksQueue, IReadOnlyCollection<int> masterIds,
			bool isAnyReferenceLink, int groupId, ref IReadOnlyCollection<int> resultSlaveIds, bool checkVersion = false,
			bool readContext = true, bool notLoadObjects = false)
		{
			var group = reader.GroupsGateway.GetParameterGroup(groupId, true);
			// Hierarchy groups and object lists have no link table, so null is returned instead of a table.
			if(group.GroupType == ParameterGroupType.HierarchyTable || group.GroupType == ParameterGroupType.TableOneToMany)
				return null; //заглушка
			var resultAll = new DynamicDataTable(SystemDataSetTables.LinkDataTable)
			{
				Capacity = reader.Capacity
			};
			var readActions = new TableReadAction(resultAll, reader.DatabaseServer, 4);

			ReadLinkData(reader, linkPath, ref returnEmpty, linksQueue, masterIds, isAnyReferenceLink, notLoadObjects, readContext, group, checkVersion, readActions);

			if(returnEmpty)
				return resultAll;

			if(group.LinkType == LinkType.AnyReference)
			{
				var referenceField = (Int32DynamicDataColumn) resultAll.Find(SystemDataSetTables.LinkDataReferenceField);
				resultSlaveIds = referenceField.GetNonRepeatingValues(resultAll.RowCount).ToList();
			}
			else if(CanCacheResultSlaveIds(reader))
			{
				var slaveIdsColumn = (Int32DynamicDataColumn) resultAll.Find(LinkSystemFields.SlaveID);
				resultSlaveIds = slaveIdsColumn.GetNonRepeatingValues(resultAll.RowCount).ToList();
			}

			// When neither branch ran, the caller's incoming value is what gets stored.
			reader.QueryData.ResultSlaveIds = resultSlaveIds;

			resultAll.Optimize();

			return resultAll;
		}

		private static bool CanCacheResultSlaveIds(BaseReferenceDataReader reader)
		{
			return !reader.IgnoreDesktopTerms;
		}

		/// <summary>
		/// Only for any-reference groups; other groups get null. The select is built with
		/// readReferences, so it returns DISTINCT values of the reference column.
		/// </summary>
		public static IReadOnlyCollection<int> GetAnyLinksReferences(BaseReferenceDataReader reader, List<int> linkPath, ref bool returnEmpty, ReaderQueue<int> linksQueue,
			IReadOnlyCollection<int> masterIds, bool isAnyReferenceLink, int groupId, ref IReadOnlyCollection<int> resultSlaveIds, bool readContext = true, bool notLoadObjects = false)
		{
			var group = reader.GroupsGateway.GetParameterGroup(groupId, true);
			if(group.LinkType != LinkType.AnyReference)
				return null;
			var resultAll = new DynamicDataTable(SystemDataSetTables.LinkDataTable)
			{
				Capacity = reader.Capacity
			};
			var readActions = new TableReadAction(resultAll, reader.DatabaseServer, 4);

			ReadLinkData(reader, linkPath, ref returnEmpty, linksQueue, masterIds, isAnyReferenceLink, notLoadObjects, readContext, group, false, readActions, readReferences: true);

			if(returnEmpty)
				return Array.Empty<int>();

			// QueryData receives the incoming resultSlaveIds before that parameter is replaced by
			// the values read below.
			reader.QueryData.ResultSlaveIds = resultSlaveIds;

			var referenceField = (Int32DynamicDataColumn) resultAll.Find(SystemDataSetTables.LinkDataReferenceField);
			// All rows are taken without further deduplication, since the select itself was
			// DISTINCT.
			resultSlaveIds = referenceField.GetValues(resultAll.RowCount);
			return resultSlaveIds;
		}

		/// <summary>
		/// Converts the enum member to its field name and delegates to the string overload.
		/// </summary>
		private static void AddField<TEnum>(TEnum fieldName, Type type, SelectQueryBuilder query, ReadActionGroup readActions)
			where TEnum : Enum
		{
			AddField(fieldName.EnumToString(), type, query, readActions);
		}

		/// <summary>
		/// Registers a read action bound to the column index the select will assign next, so it
		/// must run immediately before the matching select.AddField. With null readActions nothing
		/// is registered; this is how later batches avoid duplicate actions.
		/// </summary>
		private static void AddField(string fieldName, Type type, SelectQueryBuilder query, ReadActionGroup readActions)
		{
			if(readActions == null)
				return;

			var linkData = FieldReadAction.Create(fieldName, type, query.FieldCount, readActions.Table);
			readActions.Actions.Add(linkData);
		}

		/// <summary>
		/// Builds the linked select with link fields and DISTINCT, filtered by the queue's current
		/// batch or by masterIds when there is none, and reads every row into the table. While the
		/// reader reports another query to run, it calls itself once per batch. Read actions are
		/// registered only on the first call.
		/// </summary>
		private static void ReadLinkData(BaseReferenceDataReader dataReader, List<int> linkPath, ref bool returnEmpty, ReaderQueue<int> linksQueue, IReadOnlyCollection<int> masterIds,
			bool isAnyReferenceLink, bool notLoadObjects, bool readContext, ParameterGroup mainGroup, bool checkVersion, TableReadAction readActions, bool needInitializeReadActions = true,
			bool readReferences = false)
		{
			var subSelect = BuildLinkedObjectsSelect(mainGroup, null, true, dataReader, linkPath, ref returnEmpty, linksQueue, isAnyReferenceLink,
				notLoadObjects, linksQueue.Current ?? masterIds, readContext, out _, checkVersion: checkVersion, useDistinct:true,
				readReferences: readReferences, readActions: needInitializeReadActions ? readActions : null);

			if(returnEmpty)
				return;

			// выборка линков идет по отношению к открытой сессии для объекта (например dataReader.Database == Session.Filial)
			// это может быть выборка по другой базе данных, поэтому всегда создаем новую сессию DatabaseSession
			using(new DatabaseSession(dataReader.Database))
				using(var subDataReader = subSelect.ExecuteReader())
				{
					// Each row goes through the registered field actions into the shared table.
					while(subDataReader.Read())
						readActions.Read(subDataReader);
				}

			// Recursion stops when the reader has no next query, so stack depth grows by one per
			// batch.
			if(!dataReader.ExecuteNextQuery())
				return;

			ReadLinkData(dataReader, linkPath, ref returnEmpty, linksQueue, masterIds, isAnyReferenceLink, notLoadObjects, readContext, mainGroup, checkVersion, readActions, false);
		}
	}
}
