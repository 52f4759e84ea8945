/*
 * Class of a role map condition. IsCondition tells whether it inherits from the condition key in
 * RolesMapConditionsTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions
{
    public class RolesMapConditionsType : ClassObject
    {
        internal RolesMapConditionsType(RolesMapConditionsTypes owner) : base(owner)
        {
        }

        public new RolesMapConditionsTypes Classes => (RolesMapConditionsTypes)base.Classes;

        public bool IsCondition => IsInherit(RolesMapConditionsTypes.Keys.Condition);
    }
}
