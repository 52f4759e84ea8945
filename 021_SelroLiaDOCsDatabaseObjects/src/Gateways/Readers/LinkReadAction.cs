/*
 * Reads one link column of a query row. The slave id goes into a per-link column of the master
 * table. The next column either gives linked objects, added once per distinct id to the group's
 * own table, or a version number stored beside the slave id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class LinkReadAction : ReadActionGroup
	{
		public LinkReadAction(int index, int linkId, DynamicDataTable masterTable, DynamicDataTable dataTable, SystemFields idField, bool loadVersion) : base(index, dataTable)
		{
			// With linkId 7 the column name is the enum's string form followed by "_7", and the
			// version column adds "_-3" to that same name.
			String columnName = LinkSystemFields.SlaveID.EnumToString() + "_" + linkId;
			_slaveIdColumn = masterTable.AddInt32Column(columnName);

			if (dataTable != null)
			{
				_idColumn = dataTable.AddInt32Column((-(Int32)idField).ToString());
			}

			if (loadVersion)
			{
				_versionColumn = masterTable.AddInt32Column(columnName + "_" + (-3));
			}

			// Loading objects takes priority: when a table is present, the version column is never
			// filled, even with loadVersion set.
			LoadObjects = Table != null;
			LoadVersion = loadVersion;
		}

		public Boolean LoadObjects { get; }
		public Boolean LoadVersion { get; }

		protected override Boolean InternalRead(DbDataReader reader, Int32 row)
		{
			// A null slave id leaves this master row's link columns unset and still counts as
			// success.
			if (reader.IsDBNull(_index))
			{
				return true;
			}

			Int32 value = reader.GetInt32(_index);
			_slaveIdColumn.SetValue(row, value);

			if (LoadObjects)
			{
				if (!reader.IsDBNull(_index + 1))
				{
					Int32 id = reader.GetInt32(_index + 1);

					// An emptied table means the ids seen so far no longer have rows, so the
					// duplicate set is reset before the check.
					if (Table.RowCount == 0 && _records.Count != 0)
					{
						_records.Clear();
					}

					if (!_records.Contains(id))
					{
						Int32 newRow = Table.AddRow();
						_idColumn.SetValue(newRow, id);

						base.InternalRead(reader, newRow);

						_records.Add(id);
					}
				}
			}
			else if (LoadVersion && !reader.IsDBNull(_index + 1))
			{
				_versionColumn.SetValue(row, reader.GetInt32(_index + 1));
			}

			return true;
		}

		private readonly Int32DynamicDataColumn _slaveIdColumn;
		private readonly Int32DynamicDataColumn _versionColumn;
		private readonly Int32DynamicDataColumn _idColumn;
		private readonly HashSet<Int32> _records = new HashSet<Int32>();
	}
}
