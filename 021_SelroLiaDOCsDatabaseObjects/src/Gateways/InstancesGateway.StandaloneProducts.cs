/*
 * Keeps instance records in step with changes to source objects of SourceGroup. When objects gain
 * or lose the standalone-product flag, instances are created through
 * InstanceReferenceGateway.AddRecords or the ids are handed to ProcessDisableStandaloneProduct.
 * Checked-out standalone objects can also receive instances. A source object's new
 * default-parameter value is copied onto the instances reached through LinkToObjectGroup. Id lists
 * put into queries here are cut into segments sized by Database.Features limits, and created
 * instances are saved in batches bounded by _maxSavedInstancesSize.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.DatabaseObjects.Import;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Terms;

    public partial class InstancesGateway : Gateway
    {
        /// <summary>
        /// Тут можно сделать как обработку снятия флажка, так и его выставление после добавления объекта
        /// </summary>
        public void ProcessIsStandaloneProductChanging(IEnumerable<ReferenceDataObject> updatedObjects)
        {
            // An empty sequence is rejected the same way as null, so callers must not pass an
            // empty change set.
            if (updatedObjects.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(updatedObjects));
            }

            // The sets keep each id once even if an object occurs twice in updatedObjects. Objects
            // whose IsStandaloneProduct is true land in disableStandaloneProductIds and get
            // instances created; the others land in enableStandaloneProductIds and end up in
            // ProcessDisableStandaloneProduct.
            HashSet<int> enableStandaloneProductIds = new HashSet<int>();
            HashSet<int> disableStandaloneProductIds = new HashSet<int>();

            foreach (ReferenceDataObject updatedObject in updatedObjects)
            {
                if (updatedObject.IsStandaloneProduct)
                {
                    disableStandaloneProductIds.Add(updatedObject.Key.Id);
                }
                else
                {
                    enableStandaloneProductIds.Add(updatedObject.Key.Id);
                }
            }

            if (disableStandaloneProductIds.Count > 0)
            {
                ReferenceDataObjectCollection instancesToAdd = new ReferenceDataObjectCollection();
                foreach (int standaloneId in disableStandaloneProductIds)
                {
                    ReferenceDataObjectCollection standaloneObjectInstances = CreateStandaloneObjectInstances(standaloneId);
                    if (standaloneObjectInstances.IsNullOrEmpty())
                    {
                        continue;
                    }

                    instancesToAdd.AddRange(standaloneObjectInstances);

                    // The batch is flushed only after it grows past the limit, so one call may
                    // carry more records than the limit: with a limit of 100, 95 pending and an
                    // object yielding 10 instances, all 105 are saved together and the collection
                    // is cleared.
                    if (instancesToAdd.Count > _maxSavedInstancesSize)
                    {
                        InstanceReferenceGateway.AddRecords(instancesToAdd);

                        instancesToAdd.Clear();
                    }
                }

                // Saves the remainder that never crossed the limit, for example the last 40
                // records.
                if (instancesToAdd.Count > 0)
                {
                    InstanceReferenceGateway.AddRecords(instancesToAdd);
                }
            }

            if (enableStandaloneProductIds.Count > 0)
            {
                // Without desktop support objectIds is the very same set as
                // enableStandaloneProductIds, so every id is processed; with desktop support it
                // starts empty and collects only ids returned by the queries below.
                HashSet<int> objectIds = SourceGroup.SupportsDesktop
                    ? new HashSet<int>()
                    : enableStandaloneProductIds;

                if (SourceGroup.SupportsDesktop)
                {
                    // Segments of MaxInListItemsCount keep each IN list within the database limit:
                    // with a limit of 1000 and 2500 ids, three queries run with 1000, 1000 and 500
                    // ids.
                    foreach (IReadOnlyList<int> standaloneIds in enableStandaloneProductIds.SplitBySegments(this.Database.Features.MaxInListItemsCount))
                    {
                        string mainAlias = Alias(SourceGroup);
                        string innerAlias = _innerAliasPart + mainAlias;

                        // Correlated subquery over the same group under the inner alias; it
                        // selects a constant for a row with the outer row's Id and ActualVersion
                        // 1, so only whether such a row exists matters.
                        SelectQueryBuilder instanceCheckedOutQuery = SelectQueryBuilder
                            .Create(SourceGroup, innerAlias, Database)
                            .AddValueField(1)
                            .WithTerm(mainAlias, SystemFields.Id, OperationType.Equal, innerAlias, SystemFields.Id, LogicalOperatorType.And)
                            .WithTerm(innerAlias, SystemFields.ActualVersion, OperationType.Equal, 1);

                        // The outer query returns ids from the current segment whose status is
                        // NotCheckedOut.
                        SelectQueryBuilder standalonesWithInstancesQuery = SelectQueryBuilder
                            .Create(SourceGroup, mainAlias, Database)
                            .AddField(mainAlias, SystemFields.Id)
                            .WithOneOfTerm(mainAlias, SystemFields.Id, standaloneIds, LogicalOperatorType.And)
                            .WithTerm(mainAlias, SystemFields.Status, OperationType.Equal, (int)LockStatus.NotCheckedOut);

                        // This block, added with the Or operator, pairs the condition that the row
                        // itself has ActualVersion 1 with a not-exists test on the subquery above.
                        TermBlock terms = standalonesWithInstancesQuery.Where
                            .AddBlock(LogicalOperatorType.Or, "ActualVersionTerms", String.Empty);

                        terms.AddTerm(mainAlias, SystemFields.ActualVersion, OperationType.Equal, 1);

                        terms.AddOneOfNotExistsTerm(instanceCheckedOutQuery);

                        HashSet<int> standaloneObjectsWithoutInstances = standalonesWithInstancesQuery.Get<HashSet<int>>();

                        // Results of each segment accumulate in objectIds; an empty or null result
                        // adds nothing.
                        if (standaloneObjectsWithoutInstances.IsNullOrEmpty() == false)
                        {
                            objectIds.AddRange(standaloneObjectsWithoutInstances);
                        }
                    }
                }

                // The call is skipped when no id passed the filter.
                if (objectIds.Count > 0)
                {
                    ProcessDisableStandaloneProduct(objectIds);
                }
            }
        }

        /// <summary>
        /// Creates instance records for given source objects that are currently checked out, and
        /// only when SourceGroup supports desktop; otherwise it returns at once. Matching ids are
        /// gathered segment by segment, then instances are built per id and saved in batches as in
        /// ProcessIsStandaloneProductChanging.
        /// </summary>
        public void CheckStandaloneObjectsInCheckOut(HashSet<int> objectsIds)
        {
            if (!SourceGroup.SupportsDesktop)
            {
                return;
            }

            HashSet<int> toInstallationIds = new HashSet<int>();

            foreach (IReadOnlyList<int> chunkIds in objectsIds.SplitBySegments(Database.Features.MaxInListItemsCount))
            {
                // Rows under the CurrentVersion alias must have ActualVersion 0, status CheckedOut
                // and a Version other than 0.
                SelectQueryBuilder selectEmptyStandalonesQuery =
                    SelectQueryBuilder.Create(SourceGroup, "CurrentVersion", Database)
                        .AddField("CurrentVersion", SystemFields.Id)
                        .WithTerm("CurrentVersion", SystemFields.ActualVersion, OperationType.Equal, 0)
                        .WithTerm("CurrentVersion", SystemFields.Status, OperationType.Equal, (int)LockStatus.CheckedOut)
                        .WithTerm("CurrentVersion", SystemFields.Version, OperationType.NotEqual, 0)
                        .WithOneOfTerm("CurrentVersion", SystemFields.Id, chunkIds)
                        .WithTerm("ActualVersion", SystemFields.ActualVersion, OperationType.Equal, 1)
                        .WithTerm("ActualVersion", SystemFields.Status, OperationType.Equal, (int)LockStatus.NotCheckedOut);

                // The ActualVersion alias is joined on the same Id; because its ActualVersion and
                // NotCheckedOut terms are in the WHERE part, an id is returned only when such a
                // joined row exists.
                selectEmptyStandalonesQuery.AddJoin(SourceGroup, "ActualVersion", JoinType.LeftOuter)
                    .On.AddTerm("ActualVersion", SystemFields.Id, OperationType.Equal, "CurrentVersion", SystemFields.Id);

                HashSet<int> emptyStandaloneObjects = selectEmptyStandalonesQuery.Get<HashSet<int>>();
                if (!emptyStandaloneObjects.IsNullOrEmpty())
                {
                    toInstallationIds.AddRange(emptyStandaloneObjects);
                }
            }

            // Nothing is created when no object matched.
            if (toInstallationIds.IsNullOrEmpty())
            {
                return;
            }

            ReferenceDataObjectCollection instancesToAdd = new ReferenceDataObjectCollection();

            foreach (int standaloneId in toInstallationIds)
            {
                ReferenceDataObjectCollection standaloneObjectInstances = CreateStandaloneObjectInstances(standaloneId);
                if (standaloneObjectInstances.IsNullOrEmpty())
                {
                    continue;
                }

                instancesToAdd.AddRange(standaloneObjectInstances);

                // Same flush rule as above: a batch may exceed _maxSavedInstancesSize by up to one
                // object's instances.
                if (instancesToAdd.Count > _maxSavedInstancesSize)
                {
                    InstanceReferenceGateway.AddRecords(instancesToAdd);

                    instancesToAdd.Clear();
                }
            }

            if (!instancesToAdd.IsNullOrEmpty())
            {
                InstanceReferenceGateway.AddRecords(instancesToAdd);
            }
        }

        /// <summary>
        /// Copies each updated source object's value of SourceGroup's default parameter into the
        /// default parameter of every instance linked to it through LinkToObjectGroup. Links are
        /// read directly from the link group, then instances are changed by an UPDATE joined to a
        /// constant table of (Id, Name) pairs.
        /// </summary>
        public void ProcessPatrialObjectChanged(IEnumerable<ReferenceDataObject> updatedObjects)
        {
            // Empty input throws just like null input.
            if (updatedObjects.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(updatedObjects));
            }

            // сопоставляем имена с новыми значениями колонок
            ParameterInfo defaultSourceParameter = SourceGroup.Parameters.Find(SourceGroup.DefaultParameterId)
                ?? throw new ArgumentNullException(nameof(SourceGroup.DefaultParameterId));

            // Both lookups throw ArgumentNullException when the group has no parameter with its
            // DefaultParameterId.
            ParameterInfo defaultInstanceParameter = InstanceGroup.Parameters.Find(InstanceGroup.DefaultParameterId)
                ?? throw new ArgumentNullException(nameof(InstanceGroup.DefaultParameterId));

            // ToDictionary throws on duplicate ids, and the cast needs the parameter value to be a
            // string or null.
            Dictionary<int, string> newNames = updatedObjects
                .ToDictionary(x => x.Key.Id, x => (string)x[defaultSourceParameter.Key].Value);

            // сопоставляем имена с линками удаляя несовпадающие объекты
            IEnumerable<int> updatedIds = newNames.Keys;

            // считываем линки, для максимальной производительности создавая запрос в обход ReferenceGateway
            LinkSystemFields objectLookup;
            LinkSystemFields instanceLookup;
            // If the instance group is not the link's master group, the object is the master and
            // the instance the slave; otherwise the roles swap.
            if (LinkToObjectGroup.MasterGroupId != InstanceGroup.Key.Id)
            {
                objectLookup = LinkSystemFields.MasterID;
                instanceLookup = LinkSystemFields.SlaveID;
            }
            else
            {
                objectLookup = LinkSystemFields.SlaveID;
                instanceLookup = LinkSystemFields.MasterID;
            }

            List<(int instanceId, string newName)> queryData = new List<(int instanceId, string newName)>();
            foreach (IReadOnlyList<int> chunkIds in updatedIds.SplitBySegments(Database.Features.MaxInListItemsCount))
            {
                // Reads links whose object column is in the current segment; column 0 is the
                // object id and column 1 the instance id in the loop below.
                SelectQueryBuilder selectDataQuery = SelectQueryBuilder.Create(LinkToObjectGroup, Database)
                    .AddField(objectLookup)
                    .AddField(instanceLookup)
                    .WithOneOfTerm(objectLookup, chunkIds);

                List<(int updatedId, int instanceId)> linkDataList = new List<(int updatedId, int instanceId)>();

                // Rows are buffered into linkDataList so the session and reader are disposed
                // before the matching step.
                using (Database.CreateSession())
                using (DbDataReader reader = selectDataQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        linkDataList.Add((
                            reader.GetInt32NullableAsZero(0),
                            reader.GetInt32NullableAsZero(1)));
                    }
                }

                foreach ((int updatedId, int instanceId) in linkDataList)
                {
                    // skip, if object is not found
                    if (!newNames.TryGetValue(updatedId, out string newName) || newName == null)
                    {
                        continue;
                    }

                    // Objects whose new name is null are skipped too, so their instances keep the
                    // old name. An instance linked to several updated objects gets one entry per
                    // link.
                    queryData.Add((instanceId, newName));
                }
            }

            // Nothing is updated when no link matched.
            if (queryData.IsNullOrEmpty())
            {
                return;
            }

            // Each UPDATE carries at most MaxInsertPlainValueSize pairs: with a limit of 500 and
            // 1200 pairs, statements of 500, 500 and 200 rows run.
            foreach (IReadOnlyList<(int instanceId, string newName)> chunk in queryData.SplitBySegments(Database.Features.MaxInsertPlainValueSize))
            {
                string instanceDataIdColumn = this.Field("Id");
                string instanceDataNameColumn = this.Field("Name");
                string instanceAlias = this.Alias(InstanceGroup);
                // The "u_" prefix gives the values table an alias distinct from the updated table
                // in the same statement.
                string instanceDataAlias = "u_" + instanceAlias;
                string instanceDataTable = this.Field(instanceDataAlias);

                UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(InstanceGroup, Database);
                updateQuery.TableAlias = this.Field(instanceAlias);
                updateQuery.FromTable = this.Table(InstanceGroup, instanceAlias);
                // The default instance parameter takes the Name column of the values table,
                // matched to each instance row by Id through the inner join below.
                updateQuery.SetFieldValue(defaultInstanceParameter, this.Field(instanceDataAlias, instanceDataNameColumn));

                Join instanceDataJoin = updateQuery.AddJoin(instanceDataTable, JoinType.Inner);
                instanceDataJoin.On.AddTerm(updateQuery.Field(instanceAlias, SystemFields.Id), OperationType.Equal, this.Field(instanceDataAlias, instanceDataIdColumn));

                ConstantSelectQueryBuilder selectValuesQuery;
                // The constant select produces chunk.Count rows as the join source and is tied to
                // the update through ParentQuery.
                instanceDataJoin.SelectValues = selectValuesQuery = ConstantSelectQueryBuilder.Create(instanceDataTable, Database, chunk.Count, true);
                selectValuesQuery.All = true;
                selectValuesQuery.ParentQuery = updateQuery;

                selectValuesQuery.SetFieldValues(
                    instanceDataIdColumn,
                    chunk.Select(x => x.instanceId));

                // Names go through the builder's Escape before entering the values list; ids are
                // passed unchanged.
                selectValuesQuery.SetFieldValues(
                    instanceDataNameColumn,
                    chunk.Select(x => selectValuesQuery.Escape(x.newName)));

                updateQuery.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chooses the instance builder by SourceGroup.SupportsStructureTypes; importContext is
        /// passed through and defaults to null, as in every call in this class part.
        /// </summary>
        private ReferenceDataObjectCollection CreateStandaloneObjectInstances(int standaloneObjectId, ImportContext importContext = null)
        {
            return !SourceGroup.SupportsStructureTypes
                ? CreateStandaloneObjectInstancesWithoutStructureTypes(standaloneObjectId, importContext)
                : CreateStandaloneObjectInstancesForStructureTypes(standaloneObjectId, importContext);
        }
    }
}
