/*
 * Turns on mandatory access support for reference catalogues that lack it, and only while
 * MandatoryAccessRightsManager.Enabled is set. Each catalogue is deactivated with an access rights
 * refresh, reloaded, flagged, saved and reactivated without a refresh. After the loop, one
 * RefreshAccessRights call covers all processed catalogue ids, and it is skipped when none were
 * changed.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class SetMandatorySupportInReferencesAction : SetupAction
	{
		public SetMandatorySupportInReferencesAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			if (!MandatoryAccessRightsManager.Enabled)
			{
				return;
			}

			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			var references = gateway
				.GetParameterGroups(ParameterGroupType.Reference, 0, true, false)
				.Where(x => !x.SupportsMandatoryAccess)
				.ToList();

			foreach (var reference in references)
			{
				gateway.SetReferenceActivityStatus(reference, importContext: null, activate: false, refreshAccessRights: true);

				// The flag is set on the reloaded, deactivated instance rather than on the listed
				// one, and that instance is what gets saved.
				var deactivatedReference = gateway.GetParameterGroup(reference.Key.Id, true);
				deactivatedReference.SupportsMandatoryAccess = true;
				gateway.SaveParameterGroup(deactivatedReference);

				gateway.SetReferenceActivityStatus(deactivatedReference, importContext: null, activate: true, refreshAccessRights: false);
			}

			if (references.Count > 0)
			{
				gateway.RefreshAccessRights(references.Select(x => x.Key.Id));
			}
		}

		public override string ActionComment => Texts.SetMandatorySupportInReferencesActionDescription;

		public override bool Visible => false;
	}
}
