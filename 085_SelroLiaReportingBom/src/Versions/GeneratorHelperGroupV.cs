/*
 * Helper for group form V that adds one column per version and fills it with the object's quantity
 * in that version. A column is named after its version string, or "-00" when that string is empty.
 * GetGroupTags and CreateGroupDataTable add these columns only for groups that are not
 * one-to-many. CreateVersionGroups fills the master table before delegating to the base class.
 * Rows are sorted by the group's comparer before merging.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using SelroLia.DOCs.Model;
using SelroLia.Reporting.Bom.Resources;

namespace SelroLia.Reporting.Bom.Versions
{
    public class GeneratorHelperGroupV : BaseGroupGeneratorHelper
    {
        /// <summary>
        /// Shown when the version is present but its quantity is zero or negative.
        /// </summary>
        public const string DocumentationQuantity = "X";

        public GeneratorHelperGroupV(DataSetBomGenerator generator) : base(generator)
        {
        }

        public override List<TagColumn> GetGroupTags(DataRow groupRow)
        {
            var res = base.GetGroupTags(groupRow);
            // Each header tag is named "-0" plus the index below 10, so index 3 becomes "-03" and
            // index 12 becomes "-12". Its value is the version string, or "-00" if that is empty.
            if (!IsOneToManyGroup(DataSetBomGenerator.GeneratorHelper.GetGroupRowBomGroup(groupRow)))
            {
                // Добавляем столбцы с версиями к заголовку.
                for (int i = 0; i < _versions.Count; ++i)
                    res.Add(new TagColumn((i < 10 ? "-0" : "-") + i, string.IsNullOrEmpty(_versions[i].Version) ? "-00" : _versions[i].Version));
            }

            return res;
        }

        /// <summary>
        /// The names follow the order of _versions and must be distinct, because they are added as
        /// DataTable column names.
        /// </summary>
        public string[] GetVersionColumns()
        {
            return _versions.Select(v => string.IsNullOrEmpty(v.Version) ? "-00" : v.Version).ToArray();
        }
        protected override IPositionsHelper CreatePositionsHelper()
        {
            return new BaseGroupPositionsHelper(this);
        }
        protected override void CreateGroupDataTable(DataSet dataSet, DataSetBomGenerator.BomGroupsTable groupTable, List<DataRow> dataRows, IBomGroup bomGroup, out DataTable bomDataTable, out DataRelation bomDataRelation)
        {
            base.CreateGroupDataTable(dataSet, groupTable, dataRows, bomGroup, out bomDataTable, out bomDataRelation);

            // Version columns are skipped when a "-00" column already exists and for one-to-many
            // groups.
            if (!(bomDataTable.Columns.Contains("-00")) && !(IsOneToManyGroup(bomGroup)))
            {
                // Добавляем в рабочий набор данных столбцы для объектов содержащих информацию по версиям.
                foreach (string version in GetVersionColumns())
                    bomDataTable.Columns.Add(version);
            }
        }

        /// <summary>
        /// Adds the version columns to the master table. It then writes one quantity text per
        /// version into every row that is not skipped, and calls the base class last.
        /// </summary>
        protected override void CreateVersionGroups(DataTable masterTable, VersionDesignation baseVersion, SortedDictionary<VersionKey, VersionInfo> objectVersions)
        {
            foreach (string version in GetVersionColumns())
                masterTable.Columns.Add(version);

            foreach (DataRow row in masterTable.Rows)
            {
                // Selected rows are skipped when SkipSelected is set, so their version cells stay
                // empty.
                if (SkipSelected && (bool)row["s_Selected"])
                    continue;

                VersionKey key = this.GetVersionKey(row);
                // Every row that is not skipped needs an entry in objectVersions, because the
                // indexer throws on a missing key.
                VersionInfo versionInfo = objectVersions[key];
                for (int i = 0; i < _versions.Count; ++i)
                {
                    double quantity = versionInfo.Quantity[i];
                    string qStr = string.Empty;
                    // double.MinValue means no quantity was recorded and gives an empty cell. For
                    // example, 2 gives "2", 0 gives "X", and MinValue gives "".
                    if (quantity > double.MinValue)
                    {
                        // Вывод X, если версия есть в документопотоке, но количество не положительно; иначе выводим количество.
                        qStr = quantity > 0 ? versionInfo.Quantity[i].ToString() : DocumentationQuantity;
                    }
                    row[string.IsNullOrEmpty(_versions[i].Version) ? "-00" : _versions[i].Version] = qStr;
                }
            }
            // Commits the edited cells so every row is unchanged before the base step runs.
            masterTable.AcceptChanges();

            base.CreateVersionGroups(masterTable, baseVersion, objectVersions);
        }

        /// <summary>
        /// Sorts the list in place using the group's own Compare.
        /// </summary>
        protected override void SortRowsDataBeforeMerge(List<DataRow> sourceRows, BomGroup bomGroup)
        {
            sourceRows.Sort((x, y) => bomGroup.Compare(x, y));
        }
    }
}
