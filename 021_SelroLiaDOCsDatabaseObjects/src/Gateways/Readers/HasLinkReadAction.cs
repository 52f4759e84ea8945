/*
 * Adds a boolean HasLink column for a relation group and, for each row, records whether the
 * reader's value at the link index is non-null.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal class HasLinkReadAction : HasLinkReadActionBase
	{
		private readonly BooleanDynamicDataColumn _column;

		public HasLinkReadAction(int index, ParameterGroup relationGroup, bool swapped, DynamicDataTable dataTable) : base(index)
		{
			_column = dataTable.AddBooleanColumn(GetColumnName(relationGroup, swapped));
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// Only nullness matters here; the value itself is never read.
			bool notNull = !reader.IsDBNull(_index);
			_column.SetValue(row, notNull);
			return true;
		}
	}
}
