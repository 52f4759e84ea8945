/*
 * Specializes the class tree for characteristic group types: it is built over a parameter group,
 * finds the characteristic group class by its fixed key, and creates each node as a
 * CharacteristicGroupType owned by this tree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
    public class CharacteristicGroupTypes : SpecialClassTree<CharacteristicGroupType>
    {
        internal CharacteristicGroupTypes(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>Возвращает класс группы характеристик.</summary>
        public CharacteristicGroupType CharacteristicGroup => Find(Keys.CharacteristicGroup);

        /// <summary>
        /// The classGuid argument is ignored here, so every node gets only this tree as its owner.
        /// </summary>
        protected override CharacteristicGroupType CreateClassObject(Guid classGuid) => new CharacteristicGroupType(this);

        /// <summary>Этот классы содержит <see cref="Guid"/> типов группы характеристик.</summary>
        public class Keys
        {
            /// <summary>Класс "Группа характеристик".</summary>
            public static readonly Guid CharacteristicGroup = new Guid("fc7142af-c255-4171-93e5-8f503a05b41c");
        }
    }
}
