/*
 * Keeps named tables that are created on first request and reused after that. The English-named
 * and Cyrillic-named facades differ only in the table type CreateTable makes, and their public
 * indexers always ask GetTable to create a missing table.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class DataBaseAccessor : MarshalByRefObject
	{
		private readonly Dictionary<string, DataTableAccessor> _dictionary;

		internal DataBaseAccessor()
		{
			_dictionary = new Dictionary<string, DataTableAccessor>();
		}

		internal bool IsEmpty => _dictionary.Count == 0;

		protected abstract DataTableAccessor CreateTable();

		/// <summary>
		/// On a miss this returns null unless createIfNotExist is set. In that case the new table
		/// is stored under the name, so later lookups return the same instance.
		/// </summary>
		internal DataTableAccessor GetTable(string name, bool createIfNotExist = false)
		{
			if (_dictionary.TryGetValue(name, out var table))
				return table;

			if (!createIfNotExist)
				return null;

			table = CreateTable();

			_dictionary.Add(name, table);

			return table;
		}

		public override object InitializeLifetimeService()
			=> null;
	}

	public class DataBase : DataBaseAccessor
	{
		internal DataBase()
		{
		}

		public DBTable this[string name]
			=> GetTable(name, true) as DBTable;

		protected override DataTableAccessor CreateTable()
			=> new DBTable();
	}

	public class БазаДанных : DataBaseAccessor
	{
		internal БазаДанных()
		{
		}

		public ТаблицаБД this[string name]
			=> GetTable(name, true) as ТаблицаБД;

		protected override DataTableAccessor CreateTable()
			=> new ТаблицаБД();
	}
}
