/*
 * Builds the class objects of the technological parameters reference from its parameter group,
 * with one typed accessor per known class guid. The reference's Factory creates this tree from the
 * same master group as the reference. Every class object it makes is a TechnologicalParameterType,
 * and the reference later reads that type's flags to choose which parameter object to build.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    public class TechnologicalParametersClassTree : SpecialClassTree<TechnologicalParameterType>
    {
        /// <summary>
        /// Class guids that the accessors below pass to Find, one per accessor.
        /// </summary>
        public static class Types
        {
            public static readonly Guid TechnologicalParameter = new Guid("1e11098f-af8e-480b-a1d9-dc35117b7305");
            public static readonly Guid DSETechnologicalParameter = new Guid("13a0f4ae-95e7-44e4-9885-5023e782612a");
            public static readonly Guid PieceTechnologicalParameter = new Guid("44c49596-c55a-4fce-9c51-1aa7a2cb6634");
            public static readonly Guid ListParameter = new Guid("4b3c31db-d08e-4fd0-bdc2-72acb5d54a0d");
            public static readonly Guid KTEParameter = new Guid("e1a0cce7-9836-4f2e-9d75-38c536560ff8");
            public static readonly Guid GroupBaseParameter = new Guid("841b160a-d7af-402c-b35c-a8a2d94708c2");
            public static readonly Guid GroupValueParameter = new Guid("9257690c-3f13-45d5-9b88-c2ec23d36861");
            public static readonly Guid GroupMaterialParameter = new Guid("479db9f2-af23-4228-9a57-2e6375012260");
            public static readonly Guid GroupEquipmentParameter = new Guid("99128836-9b68-4e9d-a187-201243809b4a");
        }

        public TechnologicalParametersClassTree(ParameterGroup parameterGroup)
            : base(parameterGroup)
        {
        }

        /// <summary>
        /// Ignores classGuid, so every class object this tree creates is a plain
        /// TechnologicalParameterType bound to this tree.
        /// </summary>
        protected override TechnologicalParameterType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalParameterType(this);
        }

        /// <summary>
        /// Each accessor calls Find with its guid on every read and keeps no result; PieceParameter
        /// uses the PieceTechnologicalParameter guid.
        /// </summary>
        public TechnologicalParameterType TechnologicalParameter => Find(Types.TechnologicalParameter);
        public TechnologicalParameterType DSETechnologicalParameter => Find(Types.DSETechnologicalParameter);
        public TechnologicalParameterType PieceParameter => Find(Types.PieceTechnologicalParameter);
        public TechnologicalParameterType ListParameter => Find(Types.ListParameter);
        public TechnologicalParameterType KTEParameter => Find(Types.KTEParameter);
        public TechnologicalParameterType GroupBaseParameter => Find(Types.GroupBaseParameter);
        public TechnologicalParameterType GroupValueParameter => Find(Types.GroupValueParameter);
        public TechnologicalParameterType GroupMaterialParameter => Find(Types.GroupMaterialParameter);
        public TechnologicalParameterType GroupEquipmentParameter => Find(Types.GroupEquipmentParameter);
    }
}
