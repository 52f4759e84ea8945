/*
 * A group parameter that reaches its equipment through a one-to-one link found by a fixed
 * link-group Guid. EquipmentLink is null when this object has no such link group. Equipment is
 * null when the link is missing or the linked object is not a
 * TechnologicalEquipmentReferenceObject.
 */
using System;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class GroupEquipmentParameter : GroupBaseParameter
	{
		public GroupEquipmentParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Найти и вернуть оборудование.
		/// </summary>
		public TechnologicalEquipmentReferenceObject Equipment
		{
			get
			{
				return EquipmentLink != null ? EquipmentLink.LinkedObject as TechnologicalEquipmentReferenceObject : null;
			}
		}

		public OneToOneLink EquipmentLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(OneToOneGroups.EquipmentLink) != null)
					return Links.ToOne[OneToOneGroups.EquipmentLink];
				else
					return null;
			}
		}

		public static class OneToOneGroups
		{
			public static readonly Guid EquipmentLink = new Guid("da8aa695-5e96-4ecb-b4e6-790f3496ff71");
		}
	}
}
