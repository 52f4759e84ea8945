using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.Bom;
using static SelroLia.Reporting.Bom.DataSetBomGenerator;
using SelroLia.Reporting.Bom.Versions;
using SelroLia.Reporting.CAD.Output;

namespace SelroLia.Reporting.CAD.Versions
{
	/// <summary>
	/// Fills bill-of-materials tables with one output pass per set of ten versions; each set after
	/// the first is written into a cloned page and text.
	/// </summary>
	public class OutputHelperGroupV : BaseGroupOutputHelper
	{
		/// <summary>
		/// Имя группы для распознавания её по имени
		/// </summary>
		public readonly string DocumentationGroupName = Texts.Documentation;

		/// <summary>
		/// Позиция для сортировки
		/// </summary>
		private const string _position = "ab34ef56-6c68-4e23-a532-dead399b2f2e";

		public OutputHelperGroupV(BomGenerator generator)
			: base(generator)
		{
		}

		/// <summary>
		/// Генератор, использованный для заполнения таблиц документа, для применения разбивки
		/// по версиям.
		/// </summary>
		public GeneratorHelperGroupV DataHelper
		{
			// Null when the generator's helper is not a GeneratorHelperGroupV, so the
			// version-splitting members would then fail.
			get { return Generator.Helper as GeneratorHelperGroupV; }
		}

		protected override void UpdateReportContext(IReportGenerationContext context)
		{
			// Positions collected by the base context are dropped, so the report context for this
			// output is left with an empty position list.
			var currentList = context.ObjectPositions;
			currentList.Clear();
		}

		/// <summary>
		/// Порядковый номер набора версий (10-ти). Используется для вывода стрелки/штриховки (?) изменения.
		/// </summary>
		private int _currentVersionSet;
		private VersionController _versionController;
		private ReadOnlyCollection<VersionDesignation> _versions;
		private List<int> _skippedRows = new List<int>();

		private SortedList<int, int> _versionPageMap = new SortedList<int, int>();

		protected override List<DataRow> GetGroupDataRows(DataRow groupRow)
		{
			// найдем все строки
			var rows = base.GetGroupDataRows(groupRow);

			// An empty list is returned as is, which also keeps FirstOrDefault below from yielding
			// null.
			if (rows.Count == 0) return rows;

			// не отсортированы ли они?
			if (!rows.FirstOrDefault().Table.Columns.Contains(_position)) return rows;

			// отсортируем их
			rows.Sort((x, y) => ((int)x[_position]).CompareTo((int)y[_position]));

			// Rows are sorted by the position column only when the table has it; otherwise the
			// base order is kept.
			return rows;
		}

