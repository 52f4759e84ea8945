/*
 * Head link of the full and author-search chains. It drops deleted objects without forwarding them
 * and removes links whose targets are missing from the gateway's linked-object sets.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportPrepareWriteAction : ExportObjectWriteAction
	{
		private readonly ExportGateway _gateway;

		public ExportPrepareWriteAction(ExportGateway gateway, ExportObjectWriteAction next)
			: base(next)
		{
			this._gateway = gateway;
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			if (dataObject.Deleted)
			{
				return;
			}

			// The callback picks the group id used for each link. It returns the slave group's
			// MasterGroupId when the parent group is not a Reference and the object is outside
			// that master group. Otherwise it returns the slave group's SlaveGroupId.
			dataObject.RemoveMissedLinks(_gateway.LinkedObjects, _gateway.ExternalLinkedObjects, (groupId, linkId) =>
			{
				ParameterGroup parentGroup = _gateway.GroupsGateway.GetParameterGroup(groupId, true);
				ParameterGroup slaveGroup = _gateway.GroupsGateway.GetParameterGroup(linkId, true);

				if (parentGroup.GroupType != ParameterGroupType.Reference && dataObject.GroupId != slaveGroup.MasterGroupId)
				{
					return slaveGroup.MasterGroupId;
				}

				return slaveGroup.SlaveGroupId;
			});

			await Next.ProcessAsync(dataObject);
		}
	}
}
