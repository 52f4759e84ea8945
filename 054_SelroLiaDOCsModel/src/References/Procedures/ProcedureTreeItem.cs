/*
 * Builds a tree of procedure way items and queries it. A root node stores the start item, target
 * item and included GUIDs. Every child reaches that root through TreeCore. Find searches
 * depth-first for a GUID. Trim prunes every branch that does not lead to a given item. Exists
 * lists every root-to-leaf path through FindWays and keeps those that contain all the given steps.
 * It then checks each surviving path's first and last GUIDs against the requested endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.TextTables;

namespace SelroLia.DOCs.Model.References.Procedures
{
    internal sealed class ProcedureTreeItem
    {
        /// <summary>
        /// The root constructor chains with a null parent, so _core stays null and TreeCore returns
        /// the root itself.
        /// </summary>
        public ProcedureTreeItem(IProcedureWayItem fromItem, IProcedureWayItem toItem, Guid[] included) : this(null, fromItem)
        {
            Target = toItem;
            Included = included;
        }
        public ProcedureTreeItem(ProcedureTreeItem parent, IProcedureWayItem item)
        {
            Parent = parent;
            Item = item;

            // A child copies its parent's root reference, so every node in one tree shares the
            // same TreeCore.
            if(parent != null)
                _core = Parent.TreeCore;
        }

        private readonly ProcedureTreeItem _core;

        private List<ProcedureTreeItem> _children;

        public IProcedureWayItem Item { get; }

        public IProcedureWayItem Target { get; }

        /// <summary>
        /// The child list is created on first access; ChildrenCount reads the field directly so
        /// counting never allocates.
        /// </summary>
        public List<ProcedureTreeItem> Children => _children ?? ( _children = new List<ProcedureTreeItem>() );

        public int ChildrenCount => _children?.Count ?? 0;

        public ProcedureTreeItem TreeCore => _core ?? this;

        public ProcedureTreeItem Parent { get; }

        public Guid[] Included { get; }

        /// <summary>
        /// Each step narrows the ways to those that contain its GUID, and the loop stops once none
        /// remain. For example, with ways [A,B,C] and [A,D] and step B, only [A,B,C] is left, so
        /// from A to C is true and from A to D is false.
        /// </summary>
        public bool Exists(IProcedureWayItem from, IProcedureWayItem to, Guid[] steps)
        {
            LinkedList<IProcedureWayItem>[] ways = FindWays(this);

            foreach(Guid step in steps)
            {
                if(ways.Length == 0)
                    break;

                ways = ways.Where(wi => wi.Any(i => i.Guid == step)).ToArray();
            }

            return ways.Any(wi => wi.First.Value.Guid == from.Guid && wi.Last.Value.Guid == to.Guid);
        }

        private static LinkedList<IProcedureWayItem>[] FindWays(ProcedureTreeItem treeItem)
        {
            List<LinkedList<IProcedureWayItem>> ways = new List<LinkedList<IProcedureWayItem>>();
            HashSet<Guid> checkedItems = new HashSet<Guid>();

            FindWays(treeItem, null, ways, checkedItems);

            return ways.ToArray();
        }

        /// <summary>
        /// One list is built per leaf. The current way is reused for the last child and copied for
        /// the others, so each branch extends its own copy of the prefix.
        /// </summary>
        private static void FindWays(ProcedureTreeItem treeItem, LinkedList<IProcedureWayItem> way, List<LinkedList<IProcedureWayItem>> ways, HashSet<Guid> checkedItems)
        {
            if(checkedItems.Contains(treeItem.Item.Guid))
                return;

            // Only the top-level call starts a new way and registers it in the result.
            if(way == null)
            {
                way = new LinkedList<IProcedureWayItem>();
                ways.Add(way);
            }
            
            way.AddLast(treeItem.Item);

            List<LinkedList<IProcedureWayItem>> partWays = new List<LinkedList<IProcedureWayItem>>();

            int childrenCount = treeItem.ChildrenCount;

            // With n children, n-1 copies of the current prefix are made and added to the result.
            // For example, root R with children X and Y gives [R,X] and [R,Y].
            for(int i = 0; i < childrenCount - 1; i++)
            {
                LinkedList<IProcedureWayItem> partWay = new LinkedList<IProcedureWayItem>(way);
                ways.Add(partWay);
                partWays.Add(partWay);
            }

            partWays.Add(way);

            for(int i = 0; i < childrenCount; i++)
                FindWays(treeItem.Children[i], partWays[i], ways, checkedItems);
        }

        public ProcedureTreeItem Find(Guid item)
        {
            HashSet<Guid> checkedItems = new HashSet<Guid>();
            return Find(this, item, checkedItems);
        }

        /// <summary>
        /// The first match in child order wins. Visited GUIDs are skipped, so a GUID that appears
        /// in several nodes is examined only where it is first met.
        /// </summary>
        private static ProcedureTreeItem Find(ProcedureTreeItem treeItem, Guid step, HashSet<Guid> checkedItems)
        {
            if(checkedItems.Contains(treeItem.Item.Guid))
                return null;

            checkedItems.Add(treeItem.Item.Guid);

            if(treeItem.Item.Guid == step)
                return treeItem;

            if(treeItem.ChildrenCount == 0)
                return null;

            foreach(ProcedureTreeItem item in treeItem.Children)
            {
                ProcedureTreeItem result = Find(item, step, checkedItems);

                if(result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns true when this subtree reaches the item. A matching node loses its children and
        /// is marked. A revisited GUID counts as reaching the item only if that same node object
        /// was marked.
        /// </summary>
        private static bool Trim(ProcedureTreeItem treeItem, IProcedureWayItem item, HashSet<Guid> checkedItems, List<ProcedureTreeItem> markedItems)
        {
            if(checkedItems.Contains(treeItem.Item.Guid))
                return markedItems.Contains(treeItem);

            checkedItems.Add(treeItem.Item.Guid);

            if(treeItem.Item.Guid == item.Guid)
            {
                treeItem._children?.Clear();
                markedItems.Add(treeItem);

                return true;
            }

            List<ProcedureTreeItem> removableItems = new List<ProcedureTreeItem>();
            bool changed = false;

            if(treeItem.ChildrenCount > 0)
            {
                foreach(ProcedureTreeItem childItem in treeItem.Children)
                {
                    bool childChanged = Trim(childItem, item, checkedItems, markedItems);

                    if(childChanged)
                        changed = true;
                    else
                        removableItems.Add(childItem);
                }
            }


            // When no child reaches the item, including the zero-children case where 0 equals 0,
            // the whole list is cleared. Otherwise only the children that do not reach it are
            // removed.
            if(removableItems.Count == treeItem.ChildrenCount)
            {
                treeItem._children?.Clear();
            }
            else
            {
                foreach(ProcedureTreeItem removableItem in removableItems)
                    treeItem._children?.Remove(removableItem);
            }

            return changed;
        }
        public void Trim(IProcedureWayItem item)
        {
            HashSet<Guid> checkedItems = new HashSet<Guid>();
            List<ProcedureTreeItem> markedItems = new List<ProcedureTreeItem>();

            Trim(this, item, checkedItems, markedItems);
        }

        /// <summary>
        /// Renders the tree as text, using each node's children and its item's text.
        /// </summary>
        public string GetVisualization() => TreeToTextConversionHelper<ProcedureTreeItem>.TreeToText(this, i => i._children, i => i.Item.ToString(), true);

        public override string ToString()
        {
            string result = string.Format("Item: \"{0}\"", Item);

            if(Parent != null)
                result += string.Format(" Parent: \"{0}\"", Parent.Item);

            if(!_children.IsNullOrEmpty())
                result += " Children: \"" + string.Join(" ", _children.Select(wi => wi.Item)) + "\"";

            return result;
        }
    }
}
