/*
 * Deletes the listed obsolete command ids from AccessGroupCommands when that table exists, as a
 * hidden setup step.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RemoveObsoleteAccessCommandsAction : SetupAction
	{
		/// <summary>
		/// These are the ids this action removes; adding an id here removes it as well. The list
		/// feeds a one-of term, so the delete matches any listed id.
		/// </summary>
		private static readonly List<int> _obsoleteCommandIds = new List<int>
		{
			2
		};

		public RemoveObsoleteAccessCommandsAction()
		{

		}

		protected override void Run(DatabaseSession session)
		{
			if (!TableExistCache.Instance.CheckTableExists<SystemTables>(session.Database, SystemTables.AccessGroupCommands))
				return;

			// Builds a delete that matches rows whose CommandID is in the list; an empty list
			// would give the one-of term no values.
			var removeQueryBuilder = DeleteQueryBuilder.Create(SystemTables.AccessGroupCommands, session.Database)
				.WithOneOfTerm(Fields.AccessGroupCommands.CommandID, _obsoleteCommandIds);
			removeQueryBuilder.ExecuteNonQuery();
		}
		public override bool Visible => false;

		public override string ActionComment => Texts.RemoveObsoleteAccessCommandsAction;
	}
}
