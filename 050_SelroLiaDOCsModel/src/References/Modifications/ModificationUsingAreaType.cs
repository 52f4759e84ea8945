/*
 * Class-tree node of the using-area reference: Classes casts the owning tree back to
 * ModificationUsingAreaTypes, and IsUsingArea checks inheritance from the UsingArea key.
 */
namespace SelroLia.DOCs.Model.References.Modifications
{
    using Classes;

    /// <summary>
    /// <inheritdoc cref="ModificationUsingAreaReference" path="/summary" />
    /// </summary>
    public class ModificationUsingAreaType : ClassObject
    {
        /// <summary>
        /// Created by ModificationUsingAreaTypes.CreateClassObject.
        /// </summary>
        internal ModificationUsingAreaType(ModificationUsingAreaTypes owner) : base(owner)
        { }
        /// <inheritdoc cref="ClassObject.Classes" />
        public new ModificationUsingAreaTypes Classes => (ModificationUsingAreaTypes)base.Classes;
        /// <inheritdoc cref="ModificationUsingAreaTypes.Keys.UsingArea"/>
        public bool IsUsingArea => IsInherit(ModificationUsingAreaTypes.Keys.UsingArea);
    }
}
