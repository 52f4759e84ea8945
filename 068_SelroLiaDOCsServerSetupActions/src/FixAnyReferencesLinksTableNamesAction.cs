/*
 * Sets the table name of every parameter group whose link type is AnyReference to NoTableRequired_
 * followed by the group's primary key as text, and logs how many rows changed. For example, key 42
 * gives NoTableRequired_42.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class FixAnyReferencesLinksTableNamesAction : SetupAction
	{
		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			// The value is built from database functions inside the update, so each row gets its
			// own key rather than one value shared by all rows.
			var tableNameField = Database.SystemFunctions.CastToString(Database.Naming.GetFieldName(ParameterGroups.PK));
			var tableNameValue = Database.SystemFunctions.Concat(new[] { (string) Database.Escape("NoTableRequired_"), tableNameField });
			var script = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
			script.SetFieldValue(ParameterGroups.TableName, tableNameValue);
			script.Where.AddTerm(ParameterGroups.LinkType, "=", (int) LinkType.AnyReference);

			int rows = script.ExecuteNonQuery(false);
			DatabaseAction.ActionLogger.Info($"{nameof(FixAnyReferencesLinksTableNamesAction)} fix {rows} rows");
		}

		public override string ActionComment => Strings.Texts.FixAnyReferencesLinksTableNamesAction;
	}
}