		/// <summary>
		/// The clone is taken before any editing, so every later page starts from the untouched
		/// template and not from filled output.
		/// </summary>
		protected override void OutputToRichText(RichText richText, DataTable masterTable, ObjectArray objectsToRemove)
		{
			// начало вывода : будем создавать разделы таблиц в presentation.Text
			RichText clonedRichText = richText.Clone() as RichText;
			richText.BeginEdit();
			OutputContext context = GenerateOutputContext(masterTable, richText);
			richText.EndEdit();

			// No template tables were found, so the unused clone is deleted at once and nothing is
			// filled.
			if (context.TablesInfo.Count == 0)
			{
				// удалим richtext
				Document document = clonedRichText.Document;
				ObjectArray clonedObjectsToRemove = new ObjectArray();
					clonedObjectsToRemove.Add(clonedRichText);
				document.DeleteObjects(clonedObjectsToRemove, new DeleteOptions(true));
				return;
			}

			// Versions are split into sets of ten, and the first pass (set 0) writes into the
			// original text.
			_versionController = new VersionController(DataHelper.GetVersions().ToArray(), richText.Document);
			_versions = DataHelper.GetVersions();
			_currentVersionSet = 0; // Текщий набор версий выводим.
			PrepareRichtext(richText);
			_skippedRows.Clear();
			DataTable groupsTable = masterTable.DataSet.Tables["BomGroups"];
			OutputGroups(context, groupsTable);

			// Closes the edit that PrepareRichtext opened and commits the document changes for
			// this pass.
			AfterOutputCompleted(context);

			// GetVariableValue maps a page back to its version set through this start page, so it
			// is set for every set after output.
			_versionController[0].SetStartPage(context.Text.Page); // выводили текущую страницу  т.е. Page с индексом 0
			
			context.FragmentsToRemove.ForEach(f => objectsToRemove.Add(f));

			if (_versionController.VersionSetsCount > 1)
			{
				// Есть что выводить далее
				for (int i = 1; i < _versionController.VersionSetsCount; i++)
				{
					// Each further set gets a fresh page cloned from the untouched template, and
					// the skipped-row list restarts with it.
					var currentPage = GetRichtextFromNewPage(clonedRichText.Page, clonedRichText);
					_skippedRows.Clear();
					_currentVersionSet = i;
					PrepareRichtext(currentPage);

					// Небольшое описание, что мы тут делаем:
					// с помощью GetRichtextFromNewPage мы клонируем исходную страницу КД и создаем новую из него. Это новая страница в тексте КД.
					// Далее при выводе задействуется DataGetter, который заменяет теги $i_0xx, теги пока что ссылаются на данные первой страницы КД
					// Соответственно DataGetter по индексу страницы КД, получает индекс набора версий, далее берет значения из этого набора для тегов $i_0xx
					// После этого помечаем RichText на удаление и переходим к следующей итерации.
					context = GenerateOutputContext(masterTable, currentPage);
					// Version header tags on this page resolve through the set whose start page
					// matches, as recorded in the next lines.
					OutputGroups(context, groupsTable);
					AfterOutputCompleted(context);
					_versionController[i].SetStartPage(context.Text.Page);
					context.FragmentsToRemove.ForEach(f => objectsToRemove.Add(f));
				}
			}
			// The template clone is queued for removal only after every pass has cloned from it.
			objectsToRemove.Add(clonedRichText); // Всевозможные Richtext'ы этот объект удаляет!!!
		}

		/// <summary>
		/// Opens an edit that stays open until AfterOutputCompleted closes it.
		/// </summary>
		private void PrepareRichtext(RichText richText)
		{
			richText.BeginEdit();

			if (richText is ParagraphText pt)
			{
				// Lines that do not fit or end up empty are removed rather than kept blank.
				pt.HeightAction = ParagraphText.FitHeightAction.RemoveLine;
				pt.EmptyRectangleAction = ParagraphText.EmptyRectAction.RemoveLine;
			}

			// Updates are held off while rows are written; AfterOutputCompleted turns them back
			// on.
			richText.AutoUpdate = false;
		}

		private void AfterOutputCompleted(OutputContext outputContext)
		{
			// удалим шаблоны
			outputContext.DeleteTemplates();

			// Large cells are split only when the generator properties ask for it.
			if (DataHelper.Properties.UseSplitCell)
			{
				SplitBigCells(outputContext.Text, DataHelper.Properties.SplitCellPosition);
			}

			outputContext.Text.AutoUpdate = true;
			// если получится применить к тексту TableOnly, выше - не будет циклических ошибок
			if (outputContext.Text.GetFirstTable().HasValue)
			{
				// TableOnly may be refused with InvalidOperationException; the text is then left
				// as it is.
				try
				{
					outputContext.Text.TableOnly = true;
				}
				catch (InvalidOperationException)
				{
				}
			}

			outputContext.Text.EndEdit();
			// Ends the current change block and starts a new one, so each version set is committed
			// separately.
			outputContext.Text.Document.EndChanges();
			outputContext.Text.Document.BeginChanges(nameof(OutputHelperGroupV));
		}

		private RichText GetRichtextFromNewPage(Page sourcePage, RichText sourceRichText)
		{
			var clonedPage = sourcePage.Clone() as Page;
			var clonedRichtext = sourceRichText.Clone() as RichText;
			clonedRichtext.Page = clonedPage;
			clonedRichtext.BeginEdit();

			// Assumes the clone is a ParagraphText; any other RichText would throw a
			// NullReferenceException here.
			var rectangle = (clonedRichtext as ParagraphText).GetRectangle(0);
			rectangle.RightPoint.Y = 20;
			(clonedRichtext as ParagraphText).SetRectangle(0, rectangle);
			clonedRichtext.EndEdit();

			// The caller's PrepareRichtext opens the edit on this text that AfterOutputCompleted
			// closes.
			clonedRichtext.AutoUpdate = false;

			return clonedRichtext;
		}

