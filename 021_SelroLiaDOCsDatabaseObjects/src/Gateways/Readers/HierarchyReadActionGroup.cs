/*
 * Reads hierarchy links for master rows into two tables. A non-null link key adds a row to the
 * group's table, stores the key and lets the child actions fill that row. Every master row then
 * gets one result-table row pairing its object id with the key (0 when null), and that row is
 * passed on to any registered writers. The second constructor also adds the group's Id field to
 * the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;
	using Database.Select;

	internal class HierarchyReadActionGroup : HierarchyBaseReadActionGroup
	{
		private readonly LinkedList<Action<System.Data.Common.DbDataReader, int>> _additionalResultTableWriters = new LinkedList<Action<System.Data.Common.DbDataReader, int>>();
		private readonly Int32DynamicDataColumn _objectIdColumn;
		private readonly Int32DynamicDataColumn _pkColumn;
		private readonly Int32DynamicDataColumn _resultLinkPkColumn;
		private readonly DynamicDataTable _resultTable;
		private readonly Int32DynamicDataColumn _resultObjectIdColumn;

		public HierarchyReadActionGroup(int index, DynamicDataSet dataSet, DynamicDataTable masterTable, DynamicDataTable dataTable) : base(index, dataTable)
		{
			// Column 0 of the master table must be an Int32 column holding the object id; a column
			// of another type throws InvalidCastException.
			_objectIdColumn = (Int32DynamicDataColumn)masterTable.Columns[0];
			_pkColumn = dataTable.AddInt32Column(RootReadAction.GetSystemFieldName(Common.SystemFields.HierarchyLinkId));
			_resultTable = dataSet.AddTable(SystemDataSetTables.ResultTable, 2);
			_resultObjectIdColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultObjectIdField);
			_resultLinkPkColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultLinkPkField);
		}

		public HierarchyReadActionGroup(int index, DynamicDataSet dataSet, DynamicDataTable masterTable, DynamicDataTable dataTable, ParameterGroup hierarchyGroup, SelectQueryBuilder query) : this(index, dataSet, masterTable, dataTable)
		{
			query.AddField(hierarchyGroup, Common.SystemFields.Id);
		}

		internal DynamicDataTable ResultTable
		{
			get { return _resultTable; }
		}

		public void AddResultTableWriter(Action<System.Data.Common.DbDataReader, int> action)
		{
			_additionalResultTableWriters.AddLast(action);
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// The master value is read from the same row index, so the master row must already be
			// written when this runs.
			int objectId = _objectIdColumn.GetValue(row);
			int linkPk = 0;

			if (!reader.IsDBNull(_index))
			{
				int hierarchyRow = Table.AddRow();

				linkPk = reader.GetInt32(_index);
				_pkColumn.SetValue(hierarchyRow, linkPk);

				// A child failure returns false before the result row is added, so no result row
				// exists for that master row.
				if (!base.InternalRead(reader, hierarchyRow))
				{
					return false;
				}
			}

			int resultRow = _resultTable.AddRow();
			_resultObjectIdColumn.SetValue(resultRow, objectId);
			_resultLinkPkColumn.SetValue(resultRow, linkPk);

			foreach (Action<System.Data.Common.DbDataReader, int> action in _additionalResultTableWriters)
			{
				// Writers that are null are skipped.
				action?.Invoke(reader, resultRow);
			}

			return true;
		}
	}
}
