using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddChangeObjectClassAccessCommandAction : SetupAction
	{
		/// <summary>
		/// Copies every access-group row whose command is 3 into a new row with command 38, keeping
		/// its access group and enable flag, so the new command starts with the same grants.
		/// </summary>
		protected override void Run(DatabaseSession session) =>
			InsertSelectQueryBuilder.Create(SystemTables.AccessGroupCommands, Database)
				.SetFieldValue(AccessGroupCommands.GroupID)
				.SetFieldValue(AccessGroupCommands.Enable)
				.SetFieldValue(AccessGroupCommands.CommandID, 38.ToString())
				.WithTerm(AccessGroupCommands.CommandID, "=", 3)
				.ExecuteNonQuery();

		public override bool Visible => false;

		public override string ActionComment =>
			Strings.Texts.AddChangeObjectClassAccessCommandAction;
	}
}
