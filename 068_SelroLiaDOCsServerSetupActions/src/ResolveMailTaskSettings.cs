/*
 * Shortens stored setting parameter names for the mail task visual representation. It selects the
 * names that contain the mail task prefix. From each name that is exactly 130 characters long, it
 * removes a fixed 36-character segment. The updates run one by one after the reader is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Исправляет имена параметров настроек визуального представления почтовых заданий.
	/// </summary>
	public class ResolveMailTaskSettings : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var selectQuery = SelectQueryBuilder.Create(SystemTables.SettingParameterNames, session.Database);
			// PATINDEX returns a position greater than 0 when the name contains the pattern. This
			// filter uses SQL Server syntax.
			selectQuery.Where.AddTerm(
					$"PATINDEX('SelroLia.DOCs.UI.Objects.MailUI.MailTaskVisualRepresenatation%', {Field(SettingParameterNames.Name)})", ">",
					selectQuery.Escape(0));

			var updateQueries = new List<UpdateQueryBuilder>();
			// Updates are collected first and run only after the reader is disposed, so no update
			// runs while the reader is still open on the connection.
			using (var reader = (selectQuery).ExecuteReader())
				while (reader.Read())
				{
					// The code relies on column order: index 0 is the primary key and index 1 is
					// the name.
					var valueName = reader.GetString(1);
					// Only 130-character names are changed. A name already shortened has 94
					// characters, so it is skipped and a repeated run leaves it alone.
					if (valueName.Length != 130)
						continue;

					var updateQuery = UpdateQueryBuilder.Create(SystemTables.SettingParameterNames, session.Database);
					// Remove(58, 36) deletes characters 58 through 93, turning a 130-character
					// name into 94 characters.
					updateQuery.SetFieldValue(SettingParameterNames.Name, updateQuery.Escape(valueName.Remove(58, 36)));
					updateQuery.Where.AddTerm(SettingParameterNames.PK, "=", reader.GetInt32(0));

					updateQueries.Add(updateQuery);
				}

			if (updateQueries.Count <= 0)
				return;

			foreach (var updateQuery in updateQueries)
				updateQuery.ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.ResolveMailTaskSettingsAction;
	}
}
