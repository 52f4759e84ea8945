using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.Reporting.CAD.Output;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

using SelroLia.Reporting.Bom;
using SelroLia.Reporting.Bom.Versions;

namespace SelroLia.Reporting.CAD.Versions
{
    public class OutputHelperGroupA : OutputHelper
    {
        public OutputHelperGroupA(BomGenerator generator, bool baseObjectPosition = false) :
            base(generator)
        {
            BaseObjectPosition = baseObjectPosition;
        }
        public SelroLia.Reporting.Bom.Versions.GeneratorHelperGroupA DataHelper => Generator.Helper as SelroLia.Reporting.Bom.Versions.GeneratorHelperGroupA;

        private VersionGroup ParentVersionGroup { get; set; }

        public bool BaseObjectPosition { get; set; }


        /// <summary>
        /// Создает запись о позиции объекта
        /// </summary>
        /// <param name="dataRow">Запись БД</param>
        /// <param name="position">Переопределение позиции</param>
        /// <returns></returns>
        private ObjectPositionInfo CreateObjectPositionInfo(DataRow dataRow, int? position = null)
        {
            return new ObjectPositionInfo(						// Создание информации о позиции объекта
                (int)dataRow["s_ObjectId"],						// Id объекта
                (Guid)dataRow["s_ParentComplexLinkId"],			// Guid родительской связи
                (int)dataRow["s_ReferenceId"],					// Id родительского объекта в дереве вариантов
                position.HasValue ? position.Value : (int)dataRow["ab34ef56-6c68-4e23-a532-dead399b2f2e"]); // Позиция объекта
        }

        /// <summary>
        /// Список уже зарезервированных позиций
        /// </summary>
        /// <remarks>Используется для формирования позиционных обозначений без учета ручных позиционных обозначений</remarks>
        private List<int> _manualPositions = new List<int>();

        protected override void OutputGroups(OutputContext outputContext, DataTable bomGroupsTable)
        {
            // Hand-set positions are gathered across all groups before numbering, so
            // auto-numbering can step over them. Rows sharing one s_Guid count once, taking the
            // first row's value.
            var manualPositions = bomGroupsTable.AsEnumerable()
                      .SelectMany(o => base.GetGroupDataRows(o))
                      .Where(o =>
                          o.Table.Columns.Contains("205b60d4-747a-4b7e-8b90-b743692a9d5a") &&
                          o["205b60d4-747a-4b7e-8b90-b743692a9d5a"] is bool &&
                          (bool)o["205b60d4-747a-4b7e-8b90-b743692a9d5a"] &&
                          !(o["ab34ef56-6c68-4e23-a532-dead399b2f2e"] is DBNull)
                      )
                      .GroupBy(o => (Guid)o["s_Guid"])
                      .Select(g => g.First()["ab34ef56-6c68-4e23-a532-dead399b2f2e"]);
            // OfType drops any position value that is not an int instead of throwing.
            _manualPositions.AddRange(manualPositions.OfType<int>());

            // Устанавливаем базовую группу версий
            ParentVersionGroup = DataHelper.ConstantDataGroup;
            // Positions are set for the constant data group first, so its objects take the lowest
            // automatic numbers and later variant groups reuse them.
            ParentVersionGroup.ReadOnly = true;
            SetPositions(bomGroupsTable);
            ParentVersionGroup.ReadOnly = false;
            // Выводим константные данные
            base.OutputGroups(outputContext, bomGroupsTable);

            // Выводим текстовые колонки
            bool firstGroup = true;
            var sortedRows = DataHelper.GetOutputSortedGroupRows(bomGroupsTable, false);
            foreach (var group in DataHelper.VariableDataVersionGroups) // Цикл по элементам переменной группы данных
            {
                // While the group is read-only, GetGroupDataRows narrows rows to this group;
                // SetPositions below numbers those rows, and the flag is cleared in finally before
                // the base output runs.
                ParentVersionGroup = group;
                ParentVersionGroup.ReadOnly = true;
                try
                {
                    // A variant group that matches no rows in any group gets neither a header nor
                    // output.
                    if (!sortedRows.Any(g => GetGroupDataRows(g).Count > 0)) // Если данные верисий не найдены
                        continue; // Пропускаем вывод группы версий

                    // The header for the main group tag is written only once, before the first
                    // variant group that has data.
                    if (firstGroup)
                    {
                        TagColumn columnTag = new TagColumn(DataHelper.Properties.GroupBomTag, DataHelper.Properties.GroupBomTag); // Основная группа составления
                        OutputVariableGroupHeader(outputContext, bomGroupsTable, DataHelper.VariableDataGroup, columnTag); // Колонки группы данных с соответствующими тегами
                        firstGroup = false;
                    }
                    OutputVariableGroupHeader(outputContext, bomGroupsTable, group);
                    SetPositions(bomGroupsTable);
                }
                finally
                {
                    ParentVersionGroup.ReadOnly = false;
                }
                base.OutputGroups(outputContext, bomGroupsTable);
            }
        }

