/*
 * Class of a role in a typical role map. IsRole checks inheritance from the role key in
 * RolesTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles
{
    public class RolesType : ClassObject
    {
        internal RolesType(RolesTypes owner) : base(owner)
        {
        }

        public new RolesTypes Classes => (RolesTypes)base.Classes;

        public bool IsRole => IsInherit(RolesTypes.Keys.Role);
    }
}
