/*
 * Models one element of a technological process stored in a reference. It gives typed access to
 * the element's parameters, linked files, assembly node, parts and produced products. Link
 * properties find their link group by a Guid key and return null when the element's class has no
 * such group, while the part-editing methods throw in that case. Moving, deleting and saving each
 * end by calling UpdateOrder. CreateAssemblyNode builds a nomenclature object, links it under the
 * produced product, copies applicability, saves it and then points this element's assembly link at
 * it, cancelling the new object's changes if any step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.AssemblyNodeSupporting;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.SketchSources;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    /// <summary>
    /// Accept throws here, so visitor dispatch works only through derived types that override it.
    /// </summary>
    public class TechnologyElement :
        TechnologicalReferenceObject,
        IFilesLinksProvider,
        ISupportAssemblyNode
    {
        public TechnologyElement(TechnologicalProcessReference reference) : base(reference)
        {
        }

        public static class TechnologyCommonGroups
        {
            public static readonly Guid ProductionUnit = new Guid("30888ac1-d215-478f-aaf2-915be9aa9066");
            public static readonly Guid Instructions = new Guid("24499bfd-523d-479e-a2a6-6d9c46775950");
            public static readonly Guid PieceDrawing = new Guid("76202f8e-0a51-429d-a828-a5b8fe45becc");
        }

        /// <summary>
        /// Guid keys of to-many link groups; TechnologicalParameters is the key that
        /// TechnologicalParametersGroup looks up.
        /// </summary>
        public static class TechnologyElementToManyTables
        {
            public static readonly Guid TechnologicalParameters = new Guid("2c5cc6b6-02ef-4e13-81bc-5e9bdd7bc4f0");
            public static readonly Guid VariableData = new Guid("832bf4e9-92a4-42f3-8274-cc5c9e17ab1e");
            public static readonly Guid TechnologicalComputations = new Guid("04cf5a2f-7a39-41a9-943d-9bdfd81d9b74");
        }

        /// <summary>
        /// Guid keys of fields read through the indexer; OnParameterChanged ties NumberingType to
        /// Order.
        /// </summary>
        public static class FieldKeys
        {
            public static readonly Guid Version = new Guid("4ae9f4a6-49a1-4a11-8075-50e2a403d214");
            public static readonly Guid Order = new Guid("814ba811-e651-4d5a-ba7d-29123a4e353a");
            public static readonly Guid NumberingType = new Guid("d67567ad-44d9-4426-8847-5f3a98a87675");
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the field under the Version key is not
        /// a StringParameter.
        /// </summary>
        public StringParameter Version => (StringParameter)this[FieldKeys.Version];

        /// <summary>
        /// Checks that the link group exists before using the indexer, so a class without this
        /// group yields null instead of a failed lookup.
        /// </summary>
        public OneToManyRelation TechnologicalParametersGroup
        {
            get
            {
                if (Links.ToMany.LinkGroups.Find(TechnologyElementToManyTables.TechnologicalParameters) != null)
                {
                    return Links.ToMany[TechnologyElementToManyTables.TechnologicalParameters];
                }

                return null;
            }
        }

        /// <summary>
        /// Null when the parameters link group is missing; the explicit cast throws if the linked
        /// reference is of another type.
        /// </summary>
        public TechnologicalParameters.TechnologicalParametersReference Parameters
        {
            get
            {
                return (TechnologicalParameters.TechnologicalParametersReference)TechnologicalParametersGroup?.LinkReference;
            }
        }

        /// <summary>
        /// All three persistence hooks run the base handling first and then UpdateOrder, so an
        /// override sees the state that base processing has left.
        /// </summary>
        protected override void OnMoved()
        {
            base.OnMoved();
            UpdateOrder();
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            UpdateOrder();
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            UpdateOrder();
        }

        /// <summary>
        /// Override point called after every move, delete and save; it does nothing at this level.
        /// </summary>
        internal virtual void UpdateOrder()
        {
        }

        /// <summary>
        /// When NumberingType is set to Disabled, Order is reset to its string parameter's empty
        /// value before base handling runs; changes to any other parameter go straight to base.
        /// </summary>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            if (p != null && p.ParameterInfo.Guid == FieldKeys.NumberingType)
            {
                if (p.GetInt32() == (int)NumerationTypes.NumerationType.Disabled)
                {
                    // Order is cast to StringParameter and then viewed as Parameter<string> only
                    // to read EmptyValue for the reset.
                    this[FieldKeys.Order].Value = ((Parameter<string>)(StringParameter)this[FieldKeys.Order]).EmptyValue;
                }
            }
            base.OnParameterChanged(p, oldValue);
        }

        /// <summary>
        /// Chooses one of three paths: with no prototype, a blank object of elementClass is created
        /// under this element; a prototype flagged IsPrototype is deep-copied with its children and
        /// linked prototypes and parented here, and the copy matching the prototype is returned;
        /// any other object is copied with CreateCopy using this element as the parent.
        /// </summary>
        protected ReferenceObject CreateElement(ClassObject elementClass, ReferenceObject prototype)
        {
            if (prototype == null)
            {
                return Reference.CreateReferenceObject(this, elementClass);
            }
            else
            {
                if (prototype.IsPrototype)
                {
                    CopyReferenceObjectsContext context = new CopyReferenceObjectsContext();
                    context.ParentObject = this;
                    context.CopyChildren = true;
                    context.CopyLinkedPrototypes = true;

                    return Reference.CopyReferenceObject(prototype, context).GetNewObject(prototype);
                }

                return prototype.CreateCopy(null, this, null, true, true);
            }
        }

        #region IFilesLinksProvider
        /// <summary>
        /// Scans every to-many and to-one link whose slave group is the system Files group,
        /// wrapping each file in FileObjectAdapter with LinkInfo set to the link it came from; the
        /// result is an empty list when no such links hold objects.
        /// </summary>
        IReadOnlyList<IFileObject> IFilesLinksProvider.GetAllLinkedFiles()
        {
            List<IFileObject> result = new List<IFileObject>();
            foreach (OneToManyRelation toManyLink in Links.ToMany)
            {
                if (toManyLink.LinkGroup.SlaveGroup != null && toManyLink.LinkGroup.SlaveGroup.Guid == SystemParameterGroups.Files &&
                    toManyLink.Objects.Any())
                {
                    // OfType keeps only FileObject instances, so other objects in a files group
                    // are skipped.
                    result.AddRange(toManyLink.Objects
                        .OfType<FileObject>()
                        .Select(f => new FileObjectAdapter(f)
                        {
                            LinkInfo = toManyLink
                        })
                        .ToList());
                }
            }

            foreach (OneToOneLink toOneLink in Links.ToOne)
            {
                if (toOneLink.LinkGroup.SlaveGroup != null && toOneLink.LinkGroup.SlaveGroup.Guid == SystemParameterGroups.Files
                    && toOneLink.LinkedObject != null)
                    result.Add(new FileObjectAdapter(toOneLink.LinkedObject as FileObject)
                    {
                        LinkInfo = toOneLink
                    });
            }

            return result;
        }
        #endregion

        #region Assembly

        #region Links

        /// <summary>
        /// Uses the same existence check as TechnologicalParametersGroup, keyed by the assembly
        /// relation Guid that AssemblyTechnologicalOperation declares; the lookup is repeated on
        /// every access.
        /// </summary>
        public OneToOneLink AssemblyLink
        {
            get
            {
                if (Links.ToOne.LinkGroups.Find(AssemblyTechnologicalOperation.AssemblyOperationRelations.Assembly) != null)
                {
                    return Links.ToOne[AssemblyTechnologicalOperation.AssemblyOperationRelations.Assembly];
                }

                return null;
            }
        }

        /// <summary>
        /// Null when the class has no parts link group; every part-editing method below throws in
        /// that case.
        /// </summary>
        public OneToManyLinkToComplexHierarchy MaterialObjectsGroup
        {
            get
            {
                if (Links.ToManyToComplexHierarchy.Find(AssemblyTechnologicalOperation.AssemblyOperationRelations.LinkToParts) != null)
                {
                    return Links.ToManyToComplexHierarchy[AssemblyTechnologicalOperation.AssemblyOperationRelations.LinkToParts];
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// Returns null when the link group is missing, when nothing is linked, or when the linked
        /// object is not a MaterialObject.
        /// </summary>
        public virtual MaterialObject GetAssemblyNode()
        {
            if (AssemblyLink == null)
                return null;

            return AssemblyLink.LinkedObject as MaterialObject;
        }

        /// <summary>
        /// Throws before changing anything when the class has no assembly link group.
        /// </summary>
        public void SetAssemblyNode(ReferenceObject referenceObject)
        {
            if (AssemblyLink == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedAssemblyNodeLink);
            }

            AssemblyLink.SetLinkedObject(referenceObject);
        }

        /// <summary>
        /// Reloads the linked objects so the result reflects stored links rather than cached ones;
        /// the adapter projection is deferred and runs as the caller enumerates.
        /// </summary>
        public virtual IEnumerable<IComplexHierarchyLink> GetCompositionObjects()
        {
            if (MaterialObjectsGroup == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedPartsLink);
            }

            var materialObjectsGroup = MaterialObjectsGroup;
            materialObjectsGroup.Objects.Reload();

            return materialObjectsGroup.Objects
                .GetHierarchyLinks()
                .Select(l => new ComplexHierarchyLinkAdapter(l));
        }

        /// <summary>
        /// The group check runs before Modify, so a missing group throws without entering the
        /// modification.
        /// </summary>
        public virtual void AddPart(IComplexHierarchyLink link)
        {
            if (MaterialObjectsGroup == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedPartsLink);
            }

            this.Modify(_ =>
            {
                MaterialObjectsGroup.AddLinkedComplexLink(link.Link);
            });
        }

        /// <summary>
        /// Adds every link inside one Modify call, unlike repeated AddPart calls, which each start
        /// their own.
        /// </summary>
        public void AddParts(IEnumerable<IComplexHierarchyLink> materialObjects)
        {
            if (MaterialObjectsGroup == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedPartsLink);
            }

            this.Modify(_ =>
            {
                foreach(IComplexHierarchyLink materialObject in materialObjects)
                {
                    MaterialObjectsGroup.AddLinkedComplexLink(materialObject.Link);
                }
            });
        }

        public virtual void DeletePart(IComplexHierarchyLink link)
        {
            if (MaterialObjectsGroup == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedPartsLink);
            }

            this.Modify(op =>
            {
                MaterialObjectsGroup.RemoveLinkedComplexLink(link.Link);
            });
        }

        public virtual void ClearParts()
        {
            if (MaterialObjectsGroup == null)
            {
                throw new InvalidOperationException(Messages.TechnologyNeedPartsLink);
            }

            this.Modify(op =>
            {
                MaterialObjectsGroup.RemoveAll();
            });
        }

        /// <summary>
        /// Rejects the call when no assembly node is linked, or when the part has the node's own
        /// Guid, so a node is never added into itself; otherwise the part is added to the node's
        /// composition through CompositionObjectAdapter, which returns the new link.
        /// </summary>
        public virtual IComplexHierarchyLink AddPartToAssemblyNode(ICompositionObject part)
        {
            MaterialObject assemblyNode = GetAssemblyNode();
            if (assemblyNode == null)
            {
                throw new InvalidOperationException(string.Format(Messages.TechnologyAssemblyNodeNotLinked, this));
            }

            if (part.Guid == assemblyNode.Guid)
            {
                throw new InvalidOperationException(Messages.TechnologyCannotAddAssemblyNodeAsPart);
            }

            CompositionObjectAdapter adapter = new CompositionObjectAdapter(assemblyNode);
            return adapter.AddPart(part);
        }

        /// <summary>
        /// Requires a linked assembly node; it reloads the node's children, keeps the hierarchy
        /// links whose child is a MaterialObject and adds each one as a part of this element
        /// through AddPart, one Modify per part.
        /// </summary>
        public virtual void LoadPartsFromAssemblyNode()
        {
            var assemblyNode = GetAssemblyNode();
            assemblyNode.Children.Reload();

            var materialLinks = assemblyNode
                .Children.GetHierarchyLinks()
                .Where(link => link.ChildObject is MaterialObject)
                .Select(link => new ComplexHierarchyLinkAdapter(link));

            foreach (IComplexHierarchyLink hierarchyLink in materialLinks)
            {
                AddPart(hierarchyLink);
            }
        }

        /// <summary>
        /// The link is set inside Modify using the underlying core object, and applicability is
        /// copied from the hierarchy link to this element only afterwards and only when the info
        /// carries a link.
        /// </summary>
        public virtual void LinkAssemblyNode(IAssemblyNodeInfo assemblyNodeInfo)
        {
            this.Modify(op =>
            {
                op.SetAssemblyNode(assemblyNodeInfo.Object.GetCoreObject());
            });

            if (assemblyNodeInfo.Link == null)
                return;

            Reference.Connection.References.ProductsApplicability.CopyApplicability(assemblyNodeInfo.Link.Link, this);
        }

        /// <summary>
        /// Fails fast when no produced-product strategy is given; the produced product is resolved
        /// before any object is created.
        /// </summary>
        public virtual void CreateAssemblyNode(Guid typeGuid, string name, string denotation, IGetProducedProductStrategy producedProductStrategy)
        {
            if (producedProductStrategy == null)
            {
                throw new InvalidOperationException(Messages.TechnologyProducedProductNotLinked);
            }

            ICompositionObject producedProduct = producedProductStrategy.GetProducedProduct();

            NomenclatureReference nomenclatureReference = new NomenclatureReference(Reference.Connection);

            // The nomenclature class is looked up by typeGuid, and the new object is created with
            // that class and cast to MaterialObject.
            NomenclatureType complexityType = nomenclatureReference.Classes
                    .Find(typeGuid);

            MaterialObject assemblyNodeObject = (MaterialObject)nomenclatureReference.CreateReferenceObject(complexityType);
            try
            {
                assemblyNodeObject.Name.Value = name;
                assemblyNodeObject.Denotation.Value = denotation;

                ProductsApplicabilityReference productsApplicability = Reference.Connection.References.ProductsApplicability;
                // Creates a single hierarchy link with the produced product as parent and the new
                // node as child, taking the first link returned.
                ComplexHierarchyLink newHierarchyLink = SelroLia.DOCs.Model.References.Reference.CreateComplexHierarchyLinks(
                    new List<ReferenceObject> { producedProduct.GetCoreObject() },
                    new List<ReferenceObject> { assemblyNodeObject },
                    false).FirstOrDefault();

                if (newHierarchyLink == null)
                {
                    throw new InvalidOperationException(Messages.TechnologyFailToCreateHierarchyLink);
                }

                // The new hierarchy link, not the node object, is the target that receives
                // applicability from this element.
                CopyApplicability(productsApplicability, newHierarchyLink);

                // The link is committed first; if the node belongs to a save set, the whole set is
                // committed, otherwise only the node.
                newHierarchyLink.EndChanges();

                if (assemblyNodeObject.SaveSet != null)
                {
                    assemblyNodeObject.SaveSet.EndChanges();
                }
                else
                {
                    assemblyNodeObject.EndChanges();
                }

                // The assembly link is set only after the node and its hierarchy link are
                // committed.
                this.Modify(_ =>
                {
                    SetAssemblyNode(assemblyNodeObject);
                });
            }
            catch (Exception)
            {
                // Any exception, including one from the final Modify, cancels the new node's
                // pending changes and is rethrown unchanged, keeping its stack trace.
                assemblyNodeObject.CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// Virtual so subclasses can change the source of applicability; by default this element is
        /// copied onto the given target.
        /// </summary>
        protected virtual void CopyApplicability(ProductsApplicabilityReference productsApplicability, DesktopObject assemblyNode)
        {
            productsApplicability.CopyApplicability(this, assemblyNode);
        }
        #endregion

        #region IOperation

        /// <summary>
        /// Defaults: the order is the object Id as a string, and the name is the Name field's
        /// string value.
        /// </summary>
        public virtual string OperationOrder => Id.ToString();

        public virtual string OperationName => Name.GetString();

        /// <summary>
        /// Returns the first produced product, or null when there are none; resolving the
        /// supporting object throws when nothing up the chain supports produced products.
        /// </summary>
        public virtual ICompositionObject GetProducedProduct()
        {
            return GetParentSupportedProducedProducts().GetProducedProducts().FirstOrDefault();
        }

        public IEnumerable<ICompositionObject> GetProducedProducts()
        {
            return GetParentSupportedProducedProducts().GetProducedProducts();
        }

        /// <summary>
        /// Checks this element first, then walks up the Parent chain and returns the nearest
        /// ISupportProducedProducts; reaching the root without a match throws
        /// NotSupportedException.
        /// </summary>
        public ISupportProducedProducts GetParentSupportedProducedProducts()
        {
            if (this is ISupportProducedProducts)
                return (ISupportProducedProducts)this;

            for (ReferenceObject parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is ISupportProducedProducts supportProducedProductsParent)
                    return supportProducedProductsParent;
            }

            throw new NotSupportedException(Messages.TechnologyAllParentsNotSupportingProducedProductsLink);
        }

        /// <summary>
        /// The explicit interface version wraps the MaterialObject through
        /// CompositionObjectAdapterFactory and returns null when no node is linked, while the
        /// public method returns the raw object.
        /// </summary>
        ICompositionObject ISupportAssemblyNode.GetAssemblyNode()
        {
            MaterialObject assemblyNodeObject = GetAssemblyNode();
            if (assemblyNodeObject != null)
                return CompositionObjectAdapterFactory.Create(assemblyNodeObject);

            return null;
        }
        #endregion

        /// <summary>
        /// Always throws InvalidOperationException; derived types must override it to dispatch to
        /// the visitor.
        /// </summary>
        public override void Accept(ITechnologicalObjectsVisitor visitor)
        {
            throw new InvalidOperationException("Нельзя вызывать посетителя для базового типа");
        }
    }
}