        /// <summary>
        /// Фильтрует данные по версиям
        /// </summary>
        /// <param name="groupRow">Входящая строка</param>
        /// <returns></returns>
        protected override List<DataRow> GetGroupDataRows(DataRow groupRow)
        {
            List<DataRow> dataRows = base.GetGroupDataRows(groupRow);
            // When no version group is set, rows pass unfiltered.
            if(dataRows == null || dataRows.Count == 0 || ParentVersionGroup == null)
                return dataRows;
            return dataRows.Where(r => ParentVersionGroup.Match(r)).ToList();
        }

        protected override string GetRowCellValue(TagColumn columnTag, DataRow row, DataRow previousRow, DataColumn column)
        {
            if(column.ColumnName == quantityColumnName)
            {
                var columnType = column.ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType");
                var parameterGuid = (column.ExtendedProperties["FormatProvider"] as SelroLia.DOCs.Model.Structure.ParameterInfo)?.Guid;
                if (parameterGuid == NomenclatureHierarchyLink.FieldKeys.Amount || columnType == ReportColumnType.Quantity)
                {
                    // Quantities are stored per version key. The constant group keeps a single
                    // value at index 0; a variant group keeps one value per version, in the order
                    // of its Versions list.
                    VersionKey versionKey = DataHelper.GetVersionKey(row);
                    if (ParentVersionGroup == DataHelper.ConstantDataGroup) // Если группа - данные константной группы
                        return ParentVersionGroup.ObjectVersions[versionKey].Quantity[0].ToString();

                    DataRow versionRow = DataHelper.GetRecordVersion(row);
                    VersionDesignation groupVersionDesignation = DataHelper.GetVersion(versionRow, ParentVersionGroup.BaseVersion);
                    VersionInfo versionInfo = ParentVersionGroup.ObjectVersions[versionKey];
                    // FindIndex returns -1 when the row's version is not in this group, and
                    // indexing Quantity with -1 throws.
                    int index = ParentVersionGroup.Versions.FindIndex(x => x.FullDesignation == groupVersionDesignation.FullDesignation);
                    return versionInfo.Quantity[index].ToString();
                }
            }

            return base.GetRowCellValue(columnTag, row, previousRow, column);
        }
        

        protected override void UpdateReportContext(IReportGenerationContext context)
        {
            // Positions gathered across all groups replace the context's positions; every report
            // that holds the same object gets an entry.
            if (_positions != null && _positions.Values.Count > 0 
                && context.ObjectPositions != null)
                {
                context.ObjectPositions.Clear();
                context.ObjectPositions.AddRange(_positions.Values.SelectMany(pl => pl));
                }
            base.UpdateReportContext(context);
        }

        private const string quantityColumnName = "Количество";

        /// <summary>
        /// Выводит группу разделителя вариантов
        /// </summary>
        /// <param name="context">Контекст построения отчета документа</param>
        /// <param name="bomGroupsTable">Таблица</param>
        /// <param name="versionGroup">Текущая группа версий</param>
        private void OutputVariableGroupHeader(OutputContext context, DataTable bomGroupsTable, VersionGroup versionGroup)
        {
            // The first non-empty tag among the configured groups is used; if there is none, the
            // overload below writes nothing.
            string tag = DataHelper.Properties.Groups.Where(g => !string.IsNullOrEmpty(g.Tag)).Select(g => g.Tag).FirstOrDefault();
            TagColumn columnTag = new TagColumn { Tag = tag, ColumnName = "Group" }; // Колонка разделения группы данных
            OutputVariableGroupHeader(context, bomGroupsTable, versionGroup, columnTag); // Колонки группы данных с соответствующими тегами
        }

        private void OutputVariableGroupHeader(OutputContext context, DataTable bomGroupsTable, VersionGroup versionGroup, TagColumn tag)
        {
            if (tag == null || string.IsNullOrEmpty(tag.Tag))
                return;
            List<TemplateColumnsInfo> templates = GetVariableGroupHeaderTemplates(tag.Tag, context, bomGroupsTable); // Вывод колонок группы данных с имеющимися тегами
            if (templates.Count == 0)
                return;
            List<TagColumn> columnTags = new List<TagColumn> { tag, new TagColumn("VersionLitera", "VersionLitera") };
            string groupName = versionGroup.Name;
            string litera = versionGroup.GetVersionLitera();
            foreach (TemplateColumnsInfo template in templates)
                OutputSimpleDataRow(context, template, null, columnTags, (c, r) => c == "VersionLitera" ? litera : groupName, false, false);
        }

