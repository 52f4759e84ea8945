using System;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Synchronization.SyncData.Database;
using SelroLia.DOCs.Synchronization.SyncData.DatabaseTransform;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Synchronization.Web;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Static helpers that map column paths, table names and query descriptions onto the structures
	/// the sync service and the database schema expect.
	/// </summary>
	internal static class DatabaseContractHelper
	{
		#region Static Methods

		/// <summary>
		/// Возвращает описание данных колонки.
		/// </summary>
		/// <param name="path">Путь к колонке в структуре таблицы объекта типа.</param>
		/// <returns>Описание данных колонки.</returns>
		public static ContractInfo GetColumnInfo(String path)
		{
			// Only the "Column" attribute name is resolved here; any other name yields null, so no
			// attribute is attached for it.
			return ContractHelper.GetInfo(path, name =>
			{
				if (name == "Column")
				{
					return new ColumnAttribute();
				}

				return null;
			});
		}

		/// <summary>
		/// Возвращает имя таблицы, корректое для указанного источника.
		/// </summary>
		/// <param name="databaseInfo">Информация о базе данных.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <returns>Имя таблицы, корректное для указанного источника.</returns>
		public static String GetTableName(DatabaseInfo databaseInfo, String tableName)
		{
			if (databaseInfo == null || String.IsNullOrWhiteSpace(tableName))
			{
				return null;
			}

			// Spreadsheet sheets are addressed as tables whose names end in "$", and names with
			// spaces must be quoted, so both forms are normalised here.
			if (DatabaseAdapterHelper.IsExcelDatabase(databaseInfo))
			{
				if (tableName.EndsWith("$"))
				{
					return tableName;
				}

				// Already in quoted form 'Name$': the length check keeps a lone quote or a
				// two-character name from being read as quoted.
				if (tableName[0] == '\'' && tableName.Length > 2 &&
					tableName[tableName.Length - 1] == '\'' && tableName[tableName.Length - 2] == '$')
				{
					return tableName;
				}

				tableName += "$";

				// Example: "My Sheet" becomes "'My Sheet$'", while "Data" becomes "Data$".
				return tableName.Contains(' ') ? $"'{tableName}'" : tableName;
			}

			return tableName;
		}

		/// <summary>
		/// Возвращает информацию о таблице по ее имени.
		/// </summary>
		/// <param name="databaseInfo">Информация о базе данных.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <returns>Информация о таблице.</returns>
		public static TableInfo FindTable(DatabaseInfo databaseInfo, String tableName)
		{
			// GetTableName returns null for a null schema, so a null databaseInfo still fails on
			// the next line.
			tableName = GetTableName(databaseInfo, tableName);

			return databaseInfo.FindTable(tableName);
		}

		/// <summary>
		/// Создает описание данных на основе описания колонки.
		/// </summary>
		/// <param name="contractInfo">Описание данных, к которым обращается путь.</param>
		/// <param name="valueType">Ожидаемый тип данных.</param>
		/// <param name="nullableValueType">Можно ли установить <see langword="null"/>.</param>
		/// <returns>Описание данных колонки.</returns>
		public static FieldInfo CreateField(
			this ContractInfo contractInfo,
			ExternalPathValueType? valueType = null,
			Boolean? nullableValueType = null)
		{
			// A contract with no name cannot become a column, so the caller gets null rather than
			// a field.
			var fieldName = contractInfo.Name;

			if (String.IsNullOrWhiteSpace(fieldName))
			{
				return null;
			}

			var columnInfo = contractInfo.GetAttribute<ColumnAttribute>();

			// A type declared on the column attribute takes precedence over the type passed in by
			// the caller.
			if (!String.IsNullOrEmpty(columnInfo?.Type))
			{
				valueType = ExternalPathValueTypeExtensions.GetType(columnInfo.Type);
			}

			if (!valueType.HasValue)
			{
				valueType = ExternalPathValueType.VoidType;
			}

			DataTypes dataTypes = DatabaseDataHelper.Convert(valueType.Value);
			// Nullability follows the same priority: column attribute first, then the caller's
			// value, otherwise not nullable.
			Boolean nullable = columnInfo?.Nullable ?? nullableValueType ?? false;
			Int32 maxLength = columnInfo?.MaxLength ?? 0;
			Int32 precision = columnInfo?.Precision ?? 0;
			Object defaultValue = null;

			// Non-nullable fields get the type's default so rows written without a value still
			// hold something valid.
			if (!nullable)
			{
				defaultValue = TypesHelper.GetDOCsDefaultValue(dataTypes.GetLanguageType());
			}

			return new FieldInfo(fieldName, dataTypes, nullable, maxLength, precision, defaultValue, null);
		}

		/// <summary>
		/// Создает в таблице/модели поле для связывания.
		/// </summary>
		/// <param name="table">Таблица.</param>
		/// <param name="path">Путь к полю.</param>
		public static void CreateLinkKeyField(TableInfo table, String path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return;
			}

			var columnInfo = GetColumnInfo(path);
			// Link keys are always typed as id references unless the column attribute declares a
			// type of its own.
			var field = CreateField(columnInfo, ExternalPathValueType.IdRefType);

			table.GetOrAddField(field);
		}

		/// <summary>
		/// Создает описание запроса на выборку объектов в службе.
		/// </summary>
		/// <param name="options">Опции запроса.</param>
		/// <returns>Описание служебной структуры.</returns>
		public static SelectQueryOptions ToServiceData(this Queries.QueryOptions options)
		{
			return new SelectQueryOptions
			{
				TableName = options.TableName,
				Top = options.Top,
				Offset = options.Offset,
				Where = options.Where.ToServiceData() as TermGroup,
				SortOrders = options.SortOrders.Select(s => s.ToServiceData()).ToList(),
				IncludeRowNumber = options.IncludeRowNumber,
				RowNumberFieldAlias = options.RowNumberFieldAlias,
				RowErrorProcessing = options.RowErrorProcessing,
			};
		}

		/// <summary>
		/// Recursively converts a filter tree; any term kind not listed here throws
		/// NotSupportedException.
		/// </summary>
		internal static Term ToServiceData(this Queries.Term term)
		{
			switch (term)
			{
				case Queries.FieldTerm fieldTerm:
					return new FieldTerm
					{
						TermOperator = term.TermOperator,
						Name = fieldTerm.Name,
						Operator = fieldTerm.Operator,
						Value = DynamicData.Create(fieldTerm.Value),
					};
				case Queries.FieldInTerm inTerm:
					{
						DynamicData values = null;

						if (!inTerm.Values.IsNullOrEmptyReadOnlyCollection())
						{
							// The type of the first value decides the list type, so the list is
							// cast to match the first element's type.
							var type = inTerm.Values[0].GetType();
							var castedValues = ObjectHelper.CastListTypeOrNull(inTerm.Values, type);

							// An empty or null list leaves Values null instead of producing an
							// empty list.
							values = DynamicData.Create(castedValues);
						}

						return new FieldInTerm
						{
							TermOperator = term.TermOperator,
							Name = inTerm.Name,
							Not = inTerm.Not,
							Values = values,
						};
					}
				case Queries.TermGroup group:
					return new TermGroup
					{
						TermOperator = term.TermOperator,
						Terms = group.Terms.Select(t => t.ToServiceData()).ToList(),
					};
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Создает описание сортировки в службе.
		/// </summary>
		/// <param name="field">Описание сортировки.</param>
		/// <returns>Описание служебной структуры.</returns>
		public static SortOrderField ToServiceData(this Queries.SortOrderField field)
		{
			return new SortOrderField
			{
				FieldName = field.Name,
				Order = field.Order,
			};
		}

		#endregion
	}
}
