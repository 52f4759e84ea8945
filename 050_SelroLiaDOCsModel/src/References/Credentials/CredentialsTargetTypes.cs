using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Credentials
{
    /// <summary>
    /// Дерево типов списка объектов полномочия доступа (на что распространяется полномочие).
    /// </summary>
    public class CredentialsTargetTypes : SpecialClassTree<CredentialsTargetType>
    {
        /// <summary>
        /// Keys of this build's own (see README).
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Ключ базового типа объекта списка.
            /// </summary>
            public static readonly Guid CredentialsTargetListObject = new Guid("f791e5b2-0736-5d94-805e-12d2d9f26834");

            /// <summary>
            /// Ключ типа "Обязанности".
            /// </summary>
            public static readonly Guid Assignments = new Guid("fad4d0ed-0439-53bb-89de-6126fd6770c1");
        }

        internal CredentialsTargetTypes(ParameterGroup group) : base(group) { }

        protected override CredentialsTargetType CreateClassObject(Guid classGuid) => new CredentialsTargetType(this);
    }

    /// <summary>
    /// Тип объекта списка полномочия доступа.
    /// </summary>
    public class CredentialsTargetType : ClassObject
    {
        internal CredentialsTargetType(CredentialsTargetTypes owner) : base(owner) { }

        public bool IsCredentialsTargetListObject => IsInherit(CredentialsTargetTypes.Keys.CredentialsTargetListObject);

        public new CredentialsTargetTypes Classes => (CredentialsTargetTypes)base.Classes;
    }

    /// <summary>
    /// Объект списка полномочия доступа (на что распространяется полномочие).
    /// </summary>
    public class CredentialsTargetListObject : SpecialReferenceObject<CredentialsTargetList>
    {
        internal CredentialsTargetListObject(CredentialsTargetList reference) : base(reference) { }

        public new CredentialsTargetType Class => (CredentialsTargetType)base.Class;
    }
}
