/*
 * Creates and tracks one OneToManyLinkToComplexHierarchy per to-many link group to a complex
 * hierarchy on the owner object, and reports whether a given group's link has pending changes.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Links
{
	public sealed class OneToManyLinkToComplexHierarchyManager : RelationManager<OneToManyLinkToComplexHierarchy>
	{
		internal OneToManyLinkToComplexHierarchyManager(DesktopObject owner)
			: base(owner)
		{
		}

		public override ParameterGroupCollection LinkGroups => this.OwnerDesktopObject.Reference.ParameterGroup.Links.GetToManyLinksToComplexHierarchy(this.OwnerDesktopObject);

		protected override OneToManyLinkToComplexHierarchy CreateLinkInstance(ParameterGroup linkGroup, RelationManager<OneToManyLinkToComplexHierarchy> relationManager)
		{
			return new OneToManyLinkToComplexHierarchy(linkGroup, this);
		}

		public bool IsRelationModified(Guid linkGroupGuid)
		{
			var index = LinkGroups.IndexOf(linkGroupGuid);

			// False when the guid is not among the link groups, the link for that index was not
			// created, or it has no pending changes.
			return index >= 0 && this.Links[index] is not null && this.Links[index].IsModified;
		}
	}
}
