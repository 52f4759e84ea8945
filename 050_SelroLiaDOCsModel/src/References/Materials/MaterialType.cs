namespace SelroLia.DOCs.Model.References.Materials
{
    using Model.Classes;

    /// <summary>
    /// Класс объекта справочника материалов и материальных активов.
    /// </summary>
    public class MaterialType : ClassObject
    {
        /// <summary>
        /// Only MaterialTypes creates these class objects.
        /// </summary>
        internal MaterialType(MaterialTypes owner) : base(owner) { }

        /// <inheritdoc cref="ClassObject.Classes" />
        public new MaterialTypes Classes => (MaterialTypes)base.Classes;

        /// <inheritdoc cref="MaterialTypes.Keys.Material" />
        public bool IsMaterial => IsInherit(MaterialTypes.Keys.Material);
    }
}
