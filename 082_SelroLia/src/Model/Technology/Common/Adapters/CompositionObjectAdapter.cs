/*
 * Adapts a nomenclature MaterialObject to ICompositionObject. Name, designation and caption come
 * straight from the object; child lists and child links are reloaded and wrapped on demand;
 * AddPart creates a new hierarchy link under this object. When the adapter is built from a
 * ReferenceObjectWithLink, the incoming link is wrapped and kept in Link, and AddPart later copies
 * applicability from it onto the new link. The static factory chooses AssemblyObjectAdapter when
 * the object's class inherits any of four assembly-like kinds, and the plain adapter otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class CompositionObjectAdapter : ReferenceObjectAdapter, ICompositionObject
    {
        readonly MaterialObject _materialObject;
        public CompositionObjectAdapter(ReferenceObject referenceObject)
            : base(referenceObject)
        {
            // The soft cast leaves the field null for a reference object that is not a
            // MaterialObject. Unlike the link constructor, this constructor raises no exception in
            // that case.
            _materialObject = referenceObject as MaterialObject;
        }

        public CompositionObjectAdapter(ReferenceObjectWithLink referenceObjectWithLink) : base(referenceObjectWithLink.ReferenceObject)
        {
            // Here a non-material object is rejected at once with ArgumentNullException. When a
            // link is present, it is wrapped, which copies its amount at this moment.
            _materialObject = referenceObjectWithLink.ReferenceObject as MaterialObject ?? throw new ArgumentNullException("referenceObjectWithLink");

            Link = (referenceObjectWithLink.Link == null) ? null : new ComplexHierarchyLinkAdapter(referenceObjectWithLink.Link);
        }

        public override string Name
        {
            get
            {
                return _materialObject.Name;
            }
        }

        public string Designation
        {
            get
            {
                return _materialObject.Denotation;
            }
        }
        public string Caption
        {
            get
            {
                return _materialObject.ToString();
            }
        }
        public bool CanContainChildren
        {
            get
            {
                return _materialObject.CanContainChildren;
            }
        }

        public IComplexHierarchyLink Link
        {
            get;
        }

        public virtual string GetShortTypeName() => Texts.CompositionObject;

        public IEnumerable<ICompositionObject> GetMaterialObjects()
        {
            _materialObject.Children.Reload();
            // Children are reloaded before they are read. Non-material children are skipped, and
            // the deferred Select builds new adapters through CompositionObjectAdapterFactory on
            // each enumeration.
            return _materialObject.Children.Where(obj => obj is MaterialObject).Select(obj => CompositionObjectAdapterFactory.Create(obj as MaterialObject));
        }

        public IEnumerable<IComplexHierarchyLink> GetComplexHierarchyLinksToChildren()
        {
            // Objects that cannot contain children return an empty sequence without reloading
            // anything.
            if (!CanContainChildren)
                return Enumerable.Empty<IComplexHierarchyLink>();

            _materialObject.Children.Reload();
            return _materialObject.Children.GetHierarchyLinks().Where(link => link.ChildObject is MaterialObject).Select(link => new ComplexHierarchyLinkAdapter(link));
        }

        public int GetChildrenCount()
        {
            // Counts children without the Reload that the other child methods perform.
            return _materialObject.Children.GetCount();
        }

        public IComplexHierarchyLink GetParentLink(ICompositionObject parentObject)
        {
            // Looks up the link whose parent is the given object's core object. A null from that
            // lookup is passed on as null.
            var link = _materialObject.GetParentLink(parentObject.GetCoreObject());

            return (link != null) ? new ComplexHierarchyLinkAdapter(link) : null;
        }

        public bool CheckExistInConfiguration()
        {
            // Searches by Id through a fresh NomenclatureReference on the same connection with the
            // same configuration settings. The result is true when Find returns an object for that
            // Id under those settings.
            return new NomenclatureReference(_materialObject.Reference.Connection) { ConfigurationSettings = _materialObject.Reference.ConfigurationSettings }
                .Find(_materialObject.Id) != null;
        }

        public IComplexHierarchyLink AddPart(ICompositionObject part)
        {
            return CreateChildLink(part);
        }

        IComplexHierarchyLink CreateChildLink(ICompositionObject part)
        {
            var partObject = part.GetCoreObject();
            // A part without a core object adds nothing and yields null.
            if (partObject == null)
                return null;

            NomenclatureHierarchyLink link = (NomenclatureHierarchyLink)_materialObject.CreateChildLink(partObject);
            // The new link's changes are ended before applicability is copied onto it.
            link.EndChanges();

            // Only a part that arrived with a link has applicability to copy, and the source is
            // the raw link behind that adapter.
            if (part.Link != null)
            {
                // копируем применяемость
                new ProductsApplicabilityReference(partObject.Reference.Connection).CopyApplicability(part.Link.Link, link);
            }

            return new ComplexHierarchyLinkAdapter(link);
        }

        public override string ToString()
        {
            return _materialObject.ToString();
        }
    }

    public static class CompositionObjectAdapterFactory
    {
        public static ICompositionObject Create(MaterialObject materialObject)
        {
            // Uses IsInherit, so subclasses of the four kinds also get the assembly adapter.
            // NomenclatureAdaptersFactory instead compares exact class GUIDs.
            if (materialObject.Class.IsInherit(NomenclatureTypes.Keys.Assembly) ||
                materialObject.Class.IsInherit(NomenclatureTypes.Keys.Complete) ||
                materialObject.Class.IsInherit(NomenclatureTypes.Keys.Complex) ||
                materialObject.Class.IsInherit(NomenclatureTypes.Keys.AssemblyNode))
            {
                return new AssemblyObjectAdapter(materialObject);
            }

            return new CompositionObjectAdapter(materialObject);
        }

        public static ICompositionObject Create(ReferenceObjectWithLink materialObject)
        {
            // Applies the same test to the wrapped object. The chosen adapter receives the whole
            // pair, so the link is kept.
            if (materialObject.ReferenceObject.Class.IsInherit(NomenclatureTypes.Keys.Assembly) ||
                materialObject.ReferenceObject.Class.IsInherit(NomenclatureTypes.Keys.Complete) ||
                materialObject.ReferenceObject.Class.IsInherit(NomenclatureTypes.Keys.Complex) ||
                materialObject.ReferenceObject.Class.IsInherit(NomenclatureTypes.Keys.AssemblyNode))
            {
                return new AssemblyObjectAdapter(materialObject);
            }

            return new CompositionObjectAdapter(materialObject);
        }
    }
}
