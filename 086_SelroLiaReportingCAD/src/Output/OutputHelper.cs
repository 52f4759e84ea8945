/*
 * Fills the table templates in a report document with BOM data from a DataSet, then fills document
 * and fragment variables and records page numbering. Output opens the report file and handles each
 * rich text in turn. Every table in a text becomes a template whose "{Tag}" cells are mapped to
 * cell positions. The templates are then deleted, and copies of them are appended row by row while
 * the BomGroups tree is walked: top-level groups, their records, nested groups, child-object rows
 * merged into master rows, and summaries. Group headers wait in WaitingHeaders until the first
 * data row under them is written. Numbering stored in the shared context lets UpdateDocument later
 * rewrite page numbers in fragments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.Bom;
using Page = SelroLia.Model.Page;

namespace SelroLia.Reporting.CAD.Output
{
	/// <summary>
	/// Holds the generator for its whole life; Context and WaitingHeaders are instance state that
	/// is reset during each Output or UpdateDocument call.
	/// </summary>
	public class OutputHelper
	{
		/// <summary>
		/// Signature of the value source used by UpdateFragmentVariables; an empty result leaves
		/// the fragment variable unchanged.
		/// </summary>
		private delegate string VariableValueReceiver(int currentPage, int totalPages, string variableName);
		
		public OutputHelper(BomGenerator generator)
		{
			// The generator is dereferenced by DataHelper and by UpdateVariables, so a null one is
			// rejected up front.
			if (generator == null)
				throw new ArgumentNullException("generator");

			Generator = generator;
			// Starts empty; entries are added by OutputGroupData and removed by
			// OutputWaitingHeaders or by the per-group clear in OutputGroups.
			WaitingHeaders = new List<OutputRowInfo>();
		}

		public BomGenerator Generator { get; private set; }

		/// <summary>
		/// Shortcut to the generator's helper, which supplies output properties, special-parameter
		/// tags, global parameter values and sorted group rows.
		/// </summary>
		public DataSetBomGenerator.GeneratorHelper DataHelper
		{
			get { return Generator.Helper; }
		}

		/// <summary>
		/// Headers queued per group with the group's first record; they are flushed just before the
		/// next data row is written, so a group that writes no rows adds no header of its own at
		/// that point.
		/// </summary>
		private List<OutputRowInfo> WaitingHeaders { get; set; }
		/// <summary>
		/// Set by Output and UpdateDocument by casting the passed context; the cast throws
		/// InvalidCastException when the context does not implement this interface.
		/// </summary>
		public ISetOfReportsGenerationContext Context { get; private set; }

		public void Output(DataTable masterTable, IReportGenerationContext context)
		{
			// CopyTemplateFile is called before ReportFilePath is opened further down.
			Context = (ISetOfReportsGenerationContext)context;
			((IReportGenerationContext)Context).CopyTemplateFile();

			// The current nomenclature auto-update setting is kept so that the finally block can
			// restore it, even when generation fails.
			bool currentAutoUpdateNomenclature = SelroLiaCADSettings.SafeGetAutoUpdateNomenclature();
			Document document = null;
			
			try
			{
				// Auto-update stays off for the whole time the document is open and edited.
				SelroLiaCADSettings.SafeSetAutoUpdateNomenclature(false);
				document = SelroLia.Application.OpenDocument(((IReportGenerationContext)Context).ReportFilePath, false, false);
				// The first transaction covers all template filling; it is named after the runtime
				// type, so subclasses get their own name.
				document.BeginChanges(GetType().FullName);
				// Collects fragments that the rich texts report for removal; they are deleted only
				// after the first transaction has ended.
				ObjectArray objectsToRemove = new ObjectArray();

				try
				{
					// The texts are materialized into a list before any of them is edited.
					foreach (RichText richText in document.SafeGetTexts().OfType<RichText>().ToList())
					{
						OutputToRichText(richText, masterTable, objectsToRemove);
					}

					document.EndChanges();
					// Deletion runs between the two transactions, after EndChanges.
					document.DeleteObjects(objectsToRemove, new DeleteOptions(true));

					// отдельная транзакция т.к. после первой цикл некоторых объектов в коллекции некорректен
					document.BeginChanges(GetType().FullName);
					// Variables are filled only after the tables are complete and the marked
					// fragments are gone.
					UpdateVariables(document);
					document.EndChanges();

					// The page count is taken after generation, so it includes the pages added as
					// the tables grew.
					CreateNumerationInfo(document.SafeGetPageCount());
					// Hook for subclasses; it runs after numbering info is recorded and before
					// Save.
					UpdateReportContext(context);
				}
				catch
				{
					// Rolls back the open transaction and rethrows, so Save is skipped and only
					// the finally block runs.
					document.CancelChanges();
					throw;
				}

				document.Save();
			}
			finally 
			{
				// document stays null when OpenDocument throws, and then there is nothing to
				// close.
				if (document != null)
				{
					document.Close();
				}
				SelroLiaCADSettings.SafeSetAutoUpdateNomenclature(currentAutoUpdateNomenclature);
			}
		}

		/// <summary>
		/// Fills one rich text: its templates are expanded, the originals removed, long cells
		/// split, and the text switched to table-only mode when a table remains.
		/// </summary>
		protected virtual void OutputToRichText(RichText richText, DataTable masterTable, ObjectArray objectsToRemove)
		{
			richText.BeginEdit();
			var text2D = richText as ParagraphText;
			if (text2D != null)
			{
				// Only paragraph texts have these sizing options; other rich texts keep their own
				// settings.
				text2D.HeightAction = ParagraphText.FitHeightAction.IgnoreEmptyRectangle;
				text2D.EmptyRectangleAction = ParagraphText.EmptyRectAction.RemoveIfOutOfRectangle;
			}
			
			// AutoUpdate is off during the bulk insertions and is turned back on before TableOnly
			// is set and EndEdit is called.
			richText.AutoUpdate = false;
			OutputContext context = Process(masterTable, richText);
			// Removes the original template tables, so only the appended copies remain.
			context.DeleteTemplates();

			if (DataHelper.Properties.UseSplitCell)
				SplitBigCells(richText, DataHelper.Properties.SplitCellPosition);

			richText.AutoUpdate = true;

			// TableOnly is set only if a table is left; an InvalidOperationException from the
			// setter is swallowed and the text keeps its current mode.
			if (richText.GetFirstTable() != null)
			{
				try
				{
					richText.TableOnly = true;
				}
				catch (InvalidOperationException)
				{
				}
			}

			richText.EndEdit();

			// Only the fragments are collected here; Output deletes them after its first
			// transaction.
			context.FragmentsToRemove.ForEach(f => objectsToRemove.Add(f));
		}

		protected virtual void UpdateReportContext(IReportGenerationContext context)
		{
		}

		/// <summary>
		/// Reopens an already generated report and rewrites only the fragment page variables, using
		/// the numbering that earlier Output calls stored in the context.
		/// </summary>
		public void UpdateDocument(IReportGenerationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Context = (ISetOfReportsGenerationContext)context;
			Document document = null;
			
			try
			{
				document = SelroLia.Application.OpenDocument(context.ReportFilePath, false, false);
				document.BeginChanges(GetType().FullName);

				try
				{
					// UpdatePageNumber replaces GetVariableValue here, so only page number and
					// page count tags get values and every other variable is left as it is.
					UpdateFragmentVariables(document, UpdatePageNumber);
					document.EndChanges();
				}
				catch
				{
					document.CancelChanges();
					throw;
				}
				
				document.Save();
			}
			finally
			{
				if (document != null)
				{
					document.Close();
				}
			}
		}

		/// <summary>
		/// Returns the value for a fragment variable on drawing page currentPageIndex (1-based). If
		/// the numbering entry for this report names variableName as its page tag, the value is the
		/// document's first page number in the set plus the index: with a first number of 4 on page
		/// 3 it gives "7". The count tag gets Context.TotalPages rather than totalPages. Any other
		/// name, or a report with no entry, gives an empty string.
		/// </summary>
		private string UpdatePageNumber(int currentPageIndex, int totalPages, string variableName)
		{
			var valueString = string.Empty;
			// Entries are matched by comparing DocumentId with the report's file path.
			PageNumerationInfo documentNumerationInfo = Context.PagesNumerationInfo.FirstOrDefault(
				o => o.DocumentId.Equals(((IReportGenerationContext)Context).ReportFilePath));
			if (documentNumerationInfo != null)
			{
				if (documentNumerationInfo.CurrentPageNumberTag == variableName)
				{
					valueString = (Context.PagesNumerationInfo.GetFirstPageNumberInDocument(((IReportGenerationContext)Context).ReportFilePath) + currentPageIndex).ToString();
				}
				else if (documentNumerationInfo.TotalPagesTag == variableName)
				{
					valueString = Context.TotalPages.ToString();
				}
			}
			return valueString;
		}

		/// <summary>
		/// Records this report's page count together with the first page-number and page-count
		/// tags; FirstOrDefault yields null when the helper has no such tag.
		/// </summary>
		private void CreateNumerationInfo(int totalPages)
		{
			if (Context == null)
				return;

			// The collection is created on first use and then shared by every report that uses the
			// same context.
			if (Context.PagesNumerationInfo == null)
				Context.PagesNumerationInfo = new PageNumerationInfoCollection();

			Context.PagesNumerationInfo.AddNumerationInfo(((IReportGenerationContext)Context).ReportFilePath,
				DataHelper.GetSpecialParameterTags(BomSpecialParameterType.PageNumber).FirstOrDefault(),
				DataHelper.GetSpecialParameterTags(BomSpecialParameterType.PageCount).FirstOrDefault(),
				totalPages);
		}

		/// <summary>
		/// Builds the output context for one text. Each table, in text order, becomes a template
		/// with indexes 0, 1, 2 and so on. Every cell whose trimmed text starts with '{' and ends
		/// with '}' is cleared and recorded under its inner text in TagMap. For example, "{{a}}" is
		/// recorded as "a", because the trims remove every leading and trailing brace, while "{}"
		/// is cleared but not recorded. Inner spaces are kept, so "{ a }" becomes " a ".
		/// </summary>
		protected OutputContext GenerateOutputContext(DataTable masterTable, RichText richText)
		{
			var context = new OutputContext(richText);
			// ParseTemplates
			var templateIndex = 0;
			Table? templateTable = richText.GetFirstTable();
			while (templateTable != null)
			{
				Table table = templateTable.Value;
				// Первый шаблон таблицы без комбинации данных для записи таблицы с заголовком
				context.Templates.Add(table);

				// Ищем тех. поля в шаблоне. Формат { s_TagName }
				var cellCount = (uint)table.CellCount;
				for (uint i = 0; i < cellCount; i++)
				{
					// Selecting the single cell is what lets GetSelectedText read that cell's
					// text.
					table.SetSelection(i, i);
					var cellText = richText.GetSelectedText().Trim();
					if (string.IsNullOrEmpty(cellText) || cellText[0] != '{' || cellText[cellText.Length - 1] != '}')
						continue;

					// удаление шаблона из ячейки
					table.Clear(i);
					cellText = cellText.TrimStart('{');
					cellText = cellText.TrimEnd('}');

					if (string.IsNullOrEmpty(cellText))
						continue;

					List<TagInfo> cellTags;
					if (!context.TagMap.TryGetValue(cellText, out cellTags))
					{
						cellTags = new List<TagInfo>();
						// One tag may appear in several cells or templates; each place adds its
						// own TagInfo to the same list.
						context.TagMap.Add(cellText, cellTags);
					}
					cellTags.Add(new TagInfo { TemplateIndex = templateIndex, CellIndex = i });

				}
				templateIndex++;
				templateTable = richText.GetNextTable(templateTable.Value);
			}

			// Заполняем данные о шаблонах
			DataTable bomGroupsTable = masterTable.DataSet.Tables["BomGroups"];
			context.ParentRelation = DataSetReportGenerator.GetTreeParentRelation(bomGroupsTable);
			context.FillTablesInfo(bomGroupsTable, Generator);
			return context;
		}

		/// <summary>
		/// Builds the context and writes every group into the text; with no template info nothing
		/// is written, and the caller still deletes the templates.
		/// </summary>
		protected virtual OutputContext Process(DataTable masterTable, RichText richText)
		{
			OutputContext context = GenerateOutputContext(masterTable, richText);

			if (context.TablesInfo.Count == 0)
				return context;

			DataTable bomGroupsTable = masterTable.DataSet.Tables["BomGroups"];
			OutputGroups(context, bomGroupsTable);

			return context;
		}

		
		/// <summary>
		/// Разделение больших ячеек на несколько маленьких
		/// </summary>
		/// <param name="richText"></param>
		/// <param name="length">Предполагаемая длина текста в ячейке таблицы</param>
		protected void SplitBigCells(RichText richText, int length)
		{
			if (richText == null || length <= 0)
				return;

			var paragraphText = richText as ParagraphText;
			if (paragraphText == null)
				return;

			Table? table = richText.GetFirstTable();

			if (paragraphText.HeightAction == ParagraphText.FitHeightAction.IgnoreEmptyRectangle ||
				paragraphText.HeightAction == ParagraphText.FitHeightAction.AllowToEndOfPage)
			{
				ParagraphText.FitHeightAction temp = paragraphText.HeightAction;
				paragraphText.HeightAction = ParagraphText.FitHeightAction.AdjustSize;
				Boolean tempAutoUpdate = richText.AutoUpdate;
				while (table != null)
				{
					Table t = table.Value;
					uint i = 0;
					
					// CellCount is read again on every pass, so newly inserted rows are visited
					// and a remainder that is still too long is split again.
					while (true)
					{
						// Надо подготовиться к подсчету ячеек — пересчитать добавленные строки
						richText.AutoUpdate = true;
						richText.AutoUpdate = false;

						t.SetSelection(i, i);
						string cellText = richText.GetSelectedText().Trim();
						if (cellText.Length > length)
						{
							// поиск нечетких мест для разбиения
							int index = cellText.LastIndexOfAny(new[] { ' ', '\n', '\t', ',', '.', ';' }, length);

							// With no break character the text is cut at exactly length
							// characters; otherwise the break character stays in the first part.
							if (index == -1)
								index = length;
							else
								index ++;

							// Removes the selected cell's old text before the first part is
							// inserted.
							richText.Delete();

							int countBefore = t.CellCount;

							richText.InsertText(cellText.Substring(0, index).TrimEnd(' ', '\n'));
							// One row is inserted after cell i; the growth in cell count is that
							// row's width, so i plus that width is the same column in the new row.
							t.InsertRows(1, i, Table.InsertProperties.HmergeLastColumnOfRow);
							uint countAfter = (uint)(t.CellCount - countBefore);

							t.SetSelection(i + countAfter, i + countAfter);
							richText.InsertText(cellText.Remove(0, index));
						}
						i ++;
						if (i == t.CellCount)
							break;
					}
					
					table = richText.GetNextTable(table.Value);
				}
				// AutoUpdate and the height action are restored only inside this branch, because
				// only this branch changed them.
				richText.AutoUpdate = tempAutoUpdate;
				paragraphText.HeightAction = temp;
			}
		}

		/// <summary>
		/// Заполняем шаблоны значениями для каждой группы и записи
		/// </summary>
		protected virtual void OutputGroups(OutputContext outputContext, DataTable bomGroupsTable)
		{
			List<DataRow> sortedGroupRows = DataHelper.GetOutputSortedGroupRows(bomGroupsTable, false);

			foreach (DataRow group in sortedGroupRows)
			{
				if (DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(group).IsChildObjectsList)
					continue;

				if (DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(group).IsRelation && 
					DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(group).ParentGroup != null)
					continue;
				
				// заполняем данные для группы
				OutputGroupData(outputContext, group);

				WaitingHeaders.Clear();
			}
		}

		/// <summary>
		/// Returns the direct child groups of a group row through the tree relation. They are
		/// sorted by the order column and then by BomGroup.Order: orders 2 and 1 give the second
		/// child first, and equal orders fall back to the groups' own Order.
		/// </summary>
		protected List<DataRow> GetChildGroups(DataRow groupRow)
		{
			DataColumn groupOrderColumn = DataSetReportGenerator.GetOrderColumn(groupRow.Table, false);
			var result = groupRow.GetChildRows(DataSetReportGenerator.GetTreeParentRelation(groupRow.Table)).ToList();
			if (result != null && result.Count > 1) result.Sort(
				(x, y) =>
				{
					int compare = (int) x[groupOrderColumn] - (int) y[groupOrderColumn];

					if (compare == 0)
					{
						var groupX = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(x) as BomGroup;
						var groupY = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(y) as BomGroup;
						if (groupX != null && groupY != null)
						{
							compare = groupX.Order - groupY.Order;
						}
					}

					return compare;
				});

			return result;
		}

		/// <summary>
		/// Заполнение строк данными по группе
		/// </summary>
		protected virtual bool OutputGroupData(OutputContext context, DataRow groupRow, DataRow masterRow = null)
		{
			List<DataRow> dataRows = null;
			if (masterRow == null)
			{
				// На верхнем уровне выводим только строку соответстующего записи
				dataRows = GetGroupDataRows(groupRow);
			}
			else
			{
				// Для дочерних объектов выводим только дочерную запись, по выбранной дочерней группе
				DataRow childDataRow = GetChildGroupRecord(masterRow, groupRow);
				if (childDataRow != null)
					dataRows = new List<DataRow> { childDataRow };
			}
			return OutputGroupData(context, groupRow, dataRows);
		}

		/// <summary>
		/// Queues the group header with the first record, then writes the records into each
		/// template in TablesInfo. Templates that were used for child rows during this call end up
		/// in processed and are skipped, so rows are not written twice. A summary follows only if
		/// some row was written. If nothing was written, the header entry stays queued until the
		/// next flush or clear.
		/// </summary>
		private bool OutputGroupData(OutputContext context, DataRow groupRow, List<DataRow> dataRows)
		{
			if (context == null || (groupRow == null || dataRows == null || dataRows.Count == 0))
				return false;
			WaitingHeaders.Add(new OutputRowInfo(groupRow, context, dataRows[0]));

			var outputed = false;


			var processed = new List<TemplateInfo>();
			foreach (TemplateInfo table in context.TablesInfo.Values)
			{
				// Уже опубликовано
				if (processed.Contains(table)) continue;
				
				// Выводим все записи в таблицу.
				if (OutputMasterDataRows(context, table, groupRow, dataRows, processed))
					outputed = true;
			}

			// если в группе есть записи, то выводим итоги по группе 
			if (outputed) 
			{
				OutputGroupSummary(context, groupRow);
			}

			return outputed;
		}

		protected virtual List<DataRow> GetGroupDataRows(DataRow groupRow)
		{
			return DataSetBomGenerator.GeneratorHelper.GetGroupDataTableRecords(groupRow);
		}

		protected virtual List<DataRow> GetGroupChildDataRows(DataRow dataRow, DataRow childGroupRow)
		{
			return DataHelper.GetGroupDataChildRows(dataRow, childGroupRow);
		}

		/// <summary>
		/// Writes summary rows for a group. If every summary tag is missing or null in the group
		/// row, the group's column settings decide what happens: an OutputEmptySummary column
		/// writes summary rows with empty strings, an OutputEmptyRow column adds one blank row to
		/// the last table, and otherwise nothing is written. If any value is present, a summary row
		/// goes to each template that holds one of the tags. In both cases fixPrevRow stops the row
		/// above from wrapping.
		/// </summary>
		protected virtual void OutputGroupSummary(OutputContext context, DataRow groupRow)
		{
			List<TagColumn> summaryTags = DataSetBomGenerator.GeneratorHelper.GetGroupSummaryTags(groupRow);
			if (summaryTags == null || summaryTags.Count == 0)
				return;

			if (summaryTags.All(t => !groupRow.Table.Columns.Contains(t.ColumnName) ||
				groupRow[t.ColumnName] == null || groupRow[t.ColumnName] is DBNull))
			{
				var parameterTags = summaryTags.Select(t => t.Tag).ToArray();
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow) as BomGroup;
				if (group != null)
				{
					if (ShouldOutputEmptyGroupSummary(@group, parameterTags))
					{
						foreach (TemplateColumnsInfo table in GetGroupSummaryTables(groupRow, summaryTags, context))
						{
							OutputSimpleDataRow(context, table, groupRow, summaryTags, (s, r) => String.Empty, false, true);
						}
					}
					else if (ShouldOutputSummaryEmptyRow(@group, parameterTags))
					{
						InsertEmptyRow(context);
					}
				}
				return;
			}

			foreach (TemplateColumnsInfo table in GetGroupSummaryTables(groupRow, summaryTags, context))
			{
				OutputSimpleDataRow(context, table, groupRow, summaryTags, null, false, true);
			}
		}

		/// <summary>
		/// Adds one row after the last cell of the last table in the text; nothing happens when the
		/// text has no table.
		/// </summary>
		private void InsertEmptyRow(OutputContext context)
		{
			Table? tab = GetLastTable(context);
			if (tab == null)
				return;

			Table table = tab.Value;
			table.InsertRows(1, (uint)(tab.Value.CellCount - 1), Table.InsertProperties.HmergeLastColumnOfRow);
		}

		/// <summary>
		/// Walks the tables until it finds the one with no successor; null for a text without
		/// tables.
		/// </summary>
		private static Table? GetLastTable(OutputContext context)
		{
			for (Table? tab = context.Text.GetFirstTable(); tab != null; tab = context.Text.GetNextTable(tab.Value))
			{
				if (context.Text.GetNextTable(tab.Value) == null)
				{
					return tab;
				}
			}
			return null;
		}

		/// <summary>
		/// True when some group column uses OutputEmptySummary and its summary tag is among the
		/// given tags.
		/// </summary>
		private bool ShouldOutputEmptyGroupSummary(BomGroup group, string[] summaryTags)
		{
			return group.Columns.Any(c => c.SingleRowSummaryOutputMode == SingleRowSummaryMode.OutputEmptySummary
				&& summaryTags.Contains(c.SummaryTag));
		}

		/// <summary>
		/// Same test as above for the OutputEmptyRow mode.
		/// </summary>
		private bool ShouldOutputSummaryEmptyRow(BomGroup group, string[] summaryTags)
		{
			return group.Columns.Any(c => c.SingleRowSummaryOutputMode == SingleRowSummaryMode.OutputEmptyRow
				&& summaryTags.Contains(c.SummaryTag));
		}

		protected List<TemplateColumnsInfo> GetGroupHeaderTables(DataRow groupRow, string groupTag, OutputContext context)
		{
			// The group tag is wrapped in a TagColumn with an empty column name, because only the
			// tag is compared when matching.
			return FingGroupTablesByTags(groupRow, new List<TagColumn> { new TagColumn(groupTag, string.Empty) }, context);
		}

		protected List<TemplateColumnsInfo> GetGroupSummaryTables(DataRow groupRow, List<TagColumn> summaryTags, OutputContext context)
		{
			return FingGroupTablesByTags(groupRow, summaryTags, context);
		}

		/// <summary>
		/// Returns the template column sets for this group row that contain any of the given tags;
		/// templates without columns for the group are skipped.
		/// </summary>
		protected List<TemplateColumnsInfo> FingGroupTablesByTags(DataRow groupRow, List<TagColumn> tags, OutputContext context)
		{
			var templateColumnsInfoList = new List<TemplateColumnsInfo>();

			foreach (TemplateInfo template in context.TablesInfo.Values)
			{
				TemplateColumnsInfo templateGroupColumns;
				if (!template.TryGetValue(groupRow, out templateGroupColumns)) continue;

				if (tags.Any(t => templateGroupColumns.ColumnTags.Any(c => string.Compare(c.Tag, t.Tag) == 0)))
				{
					templateColumnsInfoList.Add(templateGroupColumns);
				}
			}
			return templateColumnsInfoList;
		}

		/// <summary>
		/// Writes one header row with the group name into each template that has the group tag.
		/// Nothing is written when the group has headers turned off, has no tag or matching table,
		/// or when the name computed from the record is empty. The getter ignores the column and
		/// always returns the name, and fixNewRow stops the header row from wrapping away from the
		/// next row.
		/// </summary>
		protected void OutputGroupHeader(OutputRowInfo info)
		{
			// группа, сведения по которой записываются в заголовке
			var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(info.GroupRow);
			if (!group.OutputGroupHeader)
				return;

			List<TemplateColumnsInfo> tables = GetGroupHeaderTables(info.GroupRow, group.Tag, info.Context);
			if (tables.Count == 0 || string.IsNullOrEmpty(group.Tag))
				return;

			// Получаем значение поля по которому записываем заголовок записи
			string val = DataHelper.GetGroupName(group, info.Record);
			if (string.IsNullOrEmpty(val))
				return;

			var columns = new List<TagColumn>(1) {new TagColumn{Tag = group.Tag, ColumnName = "Group"}};
			foreach (TemplateColumnsInfo table in tables)
			{
				OutputSimpleDataRow(info.Context, table, info.Record, columns, (c, r) => val, true);
			}
		}

		protected void OutputWaitingHeaders()
		{
			// Headers are flushed in queue order; outer groups are queued before their nested
			// groups, so they appear above them.
			foreach (OutputRowInfo info in WaitingHeaders)
			{
				OutputGroupHeader(info);
			}
			WaitingHeaders.Clear();
		}

		/// <summary>
		/// Appends one copy of the given template and fills only the cells whose tags are among
		/// tags. For each cell, the first tag that OutputColumnCell accepts wins. Nothing is
		/// appended when the template holds none of the tags.
		/// </summary>
		protected void OutputSimpleDataRow(OutputContext context, TemplateColumnsInfo table, DataRow row,
			List<TagColumn> tags, Func<string, DataRow, string> getRowColumnData = null, bool fixNewRow = false, bool fixPrevRow = false)
		{
			// Ячейка с данными существует?
			if (!tags.Any(t => table.ContainsTagCellInfo(t)))
				return;

			if (fixPrevRow)
			{
				Table? tab = GetLastTable(context);
				if (tab != null) FixLastRow(tab.Value);
			}

			Table textTable;
			uint firstCellIndexOfRow, columnsCount, offset;
			CreateTableTemplate(context, table.TableIndex, 1, out textTable, out firstCellIndexOfRow, out columnsCount, out offset);

			var columns = new List<uint>();
			foreach (uint cellIndex in table.CellIndexes)
			{
				// Here offset equals firstCellIndexOfRow, so adding idx back in OutputColumnCell
				// gives cellIndex again; the copy has the same layout as the template.
				uint idx = cellIndex - offset;
				List<TagColumn> tagColumns = table.GetColumnTags(cellIndex);
				if (!tagColumns.Any(c => tags.Contains(c))) continue;

				foreach (TagColumn columnTag in tagColumns)
				{
					var filled = OutputColumnCell(context, columnTag, textTable, row, null, firstCellIndexOfRow, idx, getRowColumnData);
					if (filled)
					{
						columns.Add(cellIndex);
						break;
					}
				}
			}

			if (fixNewRow)
			{
				FixLastRow(textTable);
			}
		}

		/// <summary>
		/// Clears RowWrap on the cell with the highest index, which is the last cell of the last
		/// row.
		/// </summary>
		protected void FixLastRow(Table textTable)
		{
			var cell = (uint)(textTable.CellCount - 1);
			Table.CellProperties cellProps = textTable.GetCellProperties(cell);
			cellProps.RowWrap = false;
			textTable.SetCellProperties(cell, cellProps);
		}

		/// <summary>
		/// Tells whether any relation or child-object-list group under this group has child records
		/// for these master rows and has columns in a template other than the master's. Descendant
		/// groups are checked recursively. A true result lets OutputMasterDataRows write child rows
		/// into separate tables; a false result sends it to the merge path.
		/// </summary>
		private bool ContainsListTemplates(OutputContext context, DataRow masterTableGroup,
		                                   TemplateInfo masterTableTemplate, IList<DataRow> masterTableRows)
		{
			List<DataRow> childGroups = GetChildGroups(masterTableGroup);
			foreach (DataRow childGroup in childGroups)
			{
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroup);
				if (!group.IsRelation && !group.IsChildObjectsList)
					continue;

				foreach (DataRow masterRow in masterTableRows)
				{
					List<DataRow> rows = GetGroupChildDataRows(masterRow, childGroup);
					if (rows.Count == 0) continue;

					foreach (TemplateInfo table in context.TablesInfo.Values)
					{
						TemplateColumnsInfo childTableInfo;
						if (table == masterTableTemplate) continue;
						if (!table.TryGetValue(childGroup, out childTableInfo)) continue;
						if (childTableInfo.ColumnsCount > 0) return true;
					}

					if (ContainsListTemplates(context, childGroup, masterTableTemplate, rows))
						return true;
				}
			}

			return false;
		}

		
		/// <summary>
		/// Picks the output strategy for a group's records. When a record needs more than one table
		/// row, or child rows have no separate template, all records go through the merge path,
		/// where children share the master's rows. Example: three records whose child rows need 1,
		/// 2 and 1 rows total 4, which is not 3, so merge is used. Otherwise each record is written
		/// as one row, followed by its child output.
		/// </summary>
		private bool OutputMasterDataRows(OutputContext context, TemplateInfo template, DataRow groupRow, List<DataRow> rows, List<TemplateInfo> childRowsTemplates)
		{
			if (rows == null || rows.Count == 0)
				return false;

			if (GetOutputRowsCount(rows, groupRow, template) != rows.Count || !ContainsListTemplates(context, groupRow, template, rows))
			{
				return OutputMasterDataRowsWithMerge(context, template, groupRow, rows);
			}
			
			var result = false;
			TemplateColumnsInfo templateColumns;
			TemplateColumnsInfo groupRowTemplateColumns = template.TryGetValue(groupRow, out templateColumns) ? templateColumns : null;
			
			// With a single record, lastDataRow is null, so that record is never marked as the
			// last row for underlining.
			DataRow lastDataRow = rows.Count == 1 ? null : rows[rows.Count - 1];
			DataRow prevRow = null;

			foreach (DataRow row in rows)
			{
				int columnsCount = GetOutputRowsCountOfDataRow(row, groupRow, template);
				
				if (columnsCount != 0 && groupRowTemplateColumns != null)
				{
					// выводим данные для записи
					result = true;
					OutputDataRow(context, template, groupRow, groupRowTemplateColumns, row, prevRow, 1, row == lastDataRow);
					prevRow = row;
				}

				// The && binds tighter than ||. OutputChildObject writes only relation or
				// child-list groups and OutputMasterRowChildGroup only plain groups, so for any
				// child group at most one of them writes.
				foreach (DataRow childGroup in GetChildGroups(groupRow))
				{
					// выводим записи дочерних объектов
					if (columnsCount != 0 && OutputChildObject(context, childGroup, row, template, childRowsTemplates)
						|| OutputMasterRowChildGroup(context, childGroup, row))
					{
						result = true;
					}
				}
			}

			// Дочерние объекты, объединенные в одну запись
			if (OutputUniteRecordGroups(context, groupRow))
				result = true;

			if (OutputParentObjectsGroups(context, template, DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow) as BomGroup, groupRow, rows))
				result = true;

			return result;
		}

		/// <summary>
		/// Child groups marked UniteRecords are written once, after all master records, using all
		/// of the group's records rather than those of each master row.
		/// </summary>
		private bool OutputUniteRecordGroups(OutputContext context, DataRow masterGroupRow)
		{
			var result = false;
			foreach (DataRow childGroup in GetChildGroups(masterGroupRow))
			{
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroup);
				if (!group.UniteRecords) continue;
				if (!group.IsRelation && !group.IsChildObjectsList) continue;
				
				List<DataRow> dataRows = GetGroupDataRows(childGroup);
				if (dataRows.Count > 0 && OutputGroupData(context, childGroup, dataRows))
					result = true;
			}

			return result;
		}

		/// <summary>
		/// Each record gets a block of as many table rows as GetOutputRowsCountOfDataRow reports.
		/// Child objects are filled into that block and the master cells are merged down it. Plain
		/// nested groups follow each record, and parent-object groups follow all records.
		/// </summary>
		private bool OutputMasterDataRowsWithMerge(OutputContext context, TemplateInfo template, DataRow groupRow, IList<DataRow> rows)
		{
			if (rows == null || rows.Count == 0) return false;

			var result = false;
			var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow);

			TemplateColumnsInfo templateColumns;
			TemplateColumnsInfo groupRowTemplateColumns = template.TryGetValue(groupRow, out templateColumns) ? templateColumns : null;

			DataRow lastDataRow = rows.Count == 1 ? null : rows[rows.Count - 1];
			DataRow prevRow = null;
			foreach (DataRow row in rows)
			{
				int columnsCount = GetOutputRowsCountOfDataRow(row, groupRow, template);
				if (columnsCount > 0)
				{
					result = true;
					OutputDataRow(context, template, groupRow, groupRowTemplateColumns, row, prevRow, columnsCount, row == lastDataRow);
					OutputMasterRowChildGroups(context, groupRow, row);
					prevRow = row;
				}
			}

			if (OutputParentObjectsGroups(context, template, group as BomGroup, groupRow, rows))
				result = true;
			return result;
		}

		/// <summary>
		/// Flushes waiting headers first so that they land above this row. It then appends a copy
		/// with outputCount rows, fills the master cells in the first row, and queues the vertical
		/// merges. Child objects are written into the same block, and all queued merges are applied
		/// at the end. When table is null only child objects are written.
		/// </summary>
		protected virtual void OutputDataRow(OutputContext context, TemplateInfo template, DataRow groupRow, 
			TemplateColumnsInfo table, DataRow row, DataRow previousRow, int outputCount, bool lastRow)
		{
			OutputWaitingHeaders();

			Table textTable;
			uint firstCellIndexOfRow, columnsCount, offset;

			CreateTableTemplate(context, template.TemplateIndex, (uint)outputCount, out textTable, out firstCellIndexOfRow, out columnsCount, out offset);

			List<uint> outputedDataCells = null;
			if (table != null)
			{
				outputedDataCells = new List<uint>();
				foreach (uint cellIndex in table.CellIndexes)
				{
					uint idx = cellIndex - offset;
					foreach (TagColumn columnTag in table.GetColumnTags(cellIndex))
					{
						if (OutputColumnCell(context, columnTag, textTable, row, previousRow, firstCellIndexOfRow, idx, null, lastRow))
						{
							outputedDataCells.Add(cellIndex);
							break;
						}
					}
				}
			}

			if (outputCount > 0)
			{
				if (table != null)
					MergeRowsData(firstCellIndexOfRow, outputCount, textTable, template, outputedDataCells, columnsCount, offset);

				OutputChildObjectsWithMerge(firstCellIndexOfRow, template, context, textTable, row, columnsCount, offset, groupRow);
				template.MergeCells(textTable); // Некоторые ячейки могли быть объединены при выводе дочерных объектов
			}
		}

		/// <summary>
		/// Writes child groups of type ParentGroupObjects, keeping only those of their records
		/// whose s_ObjectId equals the s_ObjectId of one of the master rows. Nothing is written if
		/// the template has no columns for the master group.
		/// </summary>
		private bool OutputParentObjectsGroups(OutputContext context, TemplateInfo template, BomGroup masterGroup, DataRow masterGroupRow, IList<DataRow> masterRows)
		{
			if (masterGroup == null)
				return false;

			bool result = false;
			var masterRowsIds = masterRows.Where(o => o.Table.Columns.Contains("s_ObjectId")).Select(r => (int)r["s_ObjectId"]).ToArray();

			foreach (DataRow childGroup in GetChildGroups(masterGroupRow))
			{
				if (!template.ContainsKey(masterGroupRow)) continue;
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroup) as BomGroup;
				if ((group == null) || group.Type != BomGroupType.ParentGroupObjects) continue;
				
				List<DataRow> rows = GetGroupDataRows(childGroup).Where(r => r.Table.Columns.Contains("s_ObjectId") && masterRowsIds.Contains((int) r["s_ObjectId"])).ToList();
				if (rows.Count > 0 && OutputGroupData(context, childGroup, rows))
					result = true;
			}
			return result;
		}

		/// <summary>
		/// Handles only plain nested groups; relation, child-list and parent-object groups return
		/// false here because other paths write them.
		/// </summary>
		private bool OutputMasterRowChildGroup(OutputContext context, DataRow childGroup, DataRow masterRow)
		{
			BomGroup group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroup) as BomGroup;
			if (group == null || group.IsRelation || group.IsChildObjectsList || group.Type == BomGroupType.ParentGroupObjects) return false;
			return OutputGroupData(context, childGroup, masterRow);
		}

		private void OutputMasterRowChildGroups(OutputContext context, DataRow groupRow, DataRow masterRow)
		{
			List<DataRow> childGroups = GetChildGroups(groupRow);
			foreach (DataRow childGroup in childGroups)
			{
				OutputMasterRowChildGroup(context, childGroup, masterRow);
			}
		}

		/// <summary>
		/// Finds the child group record whose s_Guid equals the master row's s_Guid, using object
		/// Equals; null when there is none.
		/// </summary>
		private DataRow GetChildGroupRecord(DataRow parentGroupRow, DataRow childGroup)
		{
			List<DataRow> childRows = GetGroupDataRows(childGroup);
			
			return childRows.FirstOrDefault(r => Equals(r["s_Guid"], parentGroupRow["s_Guid"]));
		}

		/// <summary>
		/// Writes a master row's child records into every template except the master's, each
		/// template at most once. The templates used are added to childRowsTemplates so that the
		/// top-level loop in OutputGroupData skips them. Summary info is then computed from the
		/// child records and written, even if no template row was produced.
		/// </summary>
		private bool OutputChildObject(OutputContext context, DataRow childGroupRow, DataRow masterDataRow, TemplateInfo masterTemplate, List<TemplateInfo> childRowsTemplates)
		{
			var result = false;
			var childGroup = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroupRow) as BomGroup;
			if ((!childGroup.IsRelation && !childGroup.IsChildObjectsList) || childGroup.UniteRecords)
				return result;

			List<DataRow> childRows = GetGroupChildDataRows(masterDataRow, childGroupRow);
			if (childRows.Count == 0)
				return result;

			var processed = new List<TemplateInfo>();
			foreach (TemplateInfo childTemplate in context.TablesInfo.Values)
			{
				if (childTemplate != masterTemplate && !processed.Contains(childTemplate))
				{
					// result is true when any of the templates tried printed rows.
					if (OutputDataRows(context, childTemplate, childGroupRow, childRows, processed))
						result = true;
				}
			}

			foreach (TemplateInfo processedTemplate in processed)
			{
				if (!childRowsTemplates.Contains(processedTemplate)) childRowsTemplates.Add(processedTemplate);
			}

			DataHelper.FillBomGroupSummaryInfo(childGroup, childGroupRow, childRows);
			OutputGroupSummary(context, childGroupRow);

			return result;
		}

		/// <summary>
		/// masterTemplate is null when called from OutputDataRows, so nested children may use any
		/// template.
		/// </summary>
		private bool OutputChildObjects(OutputContext context, DataRow masterGroupRow, DataRow masterDataRow,
		                                TemplateInfo masterTemplate, List<TemplateInfo> childRowsTemplates)
		{
			var result = false;

			List<DataRow> childGroups = GetChildGroups(masterGroupRow);
			foreach (DataRow childGroup in childGroups)
			{
				if (OutputChildObject(context, childGroup, masterDataRow, masterTemplate, childRowsTemplates))
					result = true;
			}

			return result;
		}

		/// <summary>
		/// Writes child records one row each into the given template, followed by their own child
		/// objects. The template is recorded as used only when it has columns for this group.
		/// </summary>
		private bool OutputDataRows(OutputContext context, TemplateInfo template, DataRow groupRow, IList<DataRow> rows, List<TemplateInfo> childRowsTemplates)
		{
			if (rows.Count == 0)
				return false;

			TemplateColumnsInfo templateColumns;
			TemplateColumnsInfo groupTemplateColumns = template.TryGetValue(groupRow, out templateColumns) ? templateColumns : null;

			if (groupTemplateColumns != null && !childRowsTemplates.Contains(template))
				childRowsTemplates.Add(template);

			var result = false;
			DataRow lastDataRow = rows.Count == 1 ? null : rows[rows.Count - 1];
			DataRow prevRow = null;
			foreach (DataRow row in rows)
			{
				if (groupTemplateColumns != null && GetOutputRowsCountOfDataRow(row, groupRow, template) > 0)
				{
					result = true;
					OutputDataRow(context, template, groupRow, groupTemplateColumns, row, prevRow, 1, row == lastDataRow);
					prevRow = row;
				}

				if (OutputChildObjects(context, groupRow, row, null, childRowsTemplates))
					result = true;
			}
			
			return result;
		}

		/// <summary>
		/// Appends a copy of a template at the end of the text, with totalRowsCount data rows,
		/// which must be at least 1. The template's last row serves as the first data row. Example:
		/// a 3×4 template has 12 cells; for 3 rows, 2 rows are inserted after cell 11, giving 20
		/// cells and columnsCount (20−12)/2 = 4. firstCellIndexOfRow and offset then become 12−4 =
		/// 8.
		/// </summary>
		private void CreateTableTemplate(OutputContext context, int templateIndex, uint totalRowsCount, out Table textTable,
			out uint firstCellIndexOfRow, out uint columnsCount, out uint offset)
		{
			// Deselecting and moving the cursor to the bottom makes the copy go after everything
			// written so far.
			context.Text.Deselect();
			context.Text.SetCursor(PositionProperties.PositionOnBottom);
			textTable = context.Text.InsertCopyOfTable(context.Templates[templateIndex]);
			firstCellIndexOfRow = (uint)textTable.CellCount;
			uint rowsCount = totalRowsCount - 1;

			if (rowsCount == 0)
			{
				textTable.SetSelection(firstCellIndexOfRow - 1, firstCellIndexOfRow - 1);
				columnsCount = (uint)textTable.ColumnCount;
			}
			else
			{
				textTable.InsertRows(totalRowsCount - 1, firstCellIndexOfRow - 1, Table.InsertProperties.HmergeLastColumnOfRow);
				columnsCount = (uint)((textTable.CellCount - firstCellIndexOfRow) / rowsCount);
			}

			firstCellIndexOfRow = firstCellIndexOfRow - columnsCount;
			offset = firstCellIndexOfRow;
		}

		/// <summary>
		/// Writes one value into cell firstCellIndexOfRow + columnIndex. byte[] columns become an
		/// embedded picture, link-to-fragment columns insert the fragment named by the value, and
		/// other values become text. The text is underlined for the last row when the column asks
		/// for it. When a getter is supplied, fragment handling is skipped. The method returns true
		/// once the column is accepted, even if nothing visible was inserted.
		/// </summary>
		protected virtual bool OutputColumnCell(OutputContext context, TagColumn columnTag, Table textTable, DataRow row, DataRow previousRow,
			uint firstCellIndexOfRow, uint columnIndex, Func<string, DataRow, string> getRowColumnData = null, bool lastRow = false)
		{
			if (!AllowOtputColumnCell(columnTag, row, getRowColumnData))
				return false;

			var canContainsFragmentGrb = getRowColumnData == null && IsLinkToFragmentColumn(columnTag, row.Table);
			DataColumn column = null;
			if (row != null)
				column = row.Table.Columns[columnTag.ColumnName];

			var cellIndex = (firstCellIndexOfRow + columnIndex);
			// Записываем данные в ячейку только если таблица полностью заполнена
			if (column != null && column.DataType == typeof(byte[]))
			{
				// Пробуем записать картинку
				InsertPicture(row[column] as byte[], context, textTable, cellIndex);
			}
			else
			{
				string cellValue = getRowColumnData == null ? GetRowCellValue(columnTag, row, previousRow, column) : getRowColumnData(columnTag.ColumnName, row);
				if (canContainsFragmentGrb)
					InsertGrbFragment(cellValue, context, textTable, cellIndex);
				else
				{
					textTable.SetSelection(cellIndex, cellIndex);
					var bomColumn = column == null ? null : column.ExtendedProperties["BomColumn"] as BomColumn;
					if (lastRow && bomColumn != null && bomColumn.UnderlineLastRow)
					{
						// The current character format is copied and only the underline is added,
						// for this one insertion.
						CharFormat cf = context.Text.CharacterFormat;
						cf.isUnderline = true;
						context.Text.InsertText(cellValue, cf);
					}
					else
						context.Text.InsertText(cellValue);
				}
			}

			return true;
		}

		protected virtual bool AllowOtputColumnCell(TagColumn columnTag, DataRow row,
			Func<string, DataRow, string> getRowColumnData)
		{
			// A getter makes every tag acceptable; otherwise the row's table must have the tag's
			// column.
			return getRowColumnData != null || row.Table.Columns.Contains(columnTag.ColumnName);
		}

		/// <summary>
		/// Missing values give an empty string; others are formatted by the helper according to the
		/// column.
		/// </summary>
		protected virtual string GetRowCellValue(TagColumn columnTag, DataRow row, DataRow previousRow, DataColumn column)
		{
			// Получаем значение в ячейке (здесь значения должны быть уже вычислены в NormalizeDataTable)
			object cellValue = row.GetValue(columnTag.ColumnName);

			if (cellValue == null)
				return string.Empty;

			column = row.Table.Columns[columnTag.ColumnName];
			return DataSetBomGenerator.GeneratorHelper.ConvertObjectValueToString(cellValue, column);
		}

		protected virtual bool IsLinkToFragmentColumn(TagColumn columnTag, DataTable table)
		{
			return GetReportColumnType(columnTag, table) == ReportColumnType.LinkToFragment;
		}

		private static ReportColumnType GetReportColumnType(TagColumn columnTag, DataTable table)
		{
			// The column type is read from the column's "ReportColumnType" extended property.
			return table.Columns[columnTag.ColumnName].ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType");
		}

		/// <summary>
		/// Turns image bytes into a bitmap file, places it as a picture in a new document, saves
		/// that document as a temporary .grb file and inserts it embedded into the cell. Any
		/// exception along the way is caught, and the cell is left without a picture.
		/// </summary>
		private void InsertPicture(byte[] imageData, OutputContext context, Table textTable, uint columnCellIndex)
		{
			if (imageData == null) return;
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + ".grb";
			try
			{
				var imageFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + ".bmp";

				// Сохраняем картинку в bmp файл
				using (var ms = new MemoryStream(imageData))
				using (var image = System.Drawing.Image.FromStream(ms))
				{
					image.Save(imageFile, System.Drawing.Imaging.ImageFormat.Bmp);
				}

				// Документ в который будем записывать изображение
				var document = SelroLia.Application.NewDocument(false);
				document.BeginChanges(GetType().FullName);

				// Вставка картинки в документ
				using (var fileLink = new FileLink(document, imageFile, true))
				{
					new SelroLia.Model.Model2D.Picture(fileLink).Page = document.ActivePage;
				}

				document.EndChanges();

				// Сохраняем созданный документ и закрываем
				document.SaveAs(path);
				document.Close();

				// Запись документа в таблицу
				InsertGrbFragment(path, context, textTable, columnCellIndex, true);
			}
			catch (Exception)
			{
			}
		}

		private void InsertGrbFragment(string path, OutputContext context, Table textTable, uint cell, bool embedded = false)
		{
			// An empty value or a path that does not exist leaves the cell untouched.
			if (path.Length == 0 || !File.Exists(path))
				return;

			using (var grbLink = new FileLink(context.Text.Document, path, embedded))
			{
				textTable.SetSelection(cell, cell);
				try
				{
					// The font size is set on the selected cell before insertion. If the extended
					// insert throws MissingMethodException, the plain InsertFragment overload is
					// used instead.
					FormatCell(context.Text, textTable, cell, grbLink);
					InsertGrbFragmentEx(context, grbLink);
				}
				catch (MissingMethodException)
				{
					// Для версий, в которых используется измененный сервер.
					context.Text.InsertFragment(grbLink);
				}
			}
		}
		
		// Вставка фрагмента без вызова виртуальных методов
		private void InsertGrbFragmentEx(OutputContext context, FileLink link)
		{
			// The fragment is created first and then linked, with UseAssemblyStatus turned off.
			Fragment grb = context.Text.InsertFragment();
			grb.UseAssemblyStatus = false;
			grb.FileLink = link;
		}
		
		/// <summary>
		/// Sets an exact line spacing and a font size equal to the fragment's height when scaled to
		/// the cell width, with 5% taken off. Example: a 40-wide cell with 210×297 drawing limits
		/// gives 40·297/210 ≈ 56.57, then ≈ 53.74.
		/// </summary>
		private void FormatCell(RichText richText, Table textTable, uint cell, FileLink fileLink)
		{
			ParaFormat paraFormat = richText.ParagraphFormat;
			CharFormat charFormat = richText.CharacterFormat;
			Table.CellProperties cellProperties = textTable.GetCellProperties(cell);

			var fontSize = CalculateFontSize(fileLink, cellProperties.CellWidth);
			fontSize *= 0.95;		// учитываем зазоры

			paraFormat.LineSpaceMode = ParaFormat.LineSpaceSizeMode.Exactly;
			charFormat.FontSize = fontSize;
			paraFormat.LineSpace = fontSize;
			charFormat.DefaultFontSize = false;
			richText.ParagraphFormat = paraFormat;
			richText.CharacterFormat = charFormat;
		}

		/// <summary>
		/// Opens the linked document only to read its active page's drawing limits, then closes it;
		/// the result is cellWidth scaled by the height-to-width ratio.
		/// </summary>
		private double CalculateFontSize(FileLink fileLink, double cellWidth)
		{
			Document fileLinkDocument = SelroLia.Application.OpenDocument(fileLink, false);
			double pageWidth = fileLinkDocument.ActivePage.DrawingLimits.Width;
			double pageHeight = fileLinkDocument.ActivePage.DrawingLimits.Height;
			fileLinkDocument.Close();
			return cellWidth * pageHeight / pageWidth;
		}

		/// <summary>
		/// Fills the child records of relation and child-list groups into the master's own rows,
		/// starting at the master's first cell. Records are grouped by DataTable because each table
		/// fills different template cells. Each record takes as many rows as it needs, and its
		/// cells are merged down those rows. Grandchildren are handled recursively from the same
		/// position. The start then moves by rows × columnsCount cells: with 4 columns and a record
		/// needing 2 rows, the next record begins 8 cells later. Each child group starts again at
		/// the master's first cell, and a summary follows each group.
		/// </summary>
		private void OutputChildObjectsWithMerge(uint firstCellOfMasterRow, TemplateInfo template, OutputContext context,
			Table textTable, DataRow masterDataRow, uint columnsCount, uint offset, DataRow masterRowGroupRow)
		{
			List<DataRow> childGroupRows = GetChildGroups(masterRowGroupRow);
			foreach (DataRow childGroupRow in childGroupRows)
			{
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroupRow);
				if (!group.IsRelation && !group.IsChildObjectsList) continue;

				TemplateColumnsInfo table;
				TemplateColumnsInfo templateColumnInfo = template.TryGetValue(childGroupRow, out table) ? table : null;
				List<DataRow> dataRows = GetGroupChildDataRows(masterDataRow, childGroupRow);
				if (dataRows.Count == 0) continue;
				
				var firstRowOfGroup = firstCellOfMasterRow;
				foreach (IGrouping<DataTable, DataRow> rowTables in dataRows.GroupBy(r => r.Table))
				{
					var tableCellIndexes = templateColumnInfo == null ? null : GetDataTableTemplateColumnIndexes(templateColumnInfo, rowTables.Key);
					DataRow prevRow = null;
					foreach (var row in rowTables)
					{
						int columnsCount1 = GetOutputRowsCountOfDataRow(row, childGroupRow, template);
						if (columnsCount1 != 0)
						{
							if (templateColumnInfo != null && tableCellIndexes.Count > 0)
							{
								foreach (uint idx in tableCellIndexes)
								{
									uint templateIndex = idx - offset;
									foreach (TagColumn columnInfo in templateColumnInfo.GetColumnTags(idx))
									{
										var filled = OutputColumnCell(context, columnInfo, textTable, row, prevRow, firstRowOfGroup, templateIndex);
										if (filled) break;
									}
								}
								MergeRowsData(firstRowOfGroup, columnsCount1, textTable, template, tableCellIndexes, columnsCount, offset);
							}
							OutputChildObjectsWithMerge(firstRowOfGroup, template, context, textTable, row, columnsCount, offset, childGroupRow);
							firstRowOfGroup += (uint)(columnsCount1 * columnsCount);
							prevRow = row;
						}
					}
				}
				
				var childGroup = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroupRow) as BomGroup;

				if (childGroup != null)
				{
					DataHelper.FillBomGroupSummaryInfo(childGroup, childGroupRow, dataRows);
					OutputGroupSummary(context, childGroupRow);
				}
			}
		}

		/// <summary>
		/// Returns the template cells whose tag belongs to the group of the rows' DataTable and
		/// that have at least one column present in that table.
		/// </summary>
		private static List<uint> GetDataTableTemplateColumnIndexes(TemplateColumnsInfo table, DataTable rowsTable)
		{
			var tableCellIndexes = new List<uint>();
			var templateColumnInfo = DataSetBomGenerator.GeneratorHelper.GetDataTableGroup(rowsTable);
			foreach (ColumnInfo columnTag in table.ColumnTags)
			{
				if (!templateColumnInfo.ContainsColumn(columnTag.Tag))
					continue;

				if (columnTag.Columns.Any(c => rowsTable.Columns.Contains(c)))
				{
					tableCellIndexes.Add(columnTag.CellIndex);
				}
			}
			return tableCellIndexes;
		}

		private static bool DataTableContainsTemplateColumns(TemplateColumnsInfo table, DataTable rowsTable)
		{
			return GetDataTableTemplateColumnIndexes(table, rowsTable).Count > 0;
		}

		/// <summary>
		/// For each column, records a merge between that column's cell in the first row and in the
		/// last row of the block; fewer than 2 rows need no merge. Example: first cell 8, 4
		/// columns, 3 rows, column 9, offset 8 pairs cells 9 and 17. Handles are taken now, and the
		/// merge is done later by MergeCells.
		/// </summary>
		private void MergeRowsData(uint firstCellIndexOfSource, int mergeRowsCount, Table textTable, TemplateInfo template,
			List<uint> columns, uint columnsCount, uint offset)
		{
			if (mergeRowsCount < 2) return;

			var sourceIndex1 = firstCellIndexOfSource;
			var sourceIndex2 = firstCellIndexOfSource + columnsCount * (uint)(mergeRowsCount - 1);
			foreach (uint col in columns)
			{
				nint cellHandle1 = textTable.GetCellHandle(sourceIndex1 + col - offset);
				nint cellHandle2 = textTable.GetCellHandle(sourceIndex2 + col - offset);
				template.AddMergedCells(cellHandle1, cellHandle2, col);
			}
		}

		/// <summary>
		/// Sums the row counts of all records; OutputMasterDataRows compares the sum with the
		/// record count to choose merging.
		/// </summary>
		private int GetOutputRowsCount(IList<DataRow> rows, DataRow groupRow, TemplateInfo template)
		{
			var result = 0;
			foreach (DataRow row in rows)
			{
				result += GetOutputRowsCountOfDataRow(row, groupRow, template);
			}
			return result;
		}

		/// <summary>
		/// Number of table rows a record needs: the count from its child records if that is
		/// positive, otherwise 1 when the template has columns for this group in the record's
		/// table, otherwise 0.
		/// </summary>
		private int GetOutputRowsCountOfDataRow(DataRow row, DataRow groupRow, TemplateInfo template)
		{
			int result = GetOutputRowsCountOfChilds(row, groupRow, template);
			TemplateColumnsInfo columnsInfo;
			if (result == 0 && template.TryGetValue(groupRow, out columnsInfo))
				result = DataTableContainsTemplateColumns(columnsInfo, row.Table) ? 1 : 0;

			return result;
		}

		/// <summary>
		/// Counts the rows needed by a record's child records in relation and child-list groups,
		/// leaving out united groups. A child record from a table with template columns adds its
		/// own count, or at least 1. A child record from a table without such columns adds its
		/// count only when it needs more than one row. Example: children needing 0 and 3 rows with
		/// columns give 1 + 3 = 4.
		/// </summary>
		private int GetOutputRowsCountOfChilds(DataRow masterDataRow, DataRow masterRowGroupRow, TemplateInfo template)
		{
			var result = 0;
			List<DataRow> childGroupRows = GetChildGroups(masterRowGroupRow);
			foreach (DataRow childGroupRow in childGroupRows)
			{
				var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(childGroupRow);
				if (!group.IsRelation && !group.IsChildObjectsList) continue;
				if (group.UniteRecords) continue;
				TemplateColumnsInfo columnsInfo;
				template.TryGetValue(childGroupRow, out columnsInfo);
				List<DataRow> childRows = GetGroupChildDataRows(masterDataRow, childGroupRow);
				if (childRows.Count == 0) continue;

				foreach (IGrouping<DataTable, DataRow> rowTables in childRows.GroupBy(r => r.Table))
				{
					bool containsTemplateColumns = columnsInfo != null && DataTableContainsTemplateColumns(columnsInfo, rowTables.Key);

					foreach (var row in rowTables)
					{
						int columnsCount = GetOutputRowsCountOfDataRow(row, childGroupRow, template);
						if (containsTemplateColumns)
						{
							if (columnsCount == 0)
								result++;
							else
								result += columnsCount;
						}
						else if (columnsCount > 1)
							result += columnsCount;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fills document variables, then fragment variables, then inserts a carriage return into
		/// every paragraph text. Page 0 is passed, so GetVariableValue returns empty for page
		/// number and page count and those variables keep their values. Only global parameter
		/// values are set here.
		/// </summary>
		private void UpdateVariables(Document document)
		{
			foreach (Variable variable in document.SafeGetVariables())
			{
				var variableValueString = GetVariableValue(0, 0, variable.Name);
				if (!string.IsNullOrEmpty(variableValueString))
				{
					VariableHelper.SetValue(variable, variableValueString, Generator.Context.DefaultFolder);
				}
			}

			UpdateFragmentVariables(document, GetVariableValue);

			foreach (ParagraphText paragraphText in document.SafeGetTexts().OfType<ParagraphText>())
			{
				paragraphText.BeginEdit();
				paragraphText.InsertText("\r");
				paragraphText.EndEdit();
			}
		}
		
		/// <summary>
		/// Counts the drawing pages first, because every page needs the total. When global
		/// parameters exist, fragments whose path, minus braces, is a parameter key become sketches
		/// to place. Pictures that are not embedded, whose path is a key and whose file name
		/// matches a "tmpZS" GUID-shaped .png pattern are embedded after ApplyChanges. Then, for
		/// each drawing page with a 1-based index, sketches are placed and fragment variables are
		/// given the receiver's values.
		/// </summary>
		private void UpdateFragmentVariables(Document document, VariableValueReceiver valueReceiver)
		{
			var currentPageIndex = 0;
			var totalPages = 0;

			foreach (Page page in document.SafeGetPages())
			{
				if (page.PageType == PageType.Drawing)
					totalPages++;
			}

			var sketches = new List<string>();
			if (DataHelper.GlobalParameterValues != null)
			{
				foreach (Fragment fragment in document.SafeGetFragments())
				{
					// Fragment paths are compared with parameter keys after surrounding braces are
					// trimmed, so "{Name}" matches the key "Name".
					if (DataHelper.GlobalParameterValues.ContainsKey(fragment.FilePath.Trim(new [] {'{', '}'})))
						sketches.Add(fragment.FilePath);
				}

				// Picture.Embed() не работает для эскизов, потеряли доступ к файлам
				// временно для этого исключения применяем FileLink.MakeEmbedded
				const string signaturePattern = @"^tmpZS[\w\d]{8}-[\w\d]{4}-[\w\d]{4}-[\w\d]{4}-[\w\d]{12}\.png$";
				Picture[] picturesToEmbed = document.SafeGetPictures().OfType<Picture>()
					.Where(p => p.FileLink != null && !p.FileLink.IsEmbedded)
					.Where(p => DataHelper.GlobalParameterValues.ContainsKey(p.FilePath.Trim(new[] { '{', '}' })))
					.Where(p => Regex.IsMatch(System.IO.Path.GetFileName(p.FullFilePath), signaturePattern)).ToArray();
				if (picturesToEmbed.Length > 0)
				{
					document.ApplyChanges();
					foreach (Picture picture in picturesToEmbed)
					{
						picture.FileLink.MakeEmbedded();
					}
				}
			}

			foreach (Page page in document.SafeGetPages())
			{
				if (page.PageType == PageType.Drawing)
				{
					currentPageIndex++;
					// currentPageIndex is already incremented here, so the first drawing page is 1
					// and InsertSketch does nothing on it.
					sketches.ForEach(sketch => InsertSketch(sketch, document, page, currentPageIndex));
					
					foreach (Fragment fragment in document.SafeGetFragments())
					{
						if (fragment.Page != page) continue;

						foreach (FragmentVariableValue fragmentVariable in fragment.SafeGetVariables())
						{
							string fragmentVariableValueString = valueReceiver(currentPageIndex, totalPages, fragmentVariable.Name);
							if (string.IsNullOrEmpty(fragmentVariableValueString)) continue;

							// Real variables get a value only when the text parses as a double
							// with the current culture; otherwise they are skipped. The struct is
							// read, changed and assigned back.
							if (fragmentVariable.IsReal)
							{
								double value;
								if (double.TryParse(fragmentVariableValueString, out value))
								{
									var realValue = fragmentVariable.RealValue;
									realValue.Value = value;
									fragmentVariable.RealValue = realValue;
								}
							}
							else
							{
								fragmentVariable.TextValue = fragmentVariableValueString;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// On drawing page pageIndex (2 or higher), adds a fragment that shows the same-numbered
		/// page of the sketch. Example: a 3-page sketch adds fragments on report pages 2 and 3, but
		/// none on page 4. If the sketch cannot be opened, pageCount stays −1 and nothing is added.
		/// </summary>
		private void InsertSketch(string sketchVariable, Document sourceDocument, Page sourceDocumentPage, int pageIndex)
		{
			// Кол-во листов в эскизе рассчитывается на основании текущего эскиза. 
			// Страница со второго листа не содержит элемента "Номер первого листа". 
			// Исключаем вставку эскиза на второй и последующие листы.
			if (pageIndex <= 1)
				return;
			
			var fileLink = new FileLink(sourceDocument, sketchVariable);
			int pageCount = -1;
			try
			{
				Document sketchSourceDocument = SelroLia.Application.OpenDocument(fileLink.FullFilePath);
				if (sketchSourceDocument != null)
				{
					pageCount = sketchSourceDocument.SafeGetPageCount();
					sketchSourceDocument.Close();
				}
			}
			catch (Exception){}

			if (pageIndex > pageCount) 
				return;

			var fragment = new Fragment(fileLink) { Page = sourceDocumentPage };

			Document fragmentDocument = fragment.GetFragmentDocument();
			var index = 0;
			foreach (Page page in fragmentDocument.SafeGetPages())
			{
				// Only the page with the matching 1-based index is assigned; the loop goes on but
				// changes nothing further.
				if (++index != pageIndex) continue;
				fragment.FragmentDocumentPage = page;
			}
		}

		/// <summary>
		/// Page number and page count values are returned only when positive, so the zeros passed
		/// by UpdateVariables leave them empty. Any other variable name takes its value from the
		/// global parameters.
		/// </summary>
		protected virtual string GetVariableValue(int pageIndex, int pageCount, string variableName)
		{
			string variableValueString = string.Empty;
			switch (DataHelper.GetSpecialParameterType(variableName))
			{
				case BomSpecialParameterType.PageNumber:
					if (pageIndex > 0) variableValueString = pageIndex.ToString();
					break;

				case BomSpecialParameterType.PageCount:
					if (pageCount > 0) variableValueString = pageCount.ToString();
					break;

				// Параметры установленные пользователем
				default:
					variableValueString = DataHelper.GetGlobalParameterValue(variableName);
					break;
			}
			return variableValueString;
		}
	}

}
