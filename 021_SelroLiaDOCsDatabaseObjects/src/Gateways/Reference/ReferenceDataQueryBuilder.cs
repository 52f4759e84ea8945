/*
 * Builds the SELECT query that loads reference records: the main group's table, its to-one links
 * and the objects behind them, one-to-one tables, a catalog-folder filter, sorting, access and
 * search terms. Build drives the work and calls AddGetReferenceDataQueryParameters for the main
 * group and again for each referenced group it joins; that method in turn calls
 * AddGroupExtendedParameters. All three share the ReferenceLoadInfo, which gets one entry appended
 * for each field added to the select list, in the same order. When loadInfo.ExtendedParametersOnly
 * is true, Build returns early with a query that only pages through extended parameters.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.Common;
	using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;
	using SelroLia.DOCs.Data;
	using static SelroLia.DOCs.Data.Sorting;
	using SortField = SelroLia.DOCs.Data.Sorting.SortField;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Data.Search;

	internal static class ReferenceDataQueryBuilder
	{
		/// <summary>
		/// Operator strings are computed once and reused by every join and filter term below.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();
		private static readonly string _notEqual = OperationType.NotEqual.GetOperation();

		/// <summary>
		/// Convenience overload that takes the database from the gateway itself.
		/// </summary>
		public static SelectQueryBuilder Build(ReferenceGateway gateway, ParameterGroup mainGroup, DataLoadSettings loadSettings, ReferenceLoadInfo loadInfo,
			ParameterGroupCollection groups, int parentRecordId = 0, AccessRightsMode checkAccess = AccessRightsMode.CheckRights, bool addSearchTerms = true)
		{
			return Build(gateway.Database, gateway, mainGroup, loadSettings, loadInfo, groups, parentRecordId, checkAccess, addSearchTerms);
		}

		public static SelectQueryBuilder Build(DatabaseGateway database, ReferenceGateway gateway, ParameterGroup mainGroup, DataLoadSettings loadSettings, ReferenceLoadInfo loadInfo,
			ParameterGroupCollection groups, int parentRecordId = 0, AccessRightsMode checkAccess = AccessRightsMode.CheckRights, bool addSearchTerms = true)
		{
			DatabaseServerType server = database.DatabaseServer;

			ParameterGroup link = gateway.Group;
			int clientViewId = gateway.ClientViewId;

			int mainGroupId = mainGroup.Key.Id;

			SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Table(mainGroup, true), database).WithNoLock();

			// Extended-only mode skips the encryption flag, link joins, filters, sorting and all
			// access and search terms.
			if (loadInfo.ExtendedParametersOnly == true)
			{
				AddGroupExtendedParameters(gateway, mainGroup, null, loadSettings.LoadParameters, loadInfo, query);

				return query;
			}

			query.EncryptionSupported = gateway.EncryptionSupported;

			if (loadInfo.ComplexHierarchyGateway != null)
			{
				ReferenceHierarchy.ParametersBuilder.AddFields(loadInfo.ComplexHierarchyGateway, query, true, true);
			}

			AddGetReferenceDataQueryParameters(gateway, mainGroup, null, loadSettings.LoadParameters, loadSettings.SkipBinaryData, loadInfo, groups, query);

			List<ParameterGroup> toOneLinks = groups.GetToOneLinks(mainGroupId);

			List<ReferenceLinkJoinInfo> joinInfos = new List<ReferenceLinkJoinInfo>(toOneLinks.Count);

			foreach (ParameterGroup toOneLink in toOneLinks)
			{
				if (toOneLink.ActivityStatus == GroupActivityStatus.Normal)
				{
					bool masterLink = toOneLink.MasterGroupId == mainGroupId;

					// A link is joined when the main group is its master side, when the main group
					// is not a Reference, or when the link's master group is not in the
					// collection.
					if (masterLink || mainGroup.GroupType != ParameterGroupType.Reference || groups.Find(toOneLink.MasterGroupId) == null)
					{
						int slaveGroupId = masterLink ? toOneLink.SlaveGroupId : toOneLink.MasterGroupId;

						LoadParameters linkLoadParameters = loadSettings.GetLinkParameters(toOneLink.Key.Id);

						ParameterGroup reference = null;

						// The referenced group is looked up only when this link has non-empty load
						// parameters or a sort field uses it; otherwise reference stays null and
						// only the linked object id is loaded later.
						if (linkLoadParameters != null && !linkLoadParameters.IsEmpty || loadSettings.Sorting != null && loadSettings.Sorting.ContainsField(toOneLink.Key.Id, slaveGroupId))
						{
							reference = groups.Find(slaveGroupId);
						}

						Join join0 = query.AddJoin(gateway.Table(toOneLink, true), JoinType.LeftOuter).JoinWithNoLock();

						// Joins main Id to MasterID when the main group is the master side, else
						// to SlaveID, and keeps only link rows with no deleting changelist.
						join0.On.AddTerm(mainGroup, SystemFields.Id, _equal, toOneLink, masterLink ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
						join0.On.AddTerm(toOneLink, LinkSystemFields.DeletedChangelistID, _equal, 0);

						// Inside a client view, link rows added outside any view (0) or in this
						// view are accepted, and rows deleted in this view are dropped unless
						// deleted data is requested; with no view, only rows added outside any
						// view match.
						if (clientViewId > 0)
						{
							join0.On.AddOneOfTerm(toOneLink, LinkSystemFields.AddedClientViewID, new[] { 0, clientViewId });

							if (loadSettings.Deleted == DeletedLoadSettings.NotLoad)
							{
								join0.On.AddTerm(toOneLink, LinkSystemFields.DeletedClientViewID, _notEqual, clientViewId);
							}
						}
						else
						{
							join0.On.AddTerm(toOneLink, LinkSystemFields.AddedClientViewID, _equal, 0);
						}

						if (toOneLink.IsAsymmetricLink)
						{
							// For asymmetric links the row whose direction points the other way is
							// excluded: FromSlave when the main group is master, FromMaster when
							// it is slave.
							join0.On.AddTerm(toOneLink, LinkSystemFields.Direction, _notEqual, masterLink ? (int)SelroLia.DOCs.Common.Enums.LinkDirection.FromSlave : (int)SelroLia.DOCs.Common.Enums.LinkDirection.FromMaster);
						}

						joinInfos.Add(new ReferenceLinkJoinInfo { Link = toOneLink, Reference = reference, LoadParameters = linkLoadParameters });
					}
				}
			}

			// The second pass handles links in the reverse of the order the first pass found them,
			// and the load info entries follow that order.
			joinInfos.Reverse();

			foreach (ReferenceLinkJoinInfo joinInfo in joinInfos)
			{
				ParameterGroup toOneLink = joinInfo.Link;
				ParameterGroup reference = joinInfo.Reference;

				// Picks the id column on the far side of the link, the one that identifies the
				// referenced object.
				LinkSystemFields referenceObjectIdField = toOneLink.MasterGroupId == mainGroupId
					? LinkSystemFields.SlaveID
					: LinkSystemFields.MasterID;

				query.AddField(toOneLink, referenceObjectIdField, true);

				// Without a loaded, active reference, only the object id is selected and recorded
				// with a null reference.
				if (reference == null || reference.ActivityStatus != GroupActivityStatus.Normal)
				{
					loadInfo.Add(new ReferenceLoadInfo.LinkObjectIdField(toOneLink, null));
				}
				else
				{
					loadInfo.Add(new ReferenceLoadInfo.LinkObjectIdField(toOneLink, reference));

					query.AddField(toOneLink, LinkSystemFields.AddedClientViewID, true).AddField(toOneLink, LinkSystemFields.DeletedClientViewID, true).AddField(toOneLink, LinkSystemFields.Context, true);

					// The referenced table is joined under an alias built from link and reference;
					// its extra terms always use CheckRights, whatever checkAccess says, then its
					// own fields are added through the link.
					Join join1 = query.AddJoin(reference, gateway.Alias(toOneLink, reference), JoinType.LeftOuter);
					join1.On.AddTerm(null, toOneLink, toOneLink.MasterGroupId == mainGroupId ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID, _equal,
						toOneLink, reference, SystemFields.Id);
					QueryTermsManager.AddAdditionalTerms(gateway, reference, gateway.Alias(toOneLink, reference), query, join1.On, reference.SupportsDesktop, AccessRightsMode.CheckRights, loadSettings.Deleted, null, 0);

					AddGetReferenceDataQueryParameters(gateway, reference, toOneLink, joinInfo.LoadParameters, loadSettings.SkipBinaryData, loadInfo, groups, query);
				}
			}

			if (!loadSettings.CatalogFolders.IsNullOrEmpty())
			{
				// Subquery of object ids belonging to any requested catalog folder; the main Id
				// must be one of them.
				SelectQueryBuilder itemsFilter = SelectQueryBuilder.Create(SystemTables.CatalogFolderItems, gateway.Database)
					.AddField(Fields.CatalogFolderItems.ObjectID)
					.WithOneOfTerm(Fields.CatalogFolderItems.CatalogFolderID, loadSettings.CatalogFolders);

				itemsFilter.EncryptionSupported = gateway.EncryptionSupported;

				query.WithOneOfTerm(mainGroup, SystemFields.Id, itemsFilter);
			}

			if (!loadSettings.Sorting.IsNullOrEmpty())
			{
				// The main group is added to the caller's collection so the groups.Find calls
				// below can resolve sort fields on it.
				if (!groups.Contains(mainGroup))
				{
					groups.Add(mainGroup);
				}

				// A sort field is silently skipped when its link or group is not found, when it is
				// a hierarchy table without a complex hierarchy gateway, when its table was not
				// joined, when its group is inactive, or when its parameter is not found.
				foreach (SortField sortField in loadSettings.Sorting)
				{
					ParameterGroup linkGroup = null;

					int linkId = sortField.LinkId;
					SortOrder order = sortField.Order;

					if (linkId > 0)
					{
						linkGroup = groups.Find(linkId);

						if (linkGroup == null)
						{
							continue;
						}
					}

					ParameterGroup group = groups.Find(sortField.GroupId);

					if (group != null)
					{
						if (group.GroupType != ParameterGroupType.HierarchyTable || loadInfo.ComplexHierarchyGateway != null)
						{
							if (linkGroup == null && group == mainGroup || query.GetJoin(gateway.Table(linkGroup, group)) != null)
							{
								if (group.ActivityStatus == GroupActivityStatus.Normal)
								{
									if (sortField.IsSystem)
									{
										query.AddOrder(linkGroup, group, sortField.SystemField, order);
									}
									else
									{
										ParameterInfo parameter = group.Parameters.Find(sortField.ParameterId);

										if (parameter != null)
										{
											if (parameter is ExtendedParameterInfo extendedParameter)
											{
												// Extended parameters are sorted by their column in
												// the generated auto view, addressed by view alias
												// and field alias.
												string autoViewName = AutoViewNameGenerator.Generate(database, mainGroup, extendedParameter.Table, extendedParameter);
												string autoViewAlias = AutoViewNameGenerator.GetAutoViewJoinAlias(database, autoViewName, mainGroup);
												string autoViewFieldAlias = AutoViewFieldNameGenerator.Generate(server, extendedParameter);

												query.AddOrder(query.Field(autoViewAlias, autoViewFieldAlias), order);
											}
											else
											{
												query.AddOrder(linkGroup, group, parameter, order);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Without any usable sort field the order falls back to Order if the group supports
			// it, otherwise Id, so results have a fixed order.
			if (!query.HasSorting)
			{
				query.AddOrder(mainGroup, mainGroup.SupportsOrder ? SystemFields.Order : SystemFields.Id);
			}

			// Other load modes leave the select mode and distinct flag unchanged.
			switch(loadSettings.LoadMode)
			{
				case DataLoadSettings.LoadingMode.TopRecordsOnly:
					query.SelectMode = SelectMode.Select;
					break;

				case DataLoadSettings.LoadingMode.DistinctRecordsOnly:
					query.Distinct = true;
					break;
			}

			// Access, deletion, state and version filters apply when the main group is the
			// gateway's own group or is not a Table group.
			if (mainGroupId == link.Key.Id || mainGroup.GroupType != ParameterGroupType.Table)
			{
				QueryTermsManager.AddAdditionalTerms(gateway, mainGroup, gateway.Alias(mainGroup), query, query.Where, gateway.SupportsDesktop, checkAccess, loadSettings.Deleted, loadSettings.States, loadSettings.LoadVersion);
			}

			if (addSearchTerms && loadSettings.SearchTerms != null)
			{
				QueryTermsManager.AddSearchTerms(gateway, query, mainGroup, groups, loadSettings.SearchTerms, loadSettings, parentRecordId);
			}

			return query;
		}

		/// <summary>
		/// Adds the group's system fields and the parameters that pass the filter, then extended
		/// parameters, then joins its one-to-one tables; link is null for the main group and set
		/// for a referenced group.
		/// </summary>
		public static void AddGetReferenceDataQueryParameters(ReferenceGateway gateway, ParameterGroup mainGroup, ParameterGroup link, LoadParameters loadParameters, bool skipBinary, ReferenceLoadInfo loadInfo, ParameterGroupCollection groups, SelectQueryBuilder query)
		{
			mainGroup.AddGroupSystemParameters(link, query);

			mainGroup.AddGroupParameters(query, null, null, link, (parameter) =>
			{
				// A parameter is loaded only when load parameters exist, it is not an excluded
				// local one, it is not binary while binary data is skipped, and its group or its
				// own id is listed.
				if (loadParameters == null || loadParameters.ExcludeLocalParameters && parameter.State.HasFlag(ParameterInfo.States.Local))
				{
					return false;
				}

				if (skipBinary && ParameterTypeInfo.IsBinary(parameter.ParameterType))
				{
					return false;
				}

				return loadParameters.Groups.Contains(parameter.GroupId) || loadParameters.Parameters.Contains(parameter.Key.Id);
			}, (parameter) =>
			{
				// Each parameter actually added gets a matching load info entry.
				loadInfo.Add(new ReferenceLoadInfo.ParameterInfoField(parameter, gateway));
			});

			// Extended parameters are added for a referenced group, or for the main group unless
			// ExtendedParametersOnly is false.
			if (link != null || loadInfo.ExtendedParametersOnly != false)
			{
				AddGroupExtendedParameters(gateway, mainGroup, link, loadParameters, loadInfo, query);
			}

			List<ParameterGroup> oneToOneTables = groups.GetOneToOneTables(mainGroup.Key.Id);

			foreach (ParameterGroup oneToOneTable in oneToOneTables)
			{
				string oneToOneTableName = gateway.Table(link, oneToOneTable);

				Join join = query.AddJoin(oneToOneTableName, JoinType.LeftOuter).JoinWithNoLock();

				// A one-to-one row must match on key, deletion flag and version, so rows of other
				// versions or other deletion states are not joined.
				// The record writer links a one-to-one row to its object by LinkedInstanceId.
				join.On.AddTerm(link, mainGroup, SystemFields.Id, _equal, link, oneToOneTable, SystemFields.LinkedInstanceId);
				join.On.AddTerm(link, mainGroup, SystemFields.IsDeleted, _equal, link, oneToOneTable, SystemFields.IsDeleted);
				join.On.AddTerm(link, mainGroup, SystemFields.Version, _equal, link, oneToOneTable, SystemFields.Version);

				// Tables without parameters are still joined but contribute no fields; otherwise
				// their Id comes first, recorded by TableObjectIdField.
				if (oneToOneTable.Parameters.Count > 0)
				{
					query.AddField(link, oneToOneTable, SystemFields.Id, true);

					loadInfo.Add(new ReferenceLoadInfo.TableObjectIdField());

					oneToOneTable.AddGroupParameters(query, null, null, link, (parameter) =>
					{
						if (loadParameters == null || loadParameters.ExcludeLocalParameters && parameter.State.HasFlag(ParameterInfo.States.Local))
						{
							return false;
						}

						if (skipBinary && ParameterTypeInfo.IsBinary(parameter.ParameterType))
						{
							return false;
						}

						return loadParameters.Groups.Contains(parameter.GroupId) || loadParameters.Parameters.Contains(parameter.Key.Id);
					}, (parameter) =>
					{
						loadInfo.Add(new ReferenceLoadInfo.ParameterInfoField(parameter, gateway));
					});

					AddGroupExtendedParameters(gateway, oneToOneTable, link, loadParameters, loadInfo, query);
				}
			}
		}

		public static void AddGroupExtendedParameters(ReferenceGateway gateway, ParameterGroup group, ParameterGroup link, LoadParameters loadParameters, ReferenceLoadInfo loadInfo, SelectQueryBuilder query)
		{
			// Paging by start index and count applies only to the main group in extended-only
			// mode; the Id field lets each row be matched to its object.
			bool extendedParametersOnly = loadInfo.ExtendedParametersOnly == true && link == null;

			if (extendedParametersOnly)
			{
				query.AddField(group, SystemFields.Id);
			}

			int currentIndex = -1;
			int startIndex = loadInfo.ExtendedParametersStartIndex;
			int count = loadInfo.ExtendedParametersCount;

			group.AddGroupExtendedParameters(query, null, link, (ExtendedParameterInfo parameter) =>
			{
				if (extendedParametersOnly)
				{
					// Index and count are consumed before the load-parameter filter, so a rejected
					// parameter still uses a slot. Example: start 2, count 3 skips indices 0 and
					// 1, takes 2, 3, 4 (count falls to 0), and rejects 5 when count hits -1.
					if (++currentIndex < startIndex)
					{
						return false;
					}

					if (--count < 0)
					{
						return false;
					}
				}

				if (loadParameters == null || loadParameters.ExcludeLocalParameters && parameter.State.HasFlag(ParameterInfo.States.Local))
				{
					return false;
				}

				return loadParameters.Groups.Contains(parameter.GroupId) || loadParameters.Parameters.Contains(parameter.Key.Id);
			}, (ParameterInfo parameter) =>
			{
				loadInfo.Add(new ReferenceLoadInfo.ParameterInfoField(parameter, gateway));
			});

			// Count still being non-negative means fewer parameters remained than requested, so
			// the start index is set to -1.
			if (extendedParametersOnly && count >= 0)
			{
				loadInfo.ExtendedParametersStartIndex = -1;
			}
		}
	}
}