		/// <summary>
		/// Выводит данные ячейки таблицы спецификации.
		/// </summary>
		/// <param name="context">Контектс вывода.</param>
		/// <param name="columnTag">Информация о позиции тега в таблице (номер столбца, последовательность тегов).
		/// </param>
		/// <param name="textTable">Таблица RichText, куда выводим данные.</param>
		/// <param name="row">Текущая строка исходных данных.</param>
		/// <param name="previousRow">Предыдущая строка исходных данных.</param>
		/// <param name="firstCellIndexOfRow">Индекс первой ячейки текущей строки.</param>
		/// <param name="columnIndex">Индекс текущего столбца.</param>
		/// <param name="getRowColumnData">Метод для получения данных ячейки таблицы.</param>
		/// <param name="lastRow">Флаг, указывающий, это последняя строка вывода.</param>
		/// <returns>true - если вывод данных ячейки прошёл успешно; в противном случае - false.
		/// </returns>
		protected override bool OutputColumnCell(OutputContext context, TagColumn columnTag, Table textTable,
			DataRow row, DataRow previousRow, uint firstCellIndexOfRow, uint columnIndex,
			Func<string, DataRow, string> getRowColumnData = null, bool lastRow = false)
		{
			Func<string, DataRow, string> getMethod = getRowColumnData;

			// Columns whose names start with "-" hold per-version quantities and are read for the
			// current version set.
			if (columnTag.ColumnName.StartsWith("-"))
			{
				getMethod = GetQuantityValue;
			}

			return base.OutputColumnCell(context, columnTag, textTable, row, previousRow,
				firstCellIndexOfRow, columnIndex, getMethod, lastRow);
		}

		/// <summary>
		/// Выводит данные строки таблицы спецификации.
		/// </summary>
		/// <param name="context">Контектс вывода.</param>
		/// <param name="groupRow">Группа, к которой относится выводимая строка.</param>
		/// <param name="masterRow">Корневая строка. Должна быть указана в случае, когда выводятся
		/// записи иерархической таблицы.</param>
		/// <returns>true - если вывод группы прошёл успешно; в противном случае - false.</returns>
		protected override bool OutputGroupData(OutputContext context, DataRow groupRow, DataRow masterRow = null)
		{
			// For a version group only its child groups' rows are written; the version group
			// itself gets no output of its own.
			if (BaseGroupGeneratorHelper.GetGroupIsVersion(groupRow))
			{
				return OutputVersionGroupData(context, groupRow);
			}

			return base.OutputGroupData(context, groupRow, masterRow);
		}

		private bool OutputVersionGroupData(OutputContext context, DataRow groupRow)
		{
			// выведем все строки дочерних групп, дочерние группы не выводим
			bool result = false;

			foreach (var childGroupRow in GetChildGroups(groupRow))
			{
				if (OutputGroupData(context, childGroupRow))
				{
					result = true;
				}
			}

			return result;
		}

		protected override string GetRowCellValue(TagColumn columnTag, DataRow row, DataRow previousRow, DataColumn column)
		{
			string value;

			if (GroupTableCellFormatter.TryFormatCellValue(row, previousRow, column, out value))
			{
				return value;
			}

			return base.GetRowCellValue(columnTag, row, previousRow, column);
		}

