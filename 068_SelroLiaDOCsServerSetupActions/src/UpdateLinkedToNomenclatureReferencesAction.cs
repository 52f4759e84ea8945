/*
 * Marks as disabled every parameter group whose SupportsNomenclature is 1, using one update
 * statement. The action is hidden from the visible setup list.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using DatabaseObjects;
	using static DatabaseObjects.Fields;
	using Database.ChangingData;
	using Database.Select;
	using Common;
	using Data;

	public class UpdateLinkedToNomenclatureReferencesAction : SetupAction
	{
		public override bool Visible { get { return false; } }

		protected override void Run(Database.DatabaseSession session)
		{
			var supportsNomenclatureFieldName = Field("SupportsNomenclature");

			// The Disabled = 0 term leaves already disabled rows out, so a second run changes no
			// rows.
			UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.SetFieldValue(Field("Disabled"), 1)
				.WithTerm(supportsNomenclatureFieldName, "=", 1)
				.WithTerm(Field("Disabled"), "=", 0)
				.ExecuteNonQuery();
		}

		public override string ActionComment =>
			ServerResources.Strings.Texts.UpdateLinkedToNomenclatureReferencesAction;
	}
}
