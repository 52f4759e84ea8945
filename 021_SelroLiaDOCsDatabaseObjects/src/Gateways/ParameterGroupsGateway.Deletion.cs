/*
 * Deletes a parameter group and its whole subtree of child groups from the database in one batch.
 * It then clears the related caches and writes a structure log event. DeleteParameterGroupFromDB
 * first handles the object-instances pairing and walks the tree, adding per-group drops and
 * deletes. It then adds set-based deletes keyed by the collected group ids and guids, executes
 * everything at once, and only afterwards updates the access-rights and child-object caches.
 * BuildDropGroupExtendedParametersBatch and BuildDeleteSigningParametersQuery contribute queries
 * to that batch. The static Fill and Merge helpers attach loaded parameters and indexes to groups,
 * merging into existing collections rather than replacing them.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Model.Access;
using Index = SelroLia.DOCs.Data.Index;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
	{
    protected bool DeleteParameterGroupFromDB(ParameterGroup deletingGroup, int groupId, out IReadOnlyCollection<Guid> deletedParameterGroups)
      {
          // The out value is set before any work, so the early false return still hands the caller
          // an empty, non-null collection.
          deletedParameterGroups = Array.Empty<Guid>();

          using (new DatabaseSession(Database))
            {
              // Every query below is only collected here; nothing reaches the database until
              // batch.Execute near the end, so the order of AddQuery calls is the order the
              // statements run.
              Batch batch = new Batch(Database);

              // A group that owns object instances first has its linked instances reference group
              // deleted through a separate DeleteParameterGroup call, which runs immediately
              // rather than through this batch.
              if (deletingGroup.SupportsObjectsInstances)
              {
                  LoadObjectsInstancesData(deletingGroup);

                  if (deletingGroup.ObjectsInstancesData != null)
                    DeleteParameterGroup(deletingGroup.ObjectsInstancesData.InstancesReferenceID, false);
              }
              else if (deletingGroup.IsObjectsInstancesImpl)
              {
                  batch.AddQuery(InstancesGateway.BuildRemoveInstancesRecord(deletingGroup, Database, false)); // ТАБЛИЦА INSTANCES

                  LoadObjectsInstancesData(deletingGroup);

                  if (deletingGroup.ObjectsInstancesData != null)
                  {
            // A missing master group is treated as an inconsistency and aborts the deletion with
            // an exception before anything in the batch runs.
            var masterGroup = GetParameterGroup(deletingGroup.ObjectsInstancesData.MasterReferenceID, true) ??
                      throw new System.InvalidOperationException(nameof(GetParameterGroup));

          masterGroup.SupportsObjectsInstances = false;

                      // ТАБЛИЦА PARAMETERGROUPS
                    var query = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                      .SetFieldValue(Fields.ParameterGroups.SupportsObjectsInstances, 0)
                      .WithTerm(Fields.ParameterGroups.PK, OperationType.Equal, deletingGroup.ObjectsInstancesData.MasterReferenceID);

                      batch.AddQuery(query);
                  }
              }

              // Loads the group with all its child groups; the key carries only the numeric id,
              // with an empty guid.
              ParameterGroupCollection parameterGroups = GetParameterGroupTree(new GuidKey(groupId, Guid.Empty),
                LoadChildParameterGroupsMode.All, true);

              // If the tree is empty, the method returns without executing the batch, so any
              // instances queries added above are dropped. The instances group deleted at the
              // start stays deleted.
              if (parameterGroups.Count == 0)
                  return false;

              List<int> hierarchyGroupsToRemove = new List<int>();
              // The loop then walks the groups in the reverse of the order the tree load returned
              // them.
              parameterGroups.Reverse();
              // Link groups are kept only while their activity status is Normal; every other group
              // type is always kept. The filter is a lazy LINQ query, so each later enumeration of
              // ordGroups re-runs it over the reversed collection.
              var ordGroups = parameterGroups.Where(x => x.GroupType != ParameterGroupType.Link || (x.ActivityStatus == GroupActivityStatus.Normal));
              foreach (ParameterGroup group in ordGroups)
              {
                  BuildDropGroupExtendedParametersBatch(group, batch);

                  // Groups with a log table get that table dropped as well.
                  string logTable = group.LogDataTableName;
                  if (!String.IsNullOrEmpty(logTable))
                  {
                      DropTableQueryBuilder drop = new DropTableQueryBuilder(Table(logTable), Database, false, true);
                      batch.AddQuery(drop);
                  }

                  if (group.HierarchyType == ParameterGroupHierarchyType.Complex ||
                      group.HierarchyType == ParameterGroupHierarchyType.Complex)
                  {
                    // Ids collected here are used only after the batch succeeds, to clear
                    // access-rights and child-object cache entries.
                    hierarchyGroupsToRemove.Add(group.Key.Id);
                  }

                  // AnyReference links keep their data in CROSSLINKS keyed by link id, so only
                  // those rows are deleted. Other groups delete their own table data and every
                  // cross link where they are master or slave.
                  if (group.IsLink && group.LinkType == LinkType.AnyReference)
                  {
                      // ТАБЛИЦА CROSSLINKS
                      var query = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database)
                        .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, group.Key.Id);

                      batch.AddQuery(query);
                  }
                  else
                  {
                      // A group without a table name gets none of the deletes below. The continue
                      // also skips the cache removal at the end of this iteration.
                      if (String.IsNullOrEmpty(group.TableName))
                          continue;

                      batch.AddQuery((new DeleteParameterGroupQuery(group, Database)));

                      // ниже хардкод, крайне не желательно так делать в архитектурном плане
                      if (group.Key.Guid == SystemParameterGroups.ProductsStructures)
                      {
                          // Deleting the products structures group also drops the exclusions
                          // table. It removes nomenclature hierarchy rows whose TypePosition is
                          // not 0.
                          batch.AddQuery(new DropTableQueryBuilder(Table(SystemTables.ProductsStructuresExclusions), Database, false, true));

                          var nomenclatureHierarchy = GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);
                          if (nomenclatureHierarchy != null)
                          {
                            var updateQuery = DeleteQueryBuilder.Create(nomenclatureHierarchy, Database)
                              .WithTerm(SystemFields.TypePosition, OperationType.NotEqual, 0);

                              batch.AddQuery(updateQuery);
                          }
                      }

                      DeleteQueryBuilder query2 = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database);
                      // The OR block matches a cross link whose master or slave group is this
                      // group.
                      TermBlock termBlock = query2.Where.AddBlock(LogicalOperatorType.Or);
                      termBlock.AddTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, group.Key.Id);
                      termBlock.AddTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, group.Key.Id);
                      batch.AddQuery(query2);
                  }

                  // Cache entries are removed as each group is queued, before the batch has run.
                  ParameterGroupCache.Remove(group.Key.Id);
                  GroupClassesCache.Clear();
              }

              // parameterGroupIds covers every group that passed the filter, including those
              // skipped by the continue. guids is materialized and is later returned through the
              // out parameter.
              IEnumerable<int> parameterGroupIds = ordGroups.Select(group => group.Key.Id);
              System.Guid[] guids = ordGroups.Select(group => group.Key.Guid).ToArray();

              // Subquery selecting the classes of the deleted groups; it feeds the class groups,
              // class children and class masters deletes. Those deletes are queued before the
              // Classes rows are deleted, so the subquery still finds them.
              var classesWithGroupIdQuery = SelectQueryBuilder.Create(SystemTables.Classes, Database)
                .AddField(Fields.Classes.PK)
                .WithOneOfTerm(Fields.Classes.GroupID, parameterGroupIds);

              var paramRangesQuery = SelectQueryBuilder.Create(SystemTables.Parameters, Database)
                .AddField(Fields.Parameters.RangeID)
                .WithOneOfTerm(Fields.Parameters.GroupID, parameterGroupIds);

              // Deletes the parameter ranges referenced by any parameter of the deleted groups,
              // selected through the Parameters subquery.
              var parameterRangesQuery = DeleteQueryBuilder.Create(SystemTables.ParameterRanges, Database)
                .WithOneOfTerm(Fields.ParameterRanges.PK, paramRangesQuery);

              batch.AddQuery(parameterRangesQuery);

              var parameterGroupsQuery = DeleteQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .WithOneOfTerm(Fields.ParameterGroups.PK, parameterGroupIds);

              batch.AddQuery(parameterGroupsQuery);

              // Surviving groups that point to a deleted group as master or slave get that
              // reference reset to 0 instead of being deleted.
              var parameterGroups1 = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .SetFieldValue(Fields.ParameterGroups.MasterGroupID, 0)
                .WithOneOfTerm(Fields.ParameterGroups.MasterGroupID, parameterGroupIds);

              batch.AddQuery(parameterGroups1);

              var parameterGroups2 = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .SetFieldValue(Fields.ParameterGroups.SlaveGroupID, 0)
                .WithOneOfTerm(Fields.ParameterGroups.SlaveGroupID, parameterGroupIds);

              batch.AddQuery(parameterGroups2);

              var deleteRefCatalogItems = DeleteQueryBuilder.Create(SystemTables.ReferenceCatalogItems, Database)
                .WithOneOfTerm(Fields.ReferenceCatalogItems.GroupID, parameterGroupIds);

              batch.AddQuery(deleteRefCatalogItems);

              // With OR, a class-group row goes if its group guid is one of the deleted groups or
              // its class belongs to one of them.
              var classGroupQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, Database);
              classGroupQuery.Where.LogicalOperator = LogicalOperatorType.Or;
              classGroupQuery.Where.AddOneOfTerm(Fields.ClassGroups.GroupGuid, guids);
              classGroupQuery.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, classesWithGroupIdQuery);

              batch.AddQuery(classGroupQuery);

              var classChildrensQuery = DeleteQueryBuilder.Create(SystemTables.ClassChildren, Database)
                .WithOneOfTerm(Fields.ClassChildren.ClassID, classesWithGroupIdQuery);

              batch.AddQuery(classChildrensQuery);

              var classMasterQuery = DeleteQueryBuilder.Create(SystemTables.ClassMasters, Database)
                .WithOneOfTerm(Fields.ClassMasters.ClassID, classesWithGroupIdQuery);

              batch.AddQuery(classMasterQuery);

              var classQuery = DeleteQueryBuilder.Create(SystemTables.Classes, Database)
                .WithOneOfTerm(Fields.Classes.GroupID, parameterGroupIds);

              batch.AddQuery(classQuery);

              var signaturesQuery = DeleteQueryBuilder.Create(SystemTables.Signatures, Database)
                .SetQueryName("CC089DB5-FDBB-4176-8ABA-08444843C989")
                .WithOneOfTerm(Fields.Signatures.ReferenceID, parameterGroupIds);

              batch.AddQuery(signaturesQuery);

              // Distinct list of changelist ids that still have objects. With Not set on the IN
              // term, the delete removes every changelist not in that list, meaning changelists
              // left empty.
              var querySelectChangelists = SelectQueryBuilder.Create(SystemTables.ChangelistObjects, Database)
                .AddField(Fields.ChangelistObjects.ChangelistID);

              querySelectChangelists.Distinct = true;

              var queryEmptyChangelists = DeleteQueryBuilder.Create(SystemTables.Changelists, Database);
              queryEmptyChangelists.Where.AddOneOfTerm(Fields.Changelists.PK, querySelectChangelists).Not = true;

              batch.AddQuery(queryEmptyChangelists);

        // ТАБЛИЦА SETTINGS
        var settings = SelectQueryBuilder.Create(SystemTables.Settings, "stg", Database);
        // The settings subquery uses the "stg" alias and selects the guids of settings bound to
        // the deleted groups. The three trailing flags are passed through to AddOneOfTerm as they
        // stand.
        settings.AddField("stg", Fields.Settings.Guid);
        settings.Where.AddOneOfTerm(Field("stg", Fields.Settings.GroupID), parameterGroupIds, false, false, true);

        // Default views are deleted through the settings subquery, so this must be queued before
        // the settings rows themselves are deleted.
        var deleteDefaultSettingsQuery = DeleteQueryBuilder.Create(SystemTables.SettingsDefaultViews, Database)
                  .WithOneOfTerm(Fields.SettingsDefaultViews.SettingsGuid, settings);

              batch.AddQuery(deleteDefaultSettingsQuery);

              var deleteSettingsQuery = DeleteQueryBuilder.Create(SystemTables.Settings, Database)
                .WithOneOfTerm(Fields.Settings.GroupID, parameterGroupIds);

              batch.AddQuery(deleteSettingsQuery);

              var deleteDialogLinkQuery = DeleteQueryBuilder.Create(SystemTables.DialogGroups, Database)
                .WithOneOfTerm(Fields.DialogGroups.GeneratedForGroupID, parameterGroupIds);

              batch.AddQuery(deleteDialogLinkQuery);

              var deleteDialogPageQuery = DeleteQueryBuilder.Create(SystemTables.DialogPages, Database)
                .WithOneOfTerm(Fields.DialogPages.GroupID, parameterGroupIds);

              // Switching to OR makes a dialog page match when either its GroupID or its
              // GeneratedForGroupID is a deleted group.
              deleteDialogPageQuery.Where.LogicalOperator = LogicalOperatorType.Or;
              deleteDialogPageQuery.Where.AddOneOfTerm(Fields.DialogPages.GeneratedForGroupID, parameterGroupIds);

              batch.AddQuery(deleteDialogPageQuery);

              var deleteDialogQuery = DeleteQueryBuilder.Create(SystemTables.Dialogs, Database)
                .WithOneOfTerm(Fields.Dialogs.GroupID, parameterGroupIds);

              batch.AddQuery(deleteDialogQuery);

              var deleteDialogGroupPageQuery = DeleteQueryBuilder.Create(SystemTables.DialogLinks, Database)
                .WithOneOfTerm(Fields.DialogLinks.LinkGuid, guids);

              batch.AddQuery(deleteDialogGroupPageQuery);

              {
                  // Проверка доступа на ввод объектов при удалении группы ввода ссылок
                  Query condition = LinkInheritedAccessHelper.xPreparePurgeLinkQuery(Database, parameterGroupIds, parameterGroupIds);

                  if (condition != null)
                      batch.AddQuery(condition);

                  condition = LinkInheritedAccessHelper.PreparePurgeInvalidLinksQuery(Database);

                  if (condition != null)
                      batch.AddQuery(condition);
              }

              // Access rights go when either ReferenceID or xReferenceID points at a deleted
              // group.
              DeleteQueryBuilder deleteAccessRights = DeleteQueryBuilder.Create(SystemTables.xAccessRights, Database);
              deleteAccessRights.Where.LogicalOperator = LogicalOperatorType.Or;
              deleteAccessRights.Where.AddOneOfTerm(Fields.xAccessRights.ReferenceID, parameterGroupIds);
              deleteAccessRights.Where.AddOneOfTerm(Fields.xAccessRights.xReferenceID, parameterGroupIds);

              batch.AddQuery(deleteAccessRights);

              // Applicability rows are deleted only when this group exists and has a ReferenceGuid
              // parameter. The match uses the guid of the group being deleted, not those of its
              // descendants.
              ParameterGroup applicabilityInProductsGroup = GetParameterGroup(
                SystemParameterGroups.ApplicabilityInProducts, true, true, true, true);

              ParameterInfo applicabilityInProductsParameter = applicabilityInProductsGroup?.Parameters.Find("ReferenceGuid");
              if (applicabilityInProductsParameter != null)
              {
                  var query = DeleteQueryBuilder.Create(applicabilityInProductsGroup, Database)
                    .WithOneOfTerm(applicabilityInProductsParameter, new Guid[] { deletingGroup.Key.Guid });

                  batch.AddQuery(query);
              }

              // An empty class id list means the delete is keyed by group ids alone.
              batch.AddQuery(BuildDeleteSigningParametersQuery(parameterGroupIds, Array.Empty<int>()));

              // Runs every queued statement in order under the name "DeleteParameterGroup". If it
              // throws, the cache updates and out assignment below are skipped.
              batch.Execute("DeleteParameterGroup", IsolationLevel.Unspecified);

              // Access-rights references and child-object cache entries are cleared only after the
              // database changes succeeded.
              hierarchyGroupsToRemove.ForEach(refID => AccessRightsCacheGateway.DeleteReference(Database, refID));

              hierarchyGroupsToRemove.ForEach(ChildObjectsCache.RemoveReference);
              WriteStructureLogEventDeleteReference(deletingGroup);
            GroupClassesCache.Clear();
              // The out parameter gets the deleted guids only on success, so callers see an empty
              // collection on every false or exceptional path.
              deletedParameterGroups = guids;
          }

          return true;
      }

      /// <summary>
      /// Builds one delete on SigningParameters filtered by group ids. The class-id condition is
      /// added only when classIds has at least one element; otherwise only the group filter
      /// applies.
      /// </summary>
      internal DeleteQueryBuilder BuildDeleteSigningParametersQuery(IEnumerable<int> groupIds, IEnumerable<int> classIds)
      {
        return DeleteQueryBuilder.Create(SystemTables.SigningParameters, Database)
          .WithOneOfTerm(Fields.SigningParameters.GroupID, groupIds)
          .WithOneOfTermIf(classIds.Any(), Fields.SigningParameters.ClassID, classIds);
      }

      /// <summary>
      /// Queues everything needed to remove a group's extended parameters: auto views, parameter
      /// values, parameter links and the group's aliases. It returns without adding anything when
      /// the group has no extended, non-virtual parameters.
      /// </summary>
      private void BuildDropGroupExtendedParametersBatch(ParameterGroup group, Batch batch)
      {
          List<ExtendedParameterInfo> groupEx = group.Parameters.Where(x => x is ExtendedParameterInfo && x.IsExtended && !x.IsVirtual)
              .Select(x => (ExtendedParameterInfo)x).TakeList();

          if (groupEx.Count == 0)
              return;

        // ТАБЛИЦА EPRDATA
          DropAutoViewsQueryBuilder.CreateDropAll(Database, group).ForEach(batch.AddBatch);

          Guid currentGroupGuid = group.Key.Guid;

          var extendedParametersGateway = new ExtendedParametersGateway(this);

          var extendedParameterAliasesGateway = new ExtendedParameterAliasesGateway(this);

          // Values are deleted by the group's numeric id, while links are deleted by its guid.
          batch.AddBatches(ExtendedParametersWriterQueries.BuildDeleteParametersValuesFromGroupBatch(extendedParametersGateway,
              group.Key.Id, groupEx));

          batch.AddBatches(ExtendedParametersWriterQueries.BuildDeleteParametersLinksFromGroupBatch(extendedParametersGateway,
              group.Key.Guid, groupEx));

          foreach (ExtendedParameterInfo groupExtendedParameter in groupEx)
          {
              // Aliases are removed only for parameters linked to this group. Only aliases with a
              // non-empty name that belong to this group are collected, by their own ids.
              if (groupExtendedParameter.IsLinkedToGroup(currentGroupGuid))
              {
                  List<int> aliases = groupExtendedParameter.Aliases
                      .Where(linkedReference => (!string.IsNullOrEmpty(linkedReference.Alias) &&
                                                 linkedReference.GroupKey.Guid == currentGroupGuid))
                      .Select(linkedReference => linkedReference.Key.Id).ToList();

                  batch.AddQuery(ParameterAliasesDeleteQueries.BuildDeleteAliasesQuery(extendedParameterAliasesGateway, aliases));
              }
          }
      }

      #region Загружаемые данные

      /// <summary>
      /// Заполняет поле Parameters переданного справочника
      /// </summary>
      private static void FillReferenceParameters( ParameterGroup group, Dictionary<int, ParameterInfoCollection> groupParameters,
        Dictionary<int, List<Index>> groupIndexes, List<ParameterGroup> groupsWithEventHandlers )
      {
        // Indexes loaded for the group replace the current list. Otherwise an existing list is
        // kept and a null one becomes an empty list, so Indexes is never left null.
        if (groupIndexes.TryGetValue( group.Key.Id, out var indexes ))
          group.Indexes = indexes;
        else
          group.Indexes ??= new List<Index>();

        // Groups still missing event handlers or user events are collected for the caller to load
        // in a later step.
        if (group.EventHandlers == null || group.UserEvents == null)
          groupsWithEventHandlers.Add( group );

        FillGroupParameters( group, groupParameters );
      }

      private static void FillGroupParameters( ParameterGroup group, Dictionary<int, ParameterInfoCollection> groupParameters )
      {
        // If the group already has a parameter collection, loaded parameters are merged into it
        // instead of replacing it. This keeps the same collection object for code that already
        // holds a reference to it.
        if (groupParameters.TryGetValue( group.Key.Id, out var parameters ))
        {
          if (group.Parameters == null)
            group.Parameters = parameters;
          else
            MergeParameterInfoCollections( group.Parameters, parameters );
        }
        else
          group.Parameters ??= new ParameterInfoCollection();
      }

      /// <summary>
      /// Объединяет параметры типового параметра настраиваемого с базовым параметрами типового, не нарушая равенство ссылок на ExtendedParameters
      /// </summary>
      private static Dictionary<int, ParameterInfoCollection> MergeGroupParameters(Dictionary<int, ParameterInfoCollection> stdParameters,
          Dictionary<int, ParameterInfoCollection> extParameters)
      {
        // Mutates and returns stdParameters. Example: std has groups {1, 2} and ext has {2, 3}.
        // Group 2 is merged in place, group 3's collection is inserted by reference, and the
        // result is std with keys {1, 2, 3}.
        if (extParameters.IsNullOrEmpty())
          return stdParameters;

        // With no standard parameters, the extended dictionary itself is returned, not a copy.
        if (stdParameters == null)
          return extParameters;

        foreach (var parameterInfoCollectionEntry in extParameters)
        {
          if (!stdParameters.TryGetValue(parameterInfoCollectionEntry.Key, out var stdParameterInfoCollection))
          {
            stdParameters[parameterInfoCollectionEntry.Key] = parameterInfoCollectionEntry.Value;
          }
          else
          {
            MergeParameterInfoCollections(stdParameterInfoCollection, parameterInfoCollectionEntry.Value);
          }
        }

        return stdParameters;
      }
      #endregion
    }
}
