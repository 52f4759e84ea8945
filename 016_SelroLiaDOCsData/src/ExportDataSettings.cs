/*
 * Describes one node of an export request as a tree: each node names a reference and a link, which
 * objects and parameters to take, and child nodes for further links. Every member is serialized in
 * a fixed order, and EmitDefaultValue=false leaves zero, false and null members out of the output.
 * The two FindLink overloads search the child nodes so that callers can find the settings for a
 * given link.
 */
namespace SelroLia.DOCs.Data
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;

	[DataContract]
	public class ExportDataSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)] public virtual int ReferenceId { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)] public virtual int LinkId { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)] public virtual ExportDataLinkType LinkType { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)] public virtual IReadOnlyCollection<int> ObjectIds { get; set; }
		[DataMember(Order = 5, EmitDefaultValue = false)] public virtual bool IncludeAllParameters { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)] public virtual IReadOnlyCollection<int> Parameters { get; set; }
		[DataMember(Order = 7, EmitDefaultValue = false)] public virtual bool IncludeAllLinks { get; set; }
		[DataMember(Order = 8, EmitDefaultValue = false)] public virtual IReadOnlyCollection<ExportDataSettings> Links { get; set; }
		[DataMember(Order = 9, EmitDefaultValue = false)] public virtual bool IncludeSignatures { get; set; }
		[DataMember(Order = 10, EmitDefaultValue = false)] public virtual ExportSettingsLoadDirection LoadDirection { get; set; }
		[DataMember(Order = 11, EmitDefaultValue = false)] public virtual bool DontChangeObjects { get; set; }

		/// <summary>
		/// Searches only the direct children for the first one whose LinkId matches; deeper nodes
		/// are not visited. Returns null when Links is null or nothing matches.
		/// </summary>
		public ExportDataSettings FindLink(int linkId)
		{
			return Links?.FirstOrDefault(l => l.LinkId == linkId);
		}

		/// <summary>
		/// Checks the direct children first, then the children of a HierarchyGroup child, so a link
		/// placed under a hierarchy group is still found. Returns null when Links is null or
		/// neither step finds a match.
		/// </summary>
		public ExportDataSettings FindLink(ExportDataLinkType linkType)
		{
			if (Links == null)
			{
				return null;
			}

			var link = Links.FirstOrDefault(l => l.LinkType == linkType);
			if (link != null)
			{
				return link;
			}

			// Only the first HierarchyGroup child is searched, and only one level below it.
			var hierarchyLink = Links.FirstOrDefault(l => l.LinkType == ExportDataLinkType.HierarchyGroup);
			if (hierarchyLink != null)
			{
				link = hierarchyLink.Links?.FirstOrDefault(l => l.LinkType == linkType);
				if (link != null)
				{
					return link;
				}
			}

			return null;
		}

		/// <summary>
		/// The text shows the link type only, so nodes with the same LinkType print alike.
		/// </summary>
		public override string ToString()
		{
			return this.LinkType.EnumToString();
		}
	}
}
