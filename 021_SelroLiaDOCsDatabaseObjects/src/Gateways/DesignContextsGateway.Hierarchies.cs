/*
 * Walks the substitution links between reference rows in both directions with recursive common
 * table expressions and reads each row back as a Change of object id and design context. Each
 * row's ReferenceInfo holds the id of the row it substitutes: following ReferenceInfo climbs to
 * the originals, and matching on it descends to the substitutes. Both walks pick the table and id
 * column the same way, preferring HierarchyGroup with ReferenceParent and falling back to
 * ReferenceGroup with ReferenceChild. Both add actual-version terms to every member when
 * ReferenceGroup supports desktop. GetObjectIdsToDeactivate filters the downward walk in memory.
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

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesignContextsGateway : SelroLia.DOCs.DatabaseObjects.Gateways.Gateway
    {
        /// <summary>
        /// Returns the chain of originals above the given substitute id, without the substitute's
        /// own row. Example: if row 30 has ReferenceInfo 20 and row 20 has ReferenceInfo 10, the
        /// result holds rows 20 and 10 with their design contexts.
        /// </summary>
        private IReadOnlyCollection<Change> GetOriginalHierarchy(int substitute)
        {
            // This CTE name both defines the recursive query and is joined back inside it, so the
            // outer select and the recursive member must use this same name.
            string tempTable = Database.Naming.GetTableName("OriginalHierarchy", true);

            ParameterGroup classReferenceGroup = HierarchyGroup ?? ReferenceGroup;
            // The id column must match the chosen table, and the same pair is used in every member
            // below.
            SystemFields referenceObjectIdField = HierarchyGroup != null ? SystemFields.ReferenceParent : SystemFields.ReferenceChild;
            string aliasOriginal = ReferenceGateway.Alias(classReferenceGroup);

            // The outer select reads only the id and design context from the CTE, which is why the
            // reader maps columns 0 and 1.
            SelectQueryBuilder anchorQueryBuilder = SelectQueryBuilder.Create(tempTable, string.Empty, Database, false, true)
                .AddFields(referenceObjectIdField, SystemFields.DesignContext);

            // The CTE also carries ReferenceInfo because the recursive member needs it to find the
            // next original, even though the outer select drops it.
            CTEQueryBuilder cteQueryBuilder = anchorQueryBuilder.CreateRecursiveQuery(tempTable)
                .AddFields(referenceObjectIdField, SystemFields.ReferenceInfo, SystemFields.DesignContext);

            string tempTableName = GetTempTableName("SubstituteOriginal");
            // Inner lookup that fetches the ReferenceInfo of the substitute's own row, which is
            // the id of its direct original.
            SelectQueryBuilder recursiveSelectQueryBuilder1 = SelectQueryBuilder.Create(classReferenceGroup, aliasOriginal, Database)
                .WithNoLock()
                .AddField(aliasOriginal, SystemFields.ReferenceInfo)
                .WithTerm(aliasOriginal, referenceObjectIdField, OperationType.Equal, substitute);
            // Restricts the lookup to the actual version for ClientViewId; each member below gets
            // the same terms, so no level mixes in other versions.
            if (ReferenceGroup != null && ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(aliasOriginal, recursiveSelectQueryBuilder1.Where, ClientViewId);
            }

            // Anchor member: wraps the lookup as a derived table and joins it back to the
            // reference table, yielding the original's full row rather than the substitute's.
            SelectQueryBuilder recursiveSelectQueryBuilder2 = SelectQueryBuilder.Create(recursiveSelectQueryBuilder1, tempTableName, Database, false)
                .AddField(aliasOriginal, referenceObjectIdField)
                .AddField(aliasOriginal, SystemFields.ReferenceInfo)
                .AddField(aliasOriginal, SystemFields.DesignContext);

            recursiveSelectQueryBuilder2.AddJoin(classReferenceGroup, aliasOriginal, JoinType.Inner).On
                .AddTermEquals(tempTableName, SystemFields.ReferenceInfo, aliasOriginal, referenceObjectIdField);
            if (ReferenceGroup != null && ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(aliasOriginal, recursiveSelectQueryBuilder2.Where, ClientViewId);
            }

            SelectQueryBuilder recursiveSelectQueryBuilder3 = SelectQueryBuilder.Create(classReferenceGroup, aliasOriginal, Database)
                .WithNoLock()
                .AddFields(referenceObjectIdField, SystemFields.ReferenceInfo, SystemFields.DesignContext);
            if (ReferenceGroup != null && ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(aliasOriginal, recursiveSelectQueryBuilder3.Where, ClientViewId);
            }

            // Recursive member: joins the rows already in the CTE to the row whose id equals their
            // ReferenceInfo, climbing one level per iteration until no row matches.
            recursiveSelectQueryBuilder3.AddTemporaryTableJoin(tempTable, tempTable, JoinType.Inner).On
                .AddTermEquals(tempTable, SystemFields.ReferenceInfo, aliasOriginal, referenceObjectIdField);

            // The anchor is added before the recursive member, so the first select seeds the CTE
            // and the second extends it.
            Union union = cteQueryBuilder.RecursiveUnion;
            union.AddSelectQuery(recursiveSelectQueryBuilder2, true);
            union.AddSelectQuery(recursiveSelectQueryBuilder3, true);

            // Each result row becomes a Change built from the object id in column 0 and the design
            // context in column 1.
            return anchorQueryBuilder.ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)), true);
        }

        /// <summary>
        /// Walks from an original down to its substitutes, limited to the given design contexts.
        /// The contexts filter every level, so a chain stops at the first substitute outside them.
        /// </summary>
        /// <summary>
        /// Ids of the substitutes of the change, in the given design contexts, that pass the filter.
        /// </summary>
        private IEnumerable<int> GetObjectIdsToDeactivate(HierarchyLinkData change, IList<ObjectDesignContextId> designContexts, Func<Change, bool> filter)
        {
            // The filter runs in memory after the whole walk, so a substitute it rejects still
            // lets its own substitutes through. ToList runs the query once, here, rather than on
            // each enumeration.
            return GetSubstituteHierarchy(change.Id, designContexts).Where(filter).Select(ch => ch.Id).ToList();
        }

        /// <summary>
        /// Returns the substitutes below the original, level by level, whose design context is in
        /// the list, without the original's own row. Example: under original 10 with contexts {A},
        /// rows 20 (ReferenceInfo 10, context A) and 30 (ReferenceInfo 20, context A) yield 20 and
        /// 30.
        /// </summary>
        private IReadOnlyCollection<Change> GetSubstituteHierarchy(int original, IList<ObjectDesignContextId> designContexts)
        {
            string tempTable = Database.Naming.GetTableName("SubstituteHierarchy", true);

            ParameterGroup classReferenceGroup = HierarchyGroup ?? ReferenceGroup;
            SystemFields referenceObjectIdField = HierarchyGroup != null ? SystemFields.ReferenceParent : SystemFields.ReferenceChild;
            string aliasSubstitute = ReferenceGateway.Alias(classReferenceGroup);

            SelectQueryBuilder anchorQueryBuilder = SelectQueryBuilder.Create(tempTable, string.Empty, Database, false, true)
                .AddFields(referenceObjectIdField, SystemFields.DesignContext);

            CTEQueryBuilder cteQueryBuilder = anchorQueryBuilder.CreateRecursiveQuery(tempTable)
                .AddFields(referenceObjectIdField, SystemFields.ReferenceInfo, SystemFields.DesignContext);

            // Anchor member: the direct substitutes, meaning the rows whose ReferenceInfo is the
            // original id, restricted to the given contexts.
            SelectQueryBuilder recursiveSelectQueryBuilder1 = SelectQueryBuilder.Create(classReferenceGroup, aliasSubstitute, Database)
                .WithNoLock()
                .AddFields(referenceObjectIdField, SystemFields.ReferenceInfo, SystemFields.DesignContext)
                .WithTerm(SystemFields.ReferenceInfo, OperationType.Equal, original)
                .WithOneOfTerm(SystemFields.DesignContext, designContexts.Select(c => c.Value));
            if (ReferenceGroup != null && ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(aliasSubstitute, recursiveSelectQueryBuilder1.Where, ClientViewId);
            }

            // Recursive member: the context filter is repeated here because the anchor's filter
            // covers only the first level.
            SelectQueryBuilder recursiveSelectQueryBuilder2 = SelectQueryBuilder.Create(classReferenceGroup, aliasSubstitute, Database)
                .WithNoLock()
                .AddFields(referenceObjectIdField, SystemFields.ReferenceInfo, SystemFields.DesignContext)
                .WithOneOfTerm(aliasSubstitute, SystemFields.DesignContext, designContexts.Select(c => c.Value));
            if (ReferenceGroup != null && ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(aliasSubstitute, recursiveSelectQueryBuilder2.Where, ClientViewId);
            }

            // The join runs in the opposite direction from the upward walk. It matches a row's
            // ReferenceInfo to an id already in the CTE, so each step finds the substitutes of the
            // previous level.
            recursiveSelectQueryBuilder2.AddTemporaryTableJoin(tempTable, tempTable, JoinType.Inner).On
                .AddTermEquals(tempTable, referenceObjectIdField, aliasSubstitute, SystemFields.ReferenceInfo);

            Union union = cteQueryBuilder.RecursiveUnion;
            union.AddSelectQuery(recursiveSelectQueryBuilder1, true);
            union.AddSelectQuery(recursiveSelectQueryBuilder2, true);

            // Uses the same column mapping as the upward walk, so Change.Id is the substitute id
            // that GetObjectIdsToDeactivate collects.
            return anchorQueryBuilder.ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)), true);
        }
    }
}
