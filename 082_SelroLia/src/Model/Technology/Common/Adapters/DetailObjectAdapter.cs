/*
 * Composition adapter for detail objects that differs from the base only in the short type name it
 * reports, which comes from the Texts resources.
 */
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class DetailObjectAdapter : CompositionObjectAdapter
    {
        public DetailObjectAdapter(MaterialObject materialObject) : base(materialObject)
        {
            
        }


        public override string GetShortTypeName()
        {
            return Texts.DetailCompositionObject;
        }
    }
}
