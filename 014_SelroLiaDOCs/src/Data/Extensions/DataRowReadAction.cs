using System;
using System.Data;

namespace SelroLia.DOCs.Data.Extensions
{
	/// <summary>
	/// Copies the rows of a data reader into a DynamicDataTable. The constructor adds one column
	/// per reader field (named as the field, typed by the field type, nullable unless the schema
	/// says the field never holds NULL); each Read call adds one row with the values of the
	/// reader's current record. A name the table already has gets a number appended.
	/// </summary>
	public sealed class DataRowReadAction
	{
		private readonly DynamicDataTable _table;
		private readonly IDataRecord _reader;
		private readonly DynamicDataColumn[] _columns;

		public DataRowReadAction(DynamicDataTable table, IDataReader reader)
		{
			_table = table ?? throw new ArgumentNullException(nameof(table));
			_reader = reader ?? throw new ArgumentNullException(nameof(reader));

			bool[] notNull = GetNotNullFields(reader);
			_columns = new DynamicDataColumn[reader.FieldCount];
			for (int i = 0; i < _columns.Length; i++)
			{
				string name = reader.GetName(i);
				if (string.IsNullOrEmpty(name))
					name = "Column" + (i + 1);

				string uniqueName = name;
				for (int n = 1; table.ContainsColumn(uniqueName); n++)
					uniqueName = name + n;

				_columns[i] = table.AddColumn(uniqueName, reader.GetFieldType(i), notNull == null || !notNull[i]);
			}
		}

		/// <summary>
		/// Adds a row to the table and fills it from the reader's current record; NULL values are
		/// left unset.
		/// </summary>
		public void Read()
		{
			int row = _table.AddRow();
			for (int i = 0; i < _columns.Length; i++)
			{
				if (_reader.IsDBNull(i))
					continue;

				_columns[i].SetWrappedValue(row, _reader.GetValue(i));
			}
		}

		private static bool[] GetNotNullFields(IDataReader reader)
		{
			DataTable schema;
			try
			{
				schema = reader.GetSchemaTable();
			}
			catch (NotSupportedException)
			{
				return null;
			}

			if (schema == null || !schema.Columns.Contains("AllowDBNull") || schema.Rows.Count != reader.FieldCount)
				return null;

			var result = new bool[reader.FieldCount];
			for (int i = 0; i < result.Length; i++)
				result[i] = schema.Rows[i]["AllowDBNull"] is bool allow && !allow;

			return result;
		}
	}
}
