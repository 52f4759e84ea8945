/*
 * Runs the stored Nomenclature SyncStages script as a visible setup step, but only when both the
 * Nomenclature and ParameterGroups tables exist.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SyncStagesAction : SetupAction
	{
		public override bool Visible => true;

		public override string ActionComment => Texts.SyncStagesAction;

		protected override void Run(DatabaseSession session)
		{
			// If either table is absent, the action returns without running the script.
			if (!TableExistCache.Instance.CheckTableExists(Database, "Nomenclature"))
				return;

			if (!TableExistCache.Instance.CheckTableExists(Database, SystemTables.ParameterGroups))
				return;

			// The script text is chosen for the current database server type from the query
			// repository, using syntax validation mode.
			string commandText = Repository.GetQuery(DatabaseServer, "Converter.Nomenclature.SyncStages", SqlValidatorMode.Syntax);

			new RawQuery(Database, commandText).ExecuteNonQuery();
		}
	}
}
