using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Caches;

namespace SelroLia.DOCs.Database.Structure
{
	public class CreateIndexQueryBuilder : StructureQuery
	{
		#region Конструкторы

		/// <inheritdoc/>
		/// <remarks>Только для использования внутри CreateIndexQueryBuilder!</remarks>
		private CreateIndexQueryBuilder(DatabaseGateway database)
			: base(database)
		{
		}

		/// <inheritdoc/>
		/// <remarks>Только для использования внутри CreateIndexQueryBuilder!</remarks>
		protected CreateIndexQueryBuilder(string indexName, string tableName, DatabaseGateway database)
			: base(database)
		{
			IndexName = indexName;
			TableName = tableName;
		}

		#endregion

		#region Методы создания CreateIndexQueryBuilder

		/// <summary>
		/// Создание индекса для локальной таблицы.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <returns>Новый объект создания индекса.</returns>
		public static CreateIndexQueryBuilder CreateTemporary(string indexName, string tableName, DatabaseGateway database)
		{
			return Create(indexName, tableName, database).ForTemporaryTable();
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание индекса.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="database">База данных.</param>
		/// <returns>Автоматический дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create(string indexName, string tableName, DatabaseGateway database)
		{
			// Factories default to skipping creation when the index exists, so rerunning a script
			// is harmless unless the flag is turned off.
			return new CreateIndexQueryBuilder(indexName, tableName, database) { SkipCreateIfIndexExists = true };
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание индекса c выражением.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="expression">Выражение для индекса.</param>
		/// <param name="database">База данных.</param>
		/// <returns>Автоматический дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create(string indexName, string tableName, string expression, DatabaseGateway database)
		{
			return new CreateIndexQueryBuilder(indexName, tableName, database)
				{
					SkipCreateIfIndexExists = true,
					Expression = expression
				};
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание однострочного индекса.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="fieldName">Название поля.</param>
		/// <param name="database">База данных.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <returns>Автоматический дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create(string indexName, string tableName, string fieldName, DatabaseGateway database, string sortOrder = "ASC")
		{
			var q = new CreateIndexQueryBuilder(indexName, tableName, database) { SkipCreateIfIndexExists = true };
			// A null or empty field name yields a builder with no key columns; columns must then
			// be added before the SQL is built.
			if (!String.IsNullOrEmpty(fieldName))
			{
				q.AddField(fieldName, sortOrder);
			}

			return q;
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание однострочного индекса.
		/// </summary>
		/// <typeparam name="TEnum">Перечислимый тип с полями.</typeparam>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="fieldName">Название поля.</param>
		/// <param name="database">База данных.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <returns>Автоматический дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create<TEnum>(string indexName, string tableName, TEnum fieldName, DatabaseGateway database,
			string sortOrder = "ASC") where TEnum : Enum
		{
			var q = new CreateIndexQueryBuilder(indexName, tableName, database) { SkipCreateIfIndexExists = true };
			q.AddField(q.Field(fieldName), sortOrder);
			return q;
		}

		/// <summary>
		/// Создание стандартного шаблона с именем по умолчанию <i>IX_{TableName}_{FieldName}</i>.
		/// </summary>
		/// <param name="table">Таблица.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="database">База данных.</param>
		/// <param name="sortOrder">Правило сортировки.</param>
		/// <param name="clustered">Кластерный.</param>
		/// <remarks>Только для дополнения.</remarks>
		public static CreateIndexQueryBuilder Create<TEnum>(ParameterGroup table, TEnum fieldName, DatabaseGateway database, string sortOrder = "ASC", bool clustered = false) where TEnum : Enum
		{
			string indexPrefix = String.Empty;
			// The prefix encodes the kind of index: CX_ for clustered, IX_ for ascending and IDX_
			// for any other order, so names differ by sort direction.
			indexPrefix = clustered ? "CX_" : sortOrder == "ASC" ? "IX_" : "IDX_";

			var q = CreateIndexTemplate(table, fieldName.EnumToString(), database, true, indexPrefix);
			q.Clustered = clustered;
			q.AddField(q.Field(fieldName), sortOrder);
			return q;
		}

		/// <summary>
		/// Создание стандартного шаблона с именем по умолчанию <i>IX_{TableName}_{FieldName}</i>.
		/// </summary>
		/// <param name="table">Таблица.</param>
		/// <param name="database">База данных.</param>
		/// <param name="sortOrder">Правило сортировки.</param>
		/// <param name="fieldName">Имя поля в перечислении.</param>
		/// <param name="clustered">Кластерный.</param>
		/// <param name="checkExistence">Проверять существование индекса.</param>
		/// <returns>Автоматический дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create<TEnum>(ParameterGroup table, TEnum fieldName, DatabaseGateway database, bool checkExistence, string sortOrder = "ASC", bool clustered = false) where TEnum : Enum
		{
			var q = Create(table, fieldName, database, sortOrder, clustered);
			q.SkipCreateIfIndexExists = checkExistence;
			return q;
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание индекса.
		/// </summary>
		/// <param name="table">Информация о таблице.</param>
		/// <param name="index">Информация об индексе.</param>
		/// <param name="database">База данных.</param>
		/// <returns>Дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create(TableInfo table, IndexInfo index, DatabaseGateway database)
		{
			return CreateIndexQueryBuilder.Create(table.Name, index, database);
		}

		/// <summary>
		/// Создание дескриптора для запроса на создание индекса.
		/// </summary>
		/// <param name="tableName">Имя таблицы с хранящимся полем.</param>
		/// <param name="index">Информация об индексе.</param>
		/// <param name="database">База данных.</param>
		/// <returns>Дескриптор создания индекса.</returns>
		public static CreateIndexQueryBuilder Create(string tableName, IndexInfo index, DatabaseGateway database)
		{
			var query = new CreateIndexQueryBuilder(database)
				{
					SkipCreateIfIndexExists = true
				};
			query.TableName = query.Table(tableName);

			AddIndexInfo(query, index);

			return query;
		}

		private static void AddIndexInfo(CreateIndexQueryBuilder query, IndexInfo index)
		{
			// An unnamed IndexInfo leaves IndexName null, which disables the existence checks and
			// cache registration.
			if (!String.IsNullOrEmpty(index.Name))
			{
				string preparedIndexName =
					DbSystemObjectsNameFactory.PrepareDatabaseEntityNameWithSuffix(
						query.Database.DatabaseServer,
						query.Database.ServerVersion,
						index.Name);

				// FullIndexName keeps the unshortened name, while IndexName holds the
				// server-prepared and quoted form used in SQL.
				query.FullIndexName = index.Name;
				query.IndexName = query.Constraint(preparedIndexName);
			}

			query._unique = index.Unique;
			query.Clustered = index.Clustered;

			foreach (IndexFieldInfo ix in index.Fields)
			{
				query.AddField(ix);
			}

			if (!index.IncludedFields.IsNullOrEmpty())
			{
				query.AddIncludeFields(index.IncludedFields.Select(ix => ix.FieldName).ToArray());
			}
		}

		/// <summary>
		/// Указать, что создается индекс для локальной таблицы
		/// </summary>
		/// <param name="isTemporaryTable">Является ли таблица локальной.</param>
		/// <returns>Объект создания индекса.</returns>
		public CreateIndexQueryBuilder ForTemporaryTable(bool isTemporaryTable = true)
		{
			IsTemporaryTable = isTemporaryTable;
			return this;
		}
		public bool IsTemporaryTable
		{
			get;
			set;
		}

		/// <summary>
		/// Создание стандартного шаблона.
		/// </summary>
		/// <param name="table">Таблица.</param>
		/// <param name="templateName">Имя шаблона, зависит от полей для группировки, как правило, одно и тоже.</param>
		/// <remarks>Это конструктор шаблонов.</remarks>
		/// <param name="database">База данных</param>
		/// <param name="indexPrefix">Префикс для создаваемого индекса</param>
		/// <param name="checkExistence">Проверять существование индекса.</param>
		/// <returns></returns>
		public static CreateIndexQueryBuilder CreateIndexTemplate(ParameterGroup table, string templateName, DatabaseGateway database, 
			bool checkExistence = true, string indexPrefix = "IX_")
		{
			var query = new CreateIndexQueryBuilder(database) { SkipCreateIfIndexExists = checkExistence };

			var name = DbSystemObjectsNameFactory.GenerateIndexName(database, table, templateName, true, indexPrefix);
			query.IndexName = query.Constraint(name);

			query.TableName = query.Table(table);
			return query;
		}

		/// <summary>
		/// Создание стандартного шаблона с именем для уникального индекса <i>UK_{TableName}_{FieldName}</i>.
		/// </summary> 
		public static CreateIndexQueryBuilder CreateUniqueTempate(ParameterGroup parameterGroup, string templateName, DatabaseGateway database, bool checkExistence = true)
		{
			// CreateIndexTemplate already sets TableName this way, so this assignment repeats it.
			var q = CreateIndexTemplate(parameterGroup, templateName, database, checkExistence, "UK_");
			q.TableName = q.Table(parameterGroup);
			q._unique = true;
			return q;
		}

		/// <summary>
		/// Создание нового объекта создания уникального индекса.
		/// </summary>
		/// <typeparam name="TEnum">Перечислимый тип с полями.</typeparam>
		/// <param name="parameterGroup">Таблица. Для формирования имени по умолчанию.</param>
		/// <param name="fieldName">Имя поля в перечислении.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <param name="database">База данных</param>
		/// <returns>Объект создания уникального индекса.</returns>
		public static CreateIndexQueryBuilder CreateUnique<TEnum>(ParameterGroup parameterGroup, TEnum fieldName, DatabaseGateway database, string sortOrder = "ASC") where TEnum : Enum
		{
			return CreateUnique(parameterGroup, fieldName.EnumToString(), database, true, sortOrder);
		}

		/// <summary>
		/// Создание нового объекта создания уникального индекса.
		/// </summary>
		/// <typeparam name="TEnum">Перечислимый тип с полями.</typeparam>
		/// <param name="parameterGroup">Таблица. Для формирования имени по умолчанию.</param>
		/// <param name="fieldName">Имя поля в перечислении.</param>
		/// <param name="database">База данных</param>
		/// <param name="checkExistence">Проверять существование индекса.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <returns>Объект создания уникального индекса.</returns>
		public static CreateIndexQueryBuilder CreateUnique<TEnum>(ParameterGroup parameterGroup, TEnum fieldName, DatabaseGateway database,
			bool checkExistence, string sortOrder = "ASC") where TEnum : Enum
		{
			return CreateUnique(parameterGroup, fieldName.EnumToString(), database, checkExistence, sortOrder);
		}

		/// <summary>
		/// Создание нового объекта создания уникального индекса.
		/// </summary>
		/// <param name="parameterGroup">Таблица. Для формирования имени по умолчанию.</param>
		/// <param name="fieldName">Имя поля в перечислении.</param>
		/// <param name="database">База данных</param>
		/// <param name="checkExistence">Проверять существование индекса.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <returns>Объект создания уникального индекса.</returns>
		public static CreateIndexQueryBuilder CreateUnique(ParameterGroup parameterGroup,
			string fieldName, DatabaseGateway database, bool checkExistence, string sortOrder = "ASC")
		{
			var q = CreateUniqueTempate(parameterGroup, fieldName, database, checkExistence);
			q.AddField(q.Field(fieldName), sortOrder);
			return q;
		}

		#endregion

		#region Свойства

		public override string ShortDescription => "CREATE " + (Clustered ? "CLUSTERED " : "") + (_unique ? "UNIQUE " : "") + "INDEX " + IndexName + " ON TABLE " + TableName;

		/// <summary>
		/// Полный имя создаваемого индекса.
		/// </summary>
		public string FullIndexName
		{
			get;
			set;
		}

		/// <summary>
		/// Имя создаваемого индекса.
		/// </summary>
		public string IndexName
		{
			get;
			set;
		}

		/// <summary>
		/// Имя таблицы, в которой создается индекс.
		/// </summary>
		public string TableName
		{
			get;
			set;
		}

		/// <summary>
		/// Кластерный индекс.
		/// </summary>
		public bool Clustered
		{
			get;
			set;
		}

		/// <summary>
		/// Булевое выражение(выражения) создаваемого индекса.
		/// </summary>
		public string Expression
		{
			get;
			set;
		}

		/// <summary>
		/// Пропустить создание если индекс уже существует.
		/// </summary>
		public bool SkipCreateIfIndexExists
		{
			get;
			set;
		}

		/// <summary>
		/// Показать предупреждение о существовании индекса.
		/// </summary>
		/// <seealso cref="IsIndexExists"/>
		public bool ShowIndexExistsAssert { get; set; } = true;

		/// <summary>
		/// Количество полей для составного индекса.
		/// </summary>
		public int FieldsCount => _fields.Count;

		#region Fields

		private readonly List<Tuple<string, string>> _fields = new List<Tuple<string, string>>(3);
		private readonly List<string> _including = new List<string>(3);
		private bool _unique;
		#endregion

		#endregion

		#region Методы

		/// <summary>
		/// Добавление полей в составной индекс по полям в перечислении <paramref name="fieldNameItems"/>.
		/// </summary>
		/// <param name="fieldNameItems">Перечисление с полями.</param>
		public CreateIndexQueryBuilder AddFields<TEnum>(params TEnum[] fieldNameItems)
			where TEnum : Enum
		{
			return AddFields(fieldNameItems.Select(x => x.EnumToString()));
		}	

		/// <summary>
		/// Добавление полей в составной индекс по полям в перечислении <paramref name="fieldNames"/>.
		/// </summary>
		/// <param name="fieldNames">Имена полей.</param>
		public CreateIndexQueryBuilder AddFields(IEnumerable<string> fieldNames)
		{
			return AddFields(fieldNames, true);
		}

		/// <summary>
		/// Добавление полей в составной индекс по полям в перечислении <paramref name="fieldNames"/>.
		/// </summary>
		/// <param name="fieldNames">Имена полей.</param>
		/// <param name="needPrepareFieldNames">Необходимость предварительно подготовить код полей для OSQL;
		/// если значение <see langword="true"/>, то метод <c>Field</c> будет вызван для всех полей,
		/// иначе имена полей будут использоваться как есть</param>
		public CreateIndexQueryBuilder AddFields(IEnumerable<string> fieldNames, bool needPrepareFieldNames)
		{
			if (fieldNames != null)
			{
				foreach (string fieldName in fieldNames)
				{
					AddField(fieldName, needPrepareFieldName: needPrepareFieldNames);
				}
			}

			return this;
		}

		public void AddIncludeFields<TEnum>(params TEnum[] fieldNameItems)
			where TEnum : Enum
		{
			AddIncludeFields(fieldNameItems?.Select(x => x.EnumToString()).ToArray());
		}

		public void AddIncludeFields(params string[] fieldNames)
		{
			// An empty or null array throws here, while the Enum[] overload below returns quietly
			// on null.
			if (fieldNames.IsNullOrEmpty())
				throw new ArgumentNullException(nameof(fieldNames));

			foreach (var fieldName in fieldNames)
			{
				AddField(fieldName, string.Empty, false);
			}
		}

		public void AddIncludeFields(params Enum[] fieldNames)
		{
			if (fieldNames == null)
				return;

			foreach (var fieldName in fieldNames)
			{
				AddField(fieldName.EnumToString(), string.Empty, false);
			}
		}

		/// <summary>
		/// Добавление очередного поля в составной индекс.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <param name="keyField">Ключевое поле (при ложной следует Including).</param>
		/// <param name="needPrepareFieldName">Необходимость предварительно подготовить код поля для OSQL; 
		/// если значение <see langword="true"/>, то метод <c>Field</c> будет вызван для имени поля,
		/// иначе имя поля будет использоваться как есть</param>
		public CreateIndexQueryBuilder AddField(string fieldName, string sortOrder = "ASC", bool keyField = true, bool needPrepareFieldName = true)
		{
			// Trailing ASC/DESC markers and parentheses are removed so a name like "Name DESC"
			// does not get a second order; the order always comes from sortOrder.
			var newFieldName = TrimSortOrder(fieldName).RemoveParentheses();
			if (needPrepareFieldName)
			{
				newFieldName = Field(newFieldName);
			}
			// Key columns keep their order and sort direction; non-key columns go to the INCLUDE
			// list in the order they were added.
			if (keyField)
				_fields.Add(new Tuple<string, string>(newFieldName, sortOrder));
			else _including.Add(newFieldName);

			return this;
		}

		/// <summary>
		/// Отсечение завершающих признаков сортировки ASC и DESC у имени поля.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <returns>Имя поля без признака сортировки.</returns>
		private static string TrimSortOrder(string fieldName)
		{
			// The check is recursive and case-insensitive, so "Field DESC ASC" becomes "Field"
			// (trailing spaces included). Only a marker separated by a space is cut.
			var trimmed = fieldName.TrimEnd();
			if (trimmed.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
				return TrimSortOrder(trimmed.Substring(0, trimmed.Length - 4));

			if (trimmed.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase))
				return TrimSortOrder(trimmed.Substring(0, trimmed.Length - 5));

			return trimmed;
		}

		/// <summary>
		/// Добавление очередного поля в составной индекс.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="sortOrder">Тип сортировки, возрастание - ASC, убывание - DESC.</param>
		/// <param name="keyField">Ключевое поле.</param>
		/// <typeparam name="TEnum">Класс с константами-полями.</typeparam>
		public void AddField<TEnum>(TEnum fieldName, string sortOrder = "ASC", bool keyField = true)
			where TEnum : Enum
		{
			AddField(Field(fieldName), sortOrder, keyField);
		}

		/// <summary>
		/// Добавление очередного поля в составной индекс.
		/// </summary>
		/// <param name="indexFieldInfo">Поле для <see cref="IndexInfo.Fields"/>.</param>
		private void AddField(IndexFieldInfo indexFieldInfo)
		{
			// An empty sort order from IndexInfo defaults to ascending.
			AddField(indexFieldInfo.FieldName, String.IsNullOrEmpty(indexFieldInfo.SortOrder) ? "ASC" : indexFieldInfo.SortOrder);
		}

		/// <summary>
		/// Проверка существования индекса.
		/// </summary>
		/// <see cref="SkipCreateIfIndexExists"/>
		/// <returns><b>True</b> - если индекса пропускается из-за существования индекса, <b>false</b> - если создаваемый индекс не существует.</returns>
		public bool IsIndexExists()
		{
			// Without skipping or without a name there is nothing to look up, so the index is
			// reported as absent and creation proceeds.
			if (!SkipCreateIfIndexExists || String.IsNullOrEmpty(IndexName))
				return false;

			if (!InternalIsIndexExists())
				return false;

			string text = String.Format(Strings.Texts.IndexAlreadyExists,
				nameof(CreateIndexQueryBuilder), TableName, IndexName);

			NLog.Extensions.NLogHelper.Log.Warn(text);

			return true;
		}

		private bool InternalIsIndexExists()
		{
			// ReSharper disable once MergeSequentialChecks
			if (!_unique && DatabaseObjectExistQueries.CheckIndexExistsQuery(Database, TableName, IndexName))
			{
				return true;
			}

			if (_unique && DatabaseObjectExistQueries.CheckConstraintExists(Database, TableName, IndexName))
			{
				return true;
			}

			// A clustered index on Oracle may already exist as a primary key named from the index
			// name with underscores removed, so that constraint is checked too.
			if (Clustered && Database.DatabaseServer == DatabaseServerType.Oracle && IsOracleNewPrimaryKeyExists())
			{
				return true;
			}

			return false;
		}

		private bool IsOracleNewPrimaryKeyExists()
		{
			// For example, IndexName "CX_DOC_ID" is checked as constraint "PK_CXDOCID".
			string indexName = "PK_" + IndexName.Replace("_", "");

			return DatabaseObjectExistQueries.CheckConstraintExists(Database, TableName, indexName);
		}

		public override void GetSqlText(StringBuilder builder)
		{
			// On SQL Server the existence guard is part of the statement itself. The brackets are
			// stripped because sys.indexes stores the bare name, so the quoted name from
			// Constraint would never match.
			if (SkipCreateIfIndexExists && !String.IsNullOrEmpty(IndexName))
			{
				builder.AppendFormat(
					"IF NOT EXISTS(SELECT [object_id] FROM [sys].[indexes] WHERE [name] = '{0}')",
					IndexName.Trim('[', ']'));
				builder.AppendLine();
			}
			BuildCreateIndexQuery(builder);
		}

		/// <summary>
		/// PostgreSQL gets no IF NOT EXISTS prefix here; BuildCreateIndexQuery adds it inside the
		/// CREATE INDEX statement when skipping is enabled and a name is set.
		/// </summary>
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			BuildCreateIndexQuery(builder);
			builder.Append(" ; ");
		}

		/// <inheritdoc/>
		public override object ExecutePostgreSql(ExecuteType type)
		{
			// On PostgreSQL, execution first checks the catalog and returns 0 without running the
			// statement when the index is already there and skipping is enabled.
			if (IsIndexExists())
				return 0;

			return base.ExecutePostgreSql(type);
		}

		/// <summary>
		/// Oracle has no IF NOT EXISTS for indexes, so the statement is run directly and failures
		/// are interpreted afterwards.
		/// </summary>
		public override object ExecuteOracle(ExecuteType type)
		{
			var builder = new StringBuilder();
			GetOracleText(builder);
			try
			{
				return Database.ExecuteNonQuery(builder.ToString());
			}
			catch (Exception ex)
			{
				// ORA-01408: такой список столбцов уже был индексирован. 
				// Фиктивное исключение
				if (ex.Message.Contains("ORA-01408"))
				{
					NLog.Extensions.NLogHelper.Log.Warn(ex.Message);
					return 0;
				}

				// With skipping enabled, any other Oracle error is reported as 0 affected rows
				// only when the index is found to exist.
				if (SkipCreateIfIndexExists && IsIndexExists())
				{
					return 0;
				}

				throw;
			}
		}

		/// <summary>
		/// Пропустить создание, если индекс уже существует.
		/// </summary>
		/// <param name="skipCreateIfIndexExists">Пропустить создание, если индекс уже существует.</param>
		/// <returns>Объект создания индекса.</returns>
		public CreateIndexQueryBuilder SetSkipCreateIfIndexExists(bool skipCreateIfIndexExists)
		{
			SkipCreateIfIndexExists = skipCreateIfIndexExists;
			return this;
		}

		/// <summary>
		/// Показать предупреждение о существовании индекса.
		/// </summary>
		/// <param name="showIndexExistsAssert">Показать предупреждение о существовании индекса.</param>
		/// <returns></returns>
		public CreateIndexQueryBuilder SetShowIndexExistsAssert(bool showIndexExistsAssert)
		{
			ShowIndexExistsAssert = showIndexExistsAssert;
			return this;
		}

		public CreateIndexQueryBuilder SetUnique(bool isUnique)
		{
			_unique = isUnique;
			return this;
		}

		/// <summary>
		/// On Oracle a unique index is created as a UNIQUE table constraint, not as CREATE UNIQUE
		/// INDEX. Included columns and Expression are ignored on this path.
		/// </summary>
		public override void GetOracleText(StringBuilder builder)
		{
			if (_unique)
			{
				builder.Append("ALTER TABLE ");
				builder.Append(TableName);

				// Without a name, Oracle generates the constraint name itself, as in ALTER TABLE T
				// ADD UNIQUE(A, B).
				builder.Append(" ADD");
				if (!String.IsNullOrEmpty(IndexName))
				{
					builder.Append(" CONSTRAINT ");
					builder.Append(IndexName);
				}
				builder.Append(" UNIQUE(");
				builder.Append(_fields.Select(t => t.Item1).Join(", "));
				builder.Append(')');
			}
			else
			{
				BuildCreateIndexQuery(builder);
			}
		}

		private void BuildCreateIndexQuery(StringBuilder builder)
		{
			bool hasExpression = !String.IsNullOrEmpty(Expression);
			bool noIndexName = String.IsNullOrEmpty(IndexName);
			bool isOracle = DatabaseServer == DatabaseServerType.Oracle;
			bool isPostgreSql = DatabaseServer == DatabaseServerType.PostgreSql;

			builder.Append("CREATE ");
			if (_unique)
			{
				builder.Append("UNIQUE ");
			}
			// CLUSTERED is emitted only for SQL Server; on other servers the flag affects only the
			// naming prefix and the Oracle primary-key check.
			if (DatabaseServer == DatabaseServerType.SqlServer && Clustered)
			{
				builder.Append("CLUSTERED ");
			}
			builder.Append("INDEX ");

			// IF NOT EXISTS needs an index name, so an unnamed index on PostgreSQL is always
			// attempted.
			if (isPostgreSql && SkipCreateIfIndexExists && !noIndexName)
			{
				builder.Append(" IF NOT EXISTS ");
			}

			if (!noIndexName)
			{
				builder.Append(IndexName);
				builder.Append(' ');
			}

			// On Oracle the included columns are appended to the key list as ascending key
			// columns, because the INCLUDE clause is only emitted for SQL Server and PostgreSQL.
			// This mutates _fields, so building the text twice on Oracle appends the included
			// columns a second time.
			if (isOracle && _including.Count > 0)
			{
				_including.ForEach(i => _fields.Add(new Tuple<string, string>(i, "ASC")));
			}
			string tableName = TableName;
			// PostgreSQL uses an explicit btree method for column lists; expression indexes are
			// written without USING.
			string using_string = (isPostgreSql && !hasExpression) ? "USING btree" : String.Empty;

			// Oracle names are qualified with the upper-cased connection user as schema. Temporary
			// tables keep their raw name elsewhere because Table would reformat it as a regular
			// table.
			if (isOracle)
			{
				tableName = OracleExtensions.AddSchema(Database.UserName.ToUpper(CultureInfo.CurrentCulture), tableName);
			}
			else if (!IsTemporaryTable)
			{
				tableName = Table(tableName);
			}

			// An expression replaces the column list only on PostgreSQL; on other servers
			// Expression is ignored and _fields is used.
			if (isPostgreSql && hasExpression)
			{
				builder.AppendFormat("ON {0} ({1})", tableName, Expression);
			}
			else
			{
				// Trim drops the trailing space when a column has an empty sort order.
				builder.AppendFormat("ON {0} {1} ({2})", tableName, using_string, _fields.Select(t => (t.Item1 + " " + t.Item2).Trim()).Join(", "));

				// Included columns are silently dropped when the server feature is not supported.
				// Any server other than SQL Server or PostgreSQL reaching this point throws.
				if (Database.Features.IsSupported_IncludeInIndexes && _including.Count > 0)
				{
					switch (DatabaseServer)
					{
						case DatabaseServerType.SqlServer:
						case DatabaseServerType.PostgreSql:
							builder.AppendFormat(" INCLUDE ({0})", _including.Join(", "));
							break;
						default:
							throw new NotSupportedException(DatabaseServer.ToString());
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// After execution the index is recorded in the cache as existing, even when execution
		/// returned 0 because it was skipped or the Oracle error was swallowed.
		/// </summary>
		internal override void AfterExecution(object executeResult)
		{
			if (!string.IsNullOrEmpty(IndexName))
			{
				TableIndexExistsCache.Instance.SetIndexExists(this.Database, this.TableName, this.IndexName, true);
			}
		}
	}
}
