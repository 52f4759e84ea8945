/*
 * Clears stored user settings through the settings gateway when run, and reports a localized
 * restoring-settings caption as its display text.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class RestoreSettingsAction : SetupAction
	{
		public RestoreSettingsAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			SettingsGateway context = new SettingsGateway(session.Database, DefaultSession);
			context.ClearUserSettings(false);
		}


		public override string ToString()
		{
			return Properties.Resources.RestoringSettings;
		}
	}
}
