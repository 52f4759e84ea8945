using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Вставка одной строки: INSERT INTO таблица (поля) VALUES (значения). Значения пишутся
	/// параметрами или литералами (<see cref="ValueField.GetEscapedString"/>). Возвращаемые поля
	/// (<see cref="_returningFields"/>) поддерживает не каждый поставщик.
	/// </summary>
	public abstract class InsertQuery : ValueFieldsDMLQuery
	{
		protected readonly List<string> _returningFields = new List<string>();

		protected InsertQuery(Database database, string tableName) : base(database, tableName, null)
		{
			DataAlias = Database.Naming.GetName("d");
		}

		/// <summary>
		/// Псевдоним вставляемых значений в условиях WHERE.
		/// </summary>
		public string DataAlias { get; }

		public override string Description => "INSERT " + TableName;

		/// <summary>
		/// Таблица, в которую поставщик выводит вставленные строки (OUTPUT ... INTO); null - без вывода.
		/// </summary>
		public string OutputTableName { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddReturningFieldCore(string name) => _returningFields.Add(name);

		/// <summary>
		/// INSERT INTO таблица (поля)
		/// </summary>
		protected void BuildSqlBegin(StringBuilder builder)
		{
			AppendQueryName(builder);

			builder.Append("INSERT INTO ").Append(TableName).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, f => f.Name);
			builder.Append(")\r\n");
		}

		/// <summary>
		/// VALUES (значения)
		/// </summary>
		protected void BuildSqlEnd(StringBuilder builder, SqlContext context)
		{
			builder.Append("VALUES (");
			QueryConstructor.BuildFields(builder, _fields, f => f.GetEscapedString(Database, context));
			builder.Append(')');
		}
	}
}
