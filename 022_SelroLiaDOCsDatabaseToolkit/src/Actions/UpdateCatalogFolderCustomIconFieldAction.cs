/*
 * Sets the custom-icon flag to 1 on every catalog folder row whose Icon is not null, then
 * continues with the base Run. Hidden from the action list.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Обновляет поле с пользовательской иконкой папки справочника.
	/// </summary>
	public class UpdateCatalogFolderCustomIconFieldAction : SetupAction
	{
		public UpdateCatalogFolderCustomIconFieldAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			UpdateQueryBuilder query = UpdateQueryBuilder.Create(SystemTables.CatalogFolders, Database);
			// Rows with a null Icon keep whatever CustomIcon value they had; nothing here resets
			// them to 0.
			query.SetFieldValue(CatalogFolders.CustomIcon, 1);
			query.WithTerm(CatalogFolders.Icon, "IS NOT", "NULL", LogicalOperatorType.And);
			query.ExecuteNonQuery();

			base.Run(session);
		}


		public override bool Visible { get { return false; } }
	}
}
