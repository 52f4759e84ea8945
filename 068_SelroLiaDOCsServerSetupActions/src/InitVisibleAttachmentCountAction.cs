/*
 * On SQL Server, recomputes every mail item's VisibleAttachmentCount in a single UPDATE. Other
 * server types skip the action without error.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class InitVisibleAttachmentCountAction : SetupAction
	{
		/// <summary>
		/// Counts each item's MailAttachments rows, excluding those whose ExtendedType is
		/// HtmlImageAttachment; an item with no such rows gets 0.
		/// </summary>
		private const string _query = @"
Update [dbo].[MailItems] 
 set [VisibleAttachmentCount] = 
  (select Count([mta].[PK]) 
   from [dbo].[MailAttachments] mta 
    where mta.[ItemID] = [dbo].[MailItems].PK and 
          [ExtendedType] <> 'HtmlImageAttachment')";
		public InitVisibleAttachmentCountAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			if (Database.DatabaseServer != DatabaseServerType.SqlServer)
				return;

			// CommandTimeout is set to 30 × 60 = 1800 seconds while the FixValue scope is open,
			// because the update touches every MailItems row in one statement.
			using (new FixValue<int>(session.Database, "CommandTimeout", (int)TimeSpan.FromMinutes(30).TotalSeconds, true))
			{
				Database.ExecuteNonQuery(_query, -1, "");
			}
		}

		public override bool Visible => false;

		public override string ActionComment => ServerResources.Strings.Texts.InitVisibleAttachmentCountAction;
	}
}
