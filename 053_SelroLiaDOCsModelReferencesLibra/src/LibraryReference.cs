/*
 * Typed special reference for libraries. It is built either from a server connection under the
 * fixed ReferenceId, or by the nested Factory that PluginLibrary registers, which builds it from a
 * master parameter group together with its LibraryTypes class tree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryReference : SpecialReference<LibraryReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("fdb9f711-567f-4893-a137-875806c696fb");

		public LibraryReference(ServerConnection connection)
			: base(connection, LibraryReference.ReferenceId)
		{ }

		private LibraryReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public LibraryTypes Classes
		{
			get { return (LibraryTypes)base.Classes; }
		}

		/// <summary>
		/// Only LibraryType classes get a LibraryReferenceObject; any other class object gives
		/// null.
		/// </summary>
		protected override LibraryReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			LibraryType addressClass = classObject as LibraryType;

			if (addressClass == null)
				return null;

			return new LibraryReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<LibraryReference, LibraryTypes>
		{
			internal Factory() { }

			public override LibraryReference CreateReference(ParameterGroup masterGroup)
			{
				return new LibraryReference(masterGroup);
			}

			public override LibraryTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new LibraryTypes(masterGroup);
			}
		}
	}
}
