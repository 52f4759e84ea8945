/*
 * Renders a parenthesized subquery that computes the next key for an insert. It takes the maximum
 * of FromFieldName with "0" substituted through SysFunc.IsNull, adds Increment, reads from the
 * owner's table, and may be filtered by this builder's WHERE block. It shares the owning insert's
 * Parameters, so values bound in the WHERE block land in the same parameter set.
 */
using System.Text;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class GenerateKey : QueryBuilder
	{
		#region Properties

		public string TableName { get; private set; }

		public string FieldName { get; private set; }

		public string FromFieldName { get; private set; }

		public int Increment { get; private set; }

		protected override bool SupportsWhereBlock { get { return true; } }

		#endregion

		#region Ctor

		internal GenerateKey(string fieldName, string fromFieldName, int increment, InsertQueryBuilder owner)
			: base(owner.Database)
		{
			FieldName = fieldName;
			FromFieldName = fromFieldName;
			Increment = increment;
			TableName = owner.TableName;
			Parameters = owner.Parameters;
		}

		#endregion

		#region Methods

		public override void GetSqlText(StringBuilder builder)
		{
			AppendQueryText(builder, true);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			AppendQueryText(builder);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			AppendQueryText(builder);
		}

		private void AppendQueryText(StringBuilder builder, bool sqlServer = false)
		{
			// Only SQL Server adds the WITH(NOLOCK) hint. With a current maximum of 41 and
			// Increment 1, the subquery yields 42.
			string selectMaxValueFromTable = string.Format("(SELECT {0} + {1} FROM {2}{3}", SysFunc.IsNull(SysFunc.Max(FromFieldName), "0"), Increment, TableName, sqlServer ? " WITH(NOLOCK)" : string.Empty);
			builder.Append(selectMaxValueFromTable);
			Where.AppendText(builder, "WHERE");
			builder.Append(')');
		}

		#endregion
	}
}
