/*
 * Collects distinct linked references: each new non-null id adds one table row, stored in column
 * "-2", which the child actions then fill; repeated ids such as 5, 7, 5 yield only two rows.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal class LinkedReferenceReadAction : ReadActionGroup
	{
		private readonly Int32DynamicDataColumn _idColumn;
		private readonly HashSet<int> _records = new HashSet<int>();

		public LinkedReferenceReadAction(int index, DynamicDataTable dataTable) : base(index, dataTable, 4)
		{
			_idColumn = dataTable.AddInt32Column((-2).ToString());
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			if (reader.IsDBNull(_index))
			{
				return true;
			}

			int id = reader.GetInt32(_index);
			// When the table has no rows but ids are still remembered, the set is cleared so that
			// earlier ids can be added again.
			if (Table.RowCount == 0 && _records.Count != 0)
			{
				_records.Clear();
			}
			
			if (_records.Contains(id))
			{
				return true;
			}

			int resultRow = Table.AddRow();
			_idColumn.SetValue(resultRow, id);

			base.InternalRead(reader, resultRow);

			_records.Add(id);
			
			return true;
		}
	}
}
