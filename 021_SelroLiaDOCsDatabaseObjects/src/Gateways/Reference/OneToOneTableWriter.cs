using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Методы взаимодействия с this-таблицей one-to-one отображений,
	/// которые вставляют записи в this-таблицу только для тех объектов,
	/// у которых отсутствует родительская запись родительской/корневой
	/// группы справочника.
	/// </summary>
	internal static class OneToOneTableWriter
	{
		public static void Update(
			BatchBuildersContext context,
			bool adding,
			Dictionary<ParameterGroup, List<TempDataObject>> oneToOneTablesDataMap)
		{
			foreach (var data in oneToOneTablesDataMap)
			{
				var groupContext = new BatchBuildersContext(context, data.Key, context.ImportContext);
				Update(groupContext, adding, data.Value);
			}
		}

		private static void Update(
			BatchBuildersContext context,
			bool adding,
			List<TempDataObject> dataList)
		{
			if (adding)
			{
				// Objects that fill no field of this group get no row; adding only inserts, never
				// checks for existing rows.
				dataList = dataList.Where(d => d.DataObject.ContainsGroupValues(context.ParameterGroup)).ToList();
				Insert(context, dataList);
				return;
			}

			// Keyed by object id, so a duplicate id in the list throws here rather than writing
			// two rows.
			var tempData = dataList.Where(d => d.DataObject.ContainsGroupValues(context.ParameterGroup)).ToDictionary(d => d.DataObject.Key.Id);

			if (tempData.Count == 0)
				return;

			var existingObjectIds = new List<int>();

			// Ids are queried in chunks no larger than the database's IN-list limit, so a large
			// set never builds an oversized IN clause.
			foreach (var objectIds in tempData.Keys.SplitBy(context.Database.Features.MaxInListItemsCount))
			{
				var existingIds = GetExistingObjectIds(context, objectIds);
				existingObjectIds.AddRange(existingIds);
			}

			// Ids without a row in the group table are inserted; those found are updated, so each
			// object lands in exactly one of the two lists.
			var insertableData = GetDataList(tempData.Keys.Except(existingObjectIds).ToArray(), tempData);
			var updatableData = GetDataList(existingObjectIds, tempData);

			Insert(context, insertableData);
			Update(context, updatableData);
		}

		private static void Update(
			BatchBuildersContext context,
			ICollection<TempDataObject> dataList)
		{
			if (dataList.Count == 0)
				return;

			// In setup-mode import of the user parameters group, the mail settings value is
			// dropped before update, so an existing stored value is not overwritten.
			if (context.ImportContext is {IsSetupMode: true} && context.ParameterGroup == ParameterGroupCache.Get(SystemObjects.UserParameters))
			{
				// A group without that field yields zero, and then nothing is removed.
				var paramId = context.ParameterGroup.Parameters.FirstOrDefault(p => p.Key.Guid == SystemObjects.UserMailSettingsField)?.Key.Id ?? 0;
				if (paramId > 0)
				{
					foreach (var obj in dataList.Select(d => d.DataObject))
					{
						if (obj.Parameters.Any(p => p.ParameterId == paramId))
						{
							obj.Parameters.Remove(obj.Parameters.Where(p => p.ParameterId == paramId).First());
						}
					}
				}
			}

			// Without an import context, version and dates are not sent.
			var sendVersionAndDates = context.ImportContext?.SendVersionAndDates ?? false;
			// После фильтрации идентификаторов, записанных в переносимой базе данных
			// (в local data storage, у идентификаторов группы справочника),
			// и идентификаторов, записанных в БД сервера DOCs, остаётся набор,
			// состоящий только из идентификаторов группы справочника, которые
			// требуется обновить
			foreach (var batchDataList in context.ParameterGroup.BatchByParameters(dataList))
			{
				var table = MainGroupWriter.BuildUpdateQuery(context, batchDataList, sendVersionAndDates)
					.SetQueryName("24F7ED01-B275-4424-8ED9-3EF0E72405B6")
				;
				context.Batch.AddQuery(table);
			}
		}

		private static List<int> GetExistingObjectIds(BatchBuildersContext context, ICollection<int> objectIds)
		{
			var referenceGateway = context.ReferenceGateway;

			var query = SelectQueryBuilder.Create(context.ParameterGroup, referenceGateway.Database)
						.AddField(SystemFields.ObjectId).WithOneOfTerm(SystemFields.ObjectId, objectIds);

			query.EncryptionSupported = referenceGateway.EncryptionSupported;

			QueryTermsManager.AddUpdateTerms(referenceGateway, context.ImportContext, query);

			return query.ExecuteList<int>();
		}

		private static TempDataObject[] GetDataList(ICollection<int> objectIds, Dictionary<int, TempDataObject> tempData)
		{
			return objectIds.Select(id => tempData[id]).ToArray();
		}

		private static void Insert(BatchBuildersContext context, ICollection<TempDataObject> dataList)
		{
			if (dataList.Count == 0)
				return;

			// После фильтрации идентификаторов, записанных в переносимой базе данных
			// (в local data storage, у идентификаторов группы справочника),
			// и идентификаторов, записанных в БД сервера DOCs, остаётся набор,
			// состоящий только из идентификаторов группы справочника, которые
			// следует вставить в this-таблицу parent-таблицу отношения, т.к.
			// OneToOneTableWriter вызывается только для таких объектов
			// (у которых нет родительского, т.е. объекта из parent-таблицы отношения)
			foreach (var content in dataList.SplitBySegments(context.Database.Features.MaxRowsPerInsert))
			{
				foreach (var batchDataList in context.ParameterGroup.BatchByParameters(content))
				{
					var query = BuildInsertQuery(context, batchDataList);

					context.Batch.AddQuery(query);
				}
			}
		}

		private static InsertQueryBuilder BuildInsertQuery(BuildersContext context, IReadOnlyCollection<TempDataObject> dataList)
		{
			var query = InsertQueryBuilder.Create(context.ParameterGroup, context.ReferenceGateway.Database);
			// Sized to the batch so one statement inserts every row of it.
			query.UseMultipleOptions(dataList.Count);

			MainGroupWriter.SetFieldValues(context, query, dataList);

			return query;
		}
	}
}
