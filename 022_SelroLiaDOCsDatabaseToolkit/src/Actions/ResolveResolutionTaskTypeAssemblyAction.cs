/*
 * Rewrites stored type names in the mail task parameters table so that mail resolution tasks point
 * to the model assembly instead of the office assembly. Run issues one UPDATE that sets
 * ExtendedType to a fixed assembly-qualified name. It applies only to rows whose current value
 * matches the office-assembly pattern, and the action is hidden from the list.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ResolveResolutionTaskTypeAssemblyAction : SetupAction
	{
		public ResolveResolutionTaskTypeAssemblyAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			UpdateQueryBuilder queryUpdateTable = UpdateQueryBuilder.Create(SystemTables.MailTaskParameters, Database);

			queryUpdateTable.
				SetFieldValue(MailTaskParameters.ExtendedType, queryUpdateTable.Escape("SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution, SelroLia.DOCs.Model, Version=14.0.2.364, Culture=neutral, PublicKeyToken=null"));

			// The trailing % matches any version, culture or key suffix after the old assembly
			// name, and rows already rewritten no longer match, so a second run changes nothing.
			queryUpdateTable.Where.AddTerm(MailTaskParameters.ExtendedType, "LIKE",
				queryUpdateTable.Escape("SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution, SelroLia.DOCs.Office%"));

			queryUpdateTable.ExecuteNonQuery();
		}


		public override bool Visible { get { return false; } }
	}
}
