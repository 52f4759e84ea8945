/*
 * Writes BOM tables grouped by version. A group row marked as holding version sections is expanded
 * into its child groups. Before the Documentation table is written, its filled version cells are
 * replaced by "X". Data rows are ordered by an integer column, and each cell first goes through
 * the group table formatter. Page variables of the form "$i_0N" that the base leaves empty resolve
 * to version designations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.Bom.Formatter;
using SelroLia.Reporting.Bom.Versions;
using SelroLia.Reporting.CAD.Output;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.CAD.Versions
{
    public class OutputHelperGroupB : BaseGroupOutputHelper
    {
        public OutputHelperGroupB(BomGenerator generator) : base(generator)
        {
        }

        public readonly string DocumentationGroupName = Texts.Documentation;

        public SelroLia.Reporting.Bom.Versions.GeneratorHelperGroupB DataHelper => Generator.Helper as SelroLia.Reporting.Bom.Versions.GeneratorHelperGroupB;

        protected override bool OutputGroupData(OutputContext context, DataRow groupRow, DataRow masterRow = null)
        {
            // Version sections call back into OutputGroupData for each child, so nested version
            // sections are unfolded recursively.
            if (BaseGroupGeneratorHelper.GetGroupIsVersion(groupRow)) // Если в группе хранятся разделы версий
                return OutputVersionGroupData(context, groupRow); // Выводим разделы версий
            // The name is compared with the localized Documentation text. The reset changes the
            // source records before the base writes them.
            if (string.Compare(DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow).Name, DocumentationGroupName) == 0) // Если выводится таблица Документа
                ResetDataRecordsQuantity(groupRow); // Сбавляем количество для записей данных, чтобы выводить "Х" для записей-литер вариантов
            return base.OutputGroupData(context, groupRow, masterRow);
        }

        protected override string GetRowCellValue(TagColumn columnTag, DataRow row, DataRow previousRow, DataColumn column)
        {
            string cellValue;
            // Formatted values take precedence, and the base value is used only when the formatter
            // declines.
            if (GroupTableCellFormatter.TryFormatCellValue(row, previousRow, column, out cellValue))
                return cellValue;
            return base.GetRowCellValue(columnTag, row, previousRow, column);
        }

        protected override List<DataRow> GetGroupDataRows(DataRow groupRow)
        {
            List<DataRow> dataRows = base.GetGroupDataRows(groupRow);
            if (dataRows.Count == 0)
                return dataRows;
            // Only the first row's table is checked for the sort column, and the sort itself
            // happens in place in ascending order.
            if (!dataRows.FirstOrDefault().Table.Columns.Contains("ab34ef56-6c68-4e23-a532-dead399b2f2e"))
                return dataRows;
            dataRows.Sort((x, y) =>
            {
                int ixVal = (int)x["ab34ef56-6c68-4e23-a532-dead399b2f2e"];
                int iyVal = (int)y["ab34ef56-6c68-4e23-a532-dead399b2f2e"];

                return ixVal.CompareTo(iyVal);
            });
            return dataRows;
        }

        private bool OutputVersionGroupData(OutputContext context, DataRow groupRow)
        {
            bool isOutput = false;
            // Every child group is visited even after one has produced output. The result is true
            // if at least one child wrote something.
            var childGroups = GetChildGroups(groupRow);
            foreach (DataRow ChildGroup in childGroups)
                if (OutputGroupData(context, ChildGroup))
                    isOutput = true;
            return isOutput;
        }

        /// <summary>
        /// Сбавляет количество для записей данных таблицы "Документация"
        /// </summary>
        private void ResetDataRecordsQuantity(DataRow groupRow)
        {
            // Each version column is checked in every record. Null or empty values stay as they
            // are, and anything else becomes "X".
            var columns = DataHelper.GetVersionColumns();

            var tableRows = DataSetBomGenerator.GeneratorHelper.GetGroupDataTableRecords(groupRow);
            foreach (string columnName in columns)
                foreach (DataRow dataRow in tableRows)
                {
                    var value = dataRow.GetValue(columnName); // Получаем значение колонки
                    if (value != null && value.ToString().Length > 0)
                        dataRow[columnName] = "X";
                }
        }

        protected override string GetVariableValue(int pageIndex, int pageCount, string variableName)
        {
            string value = base.GetVariableValue(pageIndex, pageCount, variableName);
            if (string.IsNullOrEmpty(value))
            {
                int columnNo;
                // Only five-character names with a single digit qualify. For example, "$i_03"
                // gives Substring(4) = "3", so columnNo is 3 and the result is versions[3].Version
                // when there are more than three versions. "$i_00" gives "-".
                if (variableName.Length != 5 || !variableName.StartsWith("$i_0") || !int.TryParse(variableName.Substring(4), out columnNo))
                    return value;
                if (columnNo == 0)
                    return "-";
                ReadOnlyCollection<SelroLia.Reporting.Bom.Versions.VersionDesignation> versions = DataHelper.GetVersions();
                if (columnNo > 0 && columnNo < versions.Count)
                    return versions[columnNo].Version;
            }
            return value;
        }
    }
}
