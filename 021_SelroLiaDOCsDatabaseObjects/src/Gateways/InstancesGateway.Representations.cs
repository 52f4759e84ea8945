/*
 * Finds, repoints and removes the instance records that represent source objects, mostly by
 * building SQL through SelectQueryBuilder and DeleteQueryBuilder. AddJoinToInstanceLink is the
 * shared piece: each query that must reach an instance's source object joins the link-to-object
 * group through it and reads the far-side link field it returns. GetAltRepMainInstanceId resolves
 * the main instance of an alternative-representation group, and ReplaceRepresentation then loads
 * that main record, reuses or creates the matching instance, and rewrites its alt-rep link.
 * BuildRemoveInstancesRecord only builds a delete query for the instances system table and leaves
 * running it to the caller.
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
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

using static SelroLia.DOCs.DatabaseObjects.Fields.ObjectsInstances;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class InstancesGateway : Gateway
	{
		/// <summary>
		/// Collects ids of top-level instances (ParentID 0) linked to any of the given objects that
		/// either have no child instance or are matched by the EXISTS subquery below; an empty or
		/// null set is rejected before any query runs.
		/// </summary>
		private HashSet<int> GetStandaloneLinkedInstancesIdsToDelete(HashSet<int> updatedObjectsIds)
		{
			if (updatedObjectsIds.IsNullOrEmpty())
			{
				throw new InvalidOperationException(nameof(updatedObjectsIds));
			}

			// The inner and "linked_" aliases are derived from the base aliases so the outer
			// query, the self-join and the subquery never share an alias.
			var instanceAlias = Alias(InstanceGroup);
			var instanceLinkAlias = Alias(LinkToObjectGroup);

			var objectAlias = _innerAliasPart + instanceAlias;
			var usedInstanceAlias = "linked_" + instanceAlias;
			var objectLinkAlias = _innerAliasPart + instanceLinkAlias;

			var instancesIdsToDelete = new HashSet<int>();
			// Ids are queried in chunks no larger than the database's IN-list limit; for example,
			// 2,500 ids with a limit of 1,000 run three queries whose results are merged.
			foreach (var updatedObjectsIdsSegment in updatedObjectsIds.SplitBySegments(Database.Features.MaxInListItemsCount))
			{
				var selectQuery =
					SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database)
						.AddField(instanceAlias, SystemFields.Id)
						.WithTerm(instanceAlias, SystemFields.ParentID, OperationType.Equal, 0);
				// ReversedLink is the link column on the object side, so the IN term below filters
				// by the linked object's id rather than the instance's.
				var instanceObjectLink =
					AddJoinToInstanceLink(LinkToObjectGroup, instanceLinkAlias, InstanceGroup, selectQuery, instanceAlias)
						.ReversedLink;

				// Left outer join to possible child instances: when a top-level instance has no
				// child, the "linked_" columns come back null, which the OR block below tests for.
				var objectJoin = selectQuery.AddJoin(InstanceGroup, usedInstanceAlias, SelroLia.DOCs.Database.Select.JoinType.LeftOuter);
				objectJoin.On.AddTerm(usedInstanceAlias, SystemFields.ParentID, OperationType.Equal, instanceAlias, SystemFields.Id);
				// Children are matched only within the same structure type when the source group
				// distinguishes structure types.
				if (SourceGroup.SupportsStructureTypes)
				{
					objectJoin.On.AddTerm(usedInstanceAlias, SystemFields.StructureTypeID, OperationType.Equal, instanceAlias, SystemFields.StructureTypeID);
				}

				selectQuery.WithOneOfTerm(
					instanceLinkAlias,
					instanceObjectLink,
					updatedObjectsIdsSegment);

				// Subquery returning a constant 1 for any non-top-level instance linked to one of
				// this segment's objects; with structure types it is correlated to the outer
				// instance by StructureTypeID.
				var linkedToRepresentationObjectsIdsQuery =
					SelectQueryBuilder.Create(InstanceGroup, objectAlias, Database)
                        .AddValueField(1)
						.WithTerm(objectAlias, SystemFields.ParentID, OperationType.NotEqual, 0)
						.WithTermIf(
							SourceGroup.SupportsStructureTypes,
							Field(objectAlias, SystemFields.StructureTypeID), OperationType.Equal,
							Field(instanceAlias, SystemFields.StructureTypeID));
				var linkedToRepresentationObjectsIdsQueryInstanceObjectLink =
					AddJoinToInstanceLink(LinkToObjectGroup, objectLinkAlias, InstanceGroup, linkedToRepresentationObjectsIdsQuery, objectAlias)
						.ReversedLink;

				linkedToRepresentationObjectsIdsQuery.WithOneOfTerm(
					objectLinkAlias,
					linkedToRepresentationObjectsIdsQueryInstanceObjectLink,
					updatedObjectsIdsSegment);

				// The OR block makes either condition sufficient: a matching linked child instance
				// exists, or the left join found no child at all.
				var where = selectQuery.Where.AddBlock(LogicalOperatorType.Or);
				where.AddOneOfExistsTerm(linkedToRepresentationObjectsIdsQuery);
				where.AddTerm(usedInstanceAlias, SystemFields.Id, OperationType.Is, Database.ValuesManager.NullValueString);

				var segmentInstancesIdsToDelete = selectQuery.Get<HashSet<int>>(true);
				// Segments that return nothing are skipped, so the result is an empty set when no
				// segment matches.
				if (!segmentInstancesIdsToDelete.IsNullOrEmpty())
				{
					instancesIdsToDelete.AddRange(segmentInstancesIdsToDelete);
				}
			}

			return instancesIdsToDelete;
		}

        /// <summary>
        /// Points the main instance of an alt-rep group at the instance for the requested source
        /// object representation, reusing an existing instance under the same parent and hierarchy
        /// link or creating one. Returns 0 when nothing changes, otherwise the id of the instance
        /// now in use, which can be the main instance itself.
        /// </summary>
        public int ReplaceRepresentation(int instanceId, int sourceObjectRepresentationId)
        {
            if (!SupportsAltReps(SourceGroup))
            {
                throw new InvalidOperationException();
            }

            // Values below 1 mean the instance's source object and the requested representation
            // were not found in the same non-empty alt-rep group.
            var mainInstanceId = GetAltRepMainInstanceId(instanceId, sourceObjectRepresentationId);
            if (mainInstanceId < 1)
            {
                throw new InvalidOperationException(nameof(mainInstanceId));
            }

            var linkToAltRep = this.LinkToAltRep;
            if (linkToAltRep == null)
            {
                throw new InvalidOperationException(nameof(linkToAltRep));
            }
            var instancesAltRepGroupGuidParameter = this.InstancesAltRepGroupGuidParameter;
            if (instancesAltRepGroupGuidParameter == null)
            {
                throw new InvalidOperationException(nameof(instancesAltRepGroupGuidParameter));
            }

            // The main record is loaded with its object, hierarchy and alt-rep links plus the
            // group GUID parameter, since every later step reads one of these from it.
            var mainInstanceRecordLoadSettings =
                new DataLoadSettings(this.InstanceGroup)
                {
                    Links = new List<LoadParameters>(3)
                    {
                        new LoadParameters()
                        {
                            GroupId = this.LinkToObjectGroup.Key.Id,
                        },
                        new LoadParameters()
                        {
                            GroupId = this.LinkToHierarchyGroup.Key.Id,
                        },
                        new LoadParameters()
                        {
                            GroupId = linkToAltRep.Key.Id,
                        },
                    },
                    LoadParameters = new LoadParameters()
                    {
                        Parameters = new List<int>(1)
                        {
                            instancesAltRepGroupGuidParameter.Key.Id,
                        },
                    },
                };

            var mainInstanceRecord =
                this.InstanceReferenceGateway.GetRecords(new[] { mainInstanceId }, mainInstanceRecordLoadSettings)?.GetObjects()?.SingleOrDefault();
            if (mainInstanceRecord == null)
            {
                throw new InvalidOperationException(nameof(mainInstanceRecord));
            }

            // A missing alt-rep link yields 0, meaning the main instance currently shows its own
            // source object; SingleOrDefault throws if a link holds several objects.
            var mainInstanceCurrentSourceObjectRepresentationId =
                mainInstanceRecord.Links.SingleOrDefault(x => x.GroupId == linkToAltRep.Key.Id)?.Objects?.SingleOrDefault() ?? 0;
            var hierarchyLinkId =
                mainInstanceRecord.Links.SingleOrDefault(x => x.GroupId == this.LinkToHierarchyGroup.Key.Id)?.Objects?.SingleOrDefault() ?? 0;
            if (hierarchyLinkId == 0)
            {
                throw new InvalidOperationException(nameof(hierarchyLinkId));
            }

            var mainInstanceRecordSourceObjectId = mainInstanceRecord.Links.SingleOrDefault(x => x.GroupId == this.LinkToObjectGroup.Key.Id)?.Objects?.SingleOrDefault() ?? 0;
            if (mainInstanceRecordSourceObjectId == 0)
            {
                throw new ArgumentNullException(nameof(mainInstanceRecordSourceObjectId));
            }

            // No alt-rep is set and the requested representation is already the main instance's
            // own source object, so there is nothing to change.
            if (mainInstanceCurrentSourceObjectRepresentationId == 0 && mainInstanceRecordSourceObjectId == sourceObjectRepresentationId)
            {
                return 0;
            }

            // Linked instances are loaded with parent and hierarchy data so an existing instance
            // in the main instance's exact position can be reused.
            var requiredAltRepSourceObjectData =
                LoadSourceObjectsData(
                    new[] { sourceObjectRepresentationId },
                    new LoadSourceObjectDataContext()
                    {
                        LoadLinkedInstances = true,
                        LoadLinkedInstancesContext = new LoadLinkedInstancesContext()
                        {
                            LoadParentId = true,
                            LoadInstanceLinkedHierarchy = true,
                        },
                    },
                    mainInstanceRecord.StructureTypeId)
                    ?.SingleOrDefault();
            if (requiredAltRepSourceObjectData == null)
            {
                throw new InvalidOperationException(nameof(requiredAltRepSourceObjectData));
            }

            // An instance qualifies only with the same parent and the same hierarchy link as the
            // main one; when the requested object is the main's own source object, this is the
            // main instance itself.
            var linkedInstanceSuitableForMainInstance =
                requiredAltRepSourceObjectData.LinkedInstancesDatas.SingleOrDefault(x => x.ParentID == mainInstanceRecord.ParentId && x.HierarchyLinkId == hierarchyLinkId);

            var requiredInstanceId = linkedInstanceSuitableForMainInstance?.ObjectId ?? 0;
            // The requested representation is already the current alt-rep, so no update is
            // written.
            if (requiredInstanceId != 0 && requiredInstanceId == mainInstanceCurrentSourceObjectRepresentationId)
            {
                return 0;
            }

            var instanceMainRecordAltRepGroupGuidParameter = mainInstanceRecord.Parameters.SingleOrDefault(x => x.ParameterId == this.InstancesAltRepGroupGuidParameter.Key.Id);
            if (instanceMainRecordAltRepGroupGuidParameter == null)
            {
                throw new ArgumentNullException(nameof(instanceMainRecordAltRepGroupGuidParameter));
            }

            // A main instance is the one whose group GUID equals its own GUID, so the parameter is
            // forced to that value before the record is saved.
            var mainInstanceAltRepGroupGuid = (Guid)instanceMainRecordAltRepGroupGuidParameter.Value;
            if (mainInstanceAltRepGroupGuid != mainInstanceRecord.Key.Guid)
            {
                instanceMainRecordAltRepGroupGuidParameter.Value = mainInstanceRecord.Key.Guid;
            }

            // The existing alt-rep link is queued for removal first; the new one, if any, is added
            // after the target instance is known.
            mainInstanceRecord.AddDeletedLink(linkToAltRep.Key.Id, mainInstanceCurrentSourceObjectRepresentationId);

            // No instance exists yet in this position, so one is created from the source object
            // data under the main instance's parent and tied to its group by the main's GUID.
            if (linkedInstanceSuitableForMainInstance == null)
            {
                // The child tree is read before the instance is built so ChildrenData is filled
                // for the child loop below.
                var requiredAltRepSourceObjectDataChildrenFilled = requiredAltRepSourceObjectData.HasChildren;
                if (requiredAltRepSourceObjectDataChildrenFilled)
                {
                    ReadSourceObjectChildrenTree(requiredAltRepSourceObjectData, null);
                }
                requiredAltRepSourceObjectData.StructureTypeId = mainInstanceRecord.StructureTypeId;
                requiredAltRepSourceObjectData.HierarchyLinkID = hierarchyLinkId;

                var mainInstanceRecordChild =
                    this.CreateReferenceObjectDataForInstance(
                        new InstanceCreationData(
                            requiredAltRepSourceObjectData,
                            mainInstanceRecord.ParentId)
                        {
                            InstanceAltRepGroupGuid = mainInstanceRecord.Key.Guid,
                        });
                // The new instance must be stored first because its id becomes the parent of the
                // child instances.
                requiredInstanceId = this.InstanceReferenceGateway.AddRecord(mainInstanceRecordChild)?.Id ?? 0;

                var instanceRecordChildren = new ReferenceDataObjectCollection();
                if (!requiredAltRepSourceObjectData.ChildrenData.IsNullOrEmpty())
                {
                    foreach (var childSourceObjectData in requiredAltRepSourceObjectData.ChildrenData)
                    {
                        instanceRecordChildren.AddRange(this.CreateInstancesParentObjects(new InstanceCreationData(childSourceObjectData, requiredInstanceId)));
                    }
                }

                this.InstanceReferenceGateway.AddRecords(instanceRecordChildren);
            }

            // When the main instance's own source object was chosen, requiredInstanceId equals
            // mainInstanceId and no link is added, so the main reverts to itself after the old
            // link is deleted.
            if (requiredInstanceId != mainInstanceId)
            {
                mainInstanceRecord.AddLink(linkToAltRep.Key.Id, requiredInstanceId);
            }
            this.InstanceReferenceGateway.UpdateRecord(mainInstanceRecord);

            return requiredInstanceId;
        }

        /// <summary>
        /// Returns the main instance id for instanceId's alt-rep group: the instance's own id when
        /// its group GUID is empty or equals its own GUID, otherwise the id of the instance whose
        /// group GUID equals its own GUID. The row is returned only when sourceObjectAltRepId
        /// shares a non-empty nomenclature alt-rep group GUID with the instance's source object.
        /// </summary>
        private int GetAltRepMainInstanceId(int instanceId, int sourceObjectAltRepId)
        {
            var instanceAlias = Alias(InstanceGroup);
            var altRepInstanceAlias = _innerAliasPart + instanceAlias;
            var sourceObjectAltRepIdInstanceLinkAlias = Alias(LinkToObjectGroup);
            var sourceObjectAlias = Alias(SourceGroup);
            var sourceObjectAltRepAlias = _innerAliasPart + sourceObjectAlias;

            // EXISTS subquery tying the requested representation to the instance's source object:
            // same non-empty nomenclature alt-rep group GUID, correlated through the joined source
            // object alias.
            var sourceObjectAltRepIdsQuery = SelectQueryBuilder.Create(SourceGroup, sourceObjectAltRepAlias, Database)
                .AddValueField(1)
                .WithTerm(sourceObjectAltRepAlias, SystemFields.Id, OperationType.Equal, sourceObjectAltRepId)
                .WithTerm(sourceObjectAltRepAlias, NomenclatureAltRepGroupGuidParameter, OperationType.NotEqual, Database.Escape(Guid.Empty))
                .WithTerm(Field(sourceObjectAltRepAlias, NomenclatureAltRepGroupGuidParameter), OperationType.Equal, Field(sourceObjectAlias, NomenclatureAltRepGroupGuidParameter));

            var selectQuery = SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database)
                .WithTerm(instanceAlias, SystemFields.Id, OperationType.Equal, instanceId);

            // Scalar subquery for the group's main instance: same group GUID as the outer instance
            // and a group GUID equal to its own GUID.
            var mainInstanceSelectQuery =
                SelectQueryBuilder.Create(InstanceGroup, altRepInstanceAlias, Database)
                    .AddField(altRepInstanceAlias, SystemFields.Id)
                    .WithTerm(Field(altRepInstanceAlias, InstancesAltRepGroupGuidParameter), OperationType.Equal, Field(instanceAlias, InstancesAltRepGroupGuidParameter))
                    .WithTerm(Field(altRepInstanceAlias, InstancesAltRepGroupGuidParameter), OperationType.Equal, Field(altRepInstanceAlias, SystemFields.Guid));

            // The CASE gives the outer instance's own id when it is ungrouped or is itself the
            // main, otherwise the escaped main-instance subquery wrapped in parentheses.
            var caseField = CaseFieldBuilder.BuildTemplate(selectQuery);
            caseField
                .When(
                    new TermBlock(
                            selectQuery,
                            LogicalOperatorType.Or,
                            string.Empty,
                            string.Empty)
                    {
                            new Term(Field(instanceAlias, InstancesAltRepGroupGuidParameter), OperationType.Equal, Database.Escape(Guid.Empty)),
                            new Term(Field(instanceAlias, InstancesAltRepGroupGuidParameter), OperationType.Equal, Field(instanceAlias, SystemFields.Guid))
                    })
                .Then(Field(instanceAlias, SystemFields.Id))
                .Else(string.Format("({0})", Database.Escape(mainInstanceSelectQuery)));

            selectQuery.AddCaseField(caseField);

            selectQuery.Where.AddOneOfExistsTerm(sourceObjectAltRepIdsQuery);

            // The inner join through the object link and then to SourceGroup provides the
            // source-object alias that the EXISTS subquery correlates against.
            var instanceObjectLink =
                AddJoinToInstanceLink(
                    LinkToObjectGroup,
                    sourceObjectAltRepIdInstanceLinkAlias,
                    InstanceGroup,
                    selectQuery,
                    instanceAlias)
                .ReversedLink;

            selectQuery
                .AddJoin(SourceGroup, sourceObjectAlias, SelroLia.DOCs.Database.Select.JoinType.Inner)
                .On
                .AddTerm(sourceObjectAlias, SystemFields.Id, OperationType.Equal, sourceObjectAltRepIdInstanceLinkAlias, instanceObjectLink);

            return selectQuery.ExecuteInt(true);
        }

        /// <summary>
        /// Joins a link table to mainQuery on the instance id and reports which link column points
        /// at the instance (ObjectLink) and which points at the other side (ReversedLink). Unless
        /// addLinkToManyTerms is false, link-to-many conditions are added to blockToAddTerms,
        /// defaulting to mainQuery's WHERE.
        /// </summary>
        internal static (LinkSystemFields ObjectLink, LinkSystemFields ReversedLink, Join Join) AddJoinToInstanceLink(
            ParameterGroup link,
            string linkAlias,
            ParameterGroup instanceGroup,
            SelectQueryBuilder mainQuery,
            string mainQueryAlias,
            SelroLia.DOCs.Database.Select.JoinType joinType = SelroLia.DOCs.Database.Select.JoinType.Inner,
            bool addLinkToManyTerms = true,
            TermBlock blockToAddTerms = null)
        {
            if (addLinkToManyTerms && blockToAddTerms == null)
            {
                blockToAddTerms = mainQuery.Where;
            }

            // Direction decides the columns: when the link's master group is the instance group,
            // the instance sits in MasterID and the linked object in SlaveID, and the reverse
            // otherwise.
            var forward = link.MasterGroupId == instanceGroup.Key.Id;
            LinkSystemFields thisGroupLinkSystemField, instanceGroupLinkSystemField;
            if (forward)
            {
                thisGroupLinkSystemField = LinkSystemFields.MasterID;
                instanceGroupLinkSystemField = LinkSystemFields.SlaveID;
            }
            else
            {
                thisGroupLinkSystemField = LinkSystemFields.SlaveID;
                instanceGroupLinkSystemField = LinkSystemFields.MasterID;
            }
            var join = mainQuery.AddJoin(link, linkAlias, joinType);
            join.On.AddTerm(mainQueryAlias, SystemFields.Id, OperationType.Equal, linkAlias, thisGroupLinkSystemField);

            if (addLinkToManyTerms)
            {
                DataObjectReader.AddLinkToManyConditionsTerms(
                    link,
                    linkAlias,
                    forward,
                    blockToAddTerms,
                    LinkSystemFields.MasterID);
            }

            return (thisGroupLinkSystemField, instanceGroupLinkSystemField, join);
        }

        /// <summary>
        /// Builds, without running, a delete of ObjectsInstances rows for the group: matched on
        /// MasterReferenceID when it is the source group, otherwise on InstancesReferenceID.
        /// </summary>
        public static Query BuildRemoveInstancesRecord(ParameterGroup currentGroup, DatabaseGateway database, bool sourceGroup)
		{
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.ObjectsInstances, database);

			if (sourceGroup)
			{
				query.WithTerm(MasterReferenceID, OperationType.Equal, currentGroup.Key.Id);
			}
			else
			{
				query.WithTerm(InstancesReferenceID, OperationType.Equal, currentGroup.Key.Id);
			}

			return query;
		}
	}
}
