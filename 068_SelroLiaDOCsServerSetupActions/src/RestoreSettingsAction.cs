/*
 * Clears user settings through a settings gateway built from the session's database and the
 * default session.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Очищает данные настроек пользователей.
	/// </summary>
	public class RestoreSettingsAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var settingsGateway = new SettingsGateway(session.Database, DefaultSession);
			// The false argument is passed through unchanged to ClearUserSettings.
			settingsGateway.ClearUserSettings(false);
		}

		public override string ActionComment => Texts.RestoringSettings;
	}
}
