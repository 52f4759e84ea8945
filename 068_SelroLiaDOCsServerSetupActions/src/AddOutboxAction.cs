/*
 * Inserts one MailFolders row with a fixed Guid, a fixed name and type 0, then hands over to the
 * base Run. It overrides the parameterless Run, so the insert happens before base.Run does its own
 * work.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddOutboxAction : SetupAction
	{
		public override void Run()
		{
			// Each value passes through Database.Escape before it is set, and the Guid is fixed,
			// so the row has the same identifier in every database.
			InsertQueryBuilder.Create(SystemTables.MailFolders, Database)
				.SetFieldValue(MailFolders.Guid, Database.Escape(new Guid("9da39d21-9c9b-49b0-9e86-86e71407e90c")))
				.SetFieldValue(MailFolders.Name, Database.Escape("Исходящие"))
				.SetFieldValue(MailFolders.Type, Database.Escape(0))
				.ExecuteNonQuery();

			base.Run();
		}

		public override bool Visible => false;

		public override string ActionComment =>
			Strings.Texts.AddOutboxAction;
	}
}
