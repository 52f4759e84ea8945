/*
 * Chooses an adapter by the exact class GUID of a material object. Assembly, detail and material
 * each get their own subclass, and every other class falls back to the plain
 * CompositionObjectAdapter. Classes derived from those three kinds do not match these checks.
 */
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    static class NomenclatureAdaptersFactory
    {
        public static ICompositionObject Create(MaterialObject materialObject)
        {
            if (materialObject.Class.Guid == NomenclatureTypes.Keys.Assembly)
            {
                return new AssemblyObjectAdapter(materialObject);
            }

            if (materialObject.Class.Guid == NomenclatureTypes.Keys.Detail)
            {
                return new DetailObjectAdapter(materialObject);
            }

            if (materialObject.Class.Guid == NomenclatureTypes.Keys.Material)
            {
                return new MaterialCompositionObjectAdapter(materialObject);
            }

            return new CompositionObjectAdapter(materialObject);
        }
    }
}
