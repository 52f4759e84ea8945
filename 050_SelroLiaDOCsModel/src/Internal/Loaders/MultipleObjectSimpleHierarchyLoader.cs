/*
 * Loads the simple-hierarchy objects for several source objects in one server call and wires them
 * into a tree. GetReader and GetReaderAsync send the source ids together with InheritanceLevel.
 * After the base loader fills _objects, OnLoad links each node to the node whose id equals its
 * ParentId. It then either sets each child's base-object Parent, when LoadParents is on, or fills
 * each object's Children loader with its children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class MultipleObjectSimpleHierarchyLoader : ObjectLoader
    {
        private readonly ReferenceObject[] _sourceObjects;

        public MultipleObjectSimpleHierarchyLoader(IEnumerable<ReferenceObject> objects)
            : base(objects.First(), default, true)
        {
            _sourceObjects = objects.TakeArray();
        }

        /// <summary>
        /// Setting this also resets InheritanceLevel, to int.MinValue when true or 0 when false, so
        /// assign InheritanceLevel after LoadParents if another level is wanted.
        /// </summary>
        public bool LoadParents
        {
            get => _loadParents;
            set
            {
                if (value)
                    InheritanceLevel = int.MinValue;
                else
                    InheritanceLevel = 0;
                _loadParents = value;
            }
        }
        private bool _loadParents;

        public int InheritanceLevel { get; set; }

        protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context = default)
            => Object.Reference.Connection.Server.GetSimpleHierarchyObjects(
                Object.Reference.Id, settings, _sourceObjects.Select(ro => ro.Id).ToList(), InheritanceLevel, context);

        protected override System.Threading.Tasks.ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings,
            ClientCallContext context = default)
            => Object.Reference.Connection.Server.GetSimpleHierarchyObjectsAsync(
                Object.Reference.Id, settings, _sourceObjects.Select(ro => ro.Id).ToList(), InheritanceLevel, context);

        /// <summary>
        /// Resets the loaded list to empty and runs OnLoad, so in children mode every source
        /// object's Children is set to an empty list.
        /// </summary>
        protected override void OnEmptySetState(LoadSettings loadSettings)
        {
            _objects = new List<ReferenceObject>();
            OnLoad(loadSettings);
        }

        public override void OnLoad(LoadSettings loadSettings)
        {
            // With nothing loaded, only children mode does any work: each source object is marked
            // as having no children, and parent mode leaves every Parent unchanged.
            if (_objects.Count == 0)
            {
                if (!LoadParents)
                    foreach (var ro in _sourceObjects)
                        ro.Children._loader.SetObjects(new List<ReferenceObject>());
                return;
            }
            // Source objects are added after the loaded ones, so a source whose id also came back
            // from the server replaces that node. Objects whose ParentId matches no node stay
            // unattached.
            var tree = new Dictionary<int, Node>(_objects.Count + _sourceObjects.Length);
            foreach (var obj in _objects)
                tree[obj.Id] = new Node(obj);
            foreach (var obj in _sourceObjects)
                tree[obj.Id] = new Node(obj);
            foreach (var node in tree.Values)
                if (tree.TryGetValue(node.Object._baseObject.ObjectInfo.ParentId, out var parentNode))
                    parentNode.AddChild(node);

            // Every node is visited, leaves included, so in children mode a leaf gets an empty
            // list. For example, source A (id 1) with loaded B (id 2, parent 1) and C (id 3,
            // parent 2) gives A.Children=[B], B.Children=[C] and C.Children=[]. In parent mode,
            // B's base Parent becomes A and C's becomes B, while A keeps its Parent unless its own
            // parent id is in the tree.
            foreach (var node in tree.Values)
            {
                var children = node.GetChildren();
                if (LoadParents)
                {
                    foreach (var child in children)
                        child._baseObject.Parent = node.Object;
                }
                else
                {
                    node.Object.Children._loader.SetObjects(children);
                }
            }
        }

        public override void SetObjects(List<ReferenceObject> objects) => throw new System.NotSupportedException();
        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject) => throw new System.NotSupportedException();
        public override int IndexOf(ReferenceObject item) => throw new System.NotSupportedException();
        public override void AddObject(ReferenceObject @object) => throw new System.NotSupportedException();
        public override bool RemoveObject(ReferenceObject @object) => throw new System.NotSupportedException();

        private sealed class Node
        {
            public readonly ReferenceObject Object;
            private List<Node> _children;

            public Node(ReferenceObject @object)
            {
                Object = @object;
            }

            /// <summary>
            /// Builds a new list on each call, empty when no child was added.
            /// </summary>
            public List<ReferenceObject> GetChildren()
                => _children?.Select(obj => obj.Object).ToList() ?? new List<ReferenceObject>();

            public void AddChild(Node child) => (_children ?? (_children = new List<Node>())).Add(child);
            public override string ToString()
                => $"{Object}: {_children?.Count ?? 0}";
        }
    }
}
