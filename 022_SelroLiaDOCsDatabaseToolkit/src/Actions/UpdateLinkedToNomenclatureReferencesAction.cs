/*
 * Sets Compatibility to 1 on parameter groups that support history and still have Compatibility 0,
 * and traces how many groups changed.
 */
using System.Data.Common;
using System.Diagnostics;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class UpdateLinkedToNomenclatureReferencesAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			int count = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.SetFieldValue(ParameterGroups.Compatibility, 1)
				.WithTerm(ParameterGroups.HistorySupported, "=", 1, LogicalOperatorType.And)
				.WithTerm(ParameterGroups.Compatibility, "=", 0, LogicalOperatorType.And)
				.ExecuteNonQuery(false);
			// The trace is written only when at least one group was updated.
			if (count > 0)
				Trace.WriteLine(count + " справочников подключенных к номенклатуре не поддерживали историю изменений");
		}

		public override bool Visible { get { return false; } }
	}
}
