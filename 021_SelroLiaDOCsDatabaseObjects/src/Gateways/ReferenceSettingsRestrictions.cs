using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Settings fixed for particular references (by reference guid) whatever their groups say:
	/// ParameterGroupsGateway writes the value found here instead of the group's own. No reference
	/// of this version has a fixed setting, so every group keeps its own values.
	/// </summary>
	internal static class ReferenceSettingsRestrictions
	{
		public static readonly IReadOnlyDictionary<Guid, bool> SupportsDesktop = new Dictionary<Guid, bool>();

		public static readonly IReadOnlyDictionary<Guid, bool> SupportsOrder = new Dictionary<Guid, bool>();

		public static readonly IReadOnlyDictionary<Guid, bool> SupportsRevisions = new Dictionary<Guid, bool>();
	}
}
