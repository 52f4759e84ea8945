/*
 * Detects which proposed parent–child links in a reference hierarchy would duplicate an existing
 * link or close a cycle. CheckLinks groups the children by class. For classes that do not allow
 * multi-attachment, it reads existing hierarchy rows linking those children to any of the parents
 * and marks them Exists. It then runs one cycle query, chosen by BuildCheckLinkQuery as either a
 * recursive CTE or a non-recursive composite query, and marks each returned pair Recursion.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    internal static class CheckLinkReader
    {
        /// <summary>
        /// Restricts hierarchy rows to version 0, and to the given structure id only when the
        /// master group supports structure types and the id is positive. An id of 0 or less leaves
        /// rows of every structure in scope. The alias qualifies both fields.
        /// </summary>
        internal static void AddCheckRecursionTerms( ComplexHierarchyReferenceGateway gateway, TermBlock terms, string alias, int productStructureId )
        {
            terms.AddTerm( alias, SystemFields.Version, OperationType.Equal, 0 );

            if ( gateway.MasterGroup.SupportsStructureTypes && productStructureId > 0 )
                terms.AddTerm( alias, SystemFields.PRODUCT_STRUCTURE_ID, OperationType.Equal, productStructureId );
        }

        /// <summary>
        /// Returns all Exists entries first, then all Recursion entries, in one list. The default
        /// structureTypeId of 0 turns off the structure filter.
        /// </summary>
        internal static IReadOnlyCollection<CheckLinkResultData> CheckLinks( ComplexHierarchyReferenceGateway gateway,
            IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId = 0, bool isPrototypes = false )
        {
            var response = new List<CheckLinkResultData>();

            // Every read below runs inside this session, which is disposed before the list is
            // returned.
            using ( new DatabaseSession( gateway.Database ) )
            {
                // Each entry is keyed by a class id and enumerates that class's child ids; the
                // entry itself is passed as the ChildID list below.
                var childrenClassesIds = new ReferenceGateway( gateway, gateway.MasterGroup ).GetRecordsClassesIds( children );

                var classesGateway = new ClassesGateway( gateway );

                // When the master group supports configuration settings, the duplicate-link check
                // is skipped and only the cycle check runs.
                if ( !gateway.MasterGroup.SupportsConfigurationSettings )
                {
                    foreach ( var childClassesIds in childrenClassesIds )
                    {
                        // Children whose class allows multi-attachment may sit under several
                        // parents, so their existing links are not reported.
                        if ( classesGateway.CheckSupportMultiAttachment( childClassesIds.Key ) )
                            continue;

                        // Selects each existing link from a child of this class to any requested
                        // parent, with one query per class group.
                        var selectQueryBuilder = SelectQueryBuilder
                            .Create( gateway.HierarchyGroup, gateway.Database )
                            .AddField( SystemFields.ChildID )
                            .AddField( SystemFields.ParentID )
                            .WithOneOfTerm( SystemFields.ChildID, childClassesIds )
                            .WithOneOfTerm( SystemFields.ParentID, parents );
                        selectQueryBuilder.EncryptionSupported = gateway.EncryptionSupported;

                        // The gateway's extra filters get an empty alias, matching this query's
                        // unaliased table.
                        gateway.AddAdditionalTerms(selectQueryBuilder.Where, String.Empty);

                        using ( var dataReader = selectQueryBuilder.ExecuteReader() )
                        {
                            while ( dataReader.Read() )
                            {
                                // Column ordinals follow the AddField order: 0 is ChildID and 1 is
                                // ParentID.
                                response.Add( new CheckLinkResultData
                                {
                                    CheckLinkResult = CheckLinkResult.Exists,
                                    ChildId = dataReader.GetInt32( 0 ),
                                    ParentId = dataReader.GetInt32( 1 )
                                } );
                            }
                        }
                    }
                }

                // A cycle exists if a new parent is already at or below a new child. Column 1 is
                // that new child and column 2 the new parent it would be linked under.
                using ( var dataReader = BuildCheckLinkQuery( gateway, parents, children, structureTypeId, isPrototypes ).ExecuteReader() )
                {
                    while ( dataReader.Read() )
                    {
                        response.Add( new CheckLinkResultData
                        {
                            CheckLinkResult = CheckLinkResult.Recursion,
                            ChildId = dataReader.GetInt32( 1 ),
                            ParentId = dataReader.GetInt32( 2 )
                        } );
                    }
                }
            }

            return response;
        }

        private static Query BuildCheckLinkQuery( ComplexHierarchyReferenceGateway gateway,
            IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes )
        {
            // Uses the recursive CTE unless the gateway allows non-recursive queries; isPrototypes
            // reaches only the CTE builder.
            if ( !gateway.AllowedNonRecursionQueries )
                return BuildLegacyCheckLinkQuery( gateway, parents, children, structureTypeId, isPrototypes );
            return BuildNonRecursiveCheckLinkQuery( gateway, parents, children, structureTypeId );
        }

        private static SelectQueryBuilder BuildLegacyCheckLinkQuery( ComplexHierarchyReferenceGateway gateway,
            IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes = true )
        {
            string preParentField = gateway.Field( "Recursive" );

            // The outer select keeps CTE rows whose ParentID is one of the new children, that is,
            // ancestors of a new parent that are themselves being attached beneath it.
            var selectQueryBuilder = SelectQueryBuilder
                .Create( preParentField, gateway.Database )
                .AddField( SystemFields.ChildID )
                .AddField( SystemFields.ParentID )
                .AddField( "NewParentId" )
                .WithOneOfTerm( SystemFields.ParentID, children );
            selectQueryBuilder.EncryptionSupported = gateway.EncryptionSupported;

            // The CTE carries ChildID, ParentID and NewParentId, which tags each row with the new
            // parent its upward walk started from.
            selectQueryBuilder.RecursiveQuery = new CTEQueryBuilder(
                    preParentField,
                    selectQueryBuilder
                )
                .AddField( SystemFields.ChildID )
                .AddField( SystemFields.ParentID )
                .AddField( "NewParentId" );

            // Anchor rows are the direct links of each new parent, using its own id (the repeated
            // ChildID) as NewParentId. Unless isPrototypes is set, links with the conditional
            // prototype buffer status are left out. For example, parents {5} and row 5→3 yield (5,
            // 3, 5).
            var union = selectQueryBuilder.RecursiveQuery.RecursiveUnion.AddSelect( gateway.HierarchyGroup )
                .AddField( SystemFields.ChildID )
                .AddField( SystemFields.ParentID )
                .AddField( SystemFields.ChildID )
                .WithOneOfTerm( SystemFields.ChildID, parents )
                .WithTermIf( !isPrototypes, SystemFields.CheckStatus, OperationType.NotEqual, (int) LinkCheckStatus.ConditionalPrototypeBuffer );

            // The anchor table has no alias, hence the null.
            AddCheckRecursionTerms( gateway, union.Where, null, structureTypeId );

            // The recursive step climbs one level by joining each CTE row's ParentID to a
            // hierarchy ChildID while keeping NewParentId. Continuing the example, row 3→7 yields
            // (3, 7, 5); if 7 is among the children, the outer select returns it with NewParentId
            // 5.
            var selectRecursiveQueryBuilder = selectQueryBuilder.RecursiveQuery.RecursiveUnion.AddSelect( gateway.HierarchyGroup, "Hierarchy" )
                .AddField( "Hierarchy", SystemFields.ChildID )
                .AddField( "Hierarchy", SystemFields.ParentID )
                .AddField( "RecursiveHierarchy", "NewParentId" );

            selectRecursiveQueryBuilder
                .AddTemporaryTableJoin( "Recursive", "RecursiveHierarchy", JoinType.Inner )
                .On
                .AddTermEquals( "RecursiveHierarchy", SystemFields.ParentID, "Hierarchy", SystemFields.ChildID );

            // The version and structure filters apply at every level, unlike the prototype status
            // filter, which is only on the anchor.
            AddCheckRecursionTerms( gateway, selectRecursiveQueryBuilder.Where, "Hierarchy", structureTypeId );

            return selectQueryBuilder;
        }

        /// <summary>
        /// Builds the cycle query without a CTE. A composite builder over the hierarchy table is
        /// created with the server's default initializer, and the check-link initializer then
        /// applies the parents, children and structure id to it.
        /// </summary>
        private static NonRecursiveCompositeQueryBuilder BuildNonRecursiveCheckLinkQuery(
            ComplexHierarchyReferenceGateway gateway,
            IReadOnlyCollection<int> parents,
            IReadOnlyCollection<int> children,
            int structureTypeId
        )
        {
            var database = gateway.Database;
            var selectQueryBuilder = SelectQueryBuilder.Create( gateway.HierarchyGroup, database );

            var initializer = NonRecursiveQueryInitializersFactory.GetDefaultInitializer( database.DatabaseServer );
            var compositeQueryBuilder = NonRecursiveCompositeQueryBuilder.Create( selectQueryBuilder, false, null, null, initializer );

            NonRecursiveQueryInitializersFactory.GetReferenceHierarchyCheckLinkInitializer( gateway, parents, children, structureTypeId )
                .Apply( compositeQueryBuilder );

            return compositeQueryBuilder;
        }
    }
}
