/*
 * Writes synchronized objects into database tables and builds the property resolvers that feed
 * each table column. DataProcessingAsync handles one batch: it builds rows either pairwise for a
 * self-referencing table or normally, adds the batch size to a running count kept on the shared
 * write container, and flushes that container once the count reaches the configured write packet
 * size. Column resolution starts from GetProperties, whose extra null entry makes CreateProperty
 * build one composite resolver for hierarchy and table relations. Named fields are matched first
 * against data parameters, then against relations, and for matching relations the search recurses
 * into related references. InitAdditionalTypeDataAsync must run before rows are written, because
 * it binds each column setter to a writer on the target data table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#nullable enable
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData.Containers;
using SelroLia.DOCs.Synchronization.SyncData.DOCs.Parameters;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    /// <summary>
    /// Column metadata is FieldInfo, table metadata is TableInfo, and rows are DatabaseObject
    /// instances collected in lists.
    /// </summary>
    internal sealed class DatabaseResolver : SyncResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
    {
        public DatabaseResolver(SyncDataProvider dataProvider)
            : base(dataProvider)
        {
        }

        /// <summary>
        /// The counter lives on the write container, not on this resolver, so it accumulates across
        /// batches and across every resolver sharing that container.
        /// </summary>
        public override async ValueTask DataProcessingAsync(DataProcessing data)
        {
            // The cast throws InvalidCastException if the data context holds a different kind of
            // write container.
            var dataContainer = (DatabaseResolverWriteDataContainer)DataProvider.DataContext.WriteDataContainer;
            var resolver = Init(data);

            await InitAdditionalTypeDataAsync().ConfigureAwait(false);

            // A self table is one whose rows refer to the same table, so rows are built by pairs
            // instead of one at a time.
            if (DatabaseDataHelper.IsSelfTable(data.DataReferenceInfo))
            {
                BuildByPair(data, resolver);
            }
            else
            {
                Build(data, resolver);
            }

            dataContainer.ProcessedCount += data.Objects.Count;

            if (CanLoadAdditionalFilesAsStream())
            {
                await SyncDataFileLoader.LoadAdditionalFilesAsStreamAsync(DataProvider).ConfigureAwait(false);
            }

            // With a packet size of 1000 and batches of 400, the count goes 400, 800, 1200; the
            // third batch triggers the flush, and the count is reset to 0 rather than to the 200
            // overshoot.
            if (dataContainer.ProcessedCount >= DataProvider.Settings.WritePacketSize)
            {
                await dataContainer.ApplyAsync().ConfigureAwait(false);

                dataContainer.ProcessedCount = 0;
            }
        }

        /// <summary>
        /// Returns the table metadata along with the DynamicDataTable that rows will be written
        /// into. It also prepares every real table reached by the group's relations.
        /// </summary>
        public override async ValueTask<(TableInfo? typeInfo, object additionalTypeData)> InitAdditionalTypeDataAsync(
            TableInfo typeInfo,
            SyncDataReferenceGroup dataReferenceGroup,
            List<PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>> properties)
        {
            var dataContainer = (DatabaseResolverWriteDataContainer)DataProvider.DataContext.WriteDataContainer;
            var table = await DatabaseWriteHelper
                .GetTableAsync(dataContainer.Database, dataContainer.DataSet, dataReferenceGroup, typeInfo, false)
                .ConfigureAwait(false);

            var dataTable = table.DataTable;
            var tableInfo = table.TableInfo;

            // Only the first setter is checked. A null SetValue means writers are not yet bound
            // for this property list, so binding happens once and later calls skip it. If the
            // first setter is not a DatabasePropertySetterResolver, the `as` cast yields null and
            // no binding is done.
            if (properties.Count > 0)
            {
                var propertySetterResolver = properties[0].PropertySetter as DatabasePropertySetterResolver;

                if (propertySetterResolver != null && propertySetterResolver.SetValue == null)
                {
                    InitWriters(dataTable, dataContainer, properties);
                }
            }

            // This filter is the same test as IsTableRelation: relations without a receiver or
            // with a virtual receiver have no physical table to reset.
            foreach (var relationInfo in dataReferenceGroup.GetAvailableDataRelations())
            {
                var obj = relationInfo.ReceiverObject;

                if (obj == null || obj is VirtualObject)
                {
                    continue;
                }

                var relationDataTable = await DatabaseWriteHelper
                    .GetTableAsync(dataContainer.Database, dataContainer.DataSet, relationInfo)
                    .ConfigureAwait(false);

                // Each relation table is emptied and refilled up to the container's packet size
                // before the batch is written.
                relationDataTable.DataTable.ClearRowsWithFill(dataContainer.PacketSize);
            }

            return (tableInfo, dataTable);
        }

        /// <summary>
        /// Binds each property setter to a writer for its column and records the column as used in
        /// the table's tag set.
        /// </summary>
        private void InitWriters(
            DynamicDataTable dataTable,
            DatabaseResolverWriteDataContainer dataContainer,
            List<PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>> properties)
        {
            // The tag key is the string "Columns" produced by nameof, so the tag must have been
            // stored under that key as a HashSet<string>, or the cast fails.
            var usedColumns = (HashSet<string>)dataTable.Tags[nameof(DatabaseWriteHelper.IsTableUsed.Columns)];
            // Parallel collection execution decides both the writer variant here and the object
            // creator chosen in CreateObjectCreator, so the two stay consistent.
            var isCollectionExecute = DataProvider.CollectionExecution is ParallelCollectionExecution;

            foreach (var property in properties) // Инициализация всех свойств, которые используют таблицу
            {
                // This is a direct cast, so any other setter type throws InvalidCastException;
                // only a null setter is tolerated, through the null-conditional access below.
                var propertySetter = (DatabasePropertySetterResolver)property.PropertySetter;
                var propertyInfo = propertySetter?.PropertyInfo;

                if (propertyInfo != null)
                {
                    var column = dataTable.Find(propertyInfo.Name);

                    var writer = DataColumnWriters.Create(column);

                    // Writers take a row index and a value. The sync variant is chosen when
                    // objects are processed in parallel.
                    propertySetter.SetValue = isCollectionExecute
                        ? writer.SetSyncValue
                        : (Action<int, object?>)writer.SetValue;

                    // A column used by several properties is recorded once, because the set
                    // ignores duplicates.
                    usedColumns.Add(column.Name);
                }
            }

            // Under parallel execution, the rows are pre-created up to the packet size so that
            // index-based writes land on rows that already exist.
            if (isCollectionExecute)
            {
                dataTable.ClearRowsWithFill(dataContainer.PacketSize);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override TableInfo? GetHierarchyType(object? receiverObject)
        {
            return (TableInfo?)receiverObject;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override ObjectCreatorResolver<TableInfo, DatabaseObject> CreateObjectCreator(TableInfo typeInfo, object? additionalTypeData = null)
        {
            return DataProvider.CollectionExecution is ParallelCollectionExecution
                ? new DatabaseObjectSyncCreatorResolver(additionalTypeData)
                : new DatabaseObjectCreatorResolver(additionalTypeData);
        }

        /// <summary>
        /// Returns the table's own fields, plus a trailing null entry when a composite resolver is
        /// needed. For example, with no table relations, isHierarchy false and a non-null hierarchy
        /// resolver, the condition fails and the list gets the null entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override IReadOnlyCollection<FieldInfo?> GetProperties(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            TableInfo typeInfo,
            bool isHierarchy = false)
        {
            var dataReferenceInfo = isHierarchy
                ? group.HierarchyResolver!.DataHierarchyInfo
                : group.ReferenceResolver.DataReferenceInfo;

            if (!dataReferenceInfo
                .GetAvailableDataRelations()
                .Any(IsTableRelation)
                && (isHierarchy || group.HierarchyResolver == null))
            {
                return typeInfo.Fields;
            }

            var result = typeInfo.Fields.ToList();

            // The null marker is what CreateProperty and CreateHierarchyProperty recognise as the
            // request to build hierarchy and relation resolvers.
            result.Add(null);

            return result;
        }

        public override void AddInCache(
            FieldInfo propertyInfo,
            Dictionary<string, PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>> cache,
            PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> propertyPerformer)
        {
            // Performers are cached by field name only, and Dictionary.Add throws
            // ArgumentException if two fields share a name.
            cache.Add(propertyInfo.Name, propertyPerformer);
        }

        public override bool TryFindProperty(
            FieldInfo propertyInfo,
            Dictionary<string, PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>> cache,
            out PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? propertyPerformer)
        {
            // The lookup uses the same name key as AddInCache, so fields with the same name in
            // different tables cannot be told apart by this cache.
            return cache.TryGetValue(propertyInfo.Name, out propertyPerformer);
        }

        /// <summary>
        /// A null field builds the composite resolver. A named field is first searched in the
        /// reference group, then, for self tables only, in the hierarchy info, and null is returned
        /// if neither finds it.
        /// </summary>
        public override PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateProperty(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            bool additionalType)
        {
            var dataReferenceGroup = group.ReferenceResolver.DataReferenceInfo;

            if (propertyInfo == null)
            {
                var resolvers = new List<PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>>();

                // A separate hierarchy resolver is added only when the hierarchy points at a
                // different receiver. For a self table, hierarchy fields are instead found through
                // the hierarchy lookup further down.
                if (group.HierarchyResolver != null && !IsSelfTable(group))
                {
                    resolvers.Add(new HierarchyDatabaseResolver(this, group, propertyInfo));
                }

                FillTableRelations(dataReferenceGroup, group, propertyInfo, resolvers);

                return MultiplePropertyResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>.Build(resolvers);
            }

            var performer = CreateProperty(dataReferenceGroup, group, propertyInfo, additionalType);

            if (performer != null)
            {
                return performer;
            }

            // IsSelfTable dereferences HierarchyResolver without a check, so the null test must
            // come first in this condition.
            if (group.HierarchyResolver != null && IsSelfTable(group))
            {
                performer = CreateProperty(group.HierarchyResolver.DataHierarchyInfo, group, propertyInfo, false);

                if (performer != null)
                {
                    return performer;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scheme as CreateProperty, but the search runs over the hierarchy info, and the
        /// composite resolver holds only relation resolvers, never a hierarchy resolver.
        /// </summary>
        public override PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateHierarchyProperty(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo)
        {
            var hierarchyInfo = group.HierarchyResolver!.DataHierarchyInfo;

            if (propertyInfo == null)
            {
                var resolvers = new List<PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>>();

                FillTableRelations(hierarchyInfo, group, propertyInfo, resolvers);

                return MultiplePropertyResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>.Build(resolvers);
            }

            return CreateProperty(hierarchyInfo, group, propertyInfo, false);
        }

        /// <summary>
        /// The order of the search matters: a matching data parameter wins over any relation, a
        /// relation keyed by the field name wins over recursion, and the wrapper fallback comes
        /// last.
        /// </summary>
        private PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateProperty(
            SyncDataReferenceGroup dataReferenceGroup,
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            bool additionalType = false)
        {
            // After a false return, parameterInfo is only used at the end of the method; the
            // fallback there runs only if the lookup left a non-null value in it.
            if (dataReferenceGroup.TryGetPerformingDataParameterByKey(propertyInfo.Name, out var parameterInfo, false))
            {
                return CreateParameterProperty(group, propertyInfo, parameterInfo);
            }

            foreach (var dataRelation in dataReferenceGroup.GetAvailableDataRelations())
            {
                //Если обнаружен поиск по свойству
                if (EqualKeysFuncs
                    .GetReceiverKey<SyncDataRelationInfo>(propertyInfo.Name)
                    .Invoke(dataRelation))
                {
                    return new RelationFieldDatabaseResolver(this, group, propertyInfo, dataRelation).WithFormula();
                }

                // ToSelf и ToParent
                if (!object.Equals(dataReferenceGroup.ReceiverKey, dataRelation.ReceiverKey))
                {
                    continue;
                }

                // The slave reference is searched recursively with this same method. When it is
                // itself a self table, its hierarchy info is searched as a second chance.
                var dataReference = dataRelation.GetCachedSlaveDataReferenceInfo();

                if (dataReference != null)
                {
                    var performer = CreateProperty(dataReference, group, propertyInfo);

                    if (performer == null && DatabaseDataHelper.IsSelfTable(dataReference))
                    {
                        performer = CreateProperty(dataReference.DataHierarchyInfo, group, propertyInfo);
                    }

                    if (performer != null)
                    {
                        // The nested performer is wrapped, so its value is read through this
                        // relation.
                        return new RelationWithParameterDatabaseResolver(this, group, propertyInfo, dataRelation, performer);
                    }
                }
            }

            if (parameterInfo != null)
            {
                return new WrapperParameterDatabaseResolver(this, group, propertyInfo);
            }

            return null;
        }

        /// <summary>
        /// A relation counts as a table relation when its receiver exists and is not a
        /// VirtualObject.
        /// </summary>
        private static bool IsTableRelation(SyncDataRelationInfo arg) => arg.ReceiverObject != null && arg.ReceiverObject is not VirtualObject;

        /// <summary>
        /// Adds one resolver per table relation. Relations that point back to the owning
        /// reference's own receiver are skipped, so they are not written as separate tables.
        /// </summary>
        private void FillTableRelations(
            SyncDataReferenceGroup dataReferenceGroup,
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            List<PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>> resolvers)
        {
            foreach (var dataRelation in dataReferenceGroup.GetAvailableDataRelations())
            {
                if (IsTableRelation(dataRelation))
                {
                    if (object.Equals(dataRelation.DataReferenceInfo.ReceiverKey, dataRelation.ReceiverKey))
                    {
                        continue;
                    }

                    // Relations with both master and slave keys get a keyed table resolver.
                    // Keyless relations get a self resolver only when the group is a
                    // SyncDataReferenceInfo; in other group types they are dropped.
                    if (!string.IsNullOrEmpty(dataRelation.MasterKey) && !string.IsNullOrEmpty(dataRelation.SlaveKey))
                    {
                        resolvers.Add(new RelationTableDatabaseResolver(this, group, propertyInfo, dataRelation).WithFormula());
                    }
                    else if (dataReferenceGroup is SyncDataReferenceInfo)
                    {
                        resolvers.Add(new RelationSelfDatabaseResolver(this, group, propertyInfo, dataRelation));
                    }
                }
            }
        }

        /// <summary>
        /// Formula parameters go through the helper. Other parameters get a native resolver,
        /// optionally wrapped for parent lookup, and every result then passes through the formula
        /// wrapper.
        /// </summary>
        private PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateParameterProperty(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            SyncDataParameterInfo dataParameter)
        {
            PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? parameterPerformer;

            if (dataParameter is SyncDataFormulaParameterInfo dataFormulaParameterInfo)
            {
                parameterPerformer = SyncResolverHelper.Get(this, group, propertyInfo, dataFormulaParameterInfo);
            }
            else
            {
                parameterPerformer = CreateNativeParameterProperty(group, propertyInfo, dataParameter);

                if (NeedAddParentPropertyResolver(parameterPerformer, dataParameter))
                {
                    parameterPerformer = new ParameterHierarchyDatabaseResolver(this, group, propertyInfo, parameterPerformer);
                }
            }

            return SyncResolverHelper.WithFormula(this, group, propertyInfo, dataParameter, parameterPerformer);
        }

        /// <summary>
        /// Decides whether a native parameter resolver must also be evaluated along the hierarchy.
        /// This requires a performer and a hierarchical source reference.
        /// </summary>
        private static bool NeedAddParentPropertyResolver(
            PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? propertyResolver,
            SyncDataParameterInfo dataParameter)
        {
            if (propertyResolver == null || dataParameter.DataReferenceInfo.SourceObject is not ReferenceInfo { HasHierarchy: true })
            {
                return false;
            }

            if (propertyResolver is IPathParameterPerformer pathParameterPerformer)
            {
                var path = pathParameterPerformer.Path;

                // A path whose second item already has type Родитель handles the hierarchy step
                // itself, so no extra wrapper is added.
                if (path?.Count >= 2 && path[1].Type is PathItemType.Родитель)
                {
                    return false;
                }
            }

            // For a simple hierarchy only Each parameters are wrapped. For a complex hierarchy the
            // direction must also be Parent, so a complex hierarchy with any other direction
            // returns false.
            if (dataParameter.DataHierarchyInfo is SyncDataSimpleHierarchyInfo)
            {
                return dataParameter.ParameterType is SyncDataParameterType.Each;
            }

            return dataParameter.DataHierarchyInfo is SyncDataComplexHierarchyInfo &&
                dataParameter.DataHierarchyInfo.Direction is SyncDataHierarchyDirection.Parent &&
                dataParameter.ParameterType is SyncDataParameterType.Each;
        }

        private PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateNativeParameterProperty(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            SyncDataParameterInfo dataParameter)
        {
            var performer = ParameterPerformer.GetPerformer(dataParameter, true);

            return CreateNativeParameterProperty(group, propertyInfo, performer);
        }

        private PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>? CreateNativeParameterProperty(
            SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group,
            FieldInfo propertyInfo,
            ParameterPerformer performer)
        {
            // This is a reference comparison with the shared null performer instance, which yields
            // no resolver.
            if (performer == NullParameterPerformer.Instance)
            {
                return null;
            }

            var (type, parameterType) = performer.GetParameterType();

            // The parameter's own type takes precedence, and the general type is used only when it
            // is null.
            var valueType = parameterType == null
                ? type.GetValueType()
                : parameterType.GetValueType();

            // The plain resolver is used only when the converted value type equals the column type
            // exactly. A missing value type or any mismatch falls through to the casting resolver.
            if (valueType.HasValue && propertyInfo.Type == valueType.Value.Convert())
            {
                return new ParameterResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>(
                    this,
                    group,
                    propertyInfo,
                    performer);
            }

            return new ParameterWithCastDatabaseResolver(
                this,
                group,
                propertyInfo,
                performer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override PropertySetterResolver<FieldInfo, DatabaseObject> CreatePropertySetter(FieldInfo propertyInfo)
        {
            // Each field gets its own setter, and InitWriters later binds that setter's SetValue
            // to a column writer.
            return new DatabasePropertySetterResolver(propertyInfo);
        }

        /// <summary>
        /// A group is a self table when its hierarchy and its reference share a receiver key.
        /// Callers must ensure HierarchyResolver is not null, because it is dereferenced here.
        /// </summary>
        private static bool IsSelfTable(SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group)
        {
            var referenceResolver = group.ReferenceResolver;
            var referenceInfo = referenceResolver.DataReferenceInfo;

            return Equals(group.HierarchyResolver!.DataHierarchyInfo.ReceiverKey, referenceInfo.ReceiverKey);
        }
    }
}
