/*
 * Reference for role map conditions, built only through its factory from a master group because
 * its constructor is private. It creates RolesMapConditionsReferenceObject only for
 * RolesMapConditionsType classes and returns null for any other class. The factory pairs it with a
 * RolesMapConditionsTypes class tree.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions
{
    public class RolesMapConditionsReference : SpecialReference<RolesMapConditionsReferenceObject>
    {
        private RolesMapConditionsReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new RolesMapConditionsTypes Classes => (RolesMapConditionsTypes)base.Classes;

        protected override RolesMapConditionsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is RolesMapConditionsType type))
                return null;

            return new RolesMapConditionsReferenceObject(this);
        }

        /// <summary>
        /// Its constructor is internal, so instances come only from this assembly. It builds the
        /// reference and its class tree from the same master group.
        /// </summary>
        public class Factory : SpecialReferenceFactory<RolesMapConditionsReference, RolesMapConditionsTypes>
        {
            internal Factory()
            {
            }

            public override RolesMapConditionsReference CreateReference(ParameterGroup masterGroup)
            {
                return new RolesMapConditionsReference(masterGroup);
            }

            public override RolesMapConditionsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new RolesMapConditionsTypes(masterGroup);
            }
        }
    }
}
