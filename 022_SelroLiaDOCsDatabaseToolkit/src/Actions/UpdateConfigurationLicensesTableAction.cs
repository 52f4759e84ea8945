/*
 * Copies every user license pair from UserLicenses into ClientConfigurationLicenses under the
 * default client configuration, which is selected by its Guid. Run looks up that configuration id
 * and stops when the id is negative. It reads all pairs into memory and closes the reader. It then
 * inserts each pair with a not-exists check, so reruns and repeated pairs add nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Копирует данные из таблицы UserLicenses в таблицу ClientConfigurationLicenses.
	/// </summary>
	public class UpdateConfigurationLicensesTableAction : SetupAction
	{
		public UpdateConfigurationLicensesTableAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			SelectQueryBuilder sourceQuery = SelectQueryBuilder.Create("UserLicenses", Database).AddField("LicenseID").AddField("UserID");

			List<KeyValuePair<int, int>> licenses = new List<KeyValuePair<int, int>>();
			int configurationId = -1;

			// Получить Id конфигурации по умолчанию в ClientConfigurations
			configurationId = SelectQueryBuilder.Create(SystemTables.ClientConfigurations, Database).
				AddField(ClientConfigurations.PK).
				WithTerm(ClientConfigurations.Guid, "=", Database.Escape(Guid.Empty), LogicalOperatorType.And).
				ExecuteInt();

			// A negative id ends the run before any license is read; the -1 initializer is always
			// overwritten by the query result before this test.
			if (configurationId < 0)
				return;

			using (var getLicensesReader = sourceQuery.ExecuteReader())
				while (getLicensesReader.Read())
				{
					// Column 0 is LicenseID and becomes the pair's key; column 1 is UserID and
					// becomes its value.
					licenses.Add(new KeyValuePair<int, int>(getLicensesReader.GetInt32(0), getLicensesReader.GetInt32(1)));
				}

			foreach (var license in licenses)
			{
				InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database);

				insertQuery.
					SetFieldValue(ClientConfigurationLicenses.ConfigurationID, configurationId).
					SetFieldValue(ClientConfigurationLicenses.LicenseID, license.Key).
					SetFieldValue(ClientConfigurationLicenses.UserID, license.Value);

				//Если не существует такой пары:
				insertQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database).
					WithTerm(ClientConfigurationLicenses.ConfigurationID, "=", configurationId, LogicalOperatorType.And).
					WithTerm(ClientConfigurationLicenses.LicenseID, "=", license.Key, LogicalOperatorType.And).
					WithTerm(ClientConfigurationLicenses.UserID, "=", license.Value, LogicalOperatorType.And);

				// The insert takes effect only when no row already has the same configuration,
				// license and user, so one user may still hold the same license under other
				// configurations.
				insertQuery.ExecuteNonQuery();
			}
		}


		public override bool Visible { get { return false; } }
	}
}
