/*
 * Builds an upward tree of the objects that contain the main object through hierarchy links and
 * counts how many times the main object enters each. GenerateTree loads the parent chain, gives
 * each direct parent a node whose direct count sums its link amounts, then walks parent links
 * upward, creating nodes and attaching each node below as a child until parentless objects become
 * roots. CalculateCount, started from each root, multiplies amounts down the relations, so every
 * reached node ends with the total entrances beneath it. Virtual hooks let subclasses change node
 * creation, link amounts, filtering and extra entrances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// One edge from a containing node to a node below it, carrying the hierarchy link it came from
    /// and the amount that multiplies the child's count.
    /// </summary>
    public class EntranceObjectRelation
    {
        internal EntranceObjectRelation(ComplexHierarchyLink link, ReferenceObjectEntrance child, double amount)
        {
            ComplexLink = link;
            Child = child;
            Amount = amount;
        }

        public ComplexHierarchyLink ComplexLink { get; private set; }
        public ReferenceObjectEntrance Child { get; private set; }
        public double Amount { get; private set; }
    }

    public class ReferenceObjectEntrance
    {
        private List<EntranceObjectRelation> _children;
        private static readonly EntranceObjectRelation[] _empty = Array.Empty<EntranceObjectRelation>();

        internal ReferenceObjectEntrance(ReferenceObject obj, ReferenceObjectEntrancesTree owner)
        {
            Object = obj;
            Owner = owner;
        }

        public ReferenceObjectEntrancesTree Owner { get; private set; }
        public ReferenceObject Object { get; private set; }

        /// <summary>
        /// GenerateTree sets this on the main object's direct parents to the sum of their link
        /// amounts. It stays null on nodes that hold the main object only through nodes below them,
        /// unless an additional entrance sets it.
        /// </summary>
        public double? DirectEntrancesCount { get; internal set; }
        public double EntrancesCount { get; private set; }

        public IEnumerable<EntranceObjectRelation> Children => (IEnumerable<EntranceObjectRelation>)_children ?? _empty;

        public IEnumerable<ReferenceObjectEntrance> GetDirectEntrances()
        {
            return GetChildDirectEntrances( this );
        }

        /// <summary>
        /// Depth-first, pre-order walk of the node and everything below it that yields the nodes
        /// with a direct count. A node reachable along several relations is yielded once per path.
        /// </summary>
        private static IEnumerable<ReferenceObjectEntrance> GetChildDirectEntrances( ReferenceObjectEntrance entranceObject )
        {
            if ( entranceObject.DirectEntrancesCount.HasValue )
                yield return entranceObject;

            foreach ( var obj in entranceObject.Children.Select( o => o.Child ) )
            {
                foreach ( var child in GetChildDirectEntrances( obj ) )
                {
                    yield return child;
                }
            }
        }

        internal void AddChild( ReferenceObjectEntrance child, ComplexHierarchyLink link, double amount )
        {
            if ( _children is null )
                _children = new List<EntranceObjectRelation>();

            EntranceObjectRelation relation = CreateEntranceRelation( child, link, amount );
            _children.Add( relation );
        }

        protected virtual EntranceObjectRelation CreateEntranceRelation( ReferenceObjectEntrance child, ComplexHierarchyLink link, double amount )
        {
            return new EntranceObjectRelation( link, child, amount );
        }

        internal bool Calculated { get; private set; }

        /// <summary>
        /// Total = sum over child relations of (child total × relation amount), plus the direct
        /// count. Example: B holds the main object with direct count 3 and A holds B through a
        /// relation of amount 2, so B gives 3 and A gives 3 × 2 = 6. Calculated lets a child shared
        /// by several parents be computed once.
        /// </summary>
        internal void CalculateCount()
        {
            EntrancesCount = 0;

            if ( _children != null )
            {
                foreach ( var relation in _children )
                {
                    if ( !relation.Child.Calculated )
                        relation.Child.CalculateCount();

                    EntrancesCount += relation.Child.EntrancesCount * relation.Amount;
                }
            }

            EntrancesCount += DirectEntrancesCount.GetValueOrDefault();
            Calculated = true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Object.ToString();
        }
    }

    public class ReferenceObjectEntrancesTree
    {
        private bool _loaded;

        protected readonly Dictionary<Guid, ReferenceObjectEntrance> _allObjects = new();
        protected readonly Dictionary<Guid, ReferenceObjectEntrance> _rootObjects = new();

        public ReferenceObjectEntrancesTree( ReferenceObject referenceObject )
        {
            MainObject = referenceObject;
        }

        public ReferenceObject MainObject { get; private set; }

        public IEnumerable<ReferenceObjectEntrance> AllObjects => _allObjects.Values;
        public IEnumerable<ReferenceObjectEntrance> RootObjects => _rootObjects.Values;

        protected Dictionary<Guid, ReferenceObjectEntrance> Roots => _rootObjects;

        public void Load()
        {
            GenerateTree();
        }

        public void Reload()
        {
            _loaded = false;
            Load();
        }

        private void GenerateTree()
        {
            _allObjects.Clear();
            _rootObjects.Clear();

            if ( MainObject is null )
                return;

            if ( !_loaded )
            {
                // The parent chain is loaded recursively only on the first build, using a clone of
                // the parents' load settings with OmitHasChildrenCheck set. Reload clears _loaded
                // so that the chain is loaded again.
                var settings = MainObject.Parents.LoadSettings.Clone();
                settings.OmitHasChildrenCheck = true;

                MainObject.Parents.RecursiveLoad( true, settings );
                _loaded = true;
            }

            foreach ( var hierarchyLink in MainObject.Parents.GetHierarchyLinks() )
            {
                var parentObject = hierarchyLink.ParentObject;

                if ( !IsValidObject( parentObject ) )
                    continue;

                if ( !_allObjects.TryGetValue( hierarchyLink.ParentObject.Guid, out var obj ) )
                {
                    obj = CreateEntranceObject( parentObject );
                    _allObjects.Add( hierarchyLink.ParentObject.Guid, obj );
                }

                // Several links to the same parent add up: two links of amount 1 give a direct
                // count of 2.
                obj.DirectEntrancesCount = ( obj.DirectEntrancesCount ?? 0 ) + GetHierarchyLinkAmount( hierarchyLink );
            }

            // Runs before the parent walk, so nodes a subclass adds to _allObjects also get their
            // parents processed.
            LoadAdditionalEntrances();

            // ToArray snapshots the direct nodes because ProcessParents adds parent nodes to
            // _allObjects, and changing a Dictionary while enumerating it throws. Nodes added
            // during the walk are processed inside CreateNode instead.
            foreach ( var item in _allObjects.Values.ToArray() )
            {
                ProcessParents( item, item.Object.Parents.GetHierarchyLinks() );
            }

            // CalculateCount recurses down the children, so starting from the roots totals every
            // node under them.
            foreach ( var item in _rootObjects.Values )
            {
                item.CalculateCount();
            }
        }

        protected virtual void ProcessParents( ReferenceObjectEntrance node, IEnumerable<ComplexHierarchyLink> parents )
        {
            // Если элемент не содержит родительские ссылки, то необходимо добавить его в корневую коллекцию
            if ( parents.IsNullOrEmpty() )
            {
                _rootObjects[node.Object.SystemFields.Guid] = node;
                return;
            }

            foreach ( var hierarchyLink in parents )
            {
                ReferenceObject parentObject = hierarchyLink.ParentObject;

                // Each valid parent gets this node as a child with the link amount. Finding or
                // creating the parent node continues the walk upward.
                if ( IsValidObject( parentObject ) )
                    CreateNode( parentObject ).AddChild( node, hierarchyLink, GetHierarchyLinkAmount( hierarchyLink ) );
            }
        }

        private ReferenceObjectEntrance CreateNode( ReferenceObject referenceObject )
        {
            if ( _allObjects.TryGetValue( referenceObject.SystemFields.Guid, out var parentNode ) )
                return parentNode;

            parentNode = CreateEntranceObject( referenceObject );

            // The node is registered before its own parents are processed, so any later lookup of
            // this object returns it instead of building a second node.
            _allObjects.Add( referenceObject.SystemFields.Guid, parentNode );

            ProcessParents( parentNode, referenceObject.Parents.GetHierarchyLinks() );

            return parentNode;
        }

        protected virtual ReferenceObjectEntrance CreateEntranceObject( ReferenceObject referenceObject )
        {
            return new ReferenceObjectEntrance( referenceObject, this );
        }

        protected virtual void LoadAdditionalEntrances()
        {
        }

        protected virtual double GetHierarchyLinkAmount( ComplexHierarchyLink hierarchyLink )
        {
            // By default every link counts once; subclasses can return a real quantity.
            return 1;
        }

        protected virtual bool IsValidObject( ReferenceObject obj )
        {
            // By default any non-null object is accepted; GenerateTree and ProcessParents skip
            // objects rejected here.
            return obj != null;
        }
    }
}
