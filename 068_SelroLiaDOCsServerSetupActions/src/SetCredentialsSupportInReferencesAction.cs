/*
 * Adds credentials support to reference catalogues whose tables still lack the CredentialsId
 * column, and does nothing when the ReferenceTemplates table is absent. Each matching catalogue is
 * taken through deactivate, reload, save and reactivate in that order, one catalogue at a time.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class SetCredentialsSupportInReferencesAction : SetupAction
	{
		public SetCredentialsSupportInReferencesAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			if (!TableExistCache.Instance.CheckTableExists(session.Database, "ReferenceTemplates"))
			{
				return;
			}

			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			// Only catalogues in Normal activity status are picked, and any whose table already
			// has CredentialsId is skipped, so a repeated run leaves catalogues that are already
			// updated alone.
			var references = gateway
				.GetParameterGroups(ParameterGroupType.Reference, 0, true, false)
				.Where(x => x.ActivityStatus == GroupActivityStatus.Normal && !TableColumnsExistCache.Instance.CheckColumnExists(Database, x.TableName, SystemFields.CredentialsId))
				.ToList();

			foreach (var reference in references)
			{
				// The catalogue is deactivated, then reloaded so that the save uses its
				// deactivated state rather than the stale instance.
				gateway.SetReferenceActivityStatus(reference, importContext: null, activate: false);

				var deactivatedReference = gateway.GetParameterGroup(reference.Key.Id, true);
				gateway.SaveParameterGroup(deactivatedReference);

				gateway.SetReferenceActivityStatus(deactivatedReference, importContext: null, activate: true);
			}
		}

		public override string ActionComment => Texts.SetCredentialsSupportInReferencesActionDescription;

		public override bool Visible => true;
	}
}
