using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Parameter groups of the objects imported into one reference: the groups of the reference
	/// (master group and its slave groups, with parameters) are loaded once, on the first object,
	/// and an object is resolved against them; a parameter outside them goes to the gateway. The
	/// import context is taken for the callers' form and not needed here.
	/// </summary>
	internal sealed class ImportObjectParameterGroupsProvider : IObjectParameterGroupsProvider
	{
		private readonly ReferenceGateway _referenceGateway;
		private readonly ImportGateway _importGateway;
		private ImportProxyObjectParameterGroupsProvider _groups;

		public ImportObjectParameterGroupsProvider(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
		{
			_referenceGateway = referenceGateway;
			_importGateway = importGateway;
		}

		public HashSet<int> GetGroupIds(ParameterGroupsGateway gateway, ReferenceDataObject dataObject)
		{
			if (_groups == null)
			{
				// The tree of the master group (a slave group is read with its master), as the
				// target database holds it.
				ParameterGroup reference = _referenceGateway.Group;
				int referenceId = reference.GroupType != ParameterGroupType.Reference && reference.MasterGroupId > 0 ? reference.MasterGroupId : reference.Key.Id;
				_groups = new ImportProxyObjectParameterGroupsProvider(
					_importGateway.ParameterGroupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.None, true));
			}

			return _groups.GetGroupIds(gateway, dataObject);
		}
	}
}
