/*
 * On SQL Server only, sets VisibleAttachmentCount on every MailItems row to the number of its
 * MailAttachments rows whose ExtendedType is not 'HtmlImageAttachment'. Other servers do nothing.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using Common;
	using Database;

	public class InitVisibleAttachmentCountAction : SetupAction
	{
		public const string Query =
			@"
Update [dbo].[MailItems] 
 set [VisibleAttachmentCount] = 
  (select Count([mta].[PK]) 
   from [dbo].[MailAttachments] mta 
    where mta.[ItemID] = [dbo].[MailItems].PK and 
          [ExtendedType] <> 'HtmlImageAttachment')";


		public InitVisibleAttachmentCountAction() { }

		protected override void Run(DatabaseSession session)
		{
			if (Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// CommandTimeout is set to 30 minutes (1800 seconds) for this using block, because
				// the single statement updates every mail item.
				using (var fixValue = new FixValue<int>(session.Database, "CommandTimeout", (int)TimeSpan.FromMinutes(30).TotalSeconds))
				{
					Database.ExecuteNonQuery(Query);
				}
			}
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
