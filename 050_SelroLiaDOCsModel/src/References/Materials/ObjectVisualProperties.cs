using System;

namespace SelroLia.DOCs.Model.References.Materials
{
    using Model.Parameters;

    /// <summary>
    /// Устанавливает интерфейс для визуальных свойств объекта.
    /// </summary>
    public abstract class ObjectVisualProperties : IVisualProperties
    {
        /// <summary>
        /// Every visual property reads through this object and the guids the subclass supplies.
        /// </summary>
        private ReferenceObject _sourceObject;

        /// <summary>
        /// Устанавливает GUID параметра цвета окружения.
        /// </summary>
        protected abstract Guid AmbientColorGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра рассеивания.
        /// </summary>
        protected abstract Guid DiffuseColorGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра зеркального отражения.
        /// </summary>
        protected abstract Guid SpecularColorGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра излучения.
        /// </summary>
        protected abstract Guid EmissiveColorGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра степени зеркального отражения.
        /// </summary>
        protected abstract Guid ShininessGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра отражения.
        /// </summary>
        protected abstract Guid ReflectionGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра прозрачности.
        /// </summary>
        protected abstract Guid TransparencyGuid { get; }

        /// <summary>
        /// Устанавливает GUID параметра наименования.
        /// </summary>
        protected abstract Guid NameGuid { get; }

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="source">Источник параметров.</param>
        /// <remarks>
        /// Предполагается, что наследником данного класса будет класс определённого справочника.
        /// <example>
        /// Наследник для MaterialReferenceObject.
        /// <code>
        /// private class MaterialVisualProperties : ObjectVisualProperties
        /// {
        ///     public MaterialVisualProperties(ReferenceObject source) : base(source) { }
        /// 
        ///     protected override Guid AmbientColorGuid => new Guid(0xf36e5ada, 0xe364, 0x4002, 0xbe, 0x2c, 0xbc, 0x20, 0xd7, 0xdb, 0xa6, 0x40);
        ///     protected override Guid DiffuseColorGuid => new Guid(0xd9ce1922, 0x47f1, 0x45ca, 0xb7, 0x4a, 0xa8, 0xf7, 0x99, 0x6d, 0x08, 0x13);
        ///     protected override Guid SpecularColorGuid => new Guid(0xc3cc06c0, 0xa94f, 0x4c37, 0xbe, 0x34, 0x0a, 0x6c, 0xe3, 0x64, 0xc6, 0x6b);
        ///     protected override Guid EmissiveColorGuid => new Guid(0xbfb618e4, 0x9efe, 0x4e38, 0x91, 0x03, 0x2f, 0xc6, 0x11, 0xfd, 0xfe, 0xee);
        ///     protected override Guid ShininessGuid => new Guid(0x64832fbf, 0xacaa, 0x4dce, 0xab, 0x1e, 0x97, 0x9e, 0x67, 0xfe, 0x09, 0x64);
        ///     protected override Guid ReflectionGuid => new Guid(0x4f165202, 0x9165, 0x453f, 0xb2, 0xe0, 0x80, 0x63, 0x24, 0x21, 0x4a, 0x1d);
        ///     protected override Guid TransparencyGuid => new Guid(0xf459f605, 0x97f0, 0x4e1a, 0xad, 0x6b, 0x41, 0xec, 0xf0, 0x21, 0x74, 0xc5);
        ///     protected override Guid NameGuid => new Guid(0x9bc7b3a6, 0xa967, 0x4152, 0x98, 0xaf, 0x3d, 0x22, 0x98, 0x04, 0xaa, 0x3d);
        /// }
        /// </code>
        /// </example>
        /// </remarks>
        protected ObjectVisualProperties(ReferenceObject source)
        {
            // The source is stored as given; with null, the first property read throws.
            _sourceObject = source;
        }

        /// <inheritdoc />
        public int AmbientColor => (int)_sourceObject[AmbientColorGuid].Value;

        /// <inheritdoc />
        public int DiffuseColor => (int)_sourceObject[DiffuseColorGuid].Value;

        /// <inheritdoc />
        public int SpecularColor => (int)_sourceObject[SpecularColorGuid].Value;

        /// <inheritdoc />
        public int EmissiveColor => (int)_sourceObject[EmissiveColorGuid].Value;

        /// <inheritdoc />
        public double Shininess => (double)_sourceObject[ShininessGuid].Value;

        /// <inheritdoc />
        public double Reflection => (double)_sourceObject[ReflectionGuid].Value;

        /// <inheritdoc />
        public double Transparency => (double)_sourceObject[TransparencyGuid].Value;

        /// <inheritdoc />
        public string Name => (string)_sourceObject[NameGuid].Value;
    }
}
