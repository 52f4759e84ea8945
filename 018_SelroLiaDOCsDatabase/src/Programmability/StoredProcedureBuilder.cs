using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Resources;

namespace SelroLia.DOCs.Database.Programmability
{
	/// <summary>
	/// Класс создает строковое описание вызыва хранимой процедуры.
	/// </summary>
	public class StoredProcedureBuilder : Query
	{
		/// <summary>
		/// Инициализирует экземпляр класса <see cref="StoredProcedureBuilder"/>, указывая имя запускаемой процедуры и объект обращения к базе.
		/// </summary>
		public StoredProcedureBuilder(string procedureName, DatabaseGateway database) : base(database)
		{
			Name = procedureName;
		}

		/// <summary>
		/// Имя хранимой процедуры.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Значения входных параметров.
		/// </summary>
		public object[] Values { get; private set; }

		/// <summary>
		/// Описание текущих значений входных и входных/выходных параметров.
		/// </summary>
		public override string ShortDescription
        {
            // Only the procedure name is shown, without parameter values, so the description stays
            // short.
            get{ return "EXEC " + Name;}
        }

		/// <summary>
		/// Устанавливает значения входных параметров хранимой процедуры.
		/// </summary>
		public void SetParameters(params object[] values)
		{
			Values = values;
		}

		/// <summary>
		/// Получает текст запроса.
		/// </summary>
		public override void GetSqlText(StringBuilder builder)
        {
            // Values may still be null if SetParameters was never called; Proc receives it as is.
            builder.Append(Proc(Name, Values));
        }

        /// <summary>
		/// Получает текст запроса для Oracle.
		/// </summary>
		public override void GetOracleText(StringBuilder builder)
        {
            // Oracle shares the MsSql text, so any change to the call syntax in GetSqlText affects
            // both platforms.
            GetSqlText(builder);
        }

        /// <summary>
        ///  Получает текст запроса для PostgreSQL.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
        }
    }
}
