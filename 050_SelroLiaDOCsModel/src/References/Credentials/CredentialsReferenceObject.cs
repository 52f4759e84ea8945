/*
 * Wraps one credentials record, giving typed access to its Name and IsEnabled fields and to four
 * one-to-many relations found by fixed Guid keys. Tenant and target entries are created as list
 * objects on their relations. Business processes and owner users are linked and unlinked as
 * existing objects.
 */
using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Credentials
{
    public class CredentialsReferenceObject : SpecialReferenceObject<CredentialsReference>
    {
        /// <summary>
        /// Hides the base FieldKeys, so FieldKeys inside this class means these field Guids.
        /// </summary>
        public new class FieldKeys
        {
            public static readonly Guid Name = new Guid("1a9031b3-80b8-4e0d-937b-68c323af7f80");
            public static readonly Guid IsEnabled = new Guid("ba18f117-f4c9-4b20-b832-0bccbe814c3d");
        }

        /// <summary>
        /// Guids of the link groups that the relation properties and the create, add and remove
        /// methods look up in Links.ToMany.
        /// </summary>
        public new class RelationKeys
        {
            public static readonly Guid CredentialTenants = new Guid("f6c68fad-afcf-4062-a6e7-aacf2b448a4d");
            public static readonly Guid CredentialTargets = new Guid("c874da78-a679-4231-8ef8-f0a66e93d1c2");
            public static readonly Guid CredentialBusinessProcess = new Guid("d3439dcf-e18a-45a7-a42e-1fa163b21b16");
            public static readonly Guid CredentialOwnerUsers = new Guid("a8145ecd-f502-4d28-8d11-8fa607787652");
        }

        internal CredentialsReferenceObject(CredentialsReference reference) : base(reference) { }

        public new CredentialsType Class => (CredentialsType)base.Class;

        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        public BooleanParameter IsEnabled => (BooleanParameter)this[FieldKeys.IsEnabled];

        /// <summary>
        /// The as cast yields null, not an exception, when the relation's collection is not of this
        /// generic type; the same holds for targets and owner users.
        /// </summary>
        public ReferenceObjectCollection<CredentialsTenantListObject> CredentialTenants
            => this.Links.ToMany[RelationKeys.CredentialTenants].Objects as ReferenceObjectCollection<CredentialsTenantListObject>;

        public ReferenceObjectCollection<CredentialsTargetListObject> CredentialTargets
            => this.Links.ToMany[RelationKeys.CredentialTargets].Objects as ReferenceObjectCollection<CredentialsTargetListObject>;

        /// <summary>
        /// Left as the untyped collection, so any kind of linked object can appear here.
        /// </summary>
        public ReferenceObjectCollection CredentialBusinessProcess 
            => this.Links.ToMany[RelationKeys.CredentialBusinessProcess].Objects;

        public ReferenceObjectCollection<UserReferenceObject> CredentialOwnerUsers
            => this.Links.ToMany[RelationKeys.CredentialOwnerUsers].Objects as ReferenceObjectCollection<UserReferenceObject>;

        /// <summary>
        /// The Guid overload goes through CreateListObject with the relation key, and the
        /// ClassObject overload goes through the relation's LinkReference. Both return null when
        /// the created object is not a CredentialsTenantListObject.
        /// </summary>
        public CredentialsTenantListObject CreateCredentialTenants(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.CredentialTenants, listObjectClass) as CredentialsTenantListObject;
        }

        public CredentialsTenantListObject CreateCredentialTenants(ClassObject listObjectClass)
        {
            return this.Links.ToMany[RelationKeys.CredentialTenants].LinkReference
                .CreateReferenceObject(listObjectClass) as CredentialsTenantListObject;
        }

        /// <summary>
        /// Same two creation paths as the tenant methods, on the targets relation.
        /// </summary>
        public CredentialsTargetListObject CreateCredentialTargets(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.CredentialTargets, listObjectClass) as CredentialsTargetListObject;
        }

        public CredentialsTargetListObject CreateCredentialTargets(ClassObject listObjectClass)
        {
            return this.Links.ToMany[RelationKeys.CredentialTargets].LinkReference
                .CreateReferenceObject(listObjectClass) as CredentialsTargetListObject;
        }

        /// <summary>
        /// Any ReferenceObject is accepted here, while AddCredentialOwnerUsers narrows its argument
        /// to UserReferenceObject at compile time.
        /// </summary>
        public ReferenceObject AddCredentialBusinessProcess(ReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.CredentialBusinessProcess, newLinkedObject);
        }

        /// <summary>
        /// Returns whatever RemoveLinkedObject reports for this relation.
        /// </summary>
        public Boolean RemoveCredentialBusinessProcess(ReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.CredentialBusinessProcess, linkedObject);
        }

        public ReferenceObject AddCredentialOwnerUsers(UserReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.CredentialOwnerUsers, newLinkedObject);
        }

        public Boolean RemoveCredentialOwnerUsers(UserReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.CredentialOwnerUsers, linkedObject);
        }
    }
}
