/*
 * A group parameter that reaches its material through a one-to-one link found by a fixed
 * link-group Guid. MaterialLink is null when the object lacks that link group. Material is null
 * when the link is absent or the linked object is not a MaterialReferenceObject.
 */
using System;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Materials;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class GroupMaterialParameter : GroupBaseParameter
	{
		public GroupMaterialParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}

		public MaterialReferenceObject Material
		{
			get
			{
				return MaterialLink != null ? MaterialLink.LinkedObject as MaterialReferenceObject : null;
			}
		}

		public OneToOneLink MaterialLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(OneToOneGroups.MaterialLink) != null)
					return Links.ToOne[OneToOneGroups.MaterialLink];
				else
					return null;
			}
		}

		public static class OneToOneGroups
		{

			public static readonly Guid MaterialLink = new Guid("52c4baec-97cd-43b1-95aa-4cb6eaab09b7");

		}
	}
}
