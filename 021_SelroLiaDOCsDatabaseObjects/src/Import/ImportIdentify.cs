/*
 * Gives one row of a column-oriented import identity table a typed read/write view, with one
 * property per column that reads and writes that column at the row this instance owns. Each
 * constructor claims the next free row by taking the table's current row count and then
 * incrementing it. Setters write through the column's SetValue, creating the column's list on
 * first use. They skip a default value (0, Guid.Empty or false) when the column reports the row
 * empty, so unused columns stay unallocated.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal sealed class ImportIdentify
	{
		private readonly ImportIdentifyTable _table;
		/// <summary>
		/// Fixed row index into every column of _table, set once at construction.
		/// </summary>
		private readonly int _row;

		public ImportIdentify(ImportIdentifyTable table)
		{
			_table = table;
			// The count is read before the increment: on a table with Rows = 0 this instance gets
			// row 0 and Rows becomes 1.
			_row = table.Rows;
			table.Rows++;
		}

		public ImportIdentify(ImportIdentifyTable table, int newId, int oldId, int source, int oldVersion)
			: this(table)
		{
			// Zero arguments are not written, so those columns stay untouched for the new row.
			if (newId != 0) NewId = newId;
			if (oldId != 0) OldId = oldId;
			if (source != 0) Source = source;
			if (oldVersion != 0) OldVersion = oldVersion;
		}

		public int OldId
		{
			get
			{
				return _table.OldId.GetValue(_row);
			}
			set
			{
				// Writing 0 to an empty row is a no-op, but 0 still overwrites a row that holds a
				// value.
				if (value == 0 && _table.OldId.IsEmpty(_row)) return;
				if (_table.OldId.RowValues == null) _table.OldId.RowValues = new List<int>();
				_table.OldId.SetValue(_row, value);
			}
		}

		public int NewId
		{
			get
			{
				return _table.NewId.GetValue(_row);
			}
			set
			{
				if (value == 0 && _table.NewId.IsEmpty(_row)) return;
				if (_table.NewId.RowValues == null) _table.NewId.RowValues = new List<int>();
				_table.NewId.SetValue(_row, value);
			}
		}

		public int Source
		{
			get
			{
				return _table.Source.GetValue(_row);
			}
			set
			{
				if (value == 0 && _table.Source.IsEmpty(_row)) return;
				if (_table.Source.RowValues == null) _table.Source.RowValues = new List<int>();
				_table.Source.SetValue(_row, value);
			}
		}

		public int OldVersion
		{
			get
			{
				return _table.OldVersion.GetValue(_row);
			}
			set
			{
				if (value == 0 && _table.OldVersion.IsEmpty(_row)) return;
				if (_table.OldVersion.RowValues == null) _table.OldVersion.RowValues = new List<int>();
				_table.OldVersion.SetValue(_row, value);
			}
		}

		public Guid NewGuid
		{
			get
			{
				return _table.NewGuid.GetValue(_row);
			}
			set
			{
				// Guid.Empty plays the role that 0 plays for the integer columns.
				if (value == Guid.Empty && _table.NewGuid.IsEmpty(_row)) return;
				if (_table.NewGuid.RowValues == null) _table.NewGuid.RowValues = new List<Guid>();
				_table.NewGuid.SetValue(_row, value);
			}
		}

		public int Stage
		{
			get
			{
				return _table.Stage.GetValue(_row);
			}
			set
			{
				if (value == 0 && _table.Stage.IsEmpty(_row)) return;
				if (_table.Stage.RowValues == null) _table.Stage.RowValues = new List<int>();
				_table.Stage.SetValue(_row, value);
			}
		}

		public int DatabaseId
		{
			get
			{
				return _table.DatabaseId.GetValue(_row);
			}
			set
			{
				if (value == 0 && _table.DatabaseId.IsEmpty(_row)) return;
				if (_table.DatabaseId.RowValues == null) _table.DatabaseId.RowValues = new List<int>();
				_table.DatabaseId.SetValue(_row, value);
			}
		}

		public bool Updated
		{
			get
			{
				return _table.Updated.GetValue(_row);
			}
			set
			{
				if (value == false && _table.Updated.IsEmpty(_row)) return;
				if (_table.Updated.RowValues == null) _table.Updated.RowValues = new List<bool>();
				_table.Updated.SetValue(_row, value);
			}
		}

		public override string ToString()
		{
			// OldVersion, NewGuid and Updated are not included in the text.
			return string.Format("OldId: {0}, NewId: {1}, Source: {2}, Stage: {3}, DatabaseId: {4}", OldId, NewId, Source, Stage, DatabaseId);
		}
	}
}
