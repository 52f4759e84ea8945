/*
 * Assigns automatic position numbers to the data rows of each output group in a generated BOM
 * DataSet. FillReportPositions walks the sorted group rows and passes the last position used by
 * one group to the next. FillGroupPositions collects the positions set by hand, picks a start
 * value and hands the rows to SetRowsPositions. That method skips manual rows, steps past any
 * number already taken by hand and writes the number into the row. It also records an
 * ObjectPositionInfo in the context for rows that carry object link columns. Nothing happens
 * unless the generator properties enable positions and name a position column tag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroLia.Reporting.Bom
{
	internal class PositionsHelper<T> : IPositionsHelper where T : DataSetBomGenerator.GeneratorHelper
	{
		#region Имена колонок

		/// <summary>
		/// Each row must hold a bool manual flag in the first column and an int or DBNull position
		/// in the second, because the casts below depend on those types.
		/// </summary>
		private const string ManualPositionColumnName = "205b60d4-747a-4b7e-8b90-b743692a9d5a";
		private const string PositionColumnName = "ab34ef56-6c68-4e23-a532-dead399b2f2e";
		private const string ComplexLinkIdColumnName = "s_ParentComplexLinkId";
		private const string MergedObjectsColumnName = "s_MergedObjects";
		private const string ObjectIdColumnName = "s_ObjectId";
		private const string ReferenceIdColumnName = "s_ReferenceId";

		#endregion

		public PositionsHelper(T generatorHelper)
		{
			if (generatorHelper == null)
			{
				throw new ArgumentNullException(nameof(generatorHelper));
			}

			GeneratorHelper = generatorHelper;
		}

		protected T GeneratorHelper { get; }

		#region Вычисляемые свойства

		/// <summary>
		/// A missing Properties object reads as positions turned off.
		/// </summary>
		private bool FillPositions => GeneratorHelper.Properties?.FillPositions ?? false;

		private string PositionColumnTag => GeneratorHelper.Properties?.PositionColumnTag ?? string.Empty;

		private bool ContinueNumeration => GeneratorHelper.Properties?.ContinueNumeration ?? false;

		private bool UsePrevGroupMaxPosition => GeneratorHelper.Properties?.UsePrevGroupMaxPosition ?? false;

		#endregion

		#region Заполнение значений позиций

		/// <summary>
		/// Заполняет значения позиций в сгенерированном DataSet
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <param name="bomGroupsTable">Сгенерированные данные соответствия групп коллекции групп результата</param>
		public void FillReportPositions(IReportGenerationContext context, DataSetBomGenerator.BomGroupsTable bomGroupsTable)
		{
			if (!FillPositions || string.IsNullOrEmpty(PositionColumnTag))
			{
				return;
			}

			int lastGroupPosition = 0;

			// Groups are visited in sorted output order. A group that is skipped returns the
			// incoming value unchanged, so numbering carries on past it.
			foreach (DataRow groupRow in GeneratorHelper.GetOutputSortedGroupRows(bomGroupsTable.Table, true))
			{
				lastGroupPosition = FillGroupPositions(context, groupRow, lastGroupPosition);
			}
		}

		private int FillGroupPositions(IReportGenerationContext context, DataRow groupRow, int prevGroupPosition)
		{
			BomGroup group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow) as BomGroup;

			// Relation groups are skipped only when they have a parent group, since && binds
			// tighter than ||. A zero step is excluded here, which GetNextPosition relies on.
			if (group == null || !group.FillPositions || group.PositionStep == 0 || group.IsRelation && group.ParentGroup != null || group.Columns.Count == 0)
			{
				return prevGroupPosition;
			}

			List<DataRow> groupRows = DataSetBomGenerator.GeneratorHelper.GetGroupDataTableRecords(groupRow);

			if (groupRows.Count == 0)
			{
				return prevGroupPosition;
			}

			var existPositions = GetManualPositions(groupRows);

			int currentAutoPosition;

			// With ContinueNumeration, a previous last position of 12 and an
			// AddToPrevGroupPosition of 1 give a start of 13. Otherwise the start is
			// AddToPrevGroupPosition alone.
			if (ContinueNumeration && prevGroupPosition > 0)
			{
				currentAutoPosition = prevGroupPosition + group.AddToPrevGroupPosition ;
			}
			else
			{
				currentAutoPosition = group.AddToPrevGroupPosition;
			}

			currentAutoPosition = SetRowsPositions(context, group, groupRows, existPositions, currentAutoPosition);

			// A manual number above the last automatic one becomes the value carried to the next
			// group.
			if (UsePrevGroupMaxPosition && existPositions.Count > 0)
			{
				currentAutoPosition = Math.Max(currentAutoPosition, existPositions.Max());
			}

			return currentAutoPosition;
		}

		protected virtual int SetRowsPositions(IReportGenerationContext context, BomGroup bomGroup, IReadOnlyCollection<DataRow> dataRows, IReadOnlyCollection<int> manualPositions, int currentAutoPosition)
		{
			//для того что бы первая автопозиция не заполнилась в случае если во всей
			//группе очень много ручных автопозиций(начинающихся с определенного числа)
			bool isFirst = manualPositions.Contains(currentAutoPosition);

			foreach (DataRow dataRow in dataRows)
			{
				//если позиция ручная
				if ((bool)dataRow[ManualPositionColumnName])
				{
					continue;
				}

				// The first automatic row takes the start value as is, unless a manual row already
				// holds it. For example, with start 1, step 1 and manual {2}, the first row gets 1
				// and the next call to GetNextPosition(1) skips 2 and gives 3.
				if (isFirst)
				{
					//считаем автопозицию, если она существует в ручных, то меняем ее до тех пор пока не найдется пустое место
					currentAutoPosition = GetNextPosition(currentAutoPosition, bomGroup.PositionStep, manualPositions);
				}

				dataRow[PositionColumnName] = currentAutoPosition;
				isFirst = true;

				//Заполняем также массив позиций, но, только по строчкам объектов(для создания разнообразных значков).
				if (dataRow.Table.Columns.Contains(ComplexLinkIdColumnName))
				{
					// Only tables with the complex link column get position records. Such rows
					// must also hold an int object id and an int reference id.
					var objectPositionInfo = CreatePositionInfo(dataRow, currentAutoPosition);
					context.ObjectPositions.Add(objectPositionInfo);

					UpdateMergedObjectsPositions(dataRow, currentAutoPosition, context);
				}
			}

			return currentAutoPosition;
		}

		/// <summary>
		/// Rows merged into this one share its position. Each ObjectPositionInfo in the list is
		/// updated in place and added to the context.
		/// </summary>
		protected static void UpdateMergedObjectsPositions(DataRow dataRow, int position, IReportGenerationContext context)
		{
			if (!dataRow.Table.Columns.Contains(MergedObjectsColumnName))
			{
				return;
			}

			if (!(dataRow[MergedObjectsColumnName] is List<ObjectPositionInfo> mergedObjectsInFirstRecord))
			{
				return;
			}

			foreach (var mergedObject in mergedObjectsInFirstRecord)
			{
				mergedObject.Position = position;
				context.ObjectPositions.Add(mergedObject);
			}
		}

		protected static ObjectPositionInfo CreatePositionInfo(DataRow dataRow, int position)
		{
			return new ObjectPositionInfo(
				(int) dataRow[ObjectIdColumnName],
				(Guid) dataRow[ComplexLinkIdColumnName],
				(int) dataRow[ReferenceIdColumnName],
				position);
		}

		/// <summary>
		/// Возвращает ранее установленные вручную позиции
		/// </summary>
		/// <returns>Позиции</returns>
		private static IReadOnlyCollection<int> GetManualPositions(IReadOnlyCollection<DataRow> dataRows)
		{
			// Each manual position is kept once, and manual rows with no position set are ignored.
			List<int> result = new List<int>();

			//выбираем и сохраняем существующие позиции
			string columnName = ManualPositionColumnName;

			foreach (DataRow dataRow in dataRows)
			{
				//только ручные позиции
				if (!(bool) dataRow[columnName])
				{
					continue;
				}

				//если не установлена, то пропускаем
				if (dataRow[PositionColumnName] is DBNull)
				{
					continue;
				}

				int pos = (int) dataRow[PositionColumnName];

				if (!result.Contains(pos))
				{
					result.Add(pos);
				}
			}

			return result;
		}


		/// <summary>
		/// Метод выбирает следующий номер позиции, исходя из списка занятых позиций(если автоисчисленная позиция
		/// в этот список попадает - то меняем на следующую, и так до бесконечности)
		/// </summary>
		protected static int GetNextPosition(int currentPosition, int step, IReadOnlyCollection<int> existPositions)
		{
			// Recursion goes one level per taken number: start 3, step 2 and taken {5, 7} give 9.
			// The step is never 0 here because FillGroupPositions skips such groups.
			int nextPosition = currentPosition + step;

			if (!existPositions.Contains(nextPosition))
			{
				return nextPosition;
			}

			return GetNextPosition(nextPosition, step, existPositions);
		}

		#endregion
	}
}
