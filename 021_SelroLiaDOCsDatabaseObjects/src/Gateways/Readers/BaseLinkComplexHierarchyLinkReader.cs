/*
 * Builds and runs the select query that reads the rows of a hierarchy table or complex hierarchy
 * group reached through links, wrapping an ILinkReader that owns the link queue and id sets. The
 * constructor fills the shared link queue from the wrapped reader's slave and master ids, and
 * ExecuteNextQuery hands each step back to that reader. BuildSelectQuery then restricts the
 * hierarchy rows either by the current batch in that queue or by a linked-objects subquery. It can
 * also add a filter join, and it returns null with _returnEmpty set when nothing can match.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal abstract class BaseLinkComplexHierarchyLinkReader : BaseReferenceDataReader
	{
		private readonly ILinkReader _reader;

		/// <summary>
		/// The reader must also be a BaseReferenceDataReader, because the base constructor gets it
		/// through a direct cast.
		/// </summary>
		protected BaseLinkComplexHierarchyLinkReader(ILinkReader reader)
			: base((BaseReferenceDataReader)reader)
		{
			_reader = reader;
			LinkReaderQueries.BuildQueue(_reader.LinksQueue, _reader.ResultSlaveIds, _reader.MasterIds);
		}

		internal override bool ExecuteNextQuery()
		{
			return _reader.ExecuteNextQuery();
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			Aliases.Clear();

			var parentGroup = GroupsGateway.GetParameterGroup(GroupIdCore, true);

			// Only a group that is neither a hierarchy table nor a complex hierarchy is rejected,
			// because both inequalities must hold.
			if (
				parentGroup.GroupType != ParameterGroupType.HierarchyTable &&
				parentGroup.HierarchyType != ParameterGroupHierarchyType.Complex
				)
			{
				_returnEmpty = true;
				return null;
			}

			var group = GroupsGateway.GetHierarchyGroup(GroupIdCore, true);

			var query = SelectQueryBuilder.Create(group, Alias(group), Database).WithContext();

			query.EncryptionSupported = GroupsGateway.EncryptionSupported;

			AddDigitalStructureCte(parentGroup, query, null);

			var dataSet = DataSet;

			var key = group.Key.Id;

			var dataTable = dataSet.Find(key.ToString());

			if (dataTable is null)
			{
				// A group with 5 parameters gets a capacity of 14.
				var tableCapacity = 9 + group.Parameters.Count;
				dataTable = AddTable(group, tableCapacity);
			}
			else
			{
				// A reused table is emptied and its read action dropped, so the read action built
				// further down points at the fresh query.
				dataTable.Clear();
				dataTable.RowCount = 0;
				_readActions = null;
			}

			if (Settings.Filter?.Terms?.Items?.Count > 0)
			{
				if (ElseGroupInFilter is null)
				{
					ElseGroupInFilter = LoadSettingsFilterExtensions.FindTermGroup(Settings.Filter.Terms, termGroup =>
					{
						if (termGroup.IsGroup && termGroup is { } referenceTermGroup)
						{
							if (referenceTermGroup.ItemType == TermGroupItemType.Default)
							{
								return referenceTermGroup.Items.Any(item => item.IsGroup && item is TermGroup { Operator: LogicalOperator.ELSE });
							}
						}

						return false;
					}, true);
				}

				// Once an ELSE group has been found, each build narrows the live filter group to
				// one item of the saved clone, taken at ElseItemIndex and then incremented.
				// Successive queries therefore walk through the ELSE branches one at a time.
				if (!(ElseGroupInFilter is null && ElseGroup is null))
				{
					if (ElseGroupInFilter is null)
					{
						throw new InvalidOperationException(nameof(ElseGroupInFilter));
					}

					if (ElseGroup is null)
					{
						ElseGroup = (TermGroup)ElseGroupInFilter.Clone(new TermGroup(TermGroupItemType.Default));
					}

					ElseGroupInFilter.Items.Clear();
					ElseGroupInFilter.Items.Add(ElseGroup.Items[ElseItemIndex++]);
				}

				var searchArgs = new BuildSearchQueryArgs
				{
					RootQuery = query,
					MainGroup = parentGroup,
					MainQuery = query,
					Filter = Settings.Filter,
					KeyTableName = query.Alias(group),
					KeyField = query.Field(SystemFields.ObjectIdField)
				};

				var searchQueryResult = BuildSearchQuery(searchArgs);
				var searchQuery = searchQueryResult.SearchQuery;

				if (searchQueryResult.Success)
				{
					// Distinct keeps a hierarchy link that matches the filter several times from
					// multiplying rows through the inner join.
					searchQuery.Distinct = true;

					query.AddJoinQuery(searchQuery, "Filter", JoinType.Inner)
						.On
						.AddTerm(group, SystemFields.ObjectIdField, OperationType.Equal.GetOperation(), "Filter", "Ref_s_HierarchyLinkID");

					if (HasSelectRevisionTerms)
					{
						// With revision terms, rows are keyed by the filter's object id column
						// instead of by the group.
						_readActions = new RootReadAction(dataTable, "Ref_s_ObjectID", query);
					}
				}
			}

			if (_readActions is null)
			{
				_readActions = new RootReadAction(dataTable, group, query);
			}

			AddHierarchyFields(query, group);

			// The link side whose group is checked is the master side when the parent group is the
			// link's master, and the slave side otherwise.
			var groupId = GetIsMasterGroup(parentGroup, _reader.LinkGroup) ? _reader.LinkGroup.MasterGroupId : _reader.LinkGroup.SlaveGroupId;
			var group2 = GroupsGateway.GetParameterGroup(groupId, true);
			var beginEndGroup = group2.GroupType == ParameterGroupType.HierarchyTable;

			if (_reader.IsAnyReferenceLink == false && _reader.ResultSlaveIds != null)
			{
				if (beginEndGroup)
				{
					// Hierarchy-table ends are matched by object id, while other ends are matched
					// by both system id and strict object type.
					query.WithOneOfTerm(group, SystemFields.ObjectIdField, _reader.LinksQueue.Current);
				}
				else
				{
					query.WithOneOfTerm(group, SystemFields.RSystemIdField, _reader.LinksQueue.Current)
						.WithOneOfTerm(group, SystemFields.ObjectTypeStrictField, _reader.LinksQueue.Current);
				}
			}
			else
			{
				// ReturnEmpty goes through a local because a property cannot be passed by ref. The
				// value the subquery builder sets is then written back.
				var returnEmpty = _reader.ReturnEmpty;
				var objectsQuery = LinkReaderQueries.BuildLinkedObjectsSelect(parentGroup, query, false, (BaseReferenceDataReader)_reader, _reader.LinkPath, ref returnEmpty, _reader.LinksQueue, _reader.IsAnyReferenceLink, _reader.Settings.Flags.HasFlag(AdditionalFlags.WindowsClient_LinkedObjectsRecursiveSearch), _reader.MasterIds, true, out _).WithContext();
				_reader.ReturnEmpty = returnEmpty;
				if (_reader.ReturnEmpty)
				{
					_returnEmpty = true;
					return null;
				}

				if (beginEndGroup)
				{
					query.WithOneOfTerm(group, SystemFields.ObjectIdField, objectsQuery);
				}
				else
				{
					query.WithOneOfTerm(group, SystemFields.RSystemIdField, objectsQuery)
						.WithOneOfTerm(group, SystemFields.ObjectTypeStrictField, objectsQuery);
				}
			}

			AddHierarchyTerms(parentGroup, query.Where, Alias(group));
			return query;
		}

		private bool GetIsMasterGroup(ParameterGroup group, ParameterGroup linkGroup)
		{
			// An undefined link type never counts as the master side.
			if (linkGroup.LinkType == LinkType.Undefined)
			{
				return false;
			}

			if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				return group.MasterGroupId == linkGroup.MasterGroupId;
			}

			if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				// For a complex hierarchy, the link master may be either the group itself or its
				// hierarchy group.
				var complexHierarchyGroup = GroupsGateway.GetHierarchyGroup(group.Key.Id, false);
				return group.Key.Id == linkGroup.MasterGroupId || complexHierarchyGroup.Key.Id == linkGroup.MasterGroupId;
			}

			return group.Key.Id == linkGroup.MasterGroupId;
		}
	}
}
