/*
 * Fills a ComplexHierarchyLink from one row of an ObjectsMapping through a chain of actions built
 * from a parameter group's capabilities. Create starts with the main action and wraps it once for
 * each supported capability, so the last wrapper added is the outermost. Calling Update on the
 * result makes each wrapper write its own fields and then pass the same link, table and row to
 * Next. The chain ends at the main action, which writes the common fields and calls nothing
 * further. For example, a group supporting design contexts and structure types gives
 * StructureTypes → DesignContexts → Main.
 */
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Mapping;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Fields;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal abstract class HierarchyReadAction
    {
        /// <summary>
        /// Build the chain once per parameter group and reuse it for every row of that group's
        /// table.
        /// </summary>
        public static HierarchyReadAction Create(ParameterGroup parameterGroup)
        {
            HierarchyReadAction action = new MainHierarchyReadAction();

            // Revision fields need both flags; a group with revisions but no configuration
            // settings gets no revision step.
            if (parameterGroup.SupportsRevisions && parameterGroup.SupportsConfigurationSettings)
            {
                action = new SupportsRevisionsHierarchyReadAction(action);
            }

            if (parameterGroup.SupportsDesignContexts)
            {
                action = new SupportsDesignContextsHierarchyReadAction(action);
            }

            if (parameterGroup.SupportsActivityDates)
            {
                action = new SupportsActivityDatesHierarchyReadAction(action);
            }

            if (parameterGroup.SupportsStructureTypes)
            {
                action = new SupportsStructureTypesHierarchyReadAction(action);
            }

            return action;
        }

        /// <summary>
        /// Here `row` is an index into `table`, and every action in the chain reads that same row.
        /// </summary>
        public abstract void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row);

        /// <summary>
        /// Only the main action passes null. Each wrapper needs a non-null next, because its Update
        /// calls Next unconditionally.
        /// </summary>
        protected HierarchyReadAction(HierarchyReadAction next)
        {
            Next = next;
        }

        public HierarchyReadAction Next { get; }
    }

    internal sealed class MainHierarchyReadAction : HierarchyReadAction
    {
        public MainHierarchyReadAction()
            : base(null)
        {
        }

        /// <summary>
        /// End of the chain: it fills the recycle-bin flag and the author and editor data, and does
        /// not use Next.
        /// </summary>
        public sealed override void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row)
        {
            hierarchyLink.IsInRecycleBin = table.GetIsDeleted(row);
            hierarchyLink.AuthorId = table.GetAuthorId(row);
            hierarchyLink.CreationDate = table.GetCreationDate(row);
            hierarchyLink.EditorId = table.GetEditorId(row);
            hierarchyLink.EditDate = table.GetEditDate(row);
        }
    }

    internal sealed class SupportsRevisionsHierarchyReadAction : HierarchyReadAction
    {
        public SupportsRevisionsHierarchyReadAction(HierarchyReadAction next)
            : base(next)
        {
        }

        public sealed override void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row)
        {
            hierarchyLink.AutoSelectRevision = table.GetAutoSelectRevision(row);
            hierarchyLink.LogicalObjectGuid = table.GetLogicalObjectGuid(row);

            // Own fields are written first and then the inner actions run. No two steps set the
            // same property, so the order of writes does not matter.
            Next.Update(hierarchyLink, table, row);
        }
    }

    internal sealed class SupportsDesignContextsHierarchyReadAction : HierarchyReadAction
    {
        public SupportsDesignContextsHierarchyReadAction(HierarchyReadAction next)
            : base(next)
        {
        }

        public sealed override void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row)
        {
            hierarchyLink.DesignContextId = table.GetDesignContextId(row);
            hierarchyLink.OriginalId = table.GetOriginalId(row);
            hierarchyLink.DeletedInDesignContext = table.GetDeletedInDesignContext(row);
            hierarchyLink.ConflictWithOriginal = table.GetConflictWithOriginal(row);

            Next.Update(hierarchyLink, table, row);
        }
    }

    internal sealed class SupportsActivityDatesHierarchyReadAction : HierarchyReadAction
    {
        public SupportsActivityDatesHierarchyReadAction(HierarchyReadAction next)
            : base(next)
        {
        }

        public sealed override void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row)
        {
            hierarchyLink.StartDate = table.GetStartDate(row);
            hierarchyLink.EndDate = table.GetEndDate(row);

            Next.Update(hierarchyLink, table, row);
        }
    }

    internal sealed class SupportsStructureTypesHierarchyReadAction : HierarchyReadAction
    {
        public SupportsStructureTypesHierarchyReadAction(HierarchyReadAction next)
            : base(next)
        {
        }

        /// <summary>
        /// As the outermost step whenever structure types are supported, this is where Update
        /// begins for such groups.
        /// </summary>
        public sealed override void Update(ComplexHierarchyLink hierarchyLink, ObjectsMapping table, int row)
        {
            hierarchyLink.StructureTypeId = table.GetStructureTypeId(row);

            Next.Update(hierarchyLink, table, row);
        }
    }
}
