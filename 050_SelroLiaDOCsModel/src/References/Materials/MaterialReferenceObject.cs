/*
 * Wraps one record of the materials reference. The constructor builds two helper views, for
 * physical and visual properties, and each keeps a reference to this same object. Every time one
 * of their properties is read, the helper looks up a parameter value by GUID, so they show the
 * object's current values. Name and the four denotations cast the indexer result to
 * StringParameter, and MaterialMark reads and writes the single link keyed in Relations. Fields
 * and Relations hold the GUID keys, and the nested MaterialVisualProperties supplies the keys its
 * base class reads.
 */
namespace SelroLia.DOCs.Model.References.Materials
{
    using System;
    using SelroLia.DOCs.References.MaterialMark;

    /// <summary>
    /// Объект справочника материалов и материальных активов.
    /// </summary>
    public class MaterialReferenceObject : SpecialReferenceObject<MaterialReference>
    {
        /// <summary>
        /// Assigned only in the constructor, and exposed read-only through the PhysicalProperties
        /// and VisualProperties interfaces.
        /// </summary>
        private MaterialPhysicalProperties _physicalProperties;
        private MaterialVisualProperties _visualProperties;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="reference">Справочник.</param>
        internal MaterialReferenceObject(MaterialReference reference)
            : base(reference)
        {
            // Both helpers receive this during construction but only store it; no parameter is
            // read until one of their properties is accessed, by which time the base constructor
            // has already run.
            _physicalProperties = new MaterialPhysicalProperties(this);
            _visualProperties = new MaterialVisualProperties(this);
        }

        /// <inheritdoc cref="IPhysicalProperties"/>
        public IPhysicalProperties PhysicalProperties => _physicalProperties;

        /// <inheritdoc cref="IVisualProperties"/>
        public IVisualProperties VisualProperties => _visualProperties;

        /// <summary>
        /// Параметр 'Наименование'.
        /// </summary>
        /// <remarks>Тип: StringParameter.</remarks>
        public Parameters.StringParameter Name => (Parameters.StringParameter)this[Fields.Name];

        /// <summary>
        /// Параметр 'Обозначение 1'.
        /// </summary>
        /// <remarks>Тип: StringParameter.</remarks>
        public Parameters.StringParameter Denotation1 => (Parameters.StringParameter)this[Fields.Denotation1];

        /// <summary>
        /// Параметр 'Обозначение 2'.
        /// </summary>
        /// <remarks>Тип: StringParameter.</remarks>
        public Parameters.StringParameter Denotation2 => (Parameters.StringParameter)this[Fields.Denotation2];

        /// <summary>
        /// Параметр 'Обозначение 3'.
        /// </summary>
        /// <remarks>Тип: StringParameter.</remarks>
        public Parameters.StringParameter Denotation3 => (Parameters.StringParameter)this[Fields.Denotation3];

        /// <summary>
        /// Параметр 'Обозначение 4'.
        /// </summary>
        /// <remarks>Тип: StringParameter.</remarks>
        public Parameters.StringParameter Denotation4 => (Parameters.StringParameter)this[Fields.Denotation4];

        /// <remarks>Тип: MaterialMarkReferenceObject.</remarks>
        public AbstractMarkReferenceObject MaterialMark
        {
            // Yields null when nothing is linked or when the linked object is not an
            // AbstractMarkReferenceObject, so callers have to check before use.
            get => Links.ToOne[Relations.MaterialMark].LinkedObject as AbstractMarkReferenceObject;
            // Writes through the same to-one link that the getter reads.
            set => Links.ToOne[Relations.MaterialMark].SetLinkedObject(value);
        }

        /// <summary>
        /// Поля параметров объекта.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// Обозначение 1.
            /// </summary>
            public static readonly Guid Denotation1 = new Guid(0xf125ebf1, 0xda65, 0x4234, 0x87, 0x24, 0x30, 0x6f, 0x69, 0x6a, 0xc5, 0x4a);

            /// <summary>
            /// Обозначение 2.
            /// </summary>
            public static readonly Guid Denotation2 = new Guid(0x4eec9f87, 0xad39, 0x4cd1, 0xb5, 0x24, 0x7a, 0x58, 0xda, 0x2b, 0x5b, 0x47);

