namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
	using System.Collections.Generic;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Database;

	/// <summary>
	/// Класс представляет набор вспомогательных имён для блока запроса
	/// который выполняет <see cref="SearchFieldTableReader"/> по рекурсии
	/// с параметром <see cref="ObjectReadersProperties.UseComplexRecursiveReader"/> = true.
	/// </summary>
	internal sealed class TemporaryQueryBlockNames
	{
		/// <summary>
		/// Возвращает набор блоков запроса для
		/// которого отвечает это семейство имён.
		/// </summary>
		public TemporaryQueryBlockNamesSet Set { get; }

		/// <summary>
		/// Возвращает запрос для которого отвечает
		/// это семейство имён.
		/// </summary>
		public Query Query { get; }

		/// <summary>
		/// Возвращает имя переменной, в которой будет храниться
		/// количество элементов на предыдущей итерации, это значение
		/// очень сильно зависит от типа конкретной БД.<para/>
		/// Формат выглядит так: [#ИмяПерменной#].<para/>
		/// В конкретной БД, это может быть, например, [@ИмяПеременной@].
		/// </summary>
		public string PreviousCountVariable { get; }

		/// <summary>
		/// Возвращает имя переменной, в которой будет храниться
		/// текущий уровень для которого выполняется запрос,
		/// это значение очень сильно зависит от типа конкретной БД.<para/>
		/// Формат выглядит так: [#ИмяПерменной#].<para/>
		/// В конкретной БД, это может быть, например, [@ИмяПеременной@].
		/// </summary>
		public string RecursionLevelVariable { get; }

		/// <summary>
		/// Возвращает или задаёт имя таблицы в БД, в которой будет храниться
		/// объекты которые подходят под условие из всех найденных объектов
		/// (без учёта настроек <see cref="ParameterGroup.RecursiveSearch"/>).<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string AppropriateObjectsTable { get; set; }

		/// <summary>
		/// Возвращает или задаёт имя таблицы в БД, в которой будет храниться
		/// объекты которые подходят под условие из всех найденных объектов
		/// текущей итерации (без учёта настроек <see cref="ParameterGroup.RecursiveSearch"/>).<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string AppropriateObjectsTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт имя временной таблицы в БД, в которой будет храниться
		/// <see cref="DatabaseObject.ID"/> {@link
		/// SelroLia.DOCs.DatabaseObjects.Gateways.Readers.SearchFieldTableReader
		/// #Execute()|существующих объектов} текущего уровня (итерации). <para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string CurrentIterationTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт имя временной таблицы в БД, в которой будет храниться
		/// <see cref="DatabaseObject.ID"/> {@link
		/// SelroLia.DOCs.DatabaseObjects.Gateways.Readers.SearchFieldTableReader
		/// #Execute()|существующих объектов} запроса до выполнения рекурсивного условия (до выполнения
		/// настройки <see cref="ParameterGroup.RecursiveSearch"/>)<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string FirstIterationTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт имя временной таблицы в БД, в которой будет храниться
		/// <see cref="DatabaseObject.ID"/> {@link
		/// SelroLia.DOCs.DatabaseObjects.Gateways.Readers.SearchFieldTableReader
		/// #Execute()|существующих объектов} обработанных объектов на предыдущей итерации<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string PreviousIterationTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт таблицу в БД, в которой учитываются найденные и обработанные
		/// ранее объекты, таким образом можно не выполнять запросы по найденным ранее объектам.<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string TraversedObjectsTable { get; set; }

		/// <summary>
		/// Возвращает или задаёт таблицу в БД, которая содержит всю конфигурацию текущего запроса.<para/>
		/// Данная таблица является общей для всего набора запросов.
		/// </summary>
		public string ConfiguredObjectsTable { get; set; }

		/// <summary>
		/// Holds the extra names set through SetAdditionalName, keyed by name; a later set with the
		/// same key overwrites the earlier value.
		/// </summary>
		private readonly Dictionary<string, string> _additionalNames = new Dictionary<string, string>(4);

		/// <summary>
		/// Позволяет создать новый экземпляр семейства имён.
		/// </summary>
		/// <param name="set">Набор имён из которого создаётся текущий экземпляр имён.</param>
		/// <param name="query">Запрос.</param>
		/// <exception cref="ArgumentNullException">Параметр <see cref="Query"/> со значением
		/// <see langword="null"/>.</exception>
		public TemporaryQueryBlockNames(TemporaryQueryBlockNamesSet set, Query query)
		{
			// The query is checked first because every name below is resolved through it; a null
			// set is accepted and simply kept.
			Query = query ?? throw new ArgumentNullException(nameof(query));
			Set = set;
			// The variable name comes from Query.Table with the temp flag, and its brackets and
			// double quotes are trimmed so that only the bare name is left for the caller to put
			// inside its own server-specific wrapping.
			PreviousCountVariable = query.Table(ObjectReadersConsts.ComplexHierarchy.Variables
				.PreviousCount, true)
				.Trim(new[] { '[', ']', '"' });
			RecursionLevelVariable = query.Table(ObjectReadersConsts.ComplexHierarchy.Variables
				.RecursionLevel, true)
				.Trim(new[] { '[', ']', '"' });

			// Each supported server takes its table names from its own constants group; any other
			// server type fails here, before any name is assigned.
			switch (query.Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					InitializeForSqlServer();
					break;

				case DatabaseServerType.Oracle:
					InitializeForOracle();
					break;

				case DatabaseServerType.PostgreSql:
					InitializeForPostgreSql();
					break;

				// Oracle is accepted here, but TemporaryQueryBlockNamesSet only accepts SQL Server
				// and PostgreSQL, so CreateQueryBlockNames never reaches this branch for Oracle.
				default:
					throw new PlatformNotSupportedException(query.Database.DatabaseServer.EnumToString());
			}
		}

		#region Initializes

		/// <summary>
		/// Assigns all seven table names in one pass, so after construction none of them is left
		/// unset for a supported server.
		/// </summary>
		private void InitializeForSqlServer()
		{
			ConfiguredObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.ConfiguredObjects, true);
			TraversedObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TraversedObjects, true);
			AppropriateObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.AppropriateObjects, true);
			AppropriateObjectsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableAppropriateObjects, true);
			CurrentIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableCurrentIteration, true);
			FirstIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableFirstIteration, true);
			PreviousIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTablePreviousIteration, true);
		}

		/// <summary>
		/// The same seven names as for SQL Server, taken from the PostgreSQL constants; the order
		/// of assignment does not matter.
		/// </summary>
		private void InitializeForPostgreSql()
		{
			ConfiguredObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.ConfiguredObjects, true);
			TraversedObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TraversedObjects, true);
			AppropriateObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.AppropriateObjects, true);
			AppropriateObjectsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableAppropriateObjects, true);
			FirstIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableFirstIteration, true);
			CurrentIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableCurrentIteration, true);
			PreviousIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTablePreviousIteration, true);
		}

		/// <summary>
		/// The same seven names as for SQL Server, taken from the Oracle constants.
		/// </summary>
		private void InitializeForOracle()
		{
			ConfiguredObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.ConfiguredObjects, true);
			TraversedObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.TraversedObjects, true);
			AppropriateObjectsTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.AppropriateObjects, true);
			AppropriateObjectsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.TempTableAppropriateObjects, true);
			FirstIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.TempTableFirstIteration, true);
			CurrentIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.TempTableCurrentIteration, true);
			PreviousIterationTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.Oracle.TempTablePreviousIteration, true);
		}

		#endregion

		#region Names Management

		/// <summary>
		/// Позволяет добавить или обновить дополнительное вспомогательное имя <paramref name="name"/>.
		/// </summary>
		/// <param name="name">Имя которое будет добавлено или обновлено.</param>
		/// <param name="value">Значение имени.</param>
		/// <param name="valueConversion">Способ конвертирования имени <paramref name="value"/>.</param>
		/// <returns>Возвращает установленное значение.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		public string SetAdditionalName(string name, string value,
			AdditionalValueConversion valueConversion = AdditionalValueConversion.AsIs)
		{
			// A null or empty key is rejected with ArgumentNullException in both cases, and this
			// happens before any conversion of the value.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// The value is converted first and then stored, so if the conversion throws, the
			// dictionary keeps its previous entry for this name. Because the indexer is used,
			// setting an existing name replaces its value.
			return _additionalNames[name] = valueConversion switch
			{
				AdditionalValueConversion.AsIs => value,
				AdditionalValueConversion.AsTempTable => Query.Table(value, true),
				AdditionalValueConversion.AsTableName => Query.Table(value, false),
				_ => throw new NotImplementedException(valueConversion.EnumToString()),
			};
		}

		/// <summary>
		/// Возвращает значение вспомогательного имени.
		/// </summary>
		/// <param name="name">Имя для которого необходимо вернуть значение.</param>
		/// <returns>Значение вспомогательного имени.</returns>
		/// <exception cref="KeyNotFoundException">Имя <paramref name="name"/> не найдено.</exception>
		public string GetAdditionalName(string name) => _additionalNames[name];

		#endregion

		/// <summary>
		/// Перечисление конвертирования устанавливаемого значения.
		/// </summary>
		public enum AdditionalValueConversion
		{
			/// <summary>
			/// Конвертировать значение во временную таблицу.
			/// </summary>
			AsTempTable = 1,
			/// <summary>
			/// Конвертировать значение в имя таблицы.
			/// </summary>
			AsTableName,
			/// <summary>
			/// Записать значение как есть, без изменений.
			/// </summary>
			AsIs = 0,
		}
	}
}
