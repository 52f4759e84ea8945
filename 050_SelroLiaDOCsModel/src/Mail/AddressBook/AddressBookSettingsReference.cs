/*
 * Special reference holding the mail address book settings, identified by ReferenceId; its nested
 * Factory builds the reference and its plain ClassTree from a master parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail.AddressBook
{
	/// <summary>
	/// Справочник настроек адресной книги почты.
	/// </summary>
	public class AddressBookSettingsReference : SpecialReference<ReferenceObject>
	{
		/// <summary>Идентификатор справочника настроек адресной книги.</summary>
		public static readonly Guid ReferenceId = new Guid("10d59432-169a-54fd-92ef-0aba5b1701f4");

		/// <summary>
		/// Private, so instances come only through Factory.CreateReference.
		/// </summary>
		private AddressBookSettingsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Every class of this reference yields a plain ReferenceObject.
		/// </summary>
		protected override ReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new ReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<AddressBookSettingsReference, ClassTree>
		{
			/// <summary>
			/// Internal, so code outside this assembly cannot create a factory.
			/// </summary>
			internal Factory()
			{
			}

			public override AddressBookSettingsReference CreateReference(ParameterGroup masterGroup)
			{
				return new AddressBookSettingsReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new ClassTree(masterGroup);
			}
		}
	}
}
