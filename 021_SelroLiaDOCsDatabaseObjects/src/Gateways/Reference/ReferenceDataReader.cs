/*
 * Reads the reference records of a gateway's parameter group from the database as collections, id
 * sets, streamed packets, counts or existence checks. Each public entry point opens a
 * DatabaseSession and loads the parameter groups. It builds a select through
 * BuildReferenceDataQuery or FullBuildGetReferenceDataQuery and hands it to DataObjectReader,
 * which fills the objects and, on most paths, resolves linked data. When the full select has more
 * columns than the database allows, the streaming loaders first read the object data. They then
 * read extended parameters in slices into the same objects collection until the query builder
 * marks the last slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class ReferenceDataReader
    {
        /// <summary>
        /// A negative parentRecordId becomes a null list, which BuildReferenceDataQuery later
        /// replaces with the single id 0.
        /// </summary>
        public static ReferenceDataObjectCollection GetReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, int parentRecordId, int inheritanceLevel, bool importProcess )
        {
            var ids = parentRecordId >= 0 ? new List<Int32>() { parentRecordId } : null;

            return GetReferenceData( gateway, loadSettings, ids, inheritanceLevel, importProcess );
        }

        public static ReferenceDataObjectCollection GetReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess )
        {
            ReferenceDataObjectCollection result = null;

            // Streams with Int32.MinValue as the packet size and keeps the collection passed to
            // the last callback.
            LoadReferenceData( gateway, loadSettings, x => result = x, Int32.MinValue, parentRecordIds, inheritanceLevel, importProcess );

            // If the callback never ran, an empty collection is returned instead of null.
            return result ?? new ReferenceDataObjectCollection();
        }

        public static HashSet<Int32> GetReferenceDataIds( ReferenceGateway gateway, DataLoadSettings loadSettings, int parentRecordId, int inheritanceLevel, bool importProcess )
        {
            var ids = parentRecordId >= 0 ? new List<Int32>() { parentRecordId } : null;

            return GetReferenceDataIds( gateway, loadSettings, ids, inheritanceLevel, importProcess );
        }

        /// <summary>
        /// Builds the same query as the streaming loader but only reads ids, with no linked-data
        /// step and no column-limit split.
        /// </summary>
        public static HashSet<Int32> GetReferenceDataIds( ReferenceGateway gateway, DataLoadSettings loadSettings, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess )
        {
            using ( new DatabaseSession( gateway.Database ) )
            {
                var parameterGroupsGateway = new ParameterGroupsGateway( gateway );
                var groups = parameterGroupsGateway.GetParameterGroups( loadSettings );

                var loadInfo = new ReferenceLoadInfo();
                var query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

                return DataObjectReader.ReadIds( gateway, query, gateway.Group, loadInfo, loadSettings, false );
            }
        }

        public static void LoadReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<ReferenceDataObjectCollection> onPartLoaded, int packetSize, int parentRecordId, int inheritanceLevel, bool importProcess )
        {
            var ids = parentRecordId >= 0 ? new List<Int32>() { parentRecordId } : null;

            LoadReferenceData( gateway, loadSettings, onPartLoaded, packetSize, ids, inheritanceLevel, importProcess );
        }

        public static async Task LoadReferenceDataAsync( ReferenceGateway gateway, DataLoadSettings loadSettings, Func<ReferenceDataObjectCollection, Task> onPartLoaded, int packetSize, int parentRecordId, int inheritanceLevel, bool importProcess )
        {
            var ids = parentRecordId >= 0 ? new List<Int32>() { parentRecordId } : null;

            await LoadReferenceDataAsync( gateway, loadSettings, onPartLoaded, packetSize, ids, inheritanceLevel, importProcess );
        }


        /// <summary>
        /// Each filled packet gets its linked data resolved before it is passed to onPartLoaded, so
        /// a caller never sees a part without links.
        /// </summary>
        public static void LoadReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<ReferenceDataObjectCollection> onPartLoaded, int packetSize, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess )
        {
            using ( new DatabaseSession( gateway.Database ) )
            {
                var parameterGroupsGateway = new ParameterGroupsGateway( gateway );
                var groups = parameterGroupsGateway.GetParameterGroups( loadSettings );

                var loadInfo = new ReferenceLoadInfo();
                var query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

                var objects = new ReferenceObjectsCollection();
                // The column cap comes from the connected database's features, so whether the load
                // is split depends on the server as well as the group's parameters.
                Int32 maxColumnsInQuery = query.Database.Features.MaxColumnsInSelectCount;

                // The whole select fits in one statement, so one Fill pass reads everything.
                if ( query.FieldCount <= maxColumnsInQuery )
                {
                    DataObjectReader.Fill( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, result =>
                    {
                        DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                        onPartLoaded( result.GetObjects() );
                    } );
                }
                else
                {
                    // The query is rebuilt with ExecuteAfterReadObjectData off, so this pass does
                    // not perform the step tied to that flag; only the last extended-parameter
                    // pass turns it on.
                    loadInfo = new ReferenceLoadInfo() { ExtendedParametersOnly = false, ExecuteAfterReadObjectData = false };
                    query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

                    // The objects collection is reused by every pass below, so later slices add
                    // their values to records already read here.
                    DataObjectReader.Fill( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, result =>
                    {
                        DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                        onPartLoaded( result.GetObjects() );
                    } );

                    // Each slice asks for one column fewer than the cap; for example, a cap of
                    // 1000 gives slices of 999 parameters.
                    Int32 extendedParametersCount = maxColumnsInQuery - 1;
                    // A null loadInfo makes BuildLoadExtendedParametersQuery start the first slice
                    // at index 0.
                    loadInfo = null;

                    do
                    {
                        // loadInfo is replaced by reference on each call, and the loop condition
                        // reads the new instance's flag.
                        query = BuildLoadExtendedParametersQuery( gateway, groups, loadSettings, packetSize, parentRecordIds, inheritanceLevel, importProcess, extendedParametersCount, ref loadInfo );

                        DataObjectReader.Fill( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, result =>
                        {
                            DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                            onPartLoaded( result.GetObjects() );
                        } );
                    }
                    while ( !loadInfo.ExecuteAfterReadObjectData );
                }
            }
        }

        /// <summary>
        /// Same flow as the synchronous LoadReferenceData, with each Fill and callback awaited in
        /// order.
        /// </summary>
        public static async Task LoadReferenceDataAsync( ReferenceGateway gateway, DataLoadSettings loadSettings, Func<ReferenceDataObjectCollection, Task> onPartLoaded, int packetSize, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess )
        {
            using ( new DatabaseSession( gateway.Database ) )
            {
                var parameterGroupsGateway = new ParameterGroupsGateway( gateway );
                var groups = parameterGroupsGateway.GetParameterGroups( loadSettings );

                var loadInfo = new ReferenceLoadInfo();
                var query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

                var objects = new ReferenceObjectsCollection();
                Int32 maxColumnsInSelectCount = query.Database.Features.MaxColumnsInSelectCount;

                if ( query.FieldCount <= maxColumnsInSelectCount )
                {
                    await DataObjectReader.FillAsync( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, async result =>
                    {
                        DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                        await onPartLoaded( result.GetObjects() );
                    } );
                }
                else
                {
                    loadInfo = new ReferenceLoadInfo() { ExtendedParametersOnly = false, ExecuteAfterReadObjectData = false };
                    query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

                    await DataObjectReader.FillAsync( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, async result =>
                    {
                        DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                        await onPartLoaded( result.GetObjects() );
                    } );

                    // Slice size is the cap minus one, as in the synchronous version.
                    Int32 columnsCount = maxColumnsInSelectCount - 1;
                    loadInfo = null;

                    do
                    {
                        query = BuildLoadExtendedParametersQuery( gateway, groups, loadSettings, packetSize, parentRecordIds, inheritanceLevel, importProcess, columnsCount, ref loadInfo );

                        await DataObjectReader.FillAsync( gateway, query, gateway.Group, loadInfo, objects, loadSettings, false, packetSize, async result =>
                        {
                            DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, result );

                            await onPartLoaded( result.GetObjects() );
                        } );
                    }
                    while ( !loadInfo.ExecuteAfterReadObjectData );
                }
            }
        }

        /// <summary>
        /// Builds the next extended-parameter slice and returns, through loadInfo, the state the
        /// caller's loop needs for the next call.
        /// </summary>
        private static SelectQueryBuilder BuildLoadExtendedParametersQuery( ReferenceGateway gateway, ParameterGroupCollection groups, DataLoadSettings loadSettings, Int32 packetSize, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess, Int32 parametersCount, ref ReferenceLoadInfo loadInfo )
        {
            // The start index is the previous start plus the slice size; with no previous state it
            // is -count + count = 0. For a count of 999 the starts are 0, 999, 1998 and so on.
            var extendedParametersStartIndex = loadInfo?.ExtendedParametersStartIndex ?? -parametersCount;
            extendedParametersStartIndex += parametersCount;

            loadInfo = new ReferenceLoadInfo()
            {
                ExtendedParametersOnly = true, ExtendedParametersStartIndex = extendedParametersStartIndex,
                ExtendedParametersCount = parametersCount, ExecuteAfterReadObjectData = false
            };

            // The build may change loadInfo, so the start index is read again afterwards.
            var query = BuildReferenceDataQuery( gateway, loadSettings, parentRecordIds, inheritanceLevel, importProcess, groups, loadInfo );

            // A start index of -1 after building marks this slice as the last, so the after-read
            // step runs with it and the caller's loop exits.
            if ( loadInfo.ExtendedParametersStartIndex == -1 )
                loadInfo.ExecuteAfterReadObjectData = true;

            return query;
        }

        /// <summary>
        /// A null id list is treated as {0}. Loading is hierarchical only for a Simple hierarchy
        /// group, and then only when the tree mode includes parents, the ids do not contain 0, or
        /// inheritanceLevel is not 0. For example, ids {0} with level 0 and another tree mode load
        /// flat.
        /// </summary>
        private static SelectQueryBuilder BuildReferenceDataQuery( ReferenceGateway gateway, DataLoadSettings loadSettings, ICollection<Int32> parentRecordIds, int inheritanceLevel, bool importProcess, ParameterGroupCollection groups, ReferenceLoadInfo loadInfo )
        {
            parentRecordIds ??= new List<Int32>( 1 ) { 0 };

            bool hierarchicalLoading = gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple &&
                ( loadSettings.TreeMode == DataLoadSettings.LoadTreeMode.IncludeParents || !parentRecordIds.Contains( 0 ) || inheritanceLevel != 0 );

            // The order term is left out only when hierarchical loading is used for an import.
            var addOrderTerm = !hierarchicalLoading || !importProcess;

            // A parent id reaches the base builder only when exactly one id is given; for several
            // ids it gets 0 and the hierarchy terms below handle the whole list.
            var builder = ReferenceDataQueryBuilder.Build( gateway, gateway.Group, loadSettings, loadInfo, groups,
                parentRecordIds.Count == 1 ? parentRecordIds.FirstOrDefault() : 0, AccessRightsMode.None, addOrderTerm );

            if ( hierarchicalLoading )
            {
                // The last argument is true only for an import that also has search terms.
                QueryTermsManager.AddSimpleHierarchyTerms( gateway, builder, loadSettings, parentRecordIds, inheritanceLevel, importProcess && loadSettings.SearchTerms != null );

                // On Oracle, imports that produced recursive subqueries get the ordered hint.
                if ( gateway.Database.DatabaseServer == DatabaseServerType.Oracle && importProcess && builder.RecursiveQueries.Count > 0 )
                    builder.Hints = OracleDatabaseGateway.HintOrdered;
            }

            // For groups with a private folder prototype, the rows are limited to the given owners
            // when at least one owner is listed.
            if ( gateway.Group.PrivateFolderPrototypeId > 0 && loadSettings.Owners != null && loadSettings.Owners.Count > 0 )
                builder.Where.AddOneOfTerm( gateway.Group, SystemFields.ItemOwner, loadSettings.Owners );

            return builder;
        }

        /// <summary>
        /// Loads one level of a complex hierarchy as objects and, when requested, the links between
        /// them.
        /// </summary>
        public static ComplexHierarchyLinkData GetComplexHierarchyData(
            ReferenceGateway gateway,
            DataLoadSettings loadSettings,
            int parentRecordId,
            int inheritanceLevel )
        {
            // Returned even when nothing matches; Links stays unset when the condition below skips
            // link loading.
            var hierarchyData = new ComplexHierarchyLinkData();

            using ( new DatabaseSession( gateway.Database ) )
            {
                var parameterGroupsGateway = new ParameterGroupsGateway( gateway );
                var groups = parameterGroupsGateway.GetParameterGroups( loadSettings );

                var hierarchyGateway = new ComplexHierarchyReferenceGateway( gateway, gateway.Group )
                {
                    EncryptionSupported = gateway.EncryptionSupported
                };

                var objects = new ReferenceObjectsCollection();
                var loadInfo = new ReferenceLoadInfo();

                // Ссылки загружаем только для списков вытекающих из табличных
                if ( parentRecordId > 0 || inheritanceLevel != 1 )
                {
                    // The same list object is placed in both objects.Links and
                    // hierarchyData.Links, so links collected during Fill appear in the result.
                    // Links are skipped only when parentRecordId is 0 or less and inheritanceLevel
                    // is 1.
                    loadInfo.ComplexHierarchyGateway = hierarchyGateway;
                    hierarchyData.Links = objects.Links = new List<ComplexHierarchyLinkData.HierarchyLink>();
                }

                // Unlike the streaming loaders, this query is built with access rights enabled and
                // always ordered.
                var builder = ReferenceDataQueryBuilder.Build( gateway, gateway.Group, loadSettings, loadInfo, groups, parentRecordId, AccessRightsMode.Enabled, true );
                hierarchyGateway.AddHierarchyTerms( builder, parentRecordId, inheritanceLevel );

                if ( gateway.Group.PrivateFolderPrototypeId > 0 && loadSettings.Owners != null && loadSettings.Owners.Count > 0 )
                    builder.Where.AddOneOfTerm( gateway.Group, SystemFields.ItemOwner, loadSettings.Owners );

                // Everything is filled in one pass, with no packet size or column split, and
                // linked data is resolved afterwards.
                DataObjectReader.Fill( gateway, builder, gateway.Group, loadInfo, objects, loadSettings );
                DataObjectReader.GetLinkedData( gateway, loadSettings, gateway.Group, groups, objects );
                hierarchyData.Objects = objects.GetObjects();
            }

            return hierarchyData;
        }

        /// <summary>
        /// The caller must set LoadMode to CheckExistence beforehand, otherwise this throws before
        /// touching the database.
        /// </summary>
        public static Boolean HasReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier )
        {
            if ( loadSettings.LoadMode != DataLoadSettings.LoadingMode.CheckExistence )
                throw new InvalidOperationException( "loadSettings.LoadMode != CheckExistance" );

            using ( new DatabaseSession( gateway.Database ) )
            {
                var query = FullBuildGetReferenceDataQuery( gateway, loadSettings, queryModifier );

                // Existence is true only when the scalar equals exactly 1.
                return query.ExecuteScalar<Int32>() == 1;
            }
        }

        /// <summary>
        /// Requires LoadMode CountOnly and returns the scalar produced by the query built for that
        /// mode.
        /// </summary>
        public static Int32 GetReferenceDataCount( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier )
        {
            if ( loadSettings.LoadMode != DataLoadSettings.LoadingMode.CountOnly )
                throw new InvalidOperationException( "loadSettings.LoadMode != CountOnly" );

            using ( new DatabaseSession( gateway.Database ) )
            {
                var query = FullBuildGetReferenceDataQuery( gateway, loadSettings, queryModifier );

                return query.ExecuteScalar<Int32>();
            }
        }

        /// <summary>
        /// Reads all matching objects in one Fill after queryModifier has shaped the query; unlike
        /// the other loaders, no linked-data step runs.
        /// </summary>
        public static List<ReferenceDataObject> GetReferenceData( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier )
        {
            var objects = new ReferenceObjectsCollection();

            using ( new DatabaseSession( gateway.Database ) )
            {
                var loadInfo = new ReferenceLoadInfo();

                var query = FullBuildGetReferenceDataQuery( gateway, loadSettings, queryModifier, loadInfo );
                // The query gets this method's name as its QueryName.
                query.QueryName = nameof( GetReferenceData );

                DataObjectReader.Fill( gateway, query, gateway.Group, loadInfo, objects, loadSettings );
            }

            return objects.GetObjects();
        }

        /// <summary>
        /// queryModifier is required and runs last, after the owner filter, so it can add to or
        /// change any term already built. A missing loadInfo is replaced by a fresh one that the
        /// caller cannot see.
        /// </summary>
        private static SelectQueryBuilder FullBuildGetReferenceDataQuery( ReferenceGateway gateway, DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier, ReferenceLoadInfo loadInfo = null )
        {
            // The null check comes first, so no groups are loaded when it fails.
            if ( queryModifier == null )
                throw new ArgumentNullException( nameof( queryModifier ) );

            var parameterGroupsGateway = new ParameterGroupsGateway( gateway );
            var groups = parameterGroupsGateway.GetParameterGroups( loadSettings );

            // Built with parent id 0, access rights enabled and ordering on; any filtering by
            // parent is left to queryModifier.
            var builder = ReferenceDataQueryBuilder.Build( gateway, gateway.Group, loadSettings, loadInfo ?? new ReferenceLoadInfo(), groups, 0, AccessRightsMode.Enabled, true );

            if ( gateway.Group.PrivateFolderPrototypeId > 0 && loadSettings.Owners?.Count > 0 )
                builder.Where.AddOneOfTerm( gateway.Group, SystemFields.ItemOwner, loadSettings.Owners );

            queryModifier( builder );

            return builder;
        }
    }
}
