/*
 * Copies the standard client configuration's Code into dialog page, working page and settings
 * configurations linked by an empty Guid id. The code is read once and written into all three
 * tables only when positive. The base Run runs afterwards either way.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateDefaultConfigurationLinksAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var query = SelectQueryBuilder.Create(SystemTables.ClientStandardConfigurations, Database);
			query.AddField(ClientConfigurations.Code);
			query.Where.AddTerm(ClientConfigurations.PK, "=", query.Escape(Guid.Empty));
			// A result of zero or less skips all three updates, so those tables keep their current
			// code.
			int code = query.ExecuteInt();

			if (code > 0)
			{
				// Each update touches only rows whose configuration id is the empty Guid, matching
				// the configuration whose code was just read; rows linked to other configurations
				// keep their values.
				UpdateQueryBuilder.Create(SystemTables.DialogPageConfigurations, Database)
					.SetFieldValue(DialogPageConfigurations.ClientStandardConfigurationCode, code)
					.WithTerm(DialogPageConfigurations.ClientStandardConfigurationId, "=", Database.Escape(Guid.Empty))
					.ExecuteNonQuery(false);

				UpdateQueryBuilder.Create(SystemTables.WorkingPageConfigurations, Database)
					.SetFieldValue(WorkingPageConfigurations.ClientStandardConfigurationCode, code)
					.WithTerm(WorkingPageConfigurations.ClientStandardConfigurationId, "=", Database.Escape(Guid.Empty))
					.ExecuteNonQuery(false);

				UpdateQueryBuilder.Create(SystemTables.SettingsConfigurations, Database)
					.SetFieldValue(SettingsConfigurations.ClientStandardConfigurationCode, code)
					.WithTerm(SettingsConfigurations.ClientStandardConfigurationId, "=", Database.Escape(Guid.Empty))
					.ExecuteNonQuery(false);
			}

			base.Run(session);
		}

		public override bool Visible { get { return false; } }
	}
}
