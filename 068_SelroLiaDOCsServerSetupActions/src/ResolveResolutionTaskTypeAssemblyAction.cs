/*
 * Rewrites the ExtendedType of mail task parameters whose value starts with the MailResolution
 * type bound to an assembly name beginning with SelroLia.DOCs.Office. The new value is the same
 * type bound to the SelroLia.DOCs.Model assembly. Rows that already hold the new value do not
 * match the LIKE pattern, so running the action again changes nothing.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ResolveResolutionTaskTypeAssemblyAction : SetupAction
	{
		public ResolveResolutionTaskTypeAssemblyAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var query = UpdateQueryBuilder.Create(SystemTables.MailTaskParameters, Database).UpdateWithRowLock();
			query
				.SetFieldValue(MailTaskParameters.ExtendedType, query.Escape("SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution, SelroLia.DOCs.Model, Version=14.0.2.364, Culture=neutral, PublicKeyToken=null"))
				.Where.AddTerm(MailTaskParameters.ExtendedType, "LIKE", query.Escape("SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution, SelroLia.DOCs.Office%"));
			query.ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.ResolveResolutionTaskTypeAssemblyAction;
	}
}
