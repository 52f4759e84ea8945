/*
 * Configures the ToCharacteristics group type. It overrides the base prefix and type value, and
 * returns false for both the add and remove command locks.
 */
using SelroLia.DOCs.Model.ObjectStructure;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure.GroupTypes
{
    public class ToCharacteristicsLinkStructure : ParameterGroupStructure
    {
        protected override string Prefix => "$ToCharacteristics:";

        public override StructureGroupTypes Type => StructureGroupTypes.ToCharacteristics;

        public override bool? ShowAddCommandLock => false;

        public override bool? ShowRemoveCommandLock => false;
    }
}
