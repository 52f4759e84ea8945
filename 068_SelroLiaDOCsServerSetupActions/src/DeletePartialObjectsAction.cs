/*
 * Removes rows whose ObjectState is 4, together with the link and cross-link rows that point at
 * them, for every reference parameter group that has an existing table. For each non-link group in
 * that group's tree, it reads the IDs of rows with ObjectState 4 and ActualVersion 1. It then
 * queues link deletes in the non-one-to-many link groups on either side, a cross-link delete, and
 * finally the object delete. All queries for one root group run together in a single batch, with
 * the link deletes queued before the object delete.
 */
#nullable disable

using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class DeletePartialObjectsAction : SetupAction
    {
        private static readonly TableExistCache _cache = TableExistCache.Instance;

        protected override void Run(DatabaseSession session)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var parameterGroups = parameterGroupsGateway.GetAllParameterGroups(true, false, true);

            foreach (var parameterGroup in parameterGroups.FindAll(g => g.GroupType == ParameterGroupType.Reference))
            {
                // Skips a group with no table name or a missing table, since neither the tree walk
                // nor any delete could target it.
                if (string.IsNullOrEmpty(parameterGroup.TableName) || !TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
                {
                    continue;
                }

                // Uses one batch per root group, executed after every tree item has been
                // processed. Execute is called even when no item queued anything.
                var batch = new Batch(Database);

                var parameterTreeInfo = parameterGroupsGateway.GetParameterGroupTree(parameterGroup.Key.Id, LoadChildParameterGroupsMode.All);
                // Link groups are skipped here; they are handled below as the link tables of the
                // data groups they join.
                foreach (var treeItemParameterGroup in parameterTreeInfo.FindAll(p => p.GroupType != ParameterGroupType.Link))
                {
                    if (!_cache.CheckTableExists(Database, treeItemParameterGroup.TableName))
                    {
                        continue;
                    }

                    // Reads only the IDs of rows in state 4 with ActualVersion 1. These IDs drive
                    // every link and cross-link delete for this group.
                    var partialObjectsJoins = SelectQueryBuilder.Create(treeItemParameterGroup, Database)
                        .AddField(SystemFields.ObjectId)
                        .WithTerm(SystemFields.ObjectState, OperationType.Equal, 4)
                        .WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1)
                        .Get<List<int>>(false);

                    // When no rows match, nothing is queued for this group, including its object
                    // delete.
                    if (partialObjectsJoins.Count == 0)
                    {
                        continue;
                    }

                    // For each non-one-to-many link group whose MasterGroupId is this group, it
                    // queues a delete by SlaveID. The next loop does the same for link groups
                    // whose SlaveGroupId is this group, deleting by MasterID.
                    foreach (var parameterGroupForLinkWithMaster in parameterTreeInfo.FindAll(p => p.GroupType == ParameterGroupType.Link 
                        && p.MasterGroupId == treeItemParameterGroup.Key.Id && p.LinkType != LinkType.OneToMany))
                    {
                        var deleteLinkWithMaster = DeleteQueryBuilder.Create(parameterGroupForLinkWithMaster, Database)
                            .WithOneOfTerm(LinkSystemFields.SlaveID, partialObjectsJoins);

                        batch.AddQuery(deleteLinkWithMaster);
                    }

                    foreach (var parameterGroupForLinkWithSlave in parameterTreeInfo.FindAll(p => p.GroupType == ParameterGroupType.Link
                        && p.SlaveGroupId == treeItemParameterGroup.Key.Id && p.LinkType != LinkType.OneToMany))
                    {
                        var deleteLinkWithSlave = DeleteQueryBuilder.Create(parameterGroupForLinkWithSlave, Database)
                            .WithOneOfTerm(LinkSystemFields.MasterID, partialObjectsJoins);

                        batch.AddQuery(deleteLinkWithSlave);
                    }

                    // The cross-link delete ORs two blocks. Take group 7 with IDs {10, 11}: a row
                    // with SlaveGroupID 7 and SlaveID 10 matches, and so does a row with
                    // MasterGroupID 7 and MasterID 11. A row with SlaveGroupID 7 and SlaveID 12
                    // does not match.
                    var deleteCrossLinks = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database);

                    var crossLinksBlock = deleteCrossLinks.Where.AddBlock(LogicalOperatorType.Or);

                    var directBlock = crossLinksBlock.AddBlock();
                    directBlock.AddTerm(CrossLinks.SlaveGroupID, OperationType.Equal, treeItemParameterGroup.Key.Id);
                    directBlock.AddOneOfTerm(LinkSystemFields.SlaveID, partialObjectsJoins);

                    var invertedBlock = crossLinksBlock.AddBlock();
                    invertedBlock.AddTerm(CrossLinks.MasterGroupID, OperationType.Equal, treeItemParameterGroup.Key.Id);
                    invertedBlock.AddOneOfTerm(LinkSystemFields.MasterID, partialObjectsJoins);

                    batch.AddQuery(deleteCrossLinks);

                    // This delete matches every row with ObjectState 4, whatever its
                    // ActualVersion, rather than the ID list used for the links.
                    var deleteObjects = DeleteQueryBuilder.Create(treeItemParameterGroup, Database)
                        .WithTerm(SystemFields.ObjectState, OperationType.Equal, 4);

                    batch.AddQuery(deleteObjects);
                }

                batch.Execute();
            }
        }
    }
}
