/*
 * Describes the credentials reference: a nested factory builds the reference and its class tree
 * from a parameter group, and the reference turns each credentials class into an object of the
 * credentials object type.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Credentials
{
    public class CredentialsReference : SpecialReference<CredentialsReferenceObject>
    {
        /// <summary>
        /// Marked static through IsStatic; its load step always requests the Name and IsEnabled
        /// fields, whatever oneToOneLink is.
        /// </summary>
        public class Factory : SpecialReferenceFactory<CredentialsReference, CredentialsTypes>
        {
            internal Factory() { }
            public override Boolean IsStatic => true;

            public override CredentialsReference CreateReference(ParameterGroup masterGroup)
            {
                return new CredentialsReference(masterGroup);
            }

            public override CredentialsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new CredentialsTypes(masterGroup);
            }

            public override void LoadRequiredParameters(LoadSettings settings, Boolean oneToOneLink)
            {
                settings.AddParameters(CredentialsReferenceObject.FieldKeys.Name, CredentialsReferenceObject.FieldKeys.IsEnabled);
            }
        }

        public static readonly Guid ReferenceId = new Guid("56704d36-af57-4d74-8ca9-8dcde81806fc");

        /// <summary>
        /// The public constructor binds to a server connection by the fixed ReferenceId; the
        /// private one is reached only through the factory.
        /// </summary>
        public CredentialsReference(ServerConnection connection) : base(connection, ReferenceId) { }
        private CredentialsReference(ParameterGroup masterGroup) : base(masterGroup) { }

        /// <summary>
        /// Casts the base tree, so it relies on the factory having built a CredentialsTypes.
        /// </summary>
        public new CredentialsTypes Classes => (CredentialsTypes)base.Classes;

        protected override CredentialsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            CredentialsType credentialsType = classObject as CredentialsType;

            // Classes that are not CredentialsType, including null, yield null instead of an
            // object.
            if (credentialsType == null)
                return null;

            if (credentialsType.IsCredentialType)
                return new CredentialsReferenceObject(this);
            // Удаленный класс, в синхронизации полной синхронизации желательно загрузить объект, иначе как его удалять из кэша
            return new CredentialsReferenceObject(this);
        }
    }
}
