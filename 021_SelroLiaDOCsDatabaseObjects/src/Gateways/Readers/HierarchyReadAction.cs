/*
 * Reads an optional hierarchy link for each master row. When the reader holds a link id at this
 * action's index, a row is added to the link table with that id and the child actions fill the
 * rest of it. Every master row also gets one row in a separate result table pairing its object id
 * with the link id, which is 0 when there is no link.
 */
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal class HierarchyReadAction : ReadActionGroup
    {
        private readonly Int32DynamicDataColumn _objectIdColumn;
        private readonly Int32DynamicDataColumn _pkColumn;

        private readonly DynamicDataTable _resultTable;
        private readonly Int32DynamicDataColumn _resultObjectIdColumn;
        private readonly Int32DynamicDataColumn _resultLinkPkColumn;

        public HierarchyReadAction(int index, DynamicDataSet dataSet, DynamicDataTable masterTable, DynamicDataTable dataTable) : base(index, dataTable)
        {
            // The first master column is taken as the object id and must be an Int32 column, or
            // the cast fails.
            _objectIdColumn = (Int32DynamicDataColumn)masterTable.Columns[0];
            _pkColumn = dataTable.AddInt32Column(RootReadAction.GetSystemFieldName(SystemFields.Id));

            _resultTable = dataSet.AddTable(SystemDataSetTables.ResultTable, 2);
            _resultObjectIdColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultObjectIdField);
            _resultLinkPkColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultLinkPkField);
        }

        public HierarchyReadAction(int index, DynamicDataSet dataSet, DynamicDataTable masterTable, DynamicDataTable dataTable,
            ParameterGroup hierarchyGroup, SelectQueryBuilder query) : this(index, dataSet, masterTable, dataTable)
        {
            // Adds the hierarchy group's Id field to the query, which supplies the link id this
            // action reads.
            query.AddField(hierarchyGroup, SystemFields.Id, true);
        }

        protected override bool InternalRead(DbDataReader reader, int row)
        {
            int rowId = _objectIdColumn.GetValue(row);

            int linkId = 0;
            if (!reader.IsDBNull(_index))
            {
                int linkRow = Table.AddRow();
                linkId = reader.GetInt32(_index);

                _pkColumn.SetValue(linkRow, linkId);

                // A failed child read returns false before the result row is written, so that
                // master row gets no pairing.
                if (!base.InternalRead(reader, linkRow))
                    return false;
            }

            int resultRow = _resultTable.AddRow();

            _resultObjectIdColumn.SetValue(resultRow, rowId);
            _resultLinkPkColumn.SetValue(resultRow, linkId);

            return true;
        }
    }
}
