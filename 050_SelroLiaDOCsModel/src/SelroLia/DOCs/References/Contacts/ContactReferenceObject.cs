/*
 * A contact exposes its fields as typed parameters fetched by GUID key. Its relations appear as
 * single linked objects or as to-many collections with add and remove helpers. The OwnerID field
 * decides which rows the ContactsReference filter lets through: zero marks a shared contact, and a
 * user id marks a contact owned by that user. BeginChanges keeps OwnerID in step with the class
 * chosen for the object. PrivateContactReferenceObject sets OwnerID again when a newly added
 * private contact applies its changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;


namespace SelroLia.DOCs.References.Contacts
{
	public class ContactReferenceObject : SpecialReferenceObject<ContactsReference>
	{
		/// <summary>
		/// GUID keys for the indexer lookups in the parameter properties below; OwnerID holds an
		/// int, Birthday holds a date, and the rest hold strings.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid LastName = new Guid("a8029b62-39f6-4758-a023-3b8a7b5df346");
			public static readonly Guid Name = new Guid("6eea3fdd-ffdd-488c-9a28-1f0dc53a7a9c");
			public static readonly Guid MiddleName = new Guid("17672d51-6714-4bbd-8b8f-1868cd8b8da8");
			public static readonly Guid Job = new Guid("b0c18f44-f532-4e79-8687-ef4f4d2828ed");
			public static readonly Guid Title = new Guid("4dc48448-8862-4d4b-acf9-0e7520cbe1c7");
			public static readonly Guid FullName = new Guid("0612104e-7a10-4cdb-8090-5e61a87caa94");
			public static readonly Guid Department = new Guid("88616034-e6a6-4341-b9ae-921e1f18f544");
			public static readonly Guid Sex = new Guid("77ce4378-331a-4e83-8a62-5a8677148c37");
			public static readonly Guid Birthday = new Guid("d1888836-2d19-4ad9-8dc5-301ccbd20dd6");
			public static readonly Guid Family = new Guid("d4112dc4-479e-449f-81eb-bb4da6de8eeb");
			public static readonly Guid SpouseName = new Guid("c1a1310b-6241-4841-9e3a-f1a286dbeaf7");
			public static readonly Guid Description = new Guid("3608e9ab-bfd8-4a6c-9a25-74e123a3bfc4");
			public static readonly Guid WorkPhone1 = new Guid("015947b5-cd3d-416a-a1d2-b16aa961ec8c");
			public static readonly Guid WorkPhone2 = new Guid("526c9d09-39eb-4320-87b2-c9b5b37c8ce8");
			public static readonly Guid MobilePhone = new Guid("cd482a51-1587-4e44-818c-45e6e36bcf31");
			public static readonly Guid HomePhone = new Guid("2df752a7-1a7f-4fea-8859-e88ccd8d03a3");
			public static readonly Guid Fax = new Guid("8beab463-ebfd-4aeb-8c05-a93dc7a4ca72");
			public static readonly Guid Email = new Guid("47bec745-0fc4-4fc8-b20d-0c5e29cb8dab");
			public static readonly Guid Web = new Guid("575739b1-9561-455e-878e-65de1592d34e");
			public static readonly Guid Phone = new Guid("b20af4e8-7454-4b4b-9b16-e29f6aef98c4");
			public static readonly Guid Addressee = new Guid("6c8dde50-0e19-4a08-99dd-b4cad46edebb");
			public static readonly Guid AddresseePhone = new Guid("28c21069-0cde-4014-a446-921f42e47070");
			public static readonly Guid Address = new Guid("a8026987-1742-49d4-a0f7-ea1d50514c5e");
			public static readonly Guid MailIndex = new Guid("d64f9d70-0cef-40db-b47d-13889f4fa4e4");
			public static readonly Guid FullAddress = new Guid("f8639ee5-a45c-48c4-a5d5-d0ec4f1888f0");
			/// <summary>
			/// ContactsReference.Factory also looks up this key to build its owner filter.
			/// </summary>
			public static readonly Guid OwnerID = new Guid("df057268-b76c-4295-b435-1edca5b1b230");
		}

		/// <summary>
		/// Relation GUIDs: ContactCity and CompanyContacts are read as single objects, and the
		/// other three as to-many collections.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid ContactCity = new Guid("97a58144-67e2-495e-bf6e-decdb03cd3cc");
			public static readonly Guid ContactCustomerAgreements = new Guid("97f54899-bd7d-4f10-a8ae-cd8b1b3526c1");
			public static readonly Guid ContactExecutorAgreements = new Guid("c91f08d0-64a8-4cd6-955b-792c0c662d11");
			public static readonly Guid ActionContact = new Guid("2ee55e61-8748-4342-9e74-08efa69e8619");
			public static readonly Guid CompanyContacts = new Guid("9454188c-0a39-4fad-aeee-3e6dcd1c89c4");
		}

		/// <summary>
		/// The class test compares exact GUIDs, not inheritance, so a class derived from Contact or
		/// PrivateContact leaves OwnerID untouched. Example: with a current user id of 42, moving
		/// an object to PrivateContact sets OwnerID to 42, and moving it back to Contact sets 0,
		/// which the ContactsReference filter passes for every user. If the base result is not a
		/// ContactReferenceObject, null is returned with no change.
		/// </summary>
		public override ReferenceObject BeginChanges(ClassObject newClass)
		{
			var reference = base.BeginChanges(newClass) as ContactReferenceObject;
			if (reference != null)
			{
				if(reference.Class.Guid == ContactsTypes.Keys.Contact)
				{
					reference.OwnerID.Value = 0; //Если меняем класс, то добавляем в общую группу конаквты
				}
				else if (reference.Class.Guid == ContactsTypes.Keys.PrivateContact)
				{
					reference.OwnerID.Value = Reference.Connection.ClientView.UserId; //Если меняем класс, то добавляем в группу текущего пользователя
				}
				
			}
			return reference;
		}

		/// <summary>
		/// Async twin of BeginChanges with the same OwnerID rule; keep both branches identical when
		/// editing either one.
		/// </summary>
		public override async ValueTask<ReferenceObject> BeginChangesAsync(ClassObject newClass, CancellationToken token = default)
		{
			var reference = await base.BeginChangesAsync(newClass, token).ConfigureAwait(false) as ContactReferenceObject;
			if (reference != null)
			{
				if (reference.Class.Guid == ContactsTypes.Keys.Contact)
				{
					reference.OwnerID.Value = 0; //Если меняем класс, то добавляем в общую группу конаквты
				}
				else if (reference.Class.Guid == ContactsTypes.Keys.PrivateContact)
				{
					reference.OwnerID.Value = Reference.Connection.ClientView.UserId; //Если меняем класс, то добавляем в группу текущего пользователя
				}
			}
			return reference;
		}

		/// <summary>
		/// Instances come from ContactsReference.CreateReferenceObjectForClass, which chooses the
		/// private subclass for private contact classes.
		/// </summary>
		internal ContactReferenceObject(ContactsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// The hard cast throws InvalidCastException if the object's class is not a ContactType.
		/// </summary>
		public ContactType Class
		{
			get { return (ContactType)base.Class; }
		}

        /// <summary>
        /// Each parameter property casts the indexer result to a concrete type, so a field stored
        /// with a different parameter type throws InvalidCastException on access.
        /// </summary>
        public Model.Parameters.StringParameter LastName
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.LastName]; }
		}

        public Model.Parameters.StringParameter Name
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Name]; }
		}

        public Model.Parameters.StringParameter MiddleName
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.MiddleName]; }
		}

        public Model.Parameters.StringParameter Job
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Job]; }
		}

        public Model.Parameters.StringParameter Title
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Title]; }
		}

        public Model.Parameters.StringParameter FullName
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.FullName]; }
		}

        public Model.Parameters.StringParameter Department
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Department]; }
		}

        public Model.Parameters.StringParameter Sex
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Sex]; }
		}

        /// <summary>
        /// Birthday is the only date-typed field among these properties.
        /// </summary>
        public Model.Parameters.DateTimeParameter Birthday
		{
            get { return (Model.Parameters.DateTimeParameter)this[FieldKeys.Birthday]; }
		}

		public Model.Parameters.StringParameter Family
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Family]; }
		}

        public Model.Parameters.StringParameter SpouseName
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.SpouseName]; }
		}

        public Model.Parameters.StringParameter Description
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Description]; }
		}

        public Model.Parameters.StringParameter WorkPhone1
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.WorkPhone1]; }
		}

        public Model.Parameters.StringParameter WorkPhone2
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.WorkPhone2]; }
		}

        public Model.Parameters.StringParameter MobilePhone
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.MobilePhone]; }
		}

        public Model.Parameters.StringParameter HomePhone
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.HomePhone]; }
		}

        public Model.Parameters.StringParameter Fax
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Fax]; }
		}

        public Model.Parameters.StringParameter Email
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Email]; }
		}

        public Model.Parameters.StringParameter Web
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Web]; }
		}

        public Model.Parameters.StringParameter Phone
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Phone]; }
		}

        public Model.Parameters.StringParameter Addressee
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Addressee]; }
		}

        public Model.Parameters.StringParameter AddresseePhone
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.AddresseePhone]; }
		}

        public Model.Parameters.StringParameter Address
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.Address]; }
		}

        public Model.Parameters.StringParameter MailIndex
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.MailIndex]; }
		}

        public Model.Parameters.StringParameter FullAddress
		{
            get { return (Model.Parameters.StringParameter)this[FieldKeys.FullAddress]; }
		}

        /// <summary>
        /// Integer owner marker: 0 for a shared contact, otherwise a user id. BeginChanges sets it
        /// on a class change, and the private subclass sets it when a new object applies its
        /// changes.
        /// </summary>
        public Model.Parameters.Int32Parameter OwnerID
		{
            get { return (Model.Parameters.Int32Parameter)this[FieldKeys.OwnerID]; }
		}

		/// <summary>
		/// To-one relation: the getter returns the single linked object, and the setter replaces
		/// the link through SetLinkedObject.
		/// </summary>
		public ReferenceObject ContactCity
		{
			get { return GetObject(RelationKeys.ContactCity); }
			set { SetLinkedObject(RelationKeys.ContactCity, value); }
		}

        /// <summary>
        /// Returns the relation's Objects collection; the Add and Remove helpers below act on the
        /// same relation key.
        /// </summary>
        public ReferenceObjectCollection ContactCustomerAgreements
		{
            get {return Links.ToMany[RelationKeys.ContactCustomerAgreements].Objects; }
		}

        public ReferenceObjectCollection ContactExecutorAgreements
		{
            get { return Links.ToMany[RelationKeys.ContactExecutorAgreements].Objects; }
		}

        /// <summary>
        /// Despite its singular name, ActionContact is a to-many collection with its own add and
        /// remove helpers.
        /// </summary>
        public ReferenceObjectCollection ActionContact
		{
            get { return Links.ToMany[RelationKeys.ActionContact].Objects; }
		}

		/// <summary>
		/// Also a to-one relation, handled the same way as ContactCity.
		/// </summary>
		public ReferenceObject CompanyContacts
		{
			get { return GetObject(RelationKeys.CompanyContacts); }
			set { SetLinkedObject(RelationKeys.CompanyContacts, value); }
		}

		/// <summary>
		/// Each Add and Remove pair wraps AddLinkedObject and RemoveLinkedObject with one fixed
		/// relation key; the Remove variants pass on the bool returned by RemoveLinkedObject.
		/// </summary>
		public ReferenceObject AddContactCustomerAgreements(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.ContactCustomerAgreements, newLinkedObject);
		}

		public bool RemoveContactCustomerAgreements(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.ContactCustomerAgreements, linkedObject);
		}

		public ReferenceObject AddContactExecutorAgreements(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.ContactExecutorAgreements, newLinkedObject);
		}

		public bool RemoveContactExecutorAgreements(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.ContactExecutorAgreements, linkedObject);
		}

		public ReferenceObject AddActionContact(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.ActionContact, newLinkedObject);
		}

		public bool RemoveActionContact(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.ActionContact, linkedObject);
		}
	}
}
