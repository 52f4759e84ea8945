/*
 * Contacts reference: it picks the object type for each class and, through its factory, supplies a
 * filter that limits rows to shared contacts and the current user's own.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;


namespace SelroLia.DOCs.References.Contacts
{
	public class ContactsReference : SpecialReference<ContactReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("e814922d-10e3-49ee-9920-aaea2e19cc4d");

		public ContactsReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ContactsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public ContactsTypes Classes
		{
			get { return (ContactsTypes)base.Classes; }
		}

		protected override ContactReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			ContactType contactClass = classObject as ContactType;
			if(contactClass==null)
				return null;
			else if (contactClass.IsPrivateContact)
				return new PrivateContactReferenceObject(this);
			return new ContactReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ContactsReference, ContactsTypes>
		{
			/// <summary>
			/// Example: with a current user id of 42, rows whose OwnerID is 0 or 42 pass, and a row
			/// with 17 is filtered out. If the group has no OwnerID parameter, null is returned,
			/// while UseCache is still set to true.
			/// </summary>
			public override Filter GetSpecialFilter(SpecialFilterArgs args)
			{
				args.UseCache = true;
				Filter filter = null;

				ParameterInfo ownerIdParameter = args.ParameterGroup.OneToOneParameters.Find(ContactReferenceObject.FieldKeys.OwnerID);

				if (ownerIdParameter != null)
				{
					filter = new Filter(args.ParameterGroup);

					filter.Terms.AddTerm(ownerIdParameter, ComparisonOperator.IsOneOf, new int[] { 0, args.ParameterGroup.Connection.ClientView.UserId });
				}

				return filter;

			}

			internal Factory()
			{
			}

			public override ContactsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ContactsReference(masterGroup);
			}

			public override ContactsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ContactsTypes(masterGroup);
			}
		}
	}
}
