using System;

namespace SelroLia.DOCs.Model.References.Materials
{
    using Structure;

    /// <summary>
    /// Классы объектов справочника материалов и материальных активов.
    /// </summary>
    public class MaterialTypes : Classes.SpecialClassTree<MaterialType>
    {
        /// <summary>
        /// Built by the reference factory from the master parameter group.
        /// </summary>
        internal MaterialTypes(ParameterGroup group) : base(group)
        { }

        /// <inheritdoc />
        protected override MaterialType CreateClassObject(Guid classGuid)
        {
            // All classes map to MaterialType whatever the guid.
            return new MaterialType(this);
        }

        /// <summary>
        /// Класс объекта справочника материалов и материальных активов.
        /// </summary>
        public new MaterialType Material => Find(Keys.Material);

        /// <summary>
        /// Типы объектов.
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// Материалы.
            /// </summary>
            public static readonly Guid Material = new Guid(0x6d7a9581, 0xb378, 0x4abf, 0xa5, 0xaa, 0x5a, 0x99, 0x9a, 0x94, 0xe2, 0x40);
        }
    }
}
