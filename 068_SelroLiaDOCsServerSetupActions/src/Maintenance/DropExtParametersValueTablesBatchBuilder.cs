using System;

using SelroLia.DOCs.Common.Extensions;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.ServerSetup.Actions.Maintenance
{
	/// <summary>
	/// Батч удаления таблиц значений дополнительных характеристик.
	/// </summary>
	public static class DropExtParametersValueTablesBatchBuilder
	{
		/// <summary>
		/// Возвращает батч для удаления таблиц значений дополнительных характеристик.
		/// </summary>
		/// <param name="database">База данных объекта, для которого строится построитель запроса.</param>
		/// <param name="storageId">Идентификатор хранилища, в котором удаляются таблицы</param>
		/// <param name="checkExistence">Проверять наличие таблицы</param>
		public static Batch Build(DatabaseGateway database, int storageId, bool checkExistence = false)
		{
			// Only negative identifiers are rejected. Zero is accepted as a storage.
			if (storageId < 0)
			{
				throw new InvalidOperationException($"{nameof(storageId)} ({storageId}) < {0}");
			}

			var batch = new Batch(database);
			foreach (var valueTable in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
			{
				TableInfo tableInfo = CreateExtParametersValueTablesBatchBuilder.GetValuesTableInfo(database, storageId, valueTable);

				Query query = DropValuesTableQuery(database, tableInfo, checkExistence);
				if (query != null)
				{
					batch.AddQuery(query);
				}
			}

			// Null means there is nothing to drop, for example when checkExistence is set and none
			// of the tables exist.
			return !batch.IsEmpty ? batch : null;
		}

		/// <summary>
		/// Возвращает запрос на удаление таблицы для хранения дополнительных характеристик
		/// </summary>
		/// <param name="database">База данных объекта, для которого строится построитель запроса.</param>
		/// <param name="tableInfo">Метаданные таблицы, для которой строится запрос</param>
		/// <param name="checkExistence">Проверять наличие таблицы</param>
		private static Query DropValuesTableQuery(DatabaseGateway database, TableInfo tableInfo, bool checkExistence)
		{
			// Existence is checked only on request. By default a drop query is built for every
			// value table.
			if (checkExistence && !TableExistCache.Instance.CheckTableExists(database, tableInfo.Name))
			{
				return null;
			}

			// Built directly from the table metadata; the two flags are passed through to
			// DropTableQueryBuilder unchanged.
			return new DropTableQueryBuilder(tableInfo.Name, database, false, true);
		}
	}
}