		/// <summary>
		/// Получает значение переменной вывода, в том числе индексов номеров версий.
		/// </summary>
		/// <param name="pageIndex">Индекс текущей страницы вывода (первая страница - 0).</param>
		/// <param name="pageCount">Количество страниц вывода.</param>
		/// <param name="variableName">Наименование переменной.</param>
		/// <returns>Значение переменной; пустая строка, если значение не определено.</returns>
		protected override string GetVariableValue(int pageIndex, int pageCount, string variableName)
		{
			string result = base.GetVariableValue(pageIndex, pageCount, variableName);

			if (string.IsNullOrEmpty(result))
			{
				int idx;

				// Only tags of the form "$i_0N" (five characters, single digit N) are treated as
				// version headers, so N can be 0 to 9.
				if (variableName.Length == 5 && variableName.StartsWith("$i_0") 
					&& int.TryParse(variableName.Substring(4), out idx))
				{
					// Будем брать индексы версий для вывода. Всё равно таблица вместе занимает две ячейки.
					if (_versionController != null)
					{
						// The set is chosen by the page being rendered, so each page's headers
						// show its own ten versions.
						var set = _versionController.FirstOrDefault(s => s.ContainsPage(pageIndex));
							
						// обрабатываем только если есть корректный индекс версии
						if (set != null && set[idx] != null)
						{
							// A version with an empty designation is shown as "-".
							result = string.IsNullOrEmpty(set[idx].Version) ? "-" : set[idx].Version;
						}
					}
				}
			}

			return result;
		}

		protected override void OutputDataRow(OutputContext context, TemplateInfo template, DataRow groupRow, 
			TemplateColumnsInfo table, DataRow row, DataRow previousRow, int outputCount, bool lastRow)
		{
			// Если хотя бы для одной версии есть отличия от базы, выводим строку. Иначе она нам не нужна.
			if (HasQuantity(row))
			{
				// Rows with no quantity in the current set are not written; their position is kept
				// in the skipped list.
				base.OutputDataRow(context, template, groupRow, table, row, previousRow, outputCount, lastRow);
			}
			else
			{
				// добавим только ту строку, на которую ссылается эта
				// есть ли позиция в строке?
				if (row.Table.Columns.Contains(_position)
					&& row[_position] != DBNull.Value
					&& _skippedRows != null)
				{
					// добавим ее
					_skippedRows.Add((int)row[_position]);
				}
			}
		}

		/// <summary>
		/// Получить значение столбца "-XX" для определённого набора версий внутри КД.
		/// </summary>
		/// <param name="columnName">Имя столбца.</param>
		/// <param name="dataRow">Строка данных.</param>
		/// <returns>Значение ячейки таблицы.</returns>
		private string GetQuantityValue(string columnName, DataRow dataRow)
		{
			object value = null;

			// Продублируем значения в первой таблице (это двухстрочная таблица, где первоначально вписан список версий).
			if (_currentVersionSet > 0)
            {
				// For later sets, the column name is looked up by its slot in set 0 and that slot
				// is then read in the current set; "-00" maps to slot 0.
				var baseVersion = columnName == "-00"
					? _versionController[0].FirstOrDefault()
					: _versionController[0].FirstOrDefault(v => v.Version == columnName);
				int idx = _versionController[0].IndexOf(baseVersion);

				if (baseVersion != null)
				{
					// When the current set has fewer versions than this slot, the cell stays
					// empty.
					var version = _versionController[_currentVersionSet][idx];
					value = version != null && dataRow.Table.Columns.Contains(version.Version) ? dataRow[version.Version] : null;
				}
			}
			else
			{
				// The first set reads the column named by the tag directly.
				value = dataRow[columnName];
			}
			
			return value == null ? string.Empty : value.ToString();
		}

		/// <summary>
		/// Проверяет, есть ли для текущего набора версий изменения от базового вида документа.
		/// </summary>
		/// <param name="row">Строка табличных данных для строки спецификации.</param>
		/// <returns><code>true</code>, если есть изменения, иначе - <code>false</code>.</returns>
		private bool HasQuantity(DataRow row)
        {
			// Before the controller exists no row counts as having a quantity.
			if (_versionController == null) return false;

			foreach (var item in _versionController[_currentVersionSet])
            {
				// A version with an empty designation is read from the "-00" column.
				var columnName = string.IsNullOrEmpty(item.Version) ? "-00" : item.Version;
				if (row.Table.Columns.Contains(columnName))
                {
					var itemValue = row[columnName];
					if (itemValue != null && !string.IsNullOrEmpty(itemValue.ToString()))
                    {
						return true;
                    }
                }
            }
			return false;
        }
	}

