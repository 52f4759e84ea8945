using System.Text;

namespace SelroLia.DOCs.Database.Select.Fields
{
	public class ValueField : QueryField
	{
		public object Value { get; set; }

		/// <summary>
		/// Создает поле запроса на выборку.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="value">Значение.</param>
		/// <param name="name">Имя поля в запросе.</param>
		public ValueField(QueryBuilder query, object value, string name, bool escapeValue = true) : base(query, name)
		{
			// A null value is always escaped, even with escapeValue false, so null becomes the
			// database's own text form, not an empty string.
			Value = escapeValue || value == null ? Query.Database.Escape(value) : value;
		}

		public override string ToString()
		{
			return (Value?.ToString() ?? string.Empty) + " " + (Name ?? string.Empty);
		}

		/// <summary>
		/// Добавляет строковое представление поля в SQL-запрос.
		/// </summary>
		/// <param name="builder">Ссылка на строителя, к которому необходимо добавить текст запроса.</param>
		public override void GetSqlText(StringBuilder builder)
		{
			GetText(builder);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			GetText(builder);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			GetText(builder);
		}

		internal void GetText(StringBuilder builder)
		{
			// Checks Query.Database directly. Database is virtual and could be overridden.
			ThrowIfArgumentsAreNull(Query.Database, builder);
			// The stored value, escaped or raw, is written as it is, then " AS alias" if an alias
			// exists.
			builder.Append(Value);
			BuildAlias(builder);
		}
	}
}
