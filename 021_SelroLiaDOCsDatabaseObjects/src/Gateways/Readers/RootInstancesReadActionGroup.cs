/*
 * Reads one root instance per database row into the data table, and for each positive root object
 * id adds a row to a result table in the data set that pairs that object id with the instance id.
 * The result table and its two id columns are created in the constructor.
 */
using System.Data.Common;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class RootInstancesReadActionGroup : InstancesReadActionGroupBase
	{
		public RootInstancesReadActionGroup(int index, DynamicDataSet dataSet, DynamicDataTable masterTable, DynamicDataTable dataTable, ParameterGroup instanceGroup, SelectQueryBuilder query) : base(index, masterTable, dataTable, instanceGroup, query)
		{
			_resultTable = dataSet.AddTable(SystemDataSetTables.ResultTable, 2);
			_resultObjectIdColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultObjectIdField);
			_resultInstanceIdColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultInstanceIdField);
		}

		protected override bool InternalRead(DbDataReader reader, int row)
		{
			var rootId = ObjectIdColumn.GetValue(row);
			// When the root id is not positive no result row is added, and no result row is
			// targeted.
			var resultTableRow = -1;

			if (rootId > 0)
			{
				resultTableRow = _resultTable.AddRow();
				_resultObjectIdColumn.SetValue(resultTableRow, rootId);
			}

			// A null instance id still leaves any result row already added, holding only its
			// object id, and the read counts as successful.
			if (reader.IsDBNull(_index))
			{
				return true;
			}

			int newRow = Table.AddRow();
			int value = reader.GetInt32(_index);
			InstanceIdColumn.SetValue(newRow, value);

			if (!base.InternalRead(reader, newRow))
			{
				return false;
			}

			// The instance id goes into the result row only after the base read succeeds, so a
			// failed read leaves that row holding only its object id.
			if (resultTableRow >= 0)
			{
				_resultInstanceIdColumn.SetValue(resultTableRow, value);
			}

			return true;
		}

		private readonly Int32DynamicDataColumn _resultObjectIdColumn;
		private readonly DynamicDataTable _resultTable;
		private readonly Int32DynamicDataColumn _resultInstanceIdColumn;
	}
}