            /// <summary>
            /// Обозначение 3.
            /// </summary>
            public static readonly Guid Denotation3 = new Guid(0x3b6c2159, 0x7644, 0x49f7, 0xa4, 0xc6, 0x1e, 0x42, 0x38, 0x84, 0xf8, 0xce);

            /// <summary>
            /// Обозначение 4.
            /// </summary>
            public static readonly Guid Denotation4 = new Guid(0x1d57fda7, 0x8fe3, 0x424d, 0xa0, 0x54, 0xac, 0x99, 0x70, 0x56, 0xc5, 0xc8);

            /// <summary>
            /// Наименование.
            /// </summary>
            public static readonly Guid Name = new Guid(0x23cfeee6, 0x57f3, 0x4a1e, 0x9c, 0xf0, 0x90, 0x40, 0xfe, 0xd0, 0xe9, 0x0c);

            /// <summary>
            /// Описание.
            /// </summary>
            public static readonly Guid Description = new Guid(0x8b7e28ff, 0x83a2, 0x43ad, 0xbd, 0xf1, 0x3a, 0xd4, 0x4a, 0x12, 0xef, 0x82);
        }

        /// <summary>
        /// Связи объекта.
        /// </summary>
        public static class Relations
        {
            /// <summary>
            /// Марка материала.
            /// </summary>
            /// <remarks>Тип: MaterialMarkReferenceObject.</remarks>
            public static readonly Guid MaterialMark = new Guid("43300b75-129e-4f62-b5c2-81c4d84ede03");
        }

        /// <summary>
        /// Tells ObjectVisualProperties which parameters of this reference hold the visual
        /// settings; one instance is created per object, in the constructor above.
        /// </summary>
        private class MaterialVisualProperties : ObjectVisualProperties
        {
            public MaterialVisualProperties(ReferenceObject source) : base(source) { }

            /// <summary>
            /// Each key's parameter must hold a value that the matching cast in
            /// ObjectVisualProperties accepts: int for the four colors, double for shininess,
            /// reflection and transparency, and string for the name.
            /// </summary>
            protected override Guid AmbientColorGuid => new Guid(0xf36e5ada, 0xe364, 0x4002, 0xbe, 0x2c, 0xbc, 0x20, 0xd7, 0xdb, 0xa6, 0x40);
            protected override Guid DiffuseColorGuid => new Guid(0xd9ce1922, 0x47f1, 0x45ca, 0xb7, 0x4a, 0xa8, 0xf7, 0x99, 0x6d, 0x08, 0x13);
            protected override Guid SpecularColorGuid => new Guid(0xc3cc06c0, 0xa94f, 0x4c37, 0xbe, 0x34, 0x0a, 0x6c, 0xe3, 0x64, 0xc6, 0x6b);
            protected override Guid EmissiveColorGuid => new Guid(0xbfb618e4, 0x9efe, 0x4e38, 0x91, 0x03, 0x2f, 0xc6, 0x11, 0xfd, 0xfe, 0xee);
            protected override Guid ShininessGuid => new Guid(0x64832fbf, 0xacaa, 0x4dce, 0xab, 0x1e, 0x97, 0x9e, 0x67, 0xfe, 0x09, 0x64);
            protected override Guid ReflectionGuid => new Guid(0x4f165202, 0x9165, 0x453f, 0xb2, 0xe0, 0x80, 0x63, 0x24, 0x21, 0x4a, 0x1d);
            protected override Guid TransparencyGuid => new Guid(0xf459f605, 0x97f0, 0x4e1a, 0xad, 0x6b, 0x41, 0xec, 0xf0, 0x21, 0x74, 0xc5);
            /// <summary>
            /// This name key belongs to the visual settings and is a different GUID from
            /// Fields.Name, the record's own name parameter.
            /// </summary>
            protected override Guid NameGuid => new Guid(0x9bc7b3a6, 0xa967, 0x4152, 0x98, 0xaf, 0x3d, 0x22, 0x98, 0x04, 0xaa, 0x3d);
        }
    }
}
