/*
 * Adds a mail folder by inserting one MailFolders row with a fixed GUID, a fixed name and ParentID
 * 0. The action overrides the parameterless Run, so the insert runs first and base Run is called
 * only if it does not throw.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class AddOutboxAction : SetupAction
	{
		public AddOutboxAction()
		{
		}

		public override void Run()
		{
			InsertQueryBuilder.Create( SystemTables.MailFolders, Database )
			   .SetFieldValue( MailFolders.Guid, Database.Escape( Guid.Parse( "9da39d21-9c9b-49b0-9e86-86e71407e90c" ) ) )
			   .SetFieldValue( MailFolders.Name, Database.Escape( "Исходящие" ) )
			   .SetFieldValue( MailFolders.ParentID, Database.Escape( 0 ) )
			   .ExecuteNonQuery( false );

			base.Run();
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
