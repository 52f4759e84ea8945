/*
 * Reads pages of rows into one DynamicDataTable that the caller supplies and that is reused for
 * every page. InitReadActions must run before reading, because ReadRow passes each row to
 * ReadActions. CreateCollection starts a batch of changes on the table, and ReadPage ends it after
 * the base reader fills the page.
 */
using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public abstract class DynamicDataTableReader : PageReader<DynamicDataTable>
	{
		protected DynamicDataTableReader(DynamicDataTable dataTable, DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
			DataTable = dataTable;
		}

		protected DynamicDataTable DataTable { get; }

		internal TableReadAction ReadActions { get; set; }

		#region overrides

		/// <summary>
		/// Returns the same table instance each time, so reading a page replaces the previous
		/// page's rows.
		/// </summary>
		protected sealed override DynamicDataTable CreateCollection(int size)
		{
			DataTable.ClearRows(size);
			DataTable.BeginChanges();

			return DataTable;
		}

		protected sealed override DynamicDataTable ReadPage(out int count)
		{
			var result = base.ReadPage(out count);
			// Closes the BeginChanges opened in CreateCollection once the base reader has filled
			// the page.
			result.EndChanges();

			return result;
		}

		protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			return ReadActions.Read(reader);
		}

		#endregion

		/// <summary>
		/// Clears the table and stores a new FieldMapping of the given capacity under the
		/// "FieldMapping" tag before creating the read action, so the two are built with matching
		/// sizes.
		/// </summary>
		internal void InitReadActions(int capacity)
		{
			DataTable.Clear();
			DataTable.Tags["FieldMapping"] = new FieldMapping(capacity);

			ReadActions = new TableReadAction(DataTable, DatabaseServer, capacity);
		}
	}
}
