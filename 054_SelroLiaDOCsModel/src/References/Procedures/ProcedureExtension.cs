using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.References.Procedures
{
    /// <summary>
    /// Ways through a procedure's scheme: from a state, a branch or an object known by guid to a
    /// target, along the states' outgoing branches. A way may skip steps (transitions already taken,
    /// the step an action stands on); a way is valid when the target can still be reached without
    /// passing a skipped step.
    /// </summary>
    internal static class ProcedureExtension
    {
        public static IProcedureWay FindWay(this ProcedureReferenceObject procedure, Guid fromObjectGuid, StateObject toState)
        {
            return new ProcedureWay(procedure, fromObjectGuid, toState);
        }

        public static IProcedureWay FindWay(this ProcedureReferenceObject procedure, StateObject fromState, StateObject toState)
        {
            return new ProcedureWay(procedure, fromState, toState);
        }

        public static IProcedureWay FindWay(this ProcedureReferenceObject procedure, BranchObject fromBranch, StateObject toState)
        {
            return new ProcedureWay(procedure, fromBranch, toState);
        }

        /// <summary>
        /// The way without the given steps (transitions already taken); a null list skips nothing.
        /// </summary>
        public static IProcedureWay Skip(this IProcedureWay way, IEnumerable<Guid> steps)
        {
            if (way == null || steps == null)
                return way;

            return new SkippingWay(way, steps);
        }

        /// <summary>
        /// The way past the step the action stands on: only the remaining steps count, so a way that
        /// leads back through that step does not.
        /// </summary>
        public static IProcedureWay Skip(this IProcedureWay way, ActiveActionReferenceObject activeAction)
        {
            if (way == null || activeAction == null)
                return way;

            Guid step = activeAction.StepGuid.Value;

            // The way's own start is never skipped, or nothing would be left of it.
            return step == Guid.Empty || step == way.FromItem.Guid ? way : new SkippingWay(way, new[] { step });
        }

        /// <summary>
        /// The tree of every path from the way's start to its target that passes no skipped step,
        /// cut below the target; a step is entered once.
        /// </summary>
        public static ProcedureTreeItem BuildTree(this IProcedureWay way)
        {
            var skipped = way is SkippingWay skipping ? skipping.Skipped : new HashSet<Guid>();
            var root = new ProcedureTreeItem(way.FromItem, way.ToItem, Array.Empty<Guid>());
            var visited = new HashSet<Guid> { way.FromItem.Guid };
            var queue = new Queue<ProcedureTreeItem>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                ProcedureTreeItem item = queue.Dequeue();

                // The target ends a path.
                if (item.Item.Guid == way.ToItem.Guid && item != root)
                    continue;

                foreach (IProcedureWayItem next in GetNextItems(item.Item))
                {
                    if (skipped.Contains(next.Guid) || !visited.Add(next.Guid))
                        continue;

                    var child = new ProcedureTreeItem(item, next);
                    item.Children.Add(child);
                    queue.Enqueue(child);
                }
            }

            root.Trim(way.ToItem);
            return root;
        }

        /// <summary>
        /// Whether the way's target can be reached.
        /// </summary>
        public static bool IsValid(this IProcedureWay way)
        {
            return way != null && way.BuildTree().IsValid();
        }

        /// <summary>
        /// Whether the tree reaches its target.
        /// </summary>
        public static bool IsValid(this ProcedureTreeItem tree)
        {
            return tree != null && tree.Find(tree.Target.Guid) != null;
        }

        /// <summary>
        /// Whether the tree passes any of the branches.
        /// </summary>
        public static bool Contains(this ProcedureTreeItem tree, IEnumerable<BranchObject> branches)
        {
            return branches != null && branches.Any(b => tree.Find(b.Guid) != null);
        }

        /// <summary>
        /// A state leads to its outgoing branches, a branch to its target state; an object the
        /// procedure does not hold leads nowhere.
        /// </summary>
        private static IEnumerable<IProcedureWayItem> GetNextItems(IProcedureWayItem item)
        {
            if (item.IsState)
            {
                StateObject state = item.AsState;
                return state == null
                    ? Enumerable.Empty<IProcedureWayItem>()
                    : state.StateBranches.Select(b => (IProcedureWayItem)new BranchProcedureWayItem(b));
            }

            StateObject target = item.AsBranch?.GetTargetState();
            return target == null
                ? Enumerable.Empty<IProcedureWayItem>()
                : new IProcedureWayItem[] { new StateProcedureWayItem(target) };
        }

        /// <summary>
        /// A way with the steps it may not pass.
        /// </summary>
        private sealed class SkippingWay : IProcedureWay
        {
            private readonly IProcedureWay _way;

            public SkippingWay(IProcedureWay way, IEnumerable<Guid> steps)
            {
                _way = way;
                Skipped = way is SkippingWay skipping ? new HashSet<Guid>(skipping.Skipped) : new HashSet<Guid>();
                Skipped.UnionWith(steps);
            }

            public HashSet<Guid> Skipped { get; }

            public ProcedureReferenceObject Procedure => _way.Procedure;

            public IProcedureWayItem FromItem => _way.FromItem;

            public IProcedureWayItem ToItem => _way.ToItem;

            public override string ToString() => _way.ToString();
        }
    }
}
