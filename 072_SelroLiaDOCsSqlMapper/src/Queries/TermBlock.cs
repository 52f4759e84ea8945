using System;
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Блок условий (WHERE, ON): условия, соединенные <see cref="LogicalOperator"/>. Вложенный блок
	/// пишется в скобках. Владелец блока - запрос (или соединение), которому принадлежат условия.
	/// </summary>
	public sealed class TermBlock : Query
	{
		private readonly List<Query> _terms = new List<Query>();

		public TermBlock(Query owner)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
		}

		public LogicalOperator LogicalOperator { get; set; } = LogicalOperator.And;

		public int Count => _terms.Count;

		public override string Description => "TERMS";

		/// <summary>
		/// Добавляет условие (или вложенный блок) в конец блока.
		/// </summary>
		public TermBlock AddTerm(Query term)
		{
			if (term == null)
				throw new ArgumentNullException(nameof(term));
			if (ReferenceEquals(term, this))
				throw new InvalidOperationException("Term block cannot contain itself");

			_terms.Add(term);
			return this;
		}

		/// <summary>
		/// Текст блока в скобках: "(t1 AND t2 ...)". Пустой блок ничего не пишет.
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			if (_terms.Count == 0)
				return;

			builder.Append('(');
			BuildTerms(builder, context);
			builder.Append(')');
		}

		/// <summary>
		/// Текст блока после ключевого слова (WHERE, ON); условия дополнительного блока
		/// присоединяются через AND. Если условий нет ни в одном из блоков, ничего не пишется.
		/// </summary>
		internal void BuildSql(StringBuilder builder, SqlContext context, string prefix, TermBlock additionalBlockTerm)
		{
			bool hasOwn = _terms.Count > 0;
			bool hasAdditional = additionalBlockTerm != null && additionalBlockTerm.Count > 0;
			if (!hasOwn && !hasAdditional)
				return;

			builder.Append(prefix).Append(' ');

			if (hasOwn && hasAdditional)
			{
				builder.Append('(');
				BuildTerms(builder, context);
				builder.Append(") AND ");
				additionalBlockTerm.BuildSql(builder, context);
			}
			else if (hasOwn)
			{
				BuildTerms(builder, context);
			}
			else
			{
				additionalBlockTerm.BuildSql(builder, context);
			}
		}

		private void BuildTerms(StringBuilder builder, SqlContext context)
		{
			string separator = LogicalOperator == LogicalOperator.Or ? " OR " : " AND ";
			bool first = true;
			foreach (var term in _terms)
			{
				if (term is TermBlock block && block.Count == 0)
					continue;

				if (!first)
					builder.Append(separator);
				first = false;

				term.BuildSql(builder, context);
			}
		}
	}
}
