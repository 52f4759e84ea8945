/*
 * Class tree for contacts with two named keys; every class is wrapped as a ContactType. The Is
 * properties test inheritance, so a class derived from PrivateContact also counts as private.
 */
using System;
using SelroLia.DOCs.Model.Classes;


namespace SelroLia.DOCs.References.Contacts
{
	public class ContactsTypes : SpecialClassTree<ContactType>
	{
		public class Keys
		{
			public static readonly Guid Contact = new Guid("2f4eabd9-21e1-4708-a1d3-e155c72711c4");
			public static readonly Guid PrivateContact = new Guid("f967e384-c6db-41ec-a8a6-29a94b39cd56");
		}

		internal ContactsTypes(Model.Structure.ParameterGroup group) : base(group)
		{
		}

		public ContactType Contact
		{
			get { return Find(Keys.Contact); }
		}

		public ContactType PrivateContact
		{
			get { return Find(Keys.PrivateContact); }
		}

		protected override ContactType CreateClassObject(Guid classGuid)
		{
			return new ContactType(this);
		}
	}

	public class ContactType : ClassObject
	{
		internal ContactType(ContactsTypes owner) : base(owner)
		{
		}

		public ContactsTypes Classes
		{
			get { return (ContactsTypes) base.Classes; }
		}

		public bool IsContact
		{
			get { return IsInherit(ContactsTypes.Keys.Contact); }
		}

		/// <summary>
		/// ContactsReference uses this to choose the private subclass, whereas BeginChanges in
		/// ContactReferenceObject compares exact GUIDs instead.
		/// </summary>
		public bool IsPrivateContact
		{
			get { return IsInherit(ContactsTypes.Keys.PrivateContact); }
		}
	}
}
