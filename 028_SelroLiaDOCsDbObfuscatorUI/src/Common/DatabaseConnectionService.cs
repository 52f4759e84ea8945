using DevExpress.Mvvm.UI;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	public class DatabaseConnectionService : ServiceBase, IDatabaseConnectionService
	{
		/// <summary>
		/// Подключение к базе данных.
		/// </summary>
		/// <param name="settings">Настройки обфускации.</param>
		/// <returns>Информация о подключении к базе данных.</returns>
		public DatabaseInfo ConnectToDb(DdoSettings settings)
		{
			SqlDataSources.Initialize();
			var databaseSettings = settings.Database;
			var databaseInfo = databaseSettings.CreateDatabaseInfo();

			// A null or empty schema name leaves the database on whatever schema
			// CreateDatabaseInfo set up.
			if (!string.IsNullOrEmpty(settings.SchemaName))
			{
				databaseInfo.Database.SwitchToSchema(settings.SchemaName);
			}

			return databaseInfo;
		}
	}
}
