using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Credentials
{
    /// <summary>
    /// Список пользователей, которым передано полномочие доступа.
    /// </summary>
    public class CredentialsTenantList : SpecialReference<CredentialsTenantListObject>
    {
        public class Factory : SpecialReferenceFactory<CredentialsTenantList, ClassTree>
        {
            internal Factory() { }

            public override CredentialsTenantList CreateReference(ParameterGroup masterGroup) => new CredentialsTenantList(masterGroup);

            public override ClassTree CreateClassTree(ParameterGroup masterGroup) => new ClassTree(masterGroup);
        }

        private CredentialsTenantList(ParameterGroup masterGroup) : base(masterGroup) { }

        protected override CredentialsTenantListObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new CredentialsTenantListObject(this);
        }
    }

    /// <summary>
    /// Пользователь (группа), которому передано полномочие доступа.
    /// </summary>
    public class CredentialsTenantListObject : SpecialReferenceObject<CredentialsTenantList>
    {
        public new class RelationKeys
        {
            /// <summary>
            /// Пользователь, которому передано полномочие (the tenant users' link group).
            /// </summary>
            public static readonly Guid TenantUser = SystemParameterGroups.TenantUsers;
        }

        /// <summary>
        /// Keys of this build's own (see README).
        /// </summary>
        public new class FieldKeys
        {
            public static readonly Guid StartDate = new Guid("54495321-9a28-56c0-9220-a70830846cb0");
            public static readonly Guid EndDate = new Guid("a0175a69-beb9-5545-b664-74e9b746f02b");
        }

        internal CredentialsTenantListObject(CredentialsTenantList reference) : base(reference) { }

        /// <summary>
        /// Пользователь, которому передано полномочие.
        /// </summary>
        public ReferenceObject TenantUser => GetObject(RelationKeys.TenantUser);

        /// <summary>
        /// Начало срока действия передачи.
        /// </summary>
        public DateTimeParameter StartDate => (DateTimeParameter)this[FieldKeys.StartDate];

        /// <summary>
        /// Окончание срока действия передачи; пустое - бессрочно.
        /// </summary>
        public DateTimeParameter EndDate => (DateTimeParameter)this[FieldKeys.EndDate];
    }
}
