/*
 * Records each given configuration name in the InstalledConfigurations table, one insert per name.
 * Each insert carries a check-not-exists select on the same name, so running the action twice or
 * passing a name twice adds no second row. The display text is a localized caption.
 */
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SaveConfigurationsAction : SetupAction
	{
		public SaveConfigurationsAction(IEnumerable<string> configurations)
		{
			_configurations = configurations;
		}


		#region Overrides

		protected override void Run(DatabaseSession session)
		{
			foreach (string configuration in _configurations)
			{
				// Если строка для настройки ещё не существует - создать его
				InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(string.Empty, Database);
				// The target table is set by name after creation instead of being passed to
				// Create, which receives an empty table name.
				insertQuery.TableName = insertQuery.Table("InstalledConfigurations");
				insertQuery.SetFieldValue(insertQuery.Field("Name"), insertQuery.Escape(configuration));

				// The insert is skipped when this select on InstalledConfigurations finds a row
				// with the same Name.
				insertQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(insertQuery.Table("InstalledConfigurations"), Database);
				insertQuery.CheckNotExistsSelect.AddField(insertQuery.Field("Name"));
				insertQuery.CheckNotExistsSelect.Where.AddTerm(insertQuery.Field("Name"), "=", insertQuery.CheckNotExistsSelect.Escape(configuration));

				insertQuery.ExecuteNonQuery();
			}
		}


		#endregion

		#region Properties

		public override string ToString()
		{
			return Properties.Resources.UpdatingConfigurations;
		}


		#endregion

		#region Data

		/// <summary>
		/// Enumerated once per run; an empty sequence makes Run issue no queries.
		/// </summary>
		private IEnumerable<string> _configurations;

		#endregion
	}
}
