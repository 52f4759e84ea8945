/*
 * Class tree for the library reference. CreateClassObject wraps every class as a LibraryType
 * whatever its guid, and the Library property finds the class with the fixed Library key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryTypes : SpecialClassTree<LibraryType>
	{
		public class Keys
        {
            public static readonly Guid Library = new Guid("0b31db11-1396-4fa2-b38d-41dfff29e706");
        }

        internal LibraryTypes(ParameterGroup group)
			: base(group)
		{ }

		public LibraryType Library
        {
            get => Find(Keys.Library);
        }

		protected override LibraryType CreateClassObject(Guid classGuid)
		{
			return new LibraryType(this);
		}
	}
}
