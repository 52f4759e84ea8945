/*
 * Specializes the composition-object adapter for assembly-like nomenclature objects. Only the
 * short type name differs, and both constructors pass their argument straight to the base adapter.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class AssemblyObjectAdapter : CompositionObjectAdapter
    {
        public override string GetShortTypeName()
        {
            return Texts.AssemblyCompositionObject;
        }

        public AssemblyObjectAdapter(ReferenceObject referenceObject)
            : base(referenceObject)
        {
        }

        public AssemblyObjectAdapter(ReferenceObjectWithLink referenceObjectWithLink)
            : base(referenceObjectWithLink)
        {
        }
    }
}
