using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Gets the parameter groups of an imported object from the groups already loaded for its
	/// reference, without reading the parameters from the database. An object with a parameter
	/// outside those groups is resolved by the gateway, as the default provider does.
	/// </summary>
	internal sealed class ImportProxyObjectParameterGroupsProvider : IObjectParameterGroupsProvider
	{
		private readonly Dictionary<int, int> _parameterGroupIds = new Dictionary<int, int>();

		public ImportProxyObjectParameterGroupsProvider(ParameterGroupCollection groups)
		{
			if (groups == null)
				return;

			foreach (ParameterGroup group in groups)
			{
				if (group.Parameters == null)
					continue;

				foreach (ParameterInfo parameter in group.Parameters)
					_parameterGroupIds[parameter.Key.Id] = group.Key.Id;
			}
		}

		public HashSet<int> GetGroupIds(ParameterGroupsGateway gateway, ReferenceDataObject dataObject)
		{
			var groupIds = new HashSet<int>();

			foreach (int parameterId in dataObject.GetParameterIds())
			{
				if (!_parameterGroupIds.TryGetValue(parameterId, out int groupId))
					return gateway.GetParameterGroupIds(dataObject);

				groupIds.Add(groupId);
			}

			dataObject.FillGroups(groupIds);
			return groupIds;
		}
	}
}
