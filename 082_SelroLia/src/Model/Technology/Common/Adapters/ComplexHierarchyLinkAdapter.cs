/*
 * Presents a nomenclature hierarchy link as IComplexHierarchyLink. Guid, Position and Unit are
 * read from the link on each access, but Amount is kept as the adapter's own settable copy. Parent
 * and Child are rebuilt through NomenclatureAdaptersFactory on every read. The factory class
 * exposes the amount-overriding constructor as a static entry point.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    /// <summary>
    /// Адаптер для комплексной иерарехической связи
    /// </summary>
    public class ComplexHierarchyLinkAdapter : IComplexHierarchyLink
    {
        readonly NomenclatureHierarchyLink _link;

        public ComplexHierarchyLinkAdapter(ComplexHierarchyLink link)
        {
            // The link must be a NomenclatureHierarchyLink. A null argument casts to null and
            // throws ArgumentNullException, while a link of another type fails the cast.
            _link = (NomenclatureHierarchyLink)link ?? throw new ArgumentNullException("link");

            Amount = _link.Amount;
        }

        public ComplexHierarchyLinkAdapter(ComplexHierarchyLink link, double amount) : this(link)
        {
            // The first constructor runs, and then the amount it copied from the link is replaced.
            // Setting Amount never writes back to the link.
            Amount = amount;
        }

        public Guid Guid 
        {
            get { return _link.Guid; } 
        }

        /// <inheritdoc/>
        public double Amount  { get; set;  }

        /// <inheritdoc/>
        public int Position => _link.Position;


        /// <inheritdoc/>
        public string Unit => _link.Unit;

        /// <inheritdoc/>
        public ICompositionObject Parent => NomenclatureAdaptersFactory.Create((MaterialObject)_link.ParentObject);

        /// <inheritdoc/>
        public ICompositionObject Child => NomenclatureAdaptersFactory.Create((MaterialObject)_link.ChildObject);

        /// <summary>
        /// Комплексная иерарахическая связь
        /// </summary>
        public ComplexHierarchyLink Link => _link;
    }

    public static class ComplexHierarchyLinkFactory
    {
        public static IComplexHierarchyLink Create(ComplexHierarchyLink complexHierarchyLink, double amount)
        {
            return new ComplexHierarchyLinkAdapter(complexHierarchyLink, amount);
        }
    }
}
