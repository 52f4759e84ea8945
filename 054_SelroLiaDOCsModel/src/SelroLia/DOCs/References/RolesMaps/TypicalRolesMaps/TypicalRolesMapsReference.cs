/*
 * Reference for typical role maps. It is opened from a server connection by its fixed ReferenceId
 * or built by the factory from a master group. It creates TypicalRolesMapsReferenceObject only for
 * TypicalRolesMapsType classes and returns null otherwise. The factory supplies the matching
 * TypicalRolesMapsTypes class tree.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps
{
    public class TypicalRolesMapsReference : SpecialReference<TypicalRolesMapsReferenceObject>
    {
        /// <summary>
        /// Identifier that the public constructor uses to open this reference on a connection.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("3E4DCBD5-2B16-49E8-B4CA-1AD5C9202B06");

        public TypicalRolesMapsReference(ServerConnection connection) : base(connection, ReferenceId)
        {
        }

        private TypicalRolesMapsReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new TypicalRolesMapsTypes Classes => (TypicalRolesMapsTypes)base.Classes;

        protected override TypicalRolesMapsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is TypicalRolesMapsType type))
                return null;

            return new TypicalRolesMapsReferenceObject(this);
        }

        /// <summary>
        /// Its internal constructor keeps factory creation inside this assembly.
        /// </summary>
        public class Factory : SpecialReferenceFactory<TypicalRolesMapsReference, TypicalRolesMapsTypes>
        {
            internal Factory()
            {
            }

            public override TypicalRolesMapsReference CreateReference(ParameterGroup masterGroup)
            {
                return new TypicalRolesMapsReference(masterGroup);
            }

            public override TypicalRolesMapsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new TypicalRolesMapsTypes(masterGroup);
            }
        }
    }
}
