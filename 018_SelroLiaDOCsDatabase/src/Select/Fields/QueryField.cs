using System;
using System.Text;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Класс, содержащий имя поля и псевдоним.
	/// </summary>
	public abstract class QueryField : IFixedForClone
	{
		public QueryBuilder Query { get; set; }

		/// <summary>
		/// Gets the Database.
		/// </summary>
		/// <value>
		/// The Database.
		/// </value>
		public virtual DatabaseGateway Database => Query?.Database;

		/// <summary>
		/// Возвращает префикс таблицы и имя поля
		/// </summary>
		/// <returns>Префикс таблицы и имя поля</returns>
		public virtual string Name { get; }

		/// <summary>
		/// Gets the name only.
		/// </summary>
		/// <value>
		/// The name only.
		/// </value>
		public string NameOnly => Name.ExtractFieldNameOnly();

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <value>
		/// The name of the table.
		/// </value>
		public string TableName => Name.ExtractFieldTableName();

		/// <summary>
		/// Возвращает псевдоним поля.
		/// </summary>
		/// <returns>Псевдоним поля.</returns>
		public virtual string Alias
		{
			// An explicit alias in Name wins, after removing parentheses. Otherwise the whole Name
			// goes through the naming rules. A null or empty Name gives null.
			get
			{
				var explicitAlias = Name.ExtractFieldAlias();
				if (!string.IsNullOrEmpty(explicitAlias))
				{
					explicitAlias = explicitAlias.RemoveParentheses();
					return Database.Naming.GetAlias(explicitAlias);
				}
				if (!string.IsNullOrEmpty(Name))
					return Database.Naming.GetAlias(Name);
				return null;
			}
		}

		public bool FixedForCloning { get; set; }

		/// <summary>
		/// Создает поле запроса на выборку.
		/// </summary>
		/// <param name="name">Имя поля, возможно с префиксом таблицы.</param>
		protected QueryField(QueryBuilder query, string name)
		{
			Query = query ?? throw new ArgumentNullException(nameof(query));
			// A query without a database is rejected here, because Alias and escaping later go
			// through Database.
			if (Query.Database == null) throw new InvalidOperationException(nameof(Database));
			Name = name;
		}

		/// <summary>
		/// Возвращает SQL-строку, сформированную на основе <see cref="Alias"/>
		/// </summary>
		protected virtual void BuildAlias(StringBuilder builder)
		{
			ThrowIfArgumentsAreNull(Database, builder);
			var alias = Alias;
			// A null or empty alias writes nothing, so the field is left without AS.
			if (!string.IsNullOrEmpty(alias))
				builder.Append(" AS ").Append(alias);
		}

		protected void ThrowIfArgumentsAreNull(DatabaseGateway database, StringBuilder builder)
		{
			if (database == null) throw new ArgumentNullException(nameof(database));
			if (builder == null) throw new ArgumentNullException(nameof(builder));
		}

		public abstract void GetSqlText(StringBuilder builder);

		public abstract void GetPostgreSqlText(StringBuilder builder);

		public abstract void GetOracleText(StringBuilder builder);
	}
}
