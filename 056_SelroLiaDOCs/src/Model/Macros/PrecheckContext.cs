/*
 * Extends the autorun context for precheck macros with the element's dependencies and a set of
 * element ids already checked.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;
using System;

namespace SelroLia.DOCs.Model.Macros
{
    public class PrecheckContext : AutorunContext
    {
        public PrecheckContext(ServerConnection connection, ProjectElement element, IEnumerable<IDependency> dependencies, HashSet<Guid> checkedElementIds)
            : base(connection, element)
        {
            // The set is stored by reference, not copied, so ids added through the context show up
            // in the caller's set.
            CheckedElementIds = checkedElementIds;
            Dependencies = dependencies;
        }

        public IEnumerable<IDependency> Dependencies { get; }
        public HashSet<Guid> CheckedElementIds { get; }
    }
}
