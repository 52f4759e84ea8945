using System;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Resources;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.ServerSetup.Actions.Maintenance
{
	/// <summary>
	/// Батч создания ключей уникальности для записей значений дополнительных характеристик.
	/// Необходим для обеспечения корректной миграции системы на PostgreSQL
	/// </summary>
	[DatabasePlatform(DatabaseEngine.PostgreSql)]
	public static class CreateExtParametersValueTablesKeyBatchBuilder
	{
		private const string _objectKeyFieldName = "ObjectKey";

		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// Возвращает батч для создания ключей уникальности для записей значений дополнительных характеристик
		/// Необходим для обеспечения корректной миграции системы на PostgreSQL
		/// </summary>
		/// <param name="database">База данных объекта, для которого строится построитель запроса</param>
		/// <param name="storageId">Идентификатор хранилища, в котором создаются таблицы</param>
		/// <param name="checkExistence">Проверять наличие ключей</param>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static Batch Build(DatabaseGateway database, int storageId, bool checkExistence = true)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(database.DatabaseServer);

			if (storageId < 0)
			{
				throw new InvalidOperationException($"{nameof(storageId)} ({storageId}) < {0}");
			}

			var batch = new Batch(database);
			foreach (var valueTable in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
			{
				// Runs once for each ValueTables value. Every table must describe an ObjectKey
				// field in its resource, or the whole build throws.
				TableInfo tableInfo = CreateExtParametersValueTablesBatchBuilder.GetValuesTableInfo(database, storageId, valueTable);

				// Ищем описание поля ключа
				FieldInfo objectKeyField = tableInfo.Fields.Find(@field => @field.Name == _objectKeyFieldName);
				if (objectKeyField == null)
				{
					throw new InvalidOperationException(
						$"'{_objectKeyFieldName}' field definition not found in '{tableInfo.Name}.tbl' resource");
				}

				// When checkExistence is false the column is treated as missing without asking the
				// cache or the database, so the add, index, fill and trigger queries are always
				// emitted.
				bool objectKeyExist = checkExistence && _columnsCache.CheckColumnExists(database, tableInfo.Name, objectKeyField.Name, true);
				if (!objectKeyExist)
				{
					var alterFieldQueryBuilder = new AlterFieldQueryBuilder(tableInfo.Name, objectKeyField, database)
					{
						Add = true
					};

					// Добавляем Query в общий Batch
					batch.AddQuery(alterFieldQueryBuilder);

					// Marks the column as present before the batch runs, so a later build in the
					// same session does not queue the add again.
					_columnsCache.SetColumnExists(
						database,
						tableInfo.Name,
						objectKeyField.Name,
						true);

					// При откаче список колонок инвалидируется запросом к БД
					database.AddAfterRollbackAction(
						() => _columnsCache.RemoveColumn(
							database,
							tableInfo.Name,
							objectKeyField.Name));

					// Добавляем все необходимые уникальные и простые индексы
					foreach (var indexInfo in tableInfo.Indexes)
					{
						// Если индекс включает поле ключа, то добавляем в
						// Батч запрос для его создания
						if (indexInfo.Fields.Any(f => f.FieldName == _objectKeyFieldName))
						{
							var createIndexQueryBuilder = CreateIndexQueryBuilder.Create(tableInfo, indexInfo, database);
							// Index creation may be skipped only when existence is being checked.
							// With checkExistence false the index is created unconditionally.
							createIndexQueryBuilder.SkipCreateIfIndexExists = checkExistence;

							// Добавляем Query в общий батч
							batch.AddQuery(createIndexQueryBuilder);
						}
					}

					// Заполняем новые колонки
					var updateQueryBuilder = UpdateQueryBuilder.Create(tableInfo.Name, database);
					// Packs Version into bits 32 and up, Row into bits 16 to 31 and Column into
					// bits 0 to 15, then casts to bigint. For example, Version 2, Row 3, Column 5
					// gives 2·2^32 + 3·2^16 + 5 = 8590131205. Keys stay distinct only while Row
					// and Column fit in 16 bits, because wider values overlap the neighbouring
					// field.
					string objectKeyCalcValue =
						$"(({updateQueryBuilder.Field("Version")}::bit(64) << {32}) | " +
						$"({updateQueryBuilder.Field("Row")}::bit(64) << {16}) | " +
						$"{updateQueryBuilder.Field("Column")}::bit(64))::bigint";

					// The update has no filter here, so every existing row gets its key computed
					// from its own Version, Row and Column.
					updateQueryBuilder.SetFieldValue(updateQueryBuilder.Field(_objectKeyFieldName), objectKeyCalcValue, ParameterTypeId.Decimal);
					batch.AddQuery(updateQueryBuilder);

					// Добавляем BIU триггер на изменение таблицы
					Query biuTriggerQuery = CreateExtParametersValueTablesBatchBuilder.BuildBiuTriggerQuery(database, tableInfo.Name);
					// The trigger is added only together with a newly added column. Tables that
					// already have the key get no trigger from this builder.
					batch.AddQuery(biuTriggerQuery);
				}
			}

			// Returns null instead of an empty batch when every table already has the key, so
			// callers must handle null.
			return !batch.IsEmpty ? batch : null;
		}
	}
}
