/*
 * Class tree for the restrictive-lists reference. Every class is created as a RestrictiveListsType
 * whatever its guid, and RestrictiveList finds the class that carries the fixed RestrictiveList
 * key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class RestrictiveListsTypes : SpecialClassTree<RestrictiveListsType>
    {
		public class Keys
        {
            public static readonly Guid RestrictiveList = new Guid("6c76bd6d-648b-4852-8bd8-d63e2372f575");
        }

        internal RestrictiveListsTypes(ParameterGroup group)
            : base(group)
        { }

        public RestrictiveListsType RestrictiveList => Find(Keys.RestrictiveList);

        protected override RestrictiveListsType CreateClassObject(Guid classGuid)
        {
            return new RestrictiveListsType(this);
        }
    }
}
