/*
 * Models one class node in the characteristic group class tree: it exposes its owning tree under
 * that tree's specific type and reports whether it inherits from the class keyed by
 * CharacteristicGroupTypes.Keys.CharacteristicGroup.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Characteristics
{
    public class CharacteristicGroupType : ClassObject
    {
        #region Конструкторы

        /// <summary>
        /// Internal, so nodes are made through the owning tree's factory.
        /// </summary>
        internal CharacteristicGroupType(CharacteristicGroupTypes owner)
            : base(owner)
        {
        }

        #endregion
        
        #region Свойства

        /// <inheritdoc cref="ClassObject.Classes"/>
        public new CharacteristicGroupTypes Classes => (CharacteristicGroupTypes)base.Classes;

        /// <inheritdoc cref="ClassObject.IsInherit(ClassObject)"/>
        public bool IsCharacteristicGroup => IsInherit(CharacteristicGroupTypes.Keys.CharacteristicGroup);

        #endregion
	}
}
