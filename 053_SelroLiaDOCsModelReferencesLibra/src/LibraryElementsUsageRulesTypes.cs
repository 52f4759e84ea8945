/*
 * Class tree for the usage-rules reference. Every class it creates becomes a
 * LibraryElementsUsageRulesType, whatever its guid. The LibraryElementUsageRule property looks up
 * the class with the fixed key through Find.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryElementsUsageRulesTypes : SpecialClassTree<LibraryElementsUsageRulesType>
    {
		public class Keys
        {
            public static readonly Guid LibraryElementUsageRule = new Guid("dcaa313d-a75b-469a-9e6a-dcaec6ed56f5");
        }

        internal LibraryElementsUsageRulesTypes(ParameterGroup group)
            : base(group)
        { }

        public LibraryElementsUsageRulesType LibraryElementUsageRule => Find(Keys.LibraryElementUsageRule);

        protected override LibraryElementsUsageRulesType CreateClassObject(Guid classGuid)
        {
            return new LibraryElementsUsageRulesType(this);
        }
    }
}
