/*
 * Class tree for typical role maps. It turns every class GUID into a TypicalRolesMapsType and
 * exposes the roles map class, found by the same fixed key that IsRolesMap checks.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps
{
    public class TypicalRolesMapsTypes : SpecialClassTree<TypicalRolesMapsType>
    {
        internal TypicalRolesMapsTypes(ParameterGroup group) : base(group)
        {
        }

        public TypicalRolesMapsType RolesMap => Find(Keys.RolesMap);

        public class Keys
        {
            public static readonly Guid RolesMap = new Guid("405D6CEE-58BA-47A0-958D-A1DFBB86B43D");
        }

        protected override TypicalRolesMapsType CreateClassObject(Guid classGuid)
        {
            return new TypicalRolesMapsType(this);
        }
    }
}
