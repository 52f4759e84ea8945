/*
 * Reads instance rows for a non-root group. Each non-null instance id adds a new row to the
 * group's table, which the base reader then fills. A callback registered with the hierarchy reader
 * copies positive ids into an extra column of that reader's shared result table.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class NotRootInstancesReadActionGroup : InstancesReadActionGroupBase
	{
		public NotRootInstancesReadActionGroup(int index, DynamicDataTable masterTable, DynamicDataTable dataTable, ParameterGroup instanceGroup, SelectQueryBuilder query, HierarchyReadActionGroup hierarchyReadActionGroup) : base(index, masterTable, dataTable, instanceGroup, query)
		{
			if (hierarchyReadActionGroup == null)
			{
				throw new ArgumentNullException(nameof(hierarchyReadActionGroup));
			}

			hierarchyReadActionGroup.AddResultTableWriter(OnHierarchyReaderInternalRead);
			_resultTable = hierarchyReadActionGroup.ResultTable;
			// Capacity is raised by one because this group adds one more column to the shared
			// result table.
			_resultTable.Capacity++;
			_resultInstanceIdColumn = _resultTable.AddInt32Column(SystemDataSetTables.ResultInstanceIdField);
		}

		protected override Boolean InternalRead(DbDataReader reader, Int32 row)
		{
			if (reader.IsDBNull(_index))
			{
				return true;
			}

			// The caller's row is not used; every non-null id gets its own new row.
			Int32 newRow = Table.AddRow();
			Int32 value = reader.GetInt32(_index);
			InstanceIdColumn.SetValue(newRow, value);

			if (!base.InternalRead(reader, newRow))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Called by the hierarchy reader with its own result-table row; null, zero and negative
		/// ids leave the column unset.
		/// </summary>
		protected void OnHierarchyReaderInternalRead(DbDataReader reader, Int32 resultTableRow)
		{
			if (reader.IsDBNull(_index))
			{
				return;
			}

			var id = reader.GetInt32(_index);

			if (id > 0)
			{
				_resultInstanceIdColumn.SetValue(resultTableRow, id);
			}
		}

		private readonly Int32DynamicDataColumn _resultInstanceIdColumn;
		private readonly DynamicDataTable _resultTable;
	}
}
