using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Utils
{
    /// <summary>
    /// Nodes are keyed by SystemFields.Id, so an object appears at most once; a ParentId of 0 marks
    /// a root.
    /// </summary>
    public class Tree<TObject> where TObject : ReferenceObject
    {
        private Dictionary<int, TreeNode<TObject>> _treeNodes;

        private Tree()
        {
            _treeNodes = new Dictionary<int, TreeNode<TObject>>();
        }

        /// <summary>
        /// Класс представления "дерева" объекта.
        /// </summary>
        /// <param name="rootObject">Корневой объект будущего дерева.</param>
        /// <param name="exclude">Метод, который принимает объект и определяет, входит ли этот объект в обработку. 
        /// Если метод возвращает истину объект не участвует в построении.</param>
        public static Tree<TObject> CreateTreeByRoot(TObject rootObject, Func<TObject, bool> exclude = null)
        {
            return CreateTreeByRoot(new[] { rootObject }, exclude);
        }

        /// <summary>
        /// Класс представления "дерева" объекта.
        /// </summary>
        /// <param name="rootObjects">Корневые объекты дерева.</param>
        /// <param name="exclude">Метод, который принимает объект и определяет, входит ли этот объект в обработку. 
        /// Если метод возвращает истину объект не участвует в построении.</param>
        public static Tree<TObject> CreateTreeByRoot(IEnumerable<TObject> rootObjects, Func<TObject, bool> exclude = null)
        {
            Tree<TObject> tree = new Tree<TObject>();

            foreach (TObject rootObject in rootObjects.Distinct())
            {
                // Null roots are skipped so one missing entry does not fail the whole build.
                if (rootObject == null)
                    continue;

                if (exclude != null && exclude(rootObject))
                    continue;

                int rootObjectId = rootObject.SystemFields.Id;
                // A root already added as a descendant of an earlier root stays in that branch and
                // is not made a root again.
                if (tree._treeNodes.ContainsKey(rootObjectId))
                    continue;

                TreeNode<TObject> rootNode = new TreeNode<TObject>(rootObject, tree);
                tree._treeNodes.Add(rootNode.Id, rootNode);

                if (rootObject.HasChildren)
                {
                    // The recursive preload runs only without a filter, because with exclude set,
                    // excluded branches should not be fetched at all.
                    if (exclude == null)
                    {
                        rootObject.Children.RecursiveLoad(false);
                    }

                    LoadChildren(rootNode, exclude);
                }
            }

            // Depths, HasChildren and MaxDepth are computed only here, after every node exists;
            // before this call every Depth is -1.
            tree.SetProperties();            
            return tree;
        }

        /// <summary>
        /// Класс представления "дерева" объекта.
        /// </summary>
        /// <param name="leafObjects">Конечные объекты будущего дерева.</param>
        /// <param name="stop">Метод, который принимает объект и определяет, не входит ли этот объект в дерево и заканчивает его построение.</param>
        /// <param name="abort">Метод, который принимает объект и определяет, не входит ли этот объект в дерево и потому прерывает построение.</param>
        public static Tree<TObject> CreateTreeByLeaves(TObject leafObjects, Func<TObject, bool> stop = null, Func<TObject, bool> abort = null)
        {
            return CreateTreeByLeaves(new[] { leafObjects }, stop, abort);
        }

        /// <summary>
        /// Класс представления "дерева" объекта.
        /// </summary>
        /// <param name="leavesObjects">Конечные объекты будущего дерева.</param>
        /// <param name="stop">Метод, который принимает объект и определяет, не входит ли этот объект в дерево и заканчивает его построение.</param>
        /// <param name="abort">Метод, который принимает объект и определяет, не входит ли этот объект в дерево и потому прерывает построение.</param>
        public static Tree<TObject> CreateTreeByLeaves(IEnumerable<TObject> leavesObjects, Func<TObject, bool> stop = null, Func<TObject, bool> abort = null)
        {
            Tree<TObject> tree = new Tree<TObject>();

            foreach (TObject leaf in leavesObjects.Distinct())
            {
                if (leaf == null)
                    continue;

                if (abort != null && abort(leaf))
                    continue;

                // Both ids start at -1 so the loop runs at least once; 0 is the sentinel meaning
                // the walk reached a root.
                int currentId = -1;
                int parentId = -1;

                TObject currentObject = default(TObject);
                TObject parentObject = leaf;

                while (parentId != 0)
                {
                    currentId = parentObject.SystemFields.Id;
                    // Reaching a node already in the tree means this chain joins a branch built
                    // from an earlier leaf, so the walk stops without a duplicate.
                    if (tree._treeNodes.ContainsKey(currentId))
                        break;

                    currentObject = parentObject.Parent as TObject;
                    if (currentObject == null || (stop != null && stop(currentObject)))
                    {
                        // A missing parent or a stop match makes the current object a root, so it
                        // is stored with ParentId 0.
                        parentId = 0;
                    }
                    else
                    {
                        if (abort != null && abort(currentObject))
                        {
                            // On abort the current object is left out of the tree and only the
                            // last aborted object is kept; once set, the sorted getters return
                            // nothing.
                            tree.AbortedObject = currentObject;
                            break;
                        }

                        parentId = currentObject.SystemFields.Id;
                    }

                    // Each object is stored with the id of its next parent up, so a chain
                    // leaf→A→root gives leaf(A), A(root), root(0).
                    TreeNode<TObject> child = new TreeNode<TObject>(parentObject, tree, parentId);
                    tree._treeNodes.Add(child.Id, child);

                    parentObject = currentObject;
                }
            }
            
            tree.SetProperties();
            return tree;
        }

        /// <summary>
        /// Объект по которому построение дерева было прервано.
        /// </summary>
        public TObject AbortedObject { get; private set; }

        /// <summary>
        /// Количество объектов в дереве.
        /// </summary>
        public int Size { get { return _treeNodes.Count; } }

        /// <summary>
        /// Максимальная глубина в дереве.
        /// </summary>
        public int MaxDepth { get; private set; }

        /// <summary>
        /// Получает объекты, которые не имеют родителя.
        /// </summary>
        public IEnumerable<TObject> RootObjects { get { return _treeNodes.Values.Where(n => n.ParentId == 0).Select(n => n.Element); } }

        /// <summary>
        /// Получает объекты, которые не имеют детей.
        /// </summary>
        public IEnumerable<TObject> LeavesObjects { get { return _treeNodes.Values.Where(n => !n.HasChildren).Select(n => n.Element); } }
        
        /// <summary>
        /// Получает объекты, которые включены в дерево.
        /// </summary>
        public IEnumerable<TObject> Objects { get { return _treeNodes.Values.Select(n => n.Element); } }

        /// <summary>
        /// Получает объекты, которые включены в дерево. Объекты отсортированы по глубине вложенности, от больших значений к меньшим.
        /// </summary>
        /// <param name="ignoreLeaves">Игнорировать объекты, которые не имеют детей.</param>
        public IEnumerable<TObject> GetSortedByDepthObjects(bool ignoreLeaves)
        {
            // A build aborted partway leaves an incomplete tree, so ordered results are withheld
            // rather than returned partially.
            if (AbortedObject != null)
                return Enumerable.Empty<TObject>();

            if (!ignoreLeaves)
                return _treeNodes.Values.OrderByDescending(n => n.Depth).Select(n => n.Element);
            else
                return _treeNodes.Values.Where(n => n.HasChildren).OrderByDescending(n => n.Depth).Select(n => n.Element);
        }

        /// <summary>
        /// Получает объекты, которые включены в дерево. Объекты отсортированы по глубине вложенности, от меньших значений к большим.
        /// </summary>
        /// <param name="ignoreLeaves">Игнорировать объекты, которые не имеют детей.</param>
        public IEnumerable<TObject> GetReversedByDepthObjects(bool ignoreLeaves)
        {
            if (AbortedObject != null)
                return Enumerable.Empty<TObject>();

            if (!ignoreLeaves)
                return _treeNodes.Values.OrderBy(n => n.Depth).Select(n => n.Element);
            else
                return _treeNodes.Values.Where(n => n.HasChildren).OrderBy(n => n.Depth).Select(n => n.Element);
        }

        /// <summary>
        /// Получает объекты, которые включены в дерево. Объекты отсортированы по очереди их добавления в дерево.
        /// </summary>
        public IEnumerable<TObject> GetSortedByBranchObjects()
        {
            if (AbortedObject != null)
                return Enumerable.Empty<TObject>();

            List<TObject> objects = new List<TObject>();

            // Pre-order walk: each parent is added before its children, giving a depth-first
            // branch order from each root.
            Action<TreeNode<TObject>, IEnumerable<TreeNode<TObject>>> findAction = (parentNode, children) => { objects.Add(parentNode.Element); };

            foreach (var root in GetRoots())
            {
                FindChildren(root, findAction);
            }

            return objects;
        }

        /// <summary>
        /// Получает объекты, которые являются "конечными" в дереве. Объекты отсортированы по глубине вложенности, от меньших значений к большим.
        /// </summary>
        /// <param name="selector">Метод, который принимает объект и определяет, учитывается ли объект при формировании коллекции.</param>
        public IEnumerable<TObject> GetLeaves(Func<TObject, bool> selector)
        {
            // Selected nodes that are an ancestor of another selected node are dropped, keeping
            // only the lowest selected objects.
            IEnumerable<TreeNode<TObject>> leaves = _treeNodes.Where(el => selector(el.Value.Element)).Select(el => el.Value);
            List<TreeNode<TObject>> totalLeaves = leaves.ToList();

            List<TreeNode<TObject>> completedNodes = new List<TreeNode<TObject>>();
            TreeNode<TObject> parent = null;

            foreach (TreeNode<TObject> leaf in leaves)
            {
                for (parent = GetParent(leaf); parent != null; parent = GetParent(parent))
                {
                    // An ancestor already visited means the rest of the chain upward was handled
                    // by an earlier leaf.
                    if (completedNodes.Contains(parent))
                        break;
                    else
                        completedNodes.Add(parent);

                    if (totalLeaves.Contains(parent))
                        totalLeaves.Remove(parent);
                }
            }

            return totalLeaves.Select(l => l.Element);
        }

        /// <summary>
        /// Возвращает объекты которые являются прямыми дочерними по отношению к данному
        /// </summary>
        /// <param name="object">Объект дерева</param>
        public IEnumerable<TObject> GetChildren(TObject @object)
        {
            return GetChildren(@object.SystemFields.Id).Select(o => o.Element);
        }

        /// <summary>
        /// Получает объекты, которые располагаются на определенной глубине в дереве.
        /// </summary>
        /// <param name="depth">Глубина, на которой расположены объекты.</param>
        public IEnumerable<TObject> GetObjectsByDepth(int depth)
        {
            return _treeNodes.Values.Where(n => n.Depth == depth).Select(n => n.Element);
        }

        /// <summary>
        /// Урезает дерево до определенной глубины.
        /// </summary>
        /// <param name="depth">Глубина до которой урезается дерево.</param>
        public Tree<TObject> Trim(int depth)
        {
            // Asking for MaxDepth or deeper returns this same instance, not a copy.
            if (depth >= MaxDepth)
                return this;

            Tree<TObject> tree = new Tree<TObject>();

            // A negative depth or an aborted build yields an empty tree.
            if (AbortedObject != null || depth < 0)
                return tree;

            // The copy shares node instances with this tree, so HasChildren on the kept deepest
            // level still reflects the untrimmed tree.
            tree._treeNodes = _treeNodes.Where(t => t.Value.Depth <= depth).ToDictionary(t => t.Key, t => t.Value);
            tree.MaxDepth = depth;

            return tree;
        }

        /// <summary>
        /// Возвращает признак того что данный объект включен в дерево
        /// </summary>
        /// <param name="object"></param>
        /// <returns></returns>
        public bool Contains(TObject @object)
        {
            return @object != null && _treeNodes.ContainsKey(@object.SystemFields.Id);
        }

        private static void LoadChildren(TreeNode<TObject> parentNode, Func<TObject, bool> exclude)
        {
            if (parentNode == null || parentNode.Element == null || !parentNode.Element.HasChildren)
                return;

            foreach (TObject child in parentNode.Element.Children.OfType<TObject>())
            {
                if (exclude != null && exclude(child))
                    continue;

                TreeNode<TObject> node = null;
                // A child already in the tree is re-parented under the current node rather than
                // added twice, which also stops the recursion on repeated objects.
                if (parentNode.Tree._treeNodes.TryGetValue(child.SystemFields.Id, out node))
                {
                    if (node.ParentId != parentNode.Id)
                    {
                        node.ParentId = parentNode.Id;
                    }
                }
                else
                {
                    node = new TreeNode<TObject>(child, parentNode.Tree, parentNode.Id);
                    parentNode.Tree._treeNodes[node.Id] = node;

                    LoadChildren(node, exclude);
                }
            }
        }

        private void FindChildren(TreeNode<TObject> parentNode, Action<TreeNode<TObject>, IEnumerable<TreeNode<TObject>>> action)
        {
            IEnumerable<TreeNode<TObject>> children = GetChildren(parentNode.Id);
            action(parentNode, children);

            foreach (TreeNode<TObject> child in children)
            {
                FindChildren(child, action);
            }
        }

        private IEnumerable<TreeNode<TObject>> GetRoots()
        {
            return _treeNodes.Values.Where(n => n.ParentId == 0);
        }

        private IEnumerable<TreeNode<TObject>> GetChildren(int parentId)
        {
            // The Id check keeps a node pointing to itself from being returned as its own child
            // and looping forever.
            return _treeNodes.Values.Where(n => n.Id != parentId && n.ParentId == parentId);
        }

        private void SetProperties()
        {
            Action<TreeNode<TObject>, IEnumerable<TreeNode<TObject>>> findAction = (parentNode, children) =>
            {
                parentNode.HasChildren = children.Any();
                if (parentNode.Depth > MaxDepth)
                    MaxDepth = parentNode.Depth;

                foreach (TreeNode<TObject> node in children)
                {
                    // Children get parent depth + 1 before the walk descends to them, so depths
                    // grow from 0 at the roots.
                    node.Depth = parentNode.Depth + 1;
                }
            };

            MaxDepth = 0;

            foreach (TreeNode<TObject> root in GetRoots())
            {
                root.Depth = 0;

                FindChildren(root, findAction);
            }
        }

        private TreeNode<TObject> GetParent(TreeNode<TObject> node)
        {
            int parentId = node.ParentId;

            // Ids below 1, including the root marker 0, mean there is no parent node.
            if (parentId < 1)
                return null;

            TreeNode<TObject> parent;
            if (_treeNodes.TryGetValue(parentId, out parent))
                return parent;
            else
                return null;
        }
    }

    class TreeNode<TObject> where TObject : ReferenceObject
    {        
        internal TreeNode(TObject element, Tree<TObject> tree, int parentId = 0)
        {
            Id = element.SystemFields.Id;
            Guid = element.SystemFields.Guid;

            Element = element;
            ParentId = parentId;

            Tree = tree;
            // -1 marks a depth not yet computed.
            Depth = -1;
        }

        public int Id { get; private set; }
        public Guid Guid { get; private set; }

        public TObject Element { get; private set; }
        public Tree<TObject> Tree { get; private set; }

        public int ParentId { get; set; }
        public int Depth { get; set; }
        public bool HasChildren { get; set; }
    }
}
