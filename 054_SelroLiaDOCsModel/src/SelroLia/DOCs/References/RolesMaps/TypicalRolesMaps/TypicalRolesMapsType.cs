/*
 * Class of a typical role map. IsRolesMap tells whether it inherits from the roles map key in
 * TypicalRolesMapsTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps
{
    public class TypicalRolesMapsType : ClassObject
    {
        internal TypicalRolesMapsType(TypicalRolesMapsTypes owner) : base(owner)
        {
        }

        public new TypicalRolesMapsTypes Classes => (TypicalRolesMapsTypes)base.Classes;

        public bool IsRolesMap => IsInherit(TypicalRolesMapsTypes.Keys.RolesMap);
    }
}
