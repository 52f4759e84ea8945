/*
 * Describes loading through one link: its id, the parameter ids to load, and nested settings for
 * further links, forming a tree. ToString shows counts, with null collections as 0, e.g. "Link:5
 * Parameters:2 ChildLinks:0".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class EntityLinkLoadSettings : IEntityLinkLoadSettings
	{
		public EntityLinkLoadSettings(int linkId)
		{
			LinkId = linkId;
		}

		public EntityLinkLoadSettings(int linkId, IReadOnlyCollection<int> parameters)
		{
			LinkId = linkId;
			Parameters = parameters;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int LinkId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<int> Parameters { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<EntityLinkLoadSettings> Links { get; set; }

		public override string ToString()
		{
			return $"Link:{LinkId} Parameters:{Parameters?.Count ?? 0} ChildLinks:{Links?.Count ?? 0}";
		}
	}
}
