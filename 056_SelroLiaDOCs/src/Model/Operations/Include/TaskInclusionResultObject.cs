/*
 * Builds one node of a tree of tasks and resources to be included into a project from a linked
 * desktop object. The constructor builds the tree recursively: each node looks for matching
 * existing elements under its parent's existing element, then applies the inclusion rules of its
 * element type to create child task nodes and resource nodes. Amounts multiply down the tree, so a
 * node's total is its own amount times its parent's total, and changing a total pushes the new
 * value down to children not marked manual. Switching Include on also switches on every ancestor,
 * and switching it through the property cascades to the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Extensions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.Operations.Include
{
    public class TaskInclusionResultObject : InclusionResultObject
    {
        public TaskInclusionResultObject(DesktopObjectWithLink linkedObject, ProjectManagementType elementType, ReferenceDataProvider dataProvider, TaskInclusionResultObject parent, double amount, SelroLia.DOCs.References.ProjectManagement.ProjectElement existingElement) : base(linkedObject, elementType, dataProvider)
        {
            Parent = parent;
            Amount = amount;
            // Example: with amount 2 under a parent whose total is 3, this node's total is 6; a
            // root node's total equals its amount. Children do not exist yet, so nothing is pushed
            // down at this point.
            TotalAmount = parent != null ? Amount * parent.TotalAmount : Amount;
            ExistingElement = existingElement;
            // Must run before FillChildrenCollection because each child looks up its existing
            // elements under this node's ExistingElement.
            FillExisted();
            FillChildrenCollection();
        }

        public ProjectElement ExistingElement { get; set; }

        public ProjectElement[] ExistingElements { get; private set; }

        /// <summary>
        /// Elements with no recorded entry count as differing, because the lookup defaults to true.
        /// </summary>
        public bool ExistingHasDifference => ExistingElement != null && _hasDifference.GetDictValueOrDefault(ExistingElement.SystemFields.Guid, true);

        private List<InclusionResultObject> _children;
        private double _totalAmount;

        private bool _include = true;

        public override bool Include
        {
            get { return _include; }
            set
            {
                // Children are only touched when the value really changes.
                if (_include == value)
                    return;
                SetInclude(value, true);
            }
        }

        public double TaskCount { get; private set; }

        private ProjectManagementType ElementType => base.ElementType as ProjectManagementType;

        public override double TotalAmount
        {
            get { return _totalAmount; }
            set { SetAmount(value); }
        }

        /// <summary>
        /// Marks this node and all its ancestors as included without touching any children.
        /// </summary>
        internal void SetInclude()
        {
            SetInclude(true, false);
        }

        /// <summary>
        /// Sets only this node's flag, with no cascade up or down.
        /// </summary>
        public void SetInclude(bool value)
        {
            _include = value;
        }

        /// <summary>
        /// Switching on walks up to every ancestor without touching their other children, while
        /// switching off spreads only downward, and only when includeChildren is true.
        /// </summary>
        private void SetInclude(bool value, bool includeChildren)
        {
            _include = value;
            if (_children != null && includeChildren)
                _children.ForEach(c => c.Include = value);

            if (value && Parent != null)
                Parent.SetInclude(true, false);
        }

        private readonly Dictionary<Guid, bool> _hasDifference = new Dictionary<Guid, bool>();

        private void SetAmount(double value)
        {
            if (_totalAmount == value)
                return;

            _totalAmount = value;

            // A total that differs from amount times the parent total marks the node manual, so
            // later parent changes skip it. Example: amount 2 and parent total 3, setting 5 makes
            // it manual.
            if (!IsManualAmount && Amount * Parent.TotalAmount != value)
                IsManualAmount = true;

            if (_children == null)
                return;
            // Each non-manual child gets this total times its own amount, and its setter can carry
            // the change further down.
            foreach (var child in _children.Where(ch => !ch.IsManualAmount))
            {
                child.TotalAmount = TotalAmount * child.Amount;
            }
        }

        protected override void SetChildren(IEnumerable<InclusionResultObject> children)
        {
            _children = children.ToList();
        }

        protected override IEnumerable<InclusionResultObject> GetChildren()
        {
            return _children;
        }

        private void FillExisted()
        {
            // With no parent, or a parent with no existing element, the list is empty.
            ExistingElements = GetExisted()?.ToArray() ?? Array.Empty<ProjectElement>();
            if (ExistingElement == null && ExistingElements.Any())
            {
                ExistingElement = ExistingElements.First();
            }

            // An existing element passed in explicitly but not found under the parent is appended
            // so it still gets a difference entry.
            if (ExistingElement != null && ExistingElements.All(x => x != ExistingElement))
            {
                ExistingElements = ExistingElements.Concat(ExistingElement).ToArray();
            }

            _hasDifference.Clear();
            ExistingElements.ForEach(x =>
                _hasDifference[x.SystemFields.Guid] =
                    AssociatedParametersCopier.IsDifference(x, ReferenceDataProvider.RuleSetId));
        }

        private IEnumerable<ProjectElement> GetExisted()
        {
            var parentExistedProject = Parent?.ExistingElement;
            // A candidate must be of this node's element type and point to the same linked object.
            return parentExistedProject?.Children.OfType<ProjectElement>().Where(x => x.Class.Guid == ElementType.Guid && x.LinkedObject?.Guid == LinkedObject.Guid);
        }

        private void FillChildrenCollection()
        {
            _children = new List<InclusionResultObject>();
            // Task rules are processed before resource rules, so task children come first in the
            // list.
            var taskRules = ReferenceDataProvider.GetInclusionRules(ElementType);
            foreach (var taskRule in taskRules.OfType<TaskInclusionRuleElement>())
            {
                var objectValue = LinkedObject.GetObjectValue(taskRule.ObjectsPath);
                var linkedObjects = Convert(objectValue);

                if (taskRule.Filter != null && taskRule.Filter.IsValid())
                {
                    linkedObjects = linkedObjects.Where(o => taskRule.Filter.Match(GetObjectForFilter(o))).ToArray();
                }

                // With several tasks and an amount path, each object is split into unit-sized
                // tasks; otherwise each object gives one child whose amount comes from GetAmount.
                if (taskRule.IsSeveralTasks && taskRule.Amount != null)
                {
                    _children.AddRange(linkedObjects.SelectMany(o =>
                        CreateTaskInclusionResultObjects(o, taskRule.Type as ProjectManagementType, ReferenceDataProvider,
                            this, taskRule.Amount)));
                }
                else
                {
                    // The existing element is passed as null so each child finds its own match
                    // through FillExisted.
                    _children.AddRange(linkedObjects.Select(o => new TaskInclusionResultObject(o, taskRule.Type as ProjectManagementType, ReferenceDataProvider, this, GetAmount(o, taskRule.Amount), null)));
                }
            }

            foreach (var resourceRule in taskRules.OfType<ResourceInclusionRuleElement>())
            {
                ProjectResourcesType resourceType;

                IEnumerable<DesktopObjectWithLink> linkedObjects = null;
                // Without a path, the resource applies to this node's own linked object and
                // hierarchy link.
                if (resourceRule.ObjectsPath == null)
                {
                    linkedObjects = new[] { new DesktopObjectWithLink(LinkedObject, HierarchyLink) };
                }
                else
                {
                    var objectValue = LinkedObject.GetObjectValue(resourceRule.ObjectsPath);
                    linkedObjects = Convert(objectValue);
                }

                if (resourceRule.Filter != null && resourceRule.Filter.IsValid())
                {
                    linkedObjects = linkedObjects.Where(o => resourceRule.Filter.Match(GetObjectForFilter(o))).ToArray();
                }

                if (linkedObjects.Any())
                {
                    // For a non-concrete resource with a link group, only the first object's
                    // reference is checked for that one-to-one link group and the whole rule is
                    // skipped when it is missing; otherwise only objects whose link actually
                    // points to an object are kept.
                    if (!resourceRule.IsConcreteResource && resourceRule.ResourceObjectLink != Guid.Empty)
                    {
                        bool uses = linkedObjects.First().DesktopObject.Reference.ParameterGroup.OneToOneLinks.Contains(resourceRule.ResourceObjectLink);
                        if (!uses)
                            continue;
                        linkedObjects = linkedObjects.Where(o =>
                        {
                            OneToOneLink link = o.DesktopObject.Links.ToOne.FirstOrDefault(l => l.LinkGroup.Guid == resourceRule.ResourceObjectLink);
                            return link != null && link.LinkedObject != null;
                        }).ToArray();
                    }

                    // A concrete resource takes the class of its resource object, which is null
                    // when no object is set.
                    resourceType = resourceRule.IsConcreteResource
                        ? resourceRule.ResourceObject?.Class
                        : resourceRule.Type as ProjectResourcesType;

                    _children.AddRange(linkedObjects.Select(o =>
                        new ResourceInclusionResultObject(o, resourceType, this, resourceRule, ReferenceDataProvider)));
                }
            }
        }

        /// <summary>
        /// Splits a count into unit amounts. Example: 2.5 gives 1, 1 and 0.5, while a count of zero
        /// or less gives a single node carrying that count.
        /// </summary>
        private static IEnumerable<InclusionResultObject> CreateTaskInclusionResultObjects(DesktopObjectWithLink linkedObject, ProjectManagementType elementType, ReferenceDataProvider dataProvider, TaskInclusionResultObject parent, ReferencePath countPath)
        {
            var count = GetAmount(linkedObject, countPath);
            var result = new List<InclusionResultObject>();

            if (count <= 0)
            {
                result.Add(new TaskInclusionResultObject(linkedObject, elementType, dataProvider, parent, count, null));
                return result;
            }

            for (var i = 0; count > i; i++)
            {
                result.Add(new TaskInclusionResultObject(linkedObject, elementType, dataProvider, parent, Math.Min(1, count - i), null));
            }

            return result;
        }

        /// <summary>
        /// Flattens values breadth-first, queuing nested collections and yielding reference objects
        /// and hierarchy links while skipping other value kinds. It runs lazily, on enumeration.
        /// </summary>
        private static IEnumerable<DesktopObjectWithLink> Convert(ObjectValue value)
        {
            var queue = new Queue<ObjectValue>();
            queue.Enqueue(value);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                switch (item)
                {
                    case ObjectValueCollection collection:
                        {
                            collection.Values.ForEach(x => queue.Enqueue(x));
                            break;
                        }
                    case ReferenceObjectValue referenceObjectValue:
                        yield return new DesktopObjectWithLink(referenceObjectValue.Object, referenceObjectValue.Link);
                        break;
                    
                    case ComplexHierarchyLinkValue hierarchyLink:
                        yield return new DesktopObjectWithLink(hierarchyLink.Link);
                        break;
                }
            }
        }

        /// <summary>
        /// Filters are matched against the link when one exists, otherwise against the object
        /// itself.
        /// </summary>
        private object GetObjectForFilter(DesktopObjectWithLink obj)
        {
            if (obj.Link != null)
                return obj.Link;
            return obj.DesktopObject;
        }

        /// <summary>
        /// The clone is built through the constructor, so its children and existing elements are
        /// recomputed from the rules, its include flag starts as true, and its total is derived
        /// again from the same parent.
        /// </summary>
        public override InclusionResultObject Clone()
        {
            return new TaskInclusionResultObject(new DesktopObjectWithLink(LinkedObject, HierarchyLink), ElementType,
                ReferenceDataProvider, Parent, Amount, ExistingElement);
        }
    }
}
