/*
 * Runs a stored access-direction conversion script against the database during setup, but only
 * when the xAccessRights table exists. The action is hidden from the visible action list.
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
	public class AccessDirectionConverterAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			// If xAccessRights is missing, the action returns without fetching or running the
			// script.
			if (!TableExistCache.Instance.CheckTableExists(Database, SystemTables.xAccessRights))
				return;
			string commandText = Repository.GetQuery(DatabaseServer, "Converter.Accesses.AccessDirectionConverter", SqlValidatorMode.Syntax);

			new RawQuery(Database, commandText).ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.AccessDirectionConverterAction;
	}
}
