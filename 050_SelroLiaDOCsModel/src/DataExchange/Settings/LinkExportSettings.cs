/*
 * Export settings for one link below an owner ExportSettings. A link group exports its slave
 * group's data, while any other group exports itself. Connection, parameter checks and ToString
 * are all based on the link group. The special-slot subclasses bind to fixed reference groups
 * taken from the owner's connection.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public class LinkExportSettings : ExportSettings
	{
		/// <summary>
		/// For a link group, the exported master group is its slave group; for any other group it
		/// is the group itself.
		/// </summary>
		internal LinkExportSettings(ExportSettings owner, ParameterGroup linkGroup)
			: base(linkGroup.IsLinkGroup ? linkGroup.SlaveGroup : linkGroup)
		{
			Owner = owner ?? throw new ArgumentNullException(nameof(owner));
			LinkGroup = linkGroup ?? throw new ArgumentNullException(nameof(linkGroup));
		}

		public override ServerConnection Connection => LinkGroup.Connection;

		public ExportSettings Owner { get; }

		public ParameterGroup LinkGroup { get; }

		/// <summary>
		/// Parameters of a hierarchy-table link are checked against the link group rather than the
		/// master group.
		/// </summary>
		protected override ParameterGroup GetOwnerGroup() => LinkGroup.IsHierarchyTable ? LinkGroup : MasterGroup;

		public override string ToString()
		{
			// The result shows the link name followed by the owner's group name in brackets.
			return LinkGroup.Name + " [" + Owner.MasterGroup.Name + "]";
		}
	}

	/// <summary>
	/// ExportSettings stores this slot under the key int.MaxValue, and GetLinkType sends it as
	/// StructureTypes.
	/// </summary>
	public class StructureTypesExportSettings : LinkExportSettings
	{
		internal StructureTypesExportSettings(ExportSettings owner)
			: base(owner, owner.Connection.References.StructureTypes.ParameterGroup)
		{ }
	}

	public class ProductsApplilcabilityExportSettings : LinkExportSettings
	{
		internal ProductsApplilcabilityExportSettings(ExportSettings owner)
			: base(owner, owner.Connection.References.ProductsApplicability.ParameterGroup)
		{ }
	}

	public class StartProductExportSettings : LinkExportSettings
	{
		internal StartProductExportSettings(ExportSettings owner)
			: base(owner, owner.Connection.References.ProductsClassifier.ParameterGroup)
		{ }
	}
}
