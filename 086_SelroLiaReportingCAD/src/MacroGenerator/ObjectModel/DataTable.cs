/*
 * Keeps a table as an ordered list of rows. Each concrete table chooses the row type through
 * CreateRow and exposes a typed add method that casts the result of AddNewRow.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class DataTableAccessor : MarshalByRefObject
	{
		private readonly List<DataRowAccessor> _rows;

		internal DataTableAccessor()
		{
			_rows = new List<DataRowAccessor>();
		}

		protected abstract DataRowAccessor CreateRow();

		/// <summary>
		/// Builds the row through the subclass factory and appends it, so GetRows returns rows in
		/// insertion order.
		/// </summary>
		internal DataRowAccessor AddNewRow()
		{
			var row = CreateRow();

			_rows.Add(row);

			return row;
		}

		internal IEnumerable<DataRowAccessor> GetRows()
			=> _rows;

		/// <summary>
		/// A null lease means this remoted object never expires by lease timeout.
		/// </summary>
		public override object InitializeLifetimeService()
			=> null;
	}

	public class DBTable : DataTableAccessor
	{
		internal DBTable()
		{
		}

		protected override DataRowAccessor CreateRow()
			=> new DBRow();

		public DBRow AddRow()
			=> AddNewRow() as DBRow;
	}

	public class ТаблицаБД : DataTableAccessor
	{
		internal ТаблицаБД()
		{
		}

		protected override DataRowAccessor CreateRow()
			=> new СтрокаБД();

		public СтрокаБД ДобавитьСтроку()
			=> AddNewRow() as СтрокаБД;
	}
}
