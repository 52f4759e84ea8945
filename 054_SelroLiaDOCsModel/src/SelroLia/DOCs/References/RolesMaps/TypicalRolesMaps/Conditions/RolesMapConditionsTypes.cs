/*
 * Class tree for role map conditions. It wraps every class GUID in a RolesMapConditionsType and
 * exposes the condition class, looked up through Find with its fixed key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions
{
    public class RolesMapConditionsTypes : SpecialClassTree<RolesMapConditionsType>
    {
        internal RolesMapConditionsTypes(ParameterGroup group) : base(group)
        {
        }

        public RolesMapConditionsType Condition => Find(Keys.Condition);

        public class Keys
        {
            public static readonly Guid Condition = new Guid("8D7E0720-A4EA-4FD8-833A-5623870E73C6");
        }

        protected override RolesMapConditionsType CreateClassObject(Guid classGuid)
        {
            return new RolesMapConditionsType(this);
        }
    }
}
