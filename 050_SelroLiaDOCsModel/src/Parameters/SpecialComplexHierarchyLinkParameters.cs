/*
 * Narrows ComplexHierarchyLinkParameters to one link type. The constructor rejects a null owner,
 * and Link casts the base link back to TComplexHierarchyLink.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
    public abstract class SpecialComplexHierarchyLinkParameters<TComplexHierarchyLink> : ComplexHierarchyLinkParameters
        where TComplexHierarchyLink : ComplexHierarchyLink
    {
        protected SpecialComplexHierarchyLinkParameters(TComplexHierarchyLink owner)
            : base(owner)
        {
            // The base constructor has already run with the owner when this check throws.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }
        }

        public new TComplexHierarchyLink Link => (TComplexHierarchyLink)base.Link;
    }
}
