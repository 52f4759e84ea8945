namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;

	/// <inheritdoc cref="IEnumerable{TemporaryQueryBlockNames}"/>
	internal class TemporaryQueryBlockNamesSet : IEnumerable<TemporaryQueryBlockNames>
	{
		/// <summary>
		/// Возвращает элементы текущего набора запросов, которые автоматически
		/// были сгенерированы при создании <see cref="TemporaryQueryBlockNamesSet"/>.
		/// </summary>
		public List<TemporaryQueryBlockNames> Items { get; } = new List<TemporaryQueryBlockNames>(2);

		/// <summary>
		/// Возвращает корневой запрос, для которого был создан данный экземпляр с именами.
		/// </summary>
		public Query Query { get; }

		/// <summary>
		/// Возвращает или задаёт временную таблицу, в которой хранится
		/// первоначально построенная цифровая структура.
		/// </summary>
		public string DigitalStructureTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт временную таблицу, в которой хранятся
		/// дочерние объекты которые должны быть учтены в режиме
		/// <see cref="SearchFieldTableReader"/> {@link
		/// SelroLia.DOCs.DatabaseObjects.Gateways.Readers.SearchFieldTableReader
		/// #Execute()|если он выполняется рекурсивно.}
		/// </summary>
		public string LevelObjectsTempTable { get; private set; }

		/// <summary>
		/// Возвращает или задаёт временную таблицу, в которой хранится
		/// набор итоговых объектов.
		/// </summary>
		public string ResultsTempTable { get; private set; }

		/// <summary>
		/// Возвращает первый элемент в наборе запросов <see cref="TemporaryQueryBlockNames"/>
		/// или <see langword="null"/> если список пуст.
		/// </summary>
		public TemporaryQueryBlockNames First => Items.Count > 0 ? Items[0] : null;

		/// <summary>
		/// Позволяет создать новый экземпляр набора запросов,
		/// который будет использован для динамического создания
		/// и управления набором запросов для текущего рекурсивного {@link
		/// SelroLia.DOCs.DatabaseObjects.Gateways.Readers.SearchFieldTableReader
		/// #Execute()|обработчика SearchFieldTableReader}.
		/// </summary>
		/// <param name="query">Запрос для которого будут формироваться псевдонимы.</param>
		/// <param name="addBlockNames">Определяет, необходимо ли автоматически
		/// создать локальную пару имён.</param>
		/// <exception cref="ArgumentNullException"><paramref name="query"/> равен <see langword="null"/>.</exception>
		public TemporaryQueryBlockNamesSet(Query query, bool addBlockNames)
		{
			ArgumentsValidator.ThrowIfQueryIsNull(query);

			// The query is stored before the server switch because the Initialize methods read the
			// Query property.
			Query = query;
			// Only SQL Server and PostgreSQL are accepted here. Any other server throws, even if
			// TemporaryQueryBlockNames supports it.
			switch (query.Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					InitializeForSqlServer();
					break;

				case DatabaseServerType.PostgreSql:
					InitializeForPostgreSql();
					break;

				default:
					throw new PlatformNotSupportedException(query.Database.DatabaseServer.EnumToString());
			}

			// Runs last, after this set's own tables are named; each block created here keeps a
			// reference back to this set.
			if (addBlockNames)
			{
				CreateQueryBlockNames();
			}
		}

		#region Names Management

		/// <summary>
		/// Создаёт локальную пару имён которая поддерживает дополнительные временные таблицы.
		/// </summary>
		/// <returns>Возвращает только что созданную локальную пару имён.</returns>
		public TemporaryQueryBlockNames CreateQueryBlockNames()
		{
			// Each call creates a new block with freshly resolved names and appends it to Items,
			// so the first call becomes First.
			var names = new TemporaryQueryBlockNames(this, Query);
			Items.Add(names);
			return names;
		}

		#region Initializes

		/// <summary>
		/// Names the three tables shared by the whole set: the digital structure, the level objects
		/// and the results.
		/// </summary>
		private void InitializeForSqlServer()
		{
			DigitalStructureTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableDigitalStructure, true);
			LevelObjectsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableLevelObjects, true);
			ResultsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableResults, true);
		}

		private void InitializeForPostgreSql()
		{
			DigitalStructureTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableDigitalStructure, true);
			LevelObjectsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableLevelObjects, true);
			ResultsTempTable = Query.Table(
				ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableResults, true);
		}

		#endregion

		/// <summary>
		/// Позволяет задать временную таблицу <see cref="DigitalStructureTempTable"/>.
		/// </summary>
		/// <param name="tempTableName">Временная таблица для цифровой структуры</param>
		public void SetDigitalStructureTempTableName(string tempTableName)
		{
			// Overrides the name resolved in the constructor. The value is stored as given, with
			// no Query.Table conversion and no null check.
			DigitalStructureTempTable = tempTableName;
		}

		#endregion

		/// <summary>
		/// The typed and untyped enumerators both iterate Items in insertion order.
		/// </summary>
		IEnumerator<TemporaryQueryBlockNames> IEnumerable<TemporaryQueryBlockNames>.GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}
}
