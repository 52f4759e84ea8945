/*
 * Runs the stored DeleteCommandConverter script, chosen from the query repository for the current
 * database server, as a hidden setup step.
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
	public class DeleteCommandConverterAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			// If AccessGroupCommands does not exist, there is nothing to convert, so the action
			// returns without touching the database.
			if (!TableExistCache.Instance.CheckTableExists<SystemTables>(Database, SystemTables.AccessGroupCommands))
				return;

			string commandText = Repository.GetQuery(DatabaseServer, "Converter.Accesses.DeleteCommandConverter", SqlValidatorMode.Syntax);

			new RawQuery(Database, commandText).ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.DeleteCommandConverterAction;
	}
}
