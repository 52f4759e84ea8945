/*
 * One role entry in a typical role map. It holds a name string parameter and a single linked
 * executor object, read and written through the executor relation key.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles
{
    public class RolesReferenceObject : SpecialReferenceObject<RolesReference>
    {
        internal RolesReferenceObject(RolesReference reference) : base(reference)
        {
        }

        public new RolesType Class => (RolesType)base.Class;

        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// Any reference object can be linked here; no type is checked.
        /// </summary>
        public ReferenceObject Executor
        {
            get => GetObject(RelationKeys.Executor);
            set => SetLinkedObject(RelationKeys.Executor, value);
        }

        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("13A095DD-FC6F-44C8-99D7-6F19730FB9F9");
        }

        public class RelationKeys
        {
            public static readonly Guid Executor = new Guid("45C8CFA4-8F71-4D9E-952E-F6CD65482383");
        }
    }
}
