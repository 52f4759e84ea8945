/*
 * Prepares alternate-representation data for the Nomenclature system group. If the group does not
 * support object instances, only the source reference parameter is updated. Otherwise the instance
 * reference group is resolved and link data is created there. A missing Nomenclature group ends
 * the action.
 */
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class AddAltRepsFieldsToNomenclatureInstanceReferenceAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			// Подготовим свойства для справочника экземпляров СЕ
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			ParameterGroup nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
			if (nomenclatureGroup == null)
				return;
			
			if (!nomenclatureGroup.SupportsObjectsInstances)
			{
				InstancesGateway.UpdateSourceReferenceAltRepGroupGuidParameter(parameterGroupsGateway, nomenclatureGroup);
				return;
			}

			// Must run before ObjectsInstancesData is read on the next line, which takes
			// InstancesReferenceID from it.
			parameterGroupsGateway.LoadObjectsInstancesData(nomenclatureGroup);
			ParameterGroup instanceReferenceGroup = parameterGroupsGateway.GetParameterGroup(nomenclatureGroup.ObjectsInstancesData.InstancesReferenceID, true);
			InstancesGateway.CreateAltRepLinkData(parameterGroupsGateway, instanceReferenceGroup);
		}

		public override string ActionComment => Texts.AddAltRepsFieldsToNomenclatureInstanceReferenceAction;
	}
}
