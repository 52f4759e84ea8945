/*
 * Group table for version reports that creates no group row for a VersionGroup and returns null
 * for it. Every other group is passed to the base implementation.
 */
using System.Collections.Generic;
using System.Data;

namespace SelroLia.Reporting.Bom.Versions
{
    public class GroupsTable : DataSetBomGenerator.BomGroupsTable
    {
        public GroupsTable(BaseGroupGeneratorHelper generator, DataTable masterTable) : base(generator, masterTable)
        {
        }

        protected override DataRow CreateBomGroupRow(IBomGroup bomGroup, int order, DataRow parentBomGroupRow, DataRow dataRow, List<DataRow> bomGroupRows, int level)
        {
            if (bomGroup is VersionGroup v)
            {
                return null;
            }
            return base.CreateBomGroupRow(bomGroup, order, parentBomGroupRow, dataRow, bomGroupRows, level);
        }

    }
}
