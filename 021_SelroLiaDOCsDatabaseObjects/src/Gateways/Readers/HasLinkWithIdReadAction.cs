/*
 * Adds an Int32 HasLink column for a relation group and, for each row, stores the linked id read
 * at the link index.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal class HasLinkWithIdReadAction : HasLinkReadActionBase
	{
		private readonly Int32DynamicDataColumn _column;

		public HasLinkWithIdReadAction(int index, ParameterGroup relationGroup, bool swapped, DynamicDataTable dataTable) : base(index)
		{
			_column = dataTable.AddInt32Column(GetColumnName(relationGroup, swapped));
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// A NULL link becomes -1, so -1 marks a missing link while any other value is the id
			// that was read.
			int id = reader.IsDBNull(_index) ? -1 : reader.GetInt32(_index);
			_column.SetValue(row, id);
			return true;
		}
	}
}
