/*
 * Runs the stored ObjectStagesDeduplicate script as a hidden setup step, but only when
 * AccessGroups, ParameterGroups and xAccessRights all exist.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ObjectStagesDeduplicateAction : SetupAction
	{
		public override bool Visible => false;
		
		public override string ActionComment => Texts.ObjectStagesDeduplicateAction;

		protected override void Run(DatabaseSession session)
		{
			// If any of the three tables is missing, the action ends silently and the script is
			// not run.
			if (!TableExistCache.Instance.CheckTableExists<SystemTables>(Database, SystemTables.AccessGroups))
				return;

			if(!TableExistCache.Instance.CheckTableExists<SystemTables>(Database, SystemTables.ParameterGroups))
				return;

			if (!TableExistCache.Instance.CheckTableExists<SystemTables>(Database, SystemTables.xAccessRights))
				return;

			string commandText = Repository.GetQuery(DatabaseServer, "Converter.Accesses.ObjectStagesDeduplicate", SqlValidatorMode.Syntax);

			// The same script text is executed twice in a row, each time as a separate RawQuery.
			new RawQuery(Database, commandText).ExecuteNonQuery();
			new RawQuery(Database, commandText).ExecuteNonQuery();
		}
	}
}
