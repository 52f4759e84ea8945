/*
 * Builds the class tree for characteristic types. CharacteristicTypes creates the class objects
 * and exposes the class keyed by its CharacteristicReference GUID, and each CharacteristicType
 * reports whether it inherits from that class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Characteristics
{
    public class CharacteristicType : ClassObject
    {
        internal CharacteristicType(CharacteristicTypes owner) : base(owner) { }

        public CharacteristicTypes Classes => (CharacteristicTypes)base.Classes;

        public bool IsCharacterReference => IsInherit(CharacteristicTypes.Keys.CharacteristicReference);
    }

    public class CharacteristicTypes : SpecialClassTree<CharacteristicType>
    {
        public class Keys
        {
            public static readonly Guid CharacteristicReference = new Guid("9bc02d69-bb75-422a-8edd-72bc8ecea2d8");
        }

        internal CharacteristicTypes(ParameterGroup group) : base(group) { }

        public CharacteristicType CharacteristicReference => Find(Keys.CharacteristicReference);

        /// <summary>
        /// Ignores classGuid and always returns a new CharacteristicType owned by this tree.
        /// </summary>
        protected override CharacteristicType CreateClassObject(Guid classGuid)
        {
            return new CharacteristicType(this);
        }
    }
}
