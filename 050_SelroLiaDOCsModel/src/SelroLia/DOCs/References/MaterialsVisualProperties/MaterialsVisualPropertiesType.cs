/*
 * Class object of the visual settings tree. It narrows its owner tree to
 * MaterialsVisualPropertiesTypes and uses IsInherit to tell whether it derives from the material
 * mark visual properties class key.
 */
namespace SelroLia.DOCs.References.MaterialsVisualProperties
{
    using SelroLia.DOCs.Model.Classes;

    public class MaterialsVisualPropertiesType : ClassObject
    {
        internal MaterialsVisualPropertiesType(MaterialsVisualPropertiesTypes owner) : base(owner)
        {
        }

        public new MaterialsVisualPropertiesTypes Classes => (MaterialsVisualPropertiesTypes)base.Classes;

        public bool IsMaterialMarkVisualProperties => this.IsInherit(MaterialsVisualPropertiesTypes.Keys.MaterialMarkVisualProperties);
    }
}
