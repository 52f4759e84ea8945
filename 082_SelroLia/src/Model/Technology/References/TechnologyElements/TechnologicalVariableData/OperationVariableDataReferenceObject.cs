/*
 * Wraps a technological variable-data record tied to a group operation, exposing its links to
 * materials, parts, equipment, an assembly node and a parts group in the complex hierarchy. The
 * plain getters and add/remove methods pass relation keys to the base link helpers. The
 * hierarchy-link part methods work on the complex-hierarchy group found under the Parts key and
 * run their edits inside Modify. The assembly node is read and set through an optional one-to-one
 * link; once it is linked, parts can be added to it or loaded from its children into the parts
 * group, and a new node can instead be created in the nomenclature and attached to the produced
 * product. Most lookups return null or an empty result when a link group is absent, but the two
 * part-adding methods that take hierarchy links throw.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Nomenclature;
    using SelroLia.Model.Technology.AssemblyNodeSupporting;
    using SelroLia.Model.Technology.Common.Adapters;
    using SelroLia.Model.Technology.Common.Interfaces;
    using SelroLia.Model.Technology.References.TechnologyElements.Common.Interfaces;
    using Strings = SelroLia.DOCs.Resources.Strings;

    public class OperationVariableDataReferenceObject : TechnologicalVariableDataReferenceObject, ISupportAssemblyNode
    {
        internal OperationVariableDataReferenceObject(TechnologicalVariableDataReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Direct cast: a null group operation passes through as null, but a linked object of
        /// another type throws InvalidCastException.
        /// </summary>
        public override ISupportVariableData GetSupportVariableDataObject() =>
            (StructuredTypicalGroupOperation) GetGroupOperation();

        public ReferenceObject GetGroupOperation() =>
            base.GetObject(RelationKeys.GroupOperation);

        public void SetGroupOperation(ReferenceObject referenceObject)
        {
            base.SetLinkedObject(RelationKeys.GroupOperation, referenceObject);
        }

        public ReferenceObjectCollection GetMaterials() =>
            base.Links.ToMany[RelationKeys.Materials].Objects;

        public ReferenceObjectCollection GetParts() =>
            base.Links.ToMany[RelationKeys.Parts].Objects;

        public ReferenceObjectCollection GetEquipment() =>
            base.Links.ToMany[RelationKeys.Equipment].Objects;

        public ReferenceObject AddMaterial(ReferenceObject newLinkedObject) =>
            base.AddLinkedObject(RelationKeys.Materials, newLinkedObject);

        public bool RemoveMaterial(ReferenceObject linkedObject) =>
            base.RemoveLinkedObject(RelationKeys.Materials, linkedObject);

        public ReferenceObject AddEquipment(ReferenceObject newLinkedObject) =>
            base.AddLinkedObject(RelationKeys.Equipment, newLinkedObject);

        public bool RemoveEquipment(ReferenceObject linkedObject) =>
            base.RemoveLinkedObject(RelationKeys.Equipment, linkedObject);

        public ReferenceObject AddPart(ReferenceObject newLinkedObject) =>
            base.AddLinkedObject(RelationKeys.Parts, newLinkedObject);

        public bool RemovePart(ReferenceObject linkedObject) =>
            base.RemoveLinkedObject(RelationKeys.Parts, linkedObject);

        /// <summary>
        /// Null when this object's class has no one-to-one link group for the assembly-node
        /// relation; the indexer is used only after Find has located that group.
        /// </summary>
        public SelroLia.DOCs.Model.References.Links.OneToOneLink AssemblyLink =>
            base.Links.ToOne.LinkGroups.Find(RelationKeys.AssemblyNode) == null ? null : base.Links.ToOne[RelationKeys.AssemblyNode];

        /// <summary>
        /// The parts group in the complex hierarchy, keyed by the same Parts relation key as
        /// GetParts. The cast to object makes the null test a reference comparison, bypassing any
        /// overloaded == operator. Null when no such group exists.
        /// </summary>
        public SelroLia.DOCs.Model.References.Links.OneToManyLinkToComplexHierarchy MaterialObjectsGroup =>
            (object) base.Links.ToManyToComplexHierarchy.Find(RelationKeys.Parts) != null ? base.Links.ToManyToComplexHierarchy[RelationKeys.Parts] : null;

        /// <summary>
        /// Null both when the link group is missing and when the linked object is not a
        /// MaterialObject.
        /// </summary>
        public MaterialObject GetAssemblyNode() =>
            AssemblyLink?.LinkedObject as MaterialObject;

        public void SetAssemblyNode(ReferenceObject referenceObject)
        {
            // Does nothing when the assembly-node link group is missing, so the call can leave the
            // node unset without any error.
            AssemblyLink?.SetLinkedObject(referenceObject);
        }

        IEnumerable<IComplexHierarchyLink> ISupportAssemblyNode.GetCompositionObjects()
        {
            // A missing parts group means no composition objects rather than an error.
            if (MaterialObjectsGroup is null) return Enumerable.Empty<IComplexHierarchyLink>();
            MaterialObjectsGroup.Objects.Reload();

            // Select is lazy, so each hierarchy link is wrapped in an adapter only as the caller
            // enumerates the result.
            return MaterialObjectsGroup.Objects.GetHierarchyLinks().Select(l => new ComplexHierarchyLinkAdapter(l));
        }

        public void AddPart(IComplexHierarchyLink link)
        {
            // Unlike DeletePart and ClearParts, adding requires the parts group and fails with
            // InvalidOperationException before Modify is entered.
            if (MaterialObjectsGroup is null) throw new InvalidOperationException(Strings.Messages.TechnologyNeedPartsLink);

            this.Modify(_ => MaterialObjectsGroup?.AddLinkedComplexLink(link.Link));
        }

        public void AddParts(IEnumerable<IComplexHierarchyLink> materialObjects)
        {
            // Checked once up front; all links are then added within a single Modify call. The
            // sequence is enumerated inside that call, and an empty sequence adds nothing.
            if (MaterialObjectsGroup is null) throw new InvalidOperationException(Strings.Messages.TechnologyNeedPartsLink);
            this.Modify(_ =>
            {
                foreach (var materialObject in materialObjects)
                {
                    MaterialObjectsGroup.AddLinkedComplexLink(materialObject.Link);
                }
            });
        }

        public void DeletePart(IComplexHierarchyLink link)
        {
            // No check here: with no parts group, the null-conditional turns the removal into a
            // no-op inside Modify. ClearParts below behaves the same way.
            this.Modify(_ => MaterialObjectsGroup?.RemoveLinkedComplexLink(link.Link));
        }

        public void ClearParts()
        {
            this.Modify(_ => MaterialObjectsGroup?.RemoveAll());
        }

        public IComplexHierarchyLink AddPartToAssemblyNode(ICompositionObject part)
        {
            // Adds the part to the linked assembly node's own composition through an adapter and
            // returns the new hierarchy link; this object's parts group is not touched.
            var assemblyNode = this.GetAssemblyNode();
            if (assemblyNode is null)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.TechnologyProducedProductNotLinked, this));
            }
            // Keeps the node from becoming a part of itself by comparing the part's core object
            // with the node using ==.
            if (part.GetCoreObject() == assemblyNode)
            {
                throw new InvalidOperationException(Strings.Messages.TechnologyCannotAddAssemblyNodeAsPart);
            }
            var adapter = new CompositionObjectAdapter(assemblyNode);
            var link = adapter.AddPart(part);
            
            return link;
        }

        public void LoadPartsFromAssemblyNode()
        {
            // Expects a linked assembly node. Only child links whose child is a MaterialObject are
            // kept; for example, a node with three children, two of them MaterialObject, yields
            // two adapted links.
            var parts = this.GetAssemblyNode().Children.GetHierarchyLinks()
                .Where(link => link.ChildObject is MaterialObject)
                .Select(link => new ComplexHierarchyLinkAdapter(link));

            foreach (var part in parts)
            {
                // Each part goes through AddPart(IComplexHierarchyLink), so each gets its own
                // Modify call and a missing parts group throws on the first part. If no child
                // qualifies, nothing is checked or thrown.
                this.AddPart(part);
            }
        }

        public void LinkAssemblyNode(IAssemblyNodeInfo assemblyNodeInfo)
        {
            // The node is set first, inside Modify; SetAssemblyNode does nothing if the link group
            // is missing.
            this.Modify(op => op.SetAssemblyNode(assemblyNodeInfo.Object.GetCoreObject()));

            // Without a hierarchy link there is no source for product applicability, so only the
            // node is set.
            if (assemblyNodeInfo.Link == null)
                return;

            Reference.Connection.References.ProductsApplicability
                .CopyApplicability(assemblyNodeInfo.Link.Link, this);
        }

        public void CreateAssemblyNode(
            Guid typeGuid,
            string name,
            string denotation,
            IGetProducedProductStrategy producedProductStrategy
        )
        {
            var producedProduct = producedProductStrategy.GetProducedProduct();
            // The produced product is checked before anything is created, so this failure leaves
            // no new nomenclature object behind.
            if (producedProduct == null)
            {
                throw new InvalidOperationException(Strings.Messages.TechnologyProducedProductNotLinked);
            }

            // A nomenclature object of the assembly-node class is created, named, given its
            // denotation and committed with EndChanges before it is linked anywhere.
            var nomenclatureReference = new NomenclatureReference(Reference.Connection);
            var type = nomenclatureReference.Classes.Find(NomenclatureTypes.Keys.AssemblyNode);
            var nomenclature = (MaterialObject) nomenclatureReference.CreateReferenceObject(type);
            nomenclature.Name.Value = name;
            nomenclature.Denotation.Value = denotation;
            nomenclature.SaveSet.EndChanges();

            var part = new CompositionObjectAdapter(nomenclature);

            // Linked as this object's assembly node outside Modify, then added as a part of the
            // produced product through an adapter.
            SetAssemblyNode(nomenclature);
            producedProduct.AddPart(part);
        }

        public ISupportProducedProducts GetParentSupportedProducedProducts()
        {
            // The pattern test also fails on null, so a missing group operation throws just as one
            // of another type does.
            if (this.GetGroupOperation() is not StructuredTypicalGroupOperation groupOperation)
            {
                throw new InvalidOperationException("Отсутствует связанная групповая операция");
            }
            return groupOperation.Process;
        }

        /// <summary>
        /// Null when the group operation is missing or is not a StructuredTechnologicalOperation;
        /// OperationName follows the same rule.
        /// </summary>
        public string OperationOrder =>
            (this.GetGroupOperation() as StructuredTechnologicalOperation)?.Order.GetString();

        public string OperationName =>
            (this.GetGroupOperation() as StructuredTechnologicalOperation)?.Name.GetString();

        public ICompositionObject GetProducedProduct()
        {
            var product = this.GetProduct();

            // Wrapped in an adapter only when GetProduct returns an object; otherwise null.
            return product != null ? new CompositionObjectAdapter(product) : null;
        }

        public IEnumerable<ICompositionObject> GetProducedProducts()
        {
            var producedProduct = GetProducedProduct();
            
            // Yields zero or one element and never a null sequence.
            return producedProduct is null 
                ? Enumerable.Empty<ICompositionObject>() 
                : new List<ICompositionObject> { producedProduct };
        }

        /// <summary>
        /// Explicit interface version: wraps the MaterialObject node through the factory, or
        /// returns null when none is linked.
        /// </summary>
        ICompositionObject ISupportAssemblyNode.GetAssemblyNode() =>
            this.GetAssemblyNode() is { } node ? CompositionObjectAdapterFactory.Create(node) : null;
    }
}
