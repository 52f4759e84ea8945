using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Контекст построения текста запроса: используются ли параметры и собранные параметры
	/// (<see cref="SqlParameter"/>), которые передаются команде вместе с текстом.
	/// </summary>
	public sealed class SqlContext
	{
		public SqlContext(bool useParameters)
		{
			UseParameters = useParameters;
		}

		/// <summary>
		/// Контекст запроса: ошибки чтения строк берутся из запроса или из настроек его базы данных.
		/// </summary>
		public SqlContext(Query query, bool useParameters)
			: this(useParameters)
		{
			Query = query;
			ReadRowErrors = query != null && (query.ReadRowErrors || query.Database.Options.ReadRowErrors);
		}

		/// <summary>
		/// Запрос, для которого строится текст (null для готового текста).
		/// </summary>
		public Query Query { get; }

		/// <summary>
		/// Значения передаются параметрами; иначе пишутся в текст литералами.
		/// </summary>
		public bool UseParameters { get; }

		/// <summary>
		/// Ошибки чтения строк результата собираются, а не прерывают чтение.
		/// </summary>
		public bool ReadRowErrors { get; set; }

		/// <summary>
		/// Читаются все наборы результата команды, а не только первый.
		/// </summary>
		public bool MultipleResult { get; set; }

		public List<SqlParameter> Parameters { get; } = new List<SqlParameter>();

		/// <summary>
		/// Добавляет параметр со следующим по порядку именем и возвращает имя для текста запроса.
		/// </summary>
		internal string AddParameter(Database database, object value, DataTypes type, bool nullable = true, int maxSize = -1)
		{
			var name = database.ParameterNaming.GetName(Parameters.Count + 1);
			Parameters.Add(new SqlParameter(name, value, type, nullable, maxSize));
			return database.ParameterNaming.GetNameForQuery(name);
		}
	}
}
