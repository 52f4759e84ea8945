/*
 * Class tree of the visual settings reference. It gives the material mark visual properties class
 * by its GUID via Find and creates a MaterialsVisualPropertiesType for every class GUID.
 */
namespace SelroLia.DOCs.References.MaterialsVisualProperties
{
    using System;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure;

    public class MaterialsVisualPropertiesTypes : SpecialClassTree<MaterialsVisualPropertiesType>
    {
        public class Keys
        {
            public static readonly Guid MaterialMarkVisualProperties = new Guid("7467bacf-931a-4490-b695-82b8011ae21b");
        }

        internal MaterialsVisualPropertiesTypes(ParameterGroup group) : base(group)
        {
        }

        public MaterialsVisualPropertiesType MaterialMarkVisualProperties => this.Find(Keys.MaterialMarkVisualProperties);

        /// <summary>
        /// The GUID is not checked, so every class in the tree gets the same object type.
        /// </summary>
        protected override MaterialsVisualPropertiesType CreateClassObject(Guid classGuid)
        {
            return new MaterialsVisualPropertiesType(this);
        }
    }
}
