/*
 * Removes cross-link rows whose master and slave group references fail a check against the keys in
 * the parameter groups table, then logs how many rows were removed. The action is visible, and its
 * comment reuses its display name.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class CrossLinksCleanAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			SelectQueryBuilder subquery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database).AddField(ParameterGroups.PK);

			DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database);
			TermBlock block = deleteQuery.Where.AddBlock();
			block.AddOneOfTerm(CrossLinks.MasterGroupID, subquery);
			block.AddOneOfTerm(CrossLinks.SlaveGroupID, subquery);
			// Not inverts the whole block, so the delete spares rows that satisfy both one-of
			// terms as the block combines them.
			block.Not = true;

			// The affected-row count returned here is what gets logged.
			int affrectedRecords = deleteQuery.TryExecuteNonQuery();

			ActionLogger.Info("CrossLinksCleaner::Delete {affrectedRecords} links", affrectedRecords);
		}

		public override bool Visible => true;

		public override string Name => ServerResources.Strings.Texts.CrossLinksCleanAction;

		public override string ActionComment => Name;
	}
}
