/*
 * Writes a single comparison condition of the form (operand operator value) into a SQL string. On
 * most servers it adds an ESCAPE clause for pattern-matching operators. Clone copies the term and
 * clones the second operand. The FixedForCloning flag is passed on to that operand when it
 * supports it.
 */
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Terms
{
	public class Term : TermBlockItem
	{
		#region Constructors

		public Term(string firstOperand, string logicalOperator, object secondOperand)
		{
			FirstOperand = firstOperand;
			Operator = logicalOperator;
			SecondOperand = secondOperand;
		}

		/// <summary>
		/// OperationType is turned into its operator text through GetOperation.
		/// </summary>
		public Term(string firstOperand, OperationType logicalOperator, object secondOperand)
			: this(firstOperand, logicalOperator.GetOperation(), secondOperand)
		{

		}

		#endregion

		#region Public function

		/// <summary>
		/// The enum value's string form becomes the first operand.
		/// </summary>
		public static Term Create<TEnum>(TEnum firstOperandItem, OperationType logicalOperator, object secondOperand)
			where TEnum : System.Enum
		{
			return new Term(firstOperandItem.EnumToString(), logicalOperator.GetOperation(), secondOperand);
		}

		internal override bool GetText(DatabaseGateway database, StringBuilder builder)
		{
			builder.Append('(');
			builder.Append(FirstOperand);
			builder.Append(' ');
			builder.Append(Operator);
			builder.Append(' ');
			// SecondOperand is appended through its string form, so the caller must supply it
			// already formatted as SQL.
			builder.Append(SecondOperand);

			// LIKE and NOT LIKE get '!' as the escape character on any real server, so callers
			// must escape %, _ and ! with '!' in the pattern. With no database or server type
			// Unknown, no ESCAPE clause is written.
			if (database != null && database.DatabaseServer != DatabaseServerType.Unknown && Operator.EndsWith("LIKE", System.StringComparison.OrdinalIgnoreCase))
			{
				builder.Append(string.Format(" ESCAPE '{0}'", '!'));
			}
			
			// SIMILAR TO, and so NOT SIMILAR TO, gets the same '!' escape, but only on PostgreSql.
			if (database != null && database.DatabaseServer == DatabaseServerType.PostgreSql && Operator.EndsWith("SIMILAR TO", System.StringComparison.OrdinalIgnoreCase))
			{
				builder.Append(string.Format(" ESCAPE '{0}'", '!'));
			}

			builder.Append(')');

			return true;
		}

		public override object Clone()
		{
			// Setting _isFixed directly skips the property setter, so the flag is not pushed down
			// again onto the cloned operand.
			return new Term(FirstOperand, Operator, CloneHelper.Clone(SecondOperand, FixedForCloning)) { _isFixed = FixedForCloning };
		}

		#endregion

		#region Public properties

		public string FirstOperand { get; set; }

		public string Operator { get; set; }

		public object SecondOperand { get; set; }

		public override bool FixedForCloning
		{
			get
			{
				return _isFixed;
			}
			set
			{
				// The flag is passed to SecondOperand only when the value actually changes and the
				// operand implements IFixedForClone.
				if (_isFixed != value)
				{
					_isFixed = value;
					if (SecondOperand is IFixedForClone fixedForClone)
					{
						fixedForClone.FixedForCloning = value;
					}
				}
			}
		}
		#endregion

		#region Not Public Members

		private bool _isFixed;

		#endregion
	}
}
