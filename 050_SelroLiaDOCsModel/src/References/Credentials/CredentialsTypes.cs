using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Credentials
{
    /// <summary>
    /// Дерево типов справочника полномочий доступа.
    /// </summary>
    public class CredentialsTypes : SpecialClassTree<CredentialsType>
    {
        public class Keys
        {
            /// <summary>
            /// Ключ типа "Полномочие доступа" (this build's own, see README).
            /// </summary>
            public static readonly Guid Credential = new Guid("1e18de28-e77d-58b1-8fbe-d92f231221c4");
        }

        internal CredentialsTypes(ParameterGroup group) : base(group) { }

        public CredentialsType Credential => Find(Keys.Credential);

        protected override CredentialsType CreateClassObject(Guid classGuid) => new CredentialsType(this);
    }

    /// <summary>
    /// Тип справочника полномочий доступа.
    /// </summary>
    public class CredentialsType : ClassObject
    {
        internal CredentialsType(CredentialsTypes owner) : base(owner) { }

        public bool IsCredentialType => IsInherit(CredentialsTypes.Keys.Credential);

        public new CredentialsTypes Classes => (CredentialsTypes)base.Classes;
    }
}
