/*
 * Reads plain table rows. Fields are registered by enum value and column index for the given
 * database server type, and each Read call adds one new row and runs the fields on it.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class TableReadAction : ReadActionGroup
	{
		public TableReadAction(DynamicDataTable dataTable, DatabaseServerType databaseServer, Int32 capacity = 4) : base(0, dataTable, capacity)
		{
			_databaseServer = databaseServer;
		}

		public FieldReadAction AddField<TEnum>(TEnum field, int index) where TEnum : Enum
		{
			FieldReadAction reader = FieldReadAction.Create(field, index, Table, _databaseServer);
			Actions.Add(reader);

			return reader;
		}

		public Boolean Read(DbDataReader reader)
		{
			// The row is added before the fields run, so it stays even when a field fails; the
			// false result is passed back.
			Int32 row = Table.AddRow();

			return Read(reader, row);
		}

		private readonly DatabaseServerType _databaseServer;
	}
}
