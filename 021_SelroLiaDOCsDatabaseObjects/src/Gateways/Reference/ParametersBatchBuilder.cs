using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Методы группировки данных объектов по проставленным параметрам группы.
	/// </summary>
	internal static class ParametersBatchBuilder
	{
		/// <summary>
		/// Группирует переданный набор данных объектов
		/// по шаблону <see cref="ParameterGroup"/>.
		/// </summary>
		public static IEnumerable<List<TempDataObject>> BatchByParameters(
			this ParameterGroup group,
			IEnumerable<TempDataObject> dataList)
		{
			return BatchByParametersCore(group, dataList, d => d.DataObject.Parameters);
		}

		public static IEnumerable<List<HierarchyLinkData>> BatchByParameters(
			this ParameterGroup group,
			IEnumerable<HierarchyLinkData> links)
		{
			return BatchByParametersCore(group, links, l => l.Parameters);
		}

		private static IEnumerable<List<T>> BatchByParametersCore<T>(
			ParameterGroup group,
			IEnumerable<T> dataList,
			Func<T, List<Parameter>> getParameters)
		{
			// Предварительно преобразуем кортежи с параметрами в данные, которые затем будем группировать
			var batch = new List<(HashSet<int> parameterIds, List<T> items)>();

			// Only parameters belonging to this group count; values of other groups do not split
			// batches.
			var existedParameters = group.Parameters.Select(p => p.Key.Id).ToHashSet();

			foreach (var data in dataList)
			{
				// Compared as a set, so order and duplicate parameter ids do not matter; an item
				// with no group parameters falls into the empty-set batch.
				var parameterSet = getParameters(data).Select(p => p.ParameterId).Intersect(existedParameters).ToHashSet();
				// Linear search over existing batches; the default tuple has null items, which
				// marks a new field combination.
				var addData = batch.FirstOrDefault(p => p.parameterIds.SetEquals(parameterSet)).items;
				if (addData == null)
				{
					addData = new List<T>();
					batch.Add((parameterSet, addData));
				}

				addData.Add(data);
			}

			// Batches keep the order in which each field combination first appeared.
			return batch.Select(p => p.items);
		}
	}
}
