/*
 * An insert-select copies GroupID and Enable from every AccessGroupCommands row whose CommandID is
 * 3 into new rows with CommandID 38. Each access group that has command 3 thus also gets command
 * 38, with the same Enable value.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class AddChangeObjectClassAccessCommandAction : SetupAction
	{
		protected override void Run( DatabaseSession session )
		{
			InsertSelectQueryBuilder.Create<SystemTables>( SystemTables.AccessGroupCommands, Database )
				.SetFieldValue( AccessGroupCommands.GroupID )
				.SetFieldValue( AccessGroupCommands.Enable )
				.SetFieldValue( AccessGroupCommands.CommandID, 38.ToString() )
				.WithTerm( AccessGroupCommands.CommandID, "=", 3 )
				.ExecuteNonQuery( false );
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}
	}
}
