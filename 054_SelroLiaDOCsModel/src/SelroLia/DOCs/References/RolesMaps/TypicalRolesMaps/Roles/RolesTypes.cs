/*
 * Class tree for role map roles. It creates a RolesType for each class GUID and exposes the role
 * class by the fixed key that RolesType.IsRole also uses.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles
{
    public class RolesTypes : SpecialClassTree<RolesType>
    {
        internal RolesTypes(ParameterGroup group) : base(group)
        {
        }

        public RolesType Role => Find(Keys.Role);

        public class Keys
        {
            public static readonly Guid Role = new Guid("55F0C48C-B85A-48BD-81EE-D8F9B4382E16");
        }

        protected override RolesType CreateClassObject(Guid classGuid)
        {
            return new RolesType(this);
        }
    }
}
