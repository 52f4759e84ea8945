/*
 * Renders the ELSE branch of a case field as "ELSE " followed by the stored result value.
 */
using System.Text;

namespace SelroLia.DOCs.Database.Select.Fields
{
	public class FieldElseCondition : FieldCondition
	{
		public FieldElseCondition(CaseFieldBase owner, object elseValue, bool escapeElseValue = true) : base(owner, elseValue, escapeElseValue)
		{
		}

		public override void GetText(DatabaseGateway database, StringBuilder builder)
		{
			CheckArguments(database, builder);
			// A null ResultValue appends nothing, leaving a bare "ELSE ".
			builder.Append("ELSE ").Append(ResultValue);
		}
	}
}