        /// <summary>
        /// Находит шаблоны для вывода колонок группы в отчет
        /// </summary>
        /// <param name="tag">Ключ шаблона составления</param>
        /// <param name="context">Контекст генерации отчета</param>
        /// <param name="bomGroupsTable">Таблица с группами</param>
        /// <returns>Информация о колонках и их шаблонах</returns>
        private List<TemplateColumnsInfo> GetVariableGroupHeaderTemplates(string tag, OutputContext context, DataTable bomGroupsTable)
        {
            // Header templates are taken from the first group row, so an empty table yields no
            // header.
            if (bomGroupsTable.Rows.Count == 0)
                return new List<TemplateColumnsInfo>();

            return GetGroupHeaderTables(bomGroupsTable.Rows[0], tag, context);
        }

        /// <summary>
        /// Словарь позиций, индексированый по Guid'у объекта
        /// </summary>
        /// <remarks>Каждый объект может находиться сразу на нескольких отчетах, а составление на позиции берется по родительским связям, поэтому позиций может быть несколько</remarks>
        private Dictionary<Guid, List<ObjectPositionInfo>> _positions = new Dictionary<Guid, List<ObjectPositionInfo>>();

        /// <summary>
        /// Zero means no automatic position has been issued yet. The counter is kept across
        /// SetPositions calls, so numbering continues from one variant group to the next.
        /// </summary>
        private int _currentPosition;

        private void SetPositions(DataTable bomGroup)
        {
            var sortedRows = DataHelper.GetOutputSortedGroupRows(bomGroup, false);

            foreach (DataRow dataRow in sortedRows)
            {
                var group = DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(dataRow);
                // Child-object lists and nested relation groups get no positions of their own.
                if (group.IsChildObjectsList)
                    continue;
                if (group.IsRelation && group.ParentGroup != null)
                    continue;

                var objectRows = GetGroupDataRows(dataRow).Where(row => row.Table.Columns.Contains("ab34ef56-6c68-4e23-a532-dead399b2f2e"));
                foreach (DataRow row in objectRows)
                {
                    // Если есть переопределенный объект, используем его Guid для получения позиции
                    int position = 0;
                    object guidValue = row["[dd112a77-29b1-4914-802a-0ece94346ea0]->[c8a03a3c-92b3-465e-ad2c-6fcd32554a7a]"];
                    // With BaseObjectPosition on, an overriding object's Guid is the key, so a
                    // variant shares the position of the object it overrides; an empty or missing
                    // Guid falls back to s_Guid.
                    Guid objectGuid = BaseObjectPosition && guidValue is Guid && (Guid)guidValue != Guid.Empty ? ((Guid)guidValue) : (Guid)row["s_Guid"];

                    // если он есть в словаре, ...
                    if (_positions.TryGetValue(objectGuid, out List<ObjectPositionInfo> positionList))
                    {
                        //... берем его позицию
                        position = positionList.First().Position;
                        //и добавляем в этот же список позиций, чтобы вывести позицию на несколько отчётов
                        positionList.Add(CreateObjectPositionInfo(row, position));
                    }
                    else //иначе создаем новую позицию
                    {
                        // A position set by hand is taken as is and does not move the counter.
                        if (row.Table.Columns.Contains("205b60d4-747a-4b7e-8b90-b743692a9d5a") &&
                            row["205b60d4-747a-4b7e-8b90-b743692a9d5a"] is bool &&
                            (bool)row["205b60d4-747a-4b7e-8b90-b743692a9d5a"] &&
                            !(row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] is DBNull))
                        {
                            position = (int)row["ab34ef56-6c68-4e23-a532-dead399b2f2e"];
                        }
                        else
                        {
                            // With FirstPosition 0 and PositionStep 1, positions run 1, 2, 3. If 3
                            // is set by hand, the counter goes on to 4 and the next number is 5.
                            if (_currentPosition == 0)
                                position = _currentPosition = group.FirstPosition + 1;
                            else
                                position = _currentPosition = _currentPosition + group.PositionStep;

                            // Если позиция совпадает с уже перечисленными в ручных позициях, то меняем на последующую
                            while(_manualPositions.Contains(position))
                            {
                                // Steps on until the position is not taken by any hand-set
                                // position.
                                position = ++_currentPosition;
                            }
                        }
                        _positions.Add(objectGuid, new List<ObjectPositionInfo> { CreateObjectPositionInfo(row, position) });
                    }

                    // The row is written back so that the sorting and output that follow read the
                    // assigned position.
                    row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] = position; // Задаем позицию для строки
                }
            }
        }
    }
}
