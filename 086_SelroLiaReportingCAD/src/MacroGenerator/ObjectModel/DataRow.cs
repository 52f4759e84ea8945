/*
 * Holds one row as a map from column name to value, behind two row types with English and Cyrillic
 * names.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class DataRowAccessor : MarshalByRefObject
	{
		private readonly Dictionary<string, object> _dictionary;

		internal DataRowAccessor()
		{
			_dictionary = new Dictionary<string, object>();
		}

		public object this[string column]
		{
			// A null or empty column name, or a column never set, reads as null instead of
			// throwing.
			get => string.IsNullOrEmpty(column) || !_dictionary.TryGetValue(column, out var value) ? (object)null : (object)value;
			set
			{
				// A write under a null or empty name is silently dropped, and a write to an
				// existing column overwrites it.
				if (!string.IsNullOrEmpty(column))
					_dictionary[column] = value;
			}
		}

		internal IEnumerable<string> Columns => _dictionary.Keys;

		public override object InitializeLifetimeService()
			=> null;
	}

	public class DBRow : DataRowAccessor
	{
		internal DBRow()
		{
		}
	}

	public class СтрокаБД : DataRowAccessor
	{
		internal СтрокаБД()
		{
		}
	}
}
