/*
 * Class object of the restrictive-lists tree: Classes returns the owning RestrictiveListsTypes,
 * and IsRestrictiveList tests IsInherit against its RestrictiveList key.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class RestrictiveListsType : ClassObject
    {
        internal RestrictiveListsType(RestrictiveListsTypes owner) : base(owner)
        { }

        new public RestrictiveListsTypes Classes => (RestrictiveListsTypes)base.Classes;

        public bool IsRestrictiveList => IsInherit(RestrictiveListsTypes.Keys.RestrictiveList);
    }
}