	/// <summary>
	/// Groups versions into sets of ten, keyed 0, 1, 2 and so on, and maps output pages to sets.
	/// </summary>
	internal class VersionController : IEnumerable<VersionController.VersionSet>
	{
		// Контроллер вывода наборов версий.
		private SortedList<int, VersionSet> _versions;
		private Document _document;

		public VersionController(VersionDesignation[] versions, SelroLia.Model.Document document)
		{
			_versions = new SortedList<int, VersionSet>();
			_document = document;

			// Заполняем наборы версий
			for (int idx = 0; idx < versions.Length; idx += 10)
            {
				// Example: 23 versions give sets 0 (versions 0-9), 1 (10-19) and 2 (20-22).
				var setIndex = idx == 0 ? 0 : idx / 10;
				VersionSet set = new VersionSet(this, setIndex);

				var from = versions.Length - idx >= 10 ? idx + 10 : versions.Length;
				for (int i = idx; i < from; i++)
				{
					set.AddVersion(versions[i]);
				}
				_versions.Add(setIndex, set);
				// Предполагаем, что версий должно быть больше 1, т.е. если вV меньше или равно 10, то набор плодить не нужно
			}
		}

		public int VersionSetsCount => _versions.Count;

		/// <summary>
		/// Returns null for an unknown index; ContainsPage relies on this to find the last set.
		/// </summary>
		public VersionSet this[int index] => _versions.TryGetValue(index, out VersionSet versionSet) ? versionSet : null;

		public int GetPageIndex(Page page)
		{
			int index = 0;

			// Indexes are counted from 1 in document page order; -1 means the page is not found.
			foreach (Page p in _document.SafeGetPages())
			{
				++index;

				if (ReferenceEquals(p, page))
				{
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Класс, описывающий информацию об одном наборе версий.
		/// </summary>
		internal class VersionSet : IEnumerable<VersionDesignation>
		{
			// Набор версий по 10 штук
			private List<VersionDesignation> _versions;
			// Контроллер вывода в целом
			private VersionController _controller;
			// Индекс страницы начала вывода
			private int _startPage;
			// Страница, с которой начался вывод данного набора версий.
			private Page _startDocPage;
			private int _index;

			public VersionSet(VersionController controller, int idx)
			{
				_versions = new List<VersionDesignation>();
				_controller = controller;
				_index = idx;
			}

			public VersionDesignation this[int idx] => _versions.ElementAtOrDefault(idx);

			public bool AddVersion(VersionDesignation versionDesignation)
			{
				if (_versions.Count > 10)
				{
					return false;
				}
				_versions.Add(versionDesignation);
				return true;
			}

			/// <summary>
			/// Вывод начался со страницы pageIndex.
			/// </summary>
			/// <param name="pageIndex">Индекс выводимой страницы.</param>
			public void SetStartPage(int pageIndex)
			{
				_startPage = pageIndex;
			}

			/// <summary>
			/// Вывод начался со страницы page.
			/// </summary>
			public void SetStartPage(Page page)
			{
				_startDocPage = page;
			}

			/// <summary>
			/// Проверка наличия страницы в наборе версий.
			/// </summary>
			/// <param name="pageIndex">Индекс страницы для проверки.</param>
			/// <returns>true - если страница pageIndex принадлежит данному набору страниц</returns>
			public bool ContainsPage(int pageIndex)
			{
				// Нашли в наборе версий, с которого начали.
				int start = _controller.GetPageIndex(_startDocPage);
				// Берём индекс страницы начала следующего набора версий.
				int end = _controller[_index + 1] == null ? int.MaxValue : _controller.GetPageIndex(_controller[_index + 1]._startDocPage);
				// A page belongs to this set from its own start page up to, but not including, the
				// next set's start page; the last set is open-ended.
				return pageIndex >= start && pageIndex < end;
			}

			public int IndexOf(VersionDesignation version)
			{
				return _versions.IndexOf(version);
			}

			public IEnumerator<VersionDesignation> GetEnumerator()
			{
				return _versions.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}

		public IEnumerator<VersionSet> GetEnumerator()
		{
			return _versions.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
