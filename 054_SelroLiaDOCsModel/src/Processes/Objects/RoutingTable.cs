/*
 * Builds a set of routing entries in which each added transition wraps a StateObject and carries a
 * sub-table of workflow objects built from ObjectInfo records. The objects are refreshed against
 * the server before they are wrapped. CreateWithTransition is a shortcut for a new table holding
 * one transition.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class RoutingTable : HashSet<RoutingTableObject>
    {
        public void AddTransition(StateObject state, IEnumerable<ObjectInfo> objects = null, References.ReferencesStorage storage = null)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException(nameof(state));
            }

            var transition = new TransitionRoutingTableObject(state);

            if (objects != null)
            {
                if (storage == null)
                {
                    // Without an explicit storage, the refresh uses the storage of the state's
                    // owning procedure reference.
                    storage = state.OwnerProcedure.Reference.Storage;
                }

                ObjectInfo.RefreshData(objects, state.Reference.Connection, storage: storage);

                // Objects whose ReferenceObject is still null after RefreshData are skipped. The
                // sequence is enumerated once by RefreshData and again here.
                foreach (var objectInfo in objects.Where(obj => obj.ReferenceObject != null))
                {
                    var workflowObject = new WorkflowObjectRoutingTableObject(transition, objectInfo.ReferenceObject, objectInfo.IsEngaged);
                    transition.SubTable.Add(workflowObject);
                }
            }

            // Because the table is a HashSet, it ignores a transition equal to one it already
            // holds.
            Add(transition);
        }

        public static RoutingTable CreateWithTransition(StateObject state, IEnumerable<ObjectInfo> objects = null, References.ReferencesStorage storage = null)
        {
            var table = new RoutingTable();
            table.AddTransition(state, objects, storage: storage);
            return table;
        }
    }
}
