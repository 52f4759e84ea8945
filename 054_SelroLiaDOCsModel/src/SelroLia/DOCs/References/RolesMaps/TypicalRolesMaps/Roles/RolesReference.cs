/*
 * Reference for the roles of a typical role map, reachable only through its factory because its
 * constructor is private. It creates RolesReferenceObject only for RolesType classes and returns
 * null otherwise. The factory builds the reference and its RolesTypes class tree from the same
 * master group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles
{
    public class RolesReference : SpecialReference<RolesReferenceObject>
    {
        private RolesReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new RolesTypes Classes => (RolesTypes)base.Classes;

        protected override RolesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Null means the given class is not a role class, so no object is created.
            if (!(classObject is RolesType type))
                return null;

            return new RolesReferenceObject(this);
        }

        public class Factory : SpecialReferenceFactory<RolesReference, RolesTypes>
        {
            internal Factory()
            {
            }

            public override RolesReference CreateReference(ParameterGroup masterGroup)
            {
                return new RolesReference(masterGroup);
            }

            public override RolesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new RolesTypes(masterGroup);
            }
        }
    }
}
