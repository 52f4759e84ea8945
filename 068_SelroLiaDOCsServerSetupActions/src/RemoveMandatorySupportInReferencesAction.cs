/*
 * Turns off mandatory access support on every reference group that has it, but only when
 * MandatoryAccessRightsManager.Enabled is true. For each such group it deactivates the reference,
 * reloads the group, clears SupportsMandatoryAccess, saves the group and activates the reference
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Включенная поддержка мандатного доступа в создаваемом объекте интерфейса справочника блокирует все дальнейшие действия с этим справочником в клиенте,
	/// обязательно после создания объекта интерфейса нужно отключить поддержку
	/// </summary>
	internal class RemoveMandatorySupportInReferencesAction : SetupAction
	{
		public RemoveMandatorySupportInReferencesAction()
		{

		}

		protected override void Run(DatabaseSession session)
		{
			if (!MandatoryAccessRightsManager.Enabled)
			{
				return;
			}

			var parameterGroupGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			// All reference groups are fetched, and the ones with mandatory access are picked out
			// in memory.
			List<ParameterGroup> grooupsWithMandatorySupport = parameterGroupGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
				.Where(x => x.SupportsMandatoryAccess)
				.ToList();

			foreach (ParameterGroup group in grooupsWithMandatorySupport)
			{
				// Deactivation comes before the flag change and activation after the save. The
				// freshly loaded groupForUpdate is changed and saved, not the copy from the list.
				parameterGroupGateway.SetReferenceActivityStatus(group, null, false, true);
				ParameterGroup groupForUpdate = parameterGroupGateway.GetParameterGroup(group.Key.Id, true);

				groupForUpdate.SupportsMandatoryAccess = false;
				parameterGroupGateway.SaveParameterGroup(groupForUpdate);
				parameterGroupGateway.SetReferenceActivityStatus(groupForUpdate, null, true, false);
			}
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return Texts.RemoveMandatorySupportInReferencesActionDescription; }
		}
	}
}
