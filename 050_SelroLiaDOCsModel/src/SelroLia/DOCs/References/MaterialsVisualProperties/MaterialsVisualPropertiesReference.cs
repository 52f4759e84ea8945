/*
 * Defines the reference of material visual settings. It can be opened directly from a server
 * connection, using the system parameter group for visual properties, or through the nested
 * factory from an existing master group. Typed objects are created only for rows whose class is a
 * MaterialsVisualPropertiesType, and the class tree is exposed as MaterialsVisualPropertiesTypes.
 */
namespace SelroLia.DOCs.References.MaterialsVisualProperties
{
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;

    /// <summary>Справочник визуальных настроек материала</summary>
    public class MaterialsVisualPropertiesReference : SpecialReference<MaterialsVisualPropertiesReferenceObject>
    {
        public class Factory : SpecialReferenceFactory<MaterialsVisualPropertiesReference, MaterialsVisualPropertiesTypes>
        {
            /// <summary>
            /// Internal so that only this assembly creates factories; the factory is the one caller
            /// of the private group-based constructor.
            /// </summary>
            internal Factory()
            {
            }

            public override MaterialsVisualPropertiesReference CreateReference(ParameterGroup masterGroup) => new MaterialsVisualPropertiesReference(masterGroup);

            public override MaterialsVisualPropertiesTypes CreateClassTree(ParameterGroup masterGroup) => new MaterialsVisualPropertiesTypes(masterGroup);
        }

        /// <summary>Создание справочника</summary>
        /// <param name="connection">Соединение с сервером</param>
        public MaterialsVisualPropertiesReference(ServerConnection connection) : base(connection, SystemParameterGroups.MaterialsVisualProperties) { }

        /// <summary>Создание справочника</summary>
        /// <param name="masterGroup">Группа строк справочника</param>
        private MaterialsVisualPropertiesReference(ParameterGroup masterGroup) : base(masterGroup) { }

        /// <summary>
        /// The cast throws InvalidCastException if the base tree is of another type.
        /// </summary>
        public new MaterialsVisualPropertiesTypes Classes => (MaterialsVisualPropertiesTypes)base.Classes;

        protected override MaterialsVisualPropertiesReferenceObject CreateReferenceObjectForClass(ClassObject classObject) =>
            classObject is MaterialsVisualPropertiesType
                ? new MaterialsVisualPropertiesReferenceObject(this)
                : null;
    }
}
