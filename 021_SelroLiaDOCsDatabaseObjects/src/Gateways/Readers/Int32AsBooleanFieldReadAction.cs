/*
 * Reads an integer field into a boolean column, storing true only when the value is above zero.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class Int32AsBooleanFieldReadAction : FieldReadAction
	{
		private readonly BooleanDynamicDataColumn _column;

		public Int32AsBooleanFieldReadAction(int index, string name, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddBooleanColumn(name);
		}

		/// <summary>
		/// Resets FallbackValue to false; the constructor sets none.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = false;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// For example, 3 gives true, while 0 and -1 give false.
			_column.SetValue(row, reader.GetInt32(_index) > 0);
			return true;
		}
	}
}
