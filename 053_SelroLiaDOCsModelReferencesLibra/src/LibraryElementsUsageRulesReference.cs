/*
 * Exposes the library-element usage-rules reference as a typed special reference. Public
 * construction binds it to a server connection under the fixed ReferenceId. The nested Factory,
 * which PluginLibrary registers under that same id, builds both the reference and its
 * LibraryElementsUsageRulesTypes class tree from a master parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryElementsUsageRulesReference : SpecialReference<LibraryElementsUsageRulesReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("8ef1948c-b909-4e16-bbf3-c91d767b8551");

		public LibraryElementsUsageRulesReference(ServerConnection connection)
			: base(connection, LibraryElementsUsageRulesReference.ReferenceId)
		{ }

		private LibraryElementsUsageRulesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public LibraryElementsUsageRulesTypes Classes
		{
			get { return (LibraryElementsUsageRulesTypes)base.Classes; }
		}

		/// <summary>
		/// A rules object is made only for LibraryElementsUsageRulesType classes; any other class
		/// object yields null.
		/// </summary>
		protected override LibraryElementsUsageRulesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			LibraryElementsUsageRulesType addressClass = classObject as LibraryElementsUsageRulesType;

			if (addressClass == null)
				return null;

			return new LibraryElementsUsageRulesReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<LibraryElementsUsageRulesReference, LibraryElementsUsageRulesTypes>
		{
			internal Factory() { }

			public override LibraryElementsUsageRulesReference CreateReference(ParameterGroup masterGroup)
			{
				return new LibraryElementsUsageRulesReference(masterGroup);
			}

			public override LibraryElementsUsageRulesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new LibraryElementsUsageRulesTypes(masterGroup);
			}
		}
    }
}
