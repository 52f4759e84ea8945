/*
 * Composition adapter for material objects. It reports the material short type name from Texts and
 * otherwise behaves exactly like CompositionObjectAdapter.
 */
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class MaterialCompositionObjectAdapter : CompositionObjectAdapter
    {
        public MaterialCompositionObjectAdapter(MaterialObject materialObject)
            : base(materialObject)
        {
        }


        public override string GetShortTypeName()
        {
            return Texts.MaterialCompositionObject;
        }
    }
}
