using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Соединение запроса с таблицей или подзапросом значений (<see cref="SelectValues"/>) с
	/// условием <see cref="On"/>. Текст соединения пишет поставщик (<see cref="BuildJoinSql"/>).
	/// </summary>
	public abstract class Join : Query
	{
		protected Join(Query owner, string tableName, string alias)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			TableName = tableName;
			Alias = alias;
			On = new TermBlock(this);
		}

		public string TableName { get; }

		public string Alias { get; }

		public JoinType Type { get; set; } = JoinType.Inner;

		/// <summary>
		/// Условие соединения.
		/// </summary>
		public TermBlock On { get; }

		/// <summary>
		/// Соединение с набором значений вместо таблицы.
		/// </summary>
		public ConstSelectQuery SelectValues { get; set; }

		public Hints Hints { get; set; }

		public override string Description => "JOIN";

		/// <summary>
		/// Ключевые слова соединения с пробелом в конце.
		/// </summary>
		protected string GetTypeString()
		{
			switch (Type)
			{
				case JoinType.Simple:
					return "JOIN ";
				case JoinType.Inner:
					return "INNER JOIN ";
				case JoinType.LeftOuter:
					return "LEFT OUTER JOIN ";
				case JoinType.RightOuter:
					return "RIGHT OUTER JOIN ";
				case JoinType.FullOuter:
					return "FULL OUTER JOIN ";
				case JoinType.CrossJoin:
					return "CROSS JOIN ";
				case JoinType.NaturalJoin:
					return "NATURAL JOIN ";
				case JoinType.CrossApply:
					return "CROSS APPLY ";
				case JoinType.OuterApply:
					return "OUTER APPLY ";
				default:
					throw new NotSupportedException(Type.ToString());
			}
		}

		internal abstract void BuildJoinSql(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm = null);

		internal override void BuildSql(StringBuilder builder, SqlContext context) => BuildJoinSql(builder, context);
	}
}
