using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.Bom;
using static SelroLia.Reporting.Bom.DataSetBomGenerator;

namespace SelroLia.Reporting.CAD.Output
{
	/// <summary>
	/// Класс, используемый для контекста вывода таблиц БС.
	/// </summary>
	public class OutputContext
	{
		public OutputContext(RichText text)
		{
			if (text is null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			Text = text;
			Templates = new List<Table>();
			TagMap = new Dictionary<string, List<TagInfo>>();
			TablesInfo = new TemplatesInfoCollection();
			FragmentsToRemove = new List<Fragment>();
		}

		/// <summary>
		/// Объект, представляющий текст документа.
		/// </summary>
		public RichText Text { get; private set; }

		/// <summary>
		/// Шаблоны строк для вывода результатов.
		/// </summary>
		public List<Table> Templates { get; private set; }

		/// <summary>
		/// Список тегов для вывода результатов.
		/// </summary>
		public Dictionary<string, List<TagInfo>> TagMap { get; private set; }

		/// <summary>
		/// Информация для вывода результатов.
		/// </summary>
		public TemplatesInfoCollection TablesInfo { get; private set; }

		/// <summary>
		/// Родительское отношение таблиц
		/// </summary>
		public DataRelation ParentRelation { get; set; }

		public List<Fragment> FragmentsToRemove { get; private set; }

		/// <summary>
		/// Удаляет шаблоны, которые не понадобились для вывода результатов.
		/// </summary>
		public void DeleteTemplates()
		{
			if (Templates.Count == 0)
			{
				return;
			}

			for (int templateIndex = 0; templateIndex < Templates.Count; templateIndex++)
			{
				Table template = Templates[templateIndex];
				// Selects the whole template and deletes it from the text.
				template.SetSelection(0, (uint)(template.CellCount - 1));
				Text.Delete();

				// Keeps deleting at the cursor until it lands in a table or the deleted object was
				// the document itself, which removes the empty lines left behind.
				if (Text.GetFirstTable().HasValue)
				{
					bool deleted;
					do
					{
						RichText.CursorInfo info = Text.GetCursorInfo();
						if (info.Position.InTable())
						{
							break;
						}
						deleted = info.Object == RichText.CursorInfo.ObjectType.Document;
						Text.Delete();
					}
					while (!deleted);
				}
			}
		}

		/// <summary>
		/// Заполняет информацию о таблицах вывода, для каждого столбца шаблона.
		/// </summary>
		/// <param name="groupsTable">Таблица строк спецификации, для которой определяется состав столбцов.</param>
		/// <param name="generator">БС сформированной спецификации.</param>
		public void FillTablesInfo(DataTable groupsTable, BomGenerator generator)
		{
			TablesInfo.Clear();

			// получим группы в таблице
			Dictionary<DataRow, List<TagColumn>> groupsTagMap = GetGroupsTagMap(groupsTable, generator);

			foreach (KeyValuePair<string, List<TagInfo>> tagInfoItem in TagMap)
			{
				foreach (TagInfo tagInfo in tagInfoItem.Value)
				{
					foreach (KeyValuePair<DataRow, List<TagColumn>> row in groupsTagMap)
					{
						TemplateColumnsInfo columnsInfo;
						// Для таблицы информации в шаблоне выбираем только колонки группы с данным тегом
						List<TagColumn> columns = row.Value
							.Where(t => string.Compare(t.Tag, tagInfoItem.Key) == 0)
							.ToList();

						if (columns.Count == 0)
						{
							continue;
						}
						// Templates are created on first use and keyed by template index; inside
						// each, the column info is keyed by group row.
						if (!TablesInfo.TryGetValue(tagInfo.TemplateIndex, out TemplateInfo templateInfo))
						{
							templateInfo = new TemplateInfo(tagInfo.TemplateIndex);
							TablesInfo.Add(tagInfo.TemplateIndex, templateInfo);
						}
						if (!templateInfo.TryGetValue(row.Key, out columnsInfo))
						{
							columnsInfo = new TemplateColumnsInfo(tagInfo.TemplateIndex,
								row.Key, GeneratorHelper.GetGroupRowName(row.Key));
							templateInfo.Add(row.Key, columnsInfo);
						}
						columns.ForEach(t =>
						{
							columnsInfo.AddCellInfo(tagInfo.CellIndex, t);
						});
					}
				}
			}
		}


		/// <summary>
		/// Получает список тегов для таблиц дерева групп.
		/// </summary>
		/// <param name="groupsTable">Таблица строк спецификации.</param>
		/// <param name="generator">БС для записи информации о таблицах для вывода по группам.
		/// </param>
		/// <returns>Список тегов для таблиц дерева групп.</returns>
		private Dictionary<DataRow, List<TagColumn>> GetGroupsTagMap(
			DataTable groupsTable, BomGenerator generator)
		{
			Dictionary<DataRow, List<TagColumn>> result =
				new Dictionary<DataRow, List<TagColumn>>();

			foreach (DataRow gr in groupsTable.Rows)
			{
				List<TagColumn> tags = generator.Helper.GetGroupTags(gr);

				if (tags != null && tags.Count > 0)
				{
					// Groups with no tags are left out; duplicate tags are dropped.
					result.Add(gr, new List<TagColumn>(tags).Distinct().ToList());
				}
			}

			return result;
		}
	}
}
