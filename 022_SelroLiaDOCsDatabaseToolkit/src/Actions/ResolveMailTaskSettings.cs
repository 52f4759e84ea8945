/*
 * Shortens the names of settings that start with the MailTaskVisualRepresenatation prefix and are
 * exactly 130 characters long. Matching rows are read first and one update is built per row. The
 * updates run only after the reader is closed, and each one that affects a row is written to trace
 * output.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System.Collections.Generic;
	using System.Data.Common;
	using Database;
	using Database.ChangingData;
	using Database.Select;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using Setup;
	using SystemTables = DatabaseObjects.SystemTables;

	public class ResolveMailTaskSettings : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var sqlData = SelectQueryBuilder.Create(SystemTables.SettingParameterNames, session.Database);
			// The pattern has no leading %, so PATINDEX returns 1 only for names starting with the
			// text and 0 otherwise; "> 0" keeps those matches.
			sqlData.Where.AddTerm(
				$"PATINDEX('SelroLia.DOCs.UI.Objects.MailUI.MailTaskVisualRepresenatation%', {Field(SettingParameterNames.Name)})",
				">",
				sqlData.Escape(0));
			var updates = new List<UpdateQueryBuilder>();

			using (DbDataReader dataReader = sqlData.ExecuteReader())
			{
				while (dataReader.Read())
				{
					// Column 1 is read as the name and column 0 as the row key.
					string value = dataReader.GetString(1);
					// Removing 36 characters from index 58 keeps characters 0–57 and 94–129,
					// leaving 94 characters. Names of any other length are left unchanged.
					if (value.Length == 130)
					{
						var updateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.SettingParameterNames, session.Database);
						updateQueryBuilder
							.SetFieldValue(SettingParameterNames.Name, updateQueryBuilder.Escape(value.Remove(58, 36)))
							.Where.AddTerm(SettingParameterNames.PK, "=", dataReader.GetInt32(0));
						updates.Add(updateQueryBuilder);
					}
				}
			}

			if (updates.Count > 0)
			{
				foreach (var update in updates)
				{
					if (update.ExecuteNonQuery(false) > 0)
						global::System.Diagnostics.Trace.WriteLine(update.ToString());
				}
			}
		}

		/// <summary>
		/// Видимость действия.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}
	}
}
