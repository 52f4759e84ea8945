using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Escaping;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database
{
	/// <summary>  
	/// Подбор имён таблиц и столбцов базы данных.  
	/// </summary>
	public abstract class DatabaseNamePickup
	{
		#region Поля и константы

		#region Параметры

		private const string _columnCaption = "Caption";

		private const string _columnFieldName = "FieldName";

		private const string _columnGroupId = "GroupID";

		private const string _columnPrimaryKey = "PK";

		#endregion

		#region Таблицы

		private const string _tableLogData = "LogDataTableName";

		private const string _tableParameterGroups = "ParameterGroups";

		private const string _tableParameters = "Parameters";

		private const string _tableTableName = "TableName";

		private const string _unsupportedTableTypeException = "Unsupported table type";

		#endregion

		#region Поиск имен

		private const string _numericRegExpBase = "_[0-9]+";

		#endregion

		private static readonly string _equal = OperationType.Equal.GetOperation();

		private static readonly string _notEqual = OperationType.NotEqual.GetOperation();

		private readonly SystemFunctions _systemFunctions;

		#endregion

		#region Свойства

		/// <summary>  
		/// Свойство Naming.  
		/// </summary>
		protected DatabaseNaming Naming => this.DatabaseGateway.Naming;

		/// <summary>  
		/// Свойство DatabaseGateway.  
		/// </summary>
		protected DatabaseGateway DatabaseGateway { get; }

		#endregion

		#region Конструктор

		/// <summary>  
		/// Инициализирует новый экземпляр класса «DatabaseNamePickup».  
		/// </summary>
		/// <param name="databaseGateway">  
		/// Параметр databaseGateway.  
		/// </param>
		/// <exception cref="ArgumentNullException">  
		/// «databaseGateway» — задан ссылкой на пустое значение.  
		/// </exception>
		protected DatabaseNamePickup(DatabaseGateway databaseGateway)
		{
			this.DatabaseGateway = databaseGateway ?? throw new ArgumentNullException(nameof (databaseGateway));
			this._systemFunctions = this.DatabaseGateway.SystemFunctions;
		}

		#endregion

		#region Операторы

		/// <summary>  
		/// Проверка, используется ли имя таблицы системной таблицей.  
		/// </summary>  
		/// <param name="tableName">  
		/// Параметр tableName.  
		/// </param>  
		/// <returns>  
		/// true, если имя используется системной таблицей; в противном случае - false.  
		/// </returns>  
		public abstract bool IsTableNameUsedForSystemTable(string tableName);

		#endregion

		#region Методы для работы с названиями таблиц и полей

		/// <summary>
		/// Проверка занятости имени столбца в базе данных.
		/// </summary>
		/// <param name="columnName">
		/// Проверяемое имя столбца.
		/// </param>
		/// <param name="parameterInfo">
		/// Параметры.
		/// </param>
		/// <param name="saveNewParameter">
		/// Сохранить новый параметр.
		/// </param>
		/// <param name="checkFieldNameOnly">
		/// Проверить только имя столбца в таблице БД.
		/// </param>
		/// <returns>
		/// true, если имя уже используется; в противном случае - false.
		/// </returns>
		public bool IsColumnNameOccupied(
			string columnName,
			ParameterInfo parameterInfo,
			bool saveNewParameter = true,
			bool checkFieldNameOnly = true
		)
		{
			// Looks up rows in the Parameters table only; the name counts as occupied when any
			// matching row exists, since only the first scalar is checked.
			SelectQueryBuilder selectParameterInfo = SelectQueryBuilder.Create(
					this.Naming.GetTableName(_tableParameters),
					this.DatabaseGateway);

			string lowerFieldName = this._systemFunctions.Lower(this.Naming.GetFieldName(_columnFieldName));

			string pk = this.Naming.GetFieldName(_columnPrimaryKey);

			// Lower-cased and escaped at up to 100 characters so it compares against the lowered
			// FieldName column; the value is reused by both the single term and the OR block.
			string fieldName = (string)selectParameterInfo.Escape(columnName.ToLower(), 100);
			// Every term is joined by AND: same group, optionally not this parameter's own row,
			// and optionally the field name.
			_ = selectParameterInfo
					.AddField(pk)
					.WithTerm(
							this.Naming.GetFieldName(_columnGroupId),
							_equal,
							this.DatabaseGateway.Escape(parameterInfo.GroupId),
							LogicalOperatorType.And
					).WithTermIf(
							!saveNewParameter,
							pk,
							_notEqual,
							() => selectParameterInfo.Escape(((PrimaryKey)parameterInfo.Key).Id),
							LogicalOperatorType.And
					).WithTermIf(
							checkFieldNameOnly,
							lowerFieldName,
							_equal,
							() => fieldName,
							LogicalOperatorType.And);

			// In the wider check a clash on either the field name or the caption counts, so both
			// go into one OR block added to the AND chain.
			if (!checkFieldNameOnly)
			{
				var columnNameBlock = selectParameterInfo.Where.AddBlock(LogicalOperatorType.Or, string.Empty, string.Empty);
				columnNameBlock.AddTerm(lowerFieldName, _equal, fieldName);
				columnNameBlock.AddTerm(this.Naming.GetFieldName(_columnCaption), _equal, selectParameterInfo.Escape(parameterInfo.Caption, 255));
			}

			// A null scalar means no row matched; any returned key means the name is taken.
			object foundKey = selectParameterInfo.ExecuteScalar(false);
			return foundKey != null;
		}

		/// <summary>
		/// Установить, занято ли имя таблицы.
		/// </summary>
		/// <param name="tableName">
		/// Проверяемое имя таблицы.
		/// </param>
		/// <param name="parameterGroupId">
		/// Id группы параметров.
		/// </param>
		/// <param name="tableType">
		/// Тип таблицы...
		/// </param>
		/// <returns>
		/// true, если имя уже используется; в противном случае - false.
		/// </returns>
		public bool IsTableNameOccupied(string tableName, int parameterGroupId, TableType tableType)
		{
			// Positive results come from parameter groups; zero or less means no group holds the
			// name, so system tables decide.
			int tableNameOccupiedId = this.TableNameOccupiedInParameterGroups(tableName, parameterGroupId, tableType);
			if (tableNameOccupiedId > 0)
			{
				// A name held only by the same group is not a clash, but int.MaxValue (the same
				// group using it for the other table kind) never equals a real id and counts as
				// taken.
				return tableNameOccupiedId != parameterGroupId;
			}

			return this.IsTableNameUsedForSystemTable(tableName);
		}

		/// <summary>
		/// Определить группу параметров, занявшую имя таблицы.
		/// </summary>
		/// <param name="tableName">
		/// Имя таблицы.
		/// </param>
		/// <param name="parameterGroupId">
		/// Id группы параметров.
		/// </param>
		/// <param name="tableType">
		/// Тип таблицы...
		/// </param>
		/// <returns>
		/// Id группы параметров, занявшей данное имя. Если результат больше 0
		/// и не равен parameterGroupId, то имя таблицы занято, в противном
		/// случае - нет. Если результат равен int.MaxValue, то имя занимается
		/// другой таблицей той же группы параметров.
		/// </returns>
		protected int TableNameOccupiedInParameterGroups(
			string tableName,
			int parameterGroupId,
			TableType tableType)
		{
			string tableParameterGroups = this.Naming.GetTableName(_tableParameterGroups);

			string pk = this.Naming.GetFieldName(_columnPrimaryKey);

			string tableNameFieldName = this.Naming.GetFieldName(_tableTableName);

			string datalogTableFieldName = this.Naming.GetFieldName(_tableLogData);

			string tableNameForDb = DatabaseGateway.Escape(tableName).Value;

			// First query: any other group (or any group when the id is not positive) whose main
			// or log table already has this name.
			var checkTableNameSelect = SelectQueryBuilder.Create(tableParameterGroups, this.DatabaseGateway)
					.AddField(pk)
					.WithTermIf(
						parameterGroupId > 0,
						pk,
						_notEqual,
						() => parameterGroupId,
						LogicalOperatorType.And);
			// The inverted block holds the two name comparisons joined by OR, so the name matches
			// in either column.
			var expressionBlock = checkTableNameSelect.Where.AddBlockInversed("");
			expressionBlock.LogicalOperator = LogicalOperatorType.Or;
			expressionBlock.AddStringComparison(tableNameFieldName, _equal, tableNameForDb, true);
			expressionBlock.AddStringComparison(datalogTableFieldName, _equal, tableNameForDb, true);
			checkTableNameSelect.Top = 1;
			int result = checkTableNameSelect.ExecuteInt(false);

			// Without a real group id there is nothing more to check; a positive result already
			// names the group that holds the name.
			if (parameterGroupId <= 0 || result > 0)
			{
				return result;
			}

			// Checked before the further queries so an unsupported type fails before any more
			// database work.
			switch (tableType)
			{
				case TableType.Reference:
				case TableType.LogDataChange:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(tableType), tableType.EnumToString(),
							_unsupportedTableTypeException);
			}

			// Second query: inside this same group, the name is already used by the other table
			// kind (a reference table name clashing with the log column, and the other way round).
			checkTableNameSelect = SelectQueryBuilder.Create(tableParameterGroups, this.DatabaseGateway)
					.AddField(pk).WithTerm(pk, _equal, this.DatabaseGateway.Escape(parameterGroupId), LogicalOperatorType.And);
			switch (tableType)
			{
				case TableType.Reference:
					checkTableNameSelect.Where.AddStringComparison(datalogTableFieldName, _equal, tableNameForDb, true);
					break;
				case TableType.LogDataChange:
					checkTableNameSelect.Where.AddStringComparison(tableNameFieldName, _equal, tableNameForDb, true);
					break;
				default:
					// Просто, чтобы убрать предупреждение.
					throw new NotSupportedException(tableType.ToString());
			}

			checkTableNameSelect.Top = 1;
			result = checkTableNameSelect.ExecuteInt(false);
			if (result > 0)
			{
				// Sentinel meaning the group's other table already uses the name; callers treat it
				// as occupied.
				return int.MaxValue;
			}

			// Third query: the same group already uses the name for this very table kind, which
			// returns the group's own id and so is not a clash for the caller.
			checkTableNameSelect = SelectQueryBuilder.Create(tableParameterGroups, this.DatabaseGateway)
					.AddField(pk).WithTerm(pk, _equal, parameterGroupId, LogicalOperatorType.And);
			switch (tableType)
			{
				case TableType.Reference:
					checkTableNameSelect.Where.AddStringComparison(tableNameFieldName, _equal, tableNameForDb, true);
					break;
				case TableType.LogDataChange:
					checkTableNameSelect.Where.AddStringComparison(datalogTableFieldName, _equal, tableNameForDb, true);
					break;
				default:
					// Просто, чтобы убрать предупреждение.
					throw new NotSupportedException(tableType.ToString());
			}

			checkTableNameSelect.Top = 1;
			result = checkTableNameSelect.ExecuteInt(false);
			return result;
		}

		/// <summary>
		/// Найти последний использованный номер в имени таблицы.
		/// </summary>
		/// <param name="tableName">
		/// Базовое имя таблицы.
		/// </param>
		/// <returns>
		/// Если имена таблиц с таким перфиксом уже используются
		/// наибольший номер, примененный к *таблице*, если больше 0, иначе 0.
		/// Для имен таблиц, не имеющих номера, номер 0.
		/// </returns>
		public int GetLastUsedNumberInTableName(string tableName)
		{
			string tableParameterGroups = this.Naming.GetTableName(_tableParameterGroups);

			string tableNameFieldName = this.Naming.GetFieldName(_tableTableName);

			string datalogTableFieldName = this.Naming.GetFieldName(_tableLogData);

			// Takes the maximum of the numeric suffix after "name_": substring starts at length +
			// 2 because SQL positions start at 1 and the underscore is skipped. For "doc" and
			// "doc_12" the substring starts at 5 and yields 12.
			var checkTableNameSelect = SelectQueryBuilder.Create(tableParameterGroups, this.DatabaseGateway)
					.AddField(this._systemFunctions.Max(
						this.DatabaseGateway.SystemFunctions.CastToInt32(
								this.DatabaseGateway.SystemFunctions.Substr(tableNameFieldName, tableName.Length + 2, 128))));

			// Each server gets its own filter so that only names with a purely numeric suffix
			// reach the integer cast; other server types get no filter.
			switch (this.DatabaseGateway.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					this.AddWhereToSqlServerExpression(checkTableNameSelect, tableNameFieldName, datalogTableFieldName, tableName);
					break;
				case DatabaseServerType.PostgreSql:
					this.AddWhereToPostgreSqlExpression(checkTableNameSelect, tableNameFieldName, datalogTableFieldName, tableName);
					break;
				case DatabaseServerType.Oracle:
					this.AddWhereToOracleExpression(checkTableNameSelect, tableName);
					break;
			}

			// MAX over no rows gives no value; results below zero are raised to 0, so a series
			// with no numbered names starts at 0.
			return Math.Max(checkTableNameSelect.ExecuteInt(false), 0);
		}

		private void AddWhereToSqlServerExpression(
			SelectQueryBuilder checkTableNameSelect,
			string tableNameFieldName,
			string datalogTableFieldName,
			string tableName
		)
		{
			checkTableNameSelect.Where.LogicalOperator = LogicalOperatorType.Or;
			this.AddWhereBlockToSqlServerExpression(checkTableNameSelect, tableNameFieldName, tableName);
		}

		private void AddWhereBlockToSqlServerExpression(
			SelectQueryBuilder checkTableNameSelect,
			string datalogTableFieldName,
			string tableName
		)
		{
			string operation = "LIKE";
			// '!' is declared as the LIKE escape, so "!_" matches a literal underscore instead of
			// any single character.
			string expression = @"!_%";

			var baseNameBlock = checkTableNameSelect.Where.AddBlock(LogicalOperatorType.And, string.Empty, string.Empty);
			baseNameBlock.AddStringComparison(datalogTableFieldName, operation, this.DatabaseGateway.Escape(tableName + expression).Value + @" ESCAPE '!'", true);
			operation = "NOT LIKE";
			// Drops names with a non-digit after the underscore, so "doc_1a" cannot break the
			// integer cast.
			expression = "!_%[^0-9]%";
			baseNameBlock.AddStringComparison(datalogTableFieldName, operation, this.DatabaseGateway.Escape(tableName + expression).Value + @" ESCAPE '!'", true);
		}

		private void AddWhereToPostgreSqlExpression(
			SelectQueryBuilder checkTableNameSelect,
			string tableNameFieldName,
			string datalogTableFieldName,
			string tableName
		)
		{
			// TableName ~ '^прмтр_[0-9]+$'
			var regularExpressionOperation = this.DatabaseGateway.GetOperation(OperationType.MatchMask, ParameterTypeId.VarChar, true);
			// Anchored at both ends so only the base name, an underscore and digits match, for
			// example "doc_7" but not "doc_7x" or "mydoc_7".
			string regularExpression = (string)checkTableNameSelect.Escape("^" + tableName + $"{_numericRegExpBase}$");
			checkTableNameSelect.Where.AddBlock(LogicalOperatorType.Or, string.Empty, string.Empty).AddStringComparison(tableNameFieldName, regularExpressionOperation, regularExpression, true);
		}

		private void AddWhereToOracleExpression(
			SelectQueryBuilder checkTableNameSelect,
			string tableName
		)
		{
			// regexp_like(TableName, '^прмтр_[0-9]+$')
			var regularExpressionOperation = this.DatabaseGateway.GetOperation(OperationType.MatchMask, ParameterTypeId.VarChar, true);
			string regularExpression = (string)checkTableNameSelect.Escape("^" + tableName + $"{_numericRegExpBase}$");
			// The column is passed as the raw "TableName" constant, not through Naming, unlike the
			// other servers.
			var condition = new OneOfTerm(regularExpressionOperation, new[] { _tableTableName, regularExpression }, true);
			checkTableNameSelect.Where.Add(condition);
		}

		#endregion
	}
}
