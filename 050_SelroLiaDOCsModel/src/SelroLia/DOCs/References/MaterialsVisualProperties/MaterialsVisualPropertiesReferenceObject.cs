/*
 * Gives typed access to one row of the visual settings reference. Each property looks up a
 * parameter by a fixed GUID from FieldKeys and casts it to its parameter type. The two texture
 * properties read and write links keyed by GUIDs from RelationKeys. Only code in this assembly, by
 * way of the reference, can create the object, and it holds no fields of its own.
 */
namespace SelroLia.DOCs.References.MaterialsVisualProperties
{
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Parameters;

    /// <summary>Справочник визуальных настроек материала</summary>
    public class MaterialsVisualPropertiesReferenceObject : SpecialReferenceObject<MaterialsVisualPropertiesReference>
    {
        /// <summary>
        /// GUIDs of the row's fields. Each property below indexes the base object with one of them,
        /// and a field stored as another parameter type makes that property's cast throw
        /// InvalidCastException.
        /// </summary>
        public class FieldKeys
        {
            public static readonly System.Guid Name = new System.Guid("9bc7b3a6-a967-4152-98af-3d229804aa3d");
            /// <summary>
            /// The four color fields keyed here are read as Int32Parameter, so a hex color such as
            /// FF8000 is held as the integer 16744448.
            /// </summary>
            public static readonly System.Guid AmbientColor = new System.Guid("f36e5ada-e364-4002-be2c-bc20d7dba640");
            public static readonly System.Guid DiffuseColor = new System.Guid("d9ce1922-47f1-45ca-b74a-a8f7996d0813");
            public static readonly System.Guid SpecularColor = new System.Guid("c3cc06c0-a94f-4c37-be34-0a6ce364c66b");
            public static readonly System.Guid EmissiveColor = new System.Guid("bfb618e4-9efe-4e38-9103-2fc611fdfeee");
            public static readonly System.Guid Shininess = new System.Guid("64832fbf-acaa-4dce-ab1e-979e67fe0964");
            public static readonly System.Guid Reflection = new System.Guid("4f165202-9165-453f-b2e0-806324214a1d");
            public static readonly System.Guid Transparency = new System.Guid("f459f605-97f0-4e1a-ad6b-41ecf02174c5");
            public static readonly System.Guid BumpType = new System.Guid("90a487ab-a154-4fa2-8cab-d729612a9ac5");
            /// <summary>
            /// PatternType is a StringParameter, so an angle list such as 0 45 90 -45 stays text
            /// and is not parsed here.
            /// </summary>
            public static readonly System.Guid PatternType = new System.Guid("d601ee7c-b600-4290-ae2e-7a6c39086893");
            public static readonly System.Guid PatternScale = new System.Guid("7fe53a4f-a309-46a7-98ed-81ae5e7da963");
        }

        /// <summary>
        /// MaterialTexture backs the MaterialTexture property and MaterialBumpTexture backs
        /// MaterialBumpTexture. The two links are kept apart by their keys even though their
        /// summaries match.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>Текстура материалов</summary>
            public static readonly System.Guid MaterialTexture = new System.Guid("2f545be0-68ff-43e0-a2a5-48982e63220b");

            /// <summary>Текстура материалов</summary>
            public static readonly System.Guid MaterialBumpTexture = new System.Guid("a0612ead-b55c-478d-8068-ce5de89fb001");
        }

        /// <summary>Создание справочного объекта</summary>
        /// <param name="reference">Справочник</param>
        internal MaterialsVisualPropertiesReferenceObject(MaterialsVisualPropertiesReference reference) : base(reference) { }

        /// <summary>
        /// Narrows the base class to the visual properties type; throws InvalidCastException if the
        /// row's class is of another type.
        /// </summary>
        public new MaterialsVisualPropertiesType Class => (MaterialsVisualPropertiesType)base.Class;

        /// <summary>Наименование</summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>Свойства освещения окружающая среда (HEX)</summary>
        public Int32Parameter AmbientColor => (Int32Parameter)this[FieldKeys.AmbientColor];

        /// <summary>Свойства освещения матовость (HEX)</summary>
        public Int32Parameter DiffuseColor => (Int32Parameter)this[FieldKeys.DiffuseColor];

        /// <summary>Свойства освещения зеркальность (HEX)</summary>
        public Int32Parameter SpecularColor => (Int32Parameter)this[FieldKeys.SpecularColor];

        /// <summary>Свойства освещения самосвечение (HEX)</summary>
        public Int32Parameter EmissiveColor => (Int32Parameter)this[FieldKeys.EmissiveColor];

        /// <summary>Свойства отражения</summary>
        public DoubleParameter Shininess => (DoubleParameter)this[FieldKeys.Shininess];

        /// <summary>Интенсивность отражения</summary>
        public DoubleParameter Reflection => (DoubleParameter)this[FieldKeys.Reflection];

        /// <summary>Интенсивность прозрачности</summary>
        public DoubleParameter Transparency => (DoubleParameter)this[FieldKeys.Transparency];

        /// <summary>Тип бампа</summary>
        public Int32Parameter BumpType => (Int32Parameter)this[FieldKeys.BumpType];

        /// <summary>Тип пропуска поверхности (строка по умолчанию 0 45 90 -45 )</summary>
        public StringParameter PatternType => (StringParameter)this[FieldKeys.PatternType];

        /// <summary>Масштаб пропуска поверхности</summary>
        public DoubleParameter PatternScale => (DoubleParameter)this[FieldKeys.PatternScale];

        /// <summary>Текстура</summary>
        public ReferenceObject MaterialTexture
        {
            // The getter and setter share RelationKeys.MaterialTexture, which keeps this link
            // apart from the bump texture link.
            get => this.GetObject(RelationKeys.MaterialTexture);
            set => this.SetLinkedObject(RelationKeys.MaterialTexture, value);
        }

        /// <summary>Текстура</summary>
        public ReferenceObject MaterialBumpTexture
        {
            // Follows the same pattern as MaterialTexture, but is keyed by MaterialBumpTexture, so
            // the bump texture is a separate link.
            get => this.GetObject(RelationKeys.MaterialBumpTexture);
            set => this.SetLinkedObject(RelationKeys.MaterialBumpTexture, value);
        }        
    }
}
