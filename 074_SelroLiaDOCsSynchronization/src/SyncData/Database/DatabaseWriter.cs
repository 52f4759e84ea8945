/*
 * Abstract base that chooses a database writer by kind of database and runs a write followed by
 * clearing rows. Create returns a text or file writer when the database has a file extension, and
 * a native writer otherwise. SetResultAsync puts tables tagged "Objects" first, writes the whole
 * set, and then clears the rows.
 */
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal abstract class DatabaseWriter
	{
		protected abstract ValueTask WriteAsync(DynamicDataSet dataSet);

		protected DatabaseWriter(DatabaseAdapter database, SyncDataProvider dataProvider)
		{
			Database = database;
			DataProvider = dataProvider;
		}

		public static DatabaseWriter Create(DatabaseAdapter database, SyncDataProvider dataProvider)
		{
			if (database.DatabaseParameters.FileExtension != null)
			{
				if (database.IsTextDatabase())
					return new TextDatabaseWriter(database, dataProvider);

				return new FileDatabaseWriter(database, dataProvider);
			}

			return new NativeDatabaseWriter(database, dataProvider);
		}

		public DatabaseAdapter Database { get; }

		public SyncDataProvider DataProvider { get; }

		public async ValueTask SetResultAsync(DynamicDataSet dataSet, int? clearWithFillCount = null, bool clear = true)
		{
			if (dataSet.Tables.Count > 1)
			{
				// Sorting on a bool in descending order puts tagged tables first; the sort keeps
				// the original order among equal keys, and tables with null Tags count as
				// untagged.
				dataSet.Tables = dataSet.Tables.OrderByDescending(t => t.Tags?.ContainsKey("Objects") ?? false).ToList();
			}

			await WriteAsync(dataSet).ConfigureAwait(false);
			// A fill count takes precedence over clear; with no count and clear set to false, the
			// rows are kept.
			if (clearWithFillCount.HasValue)
				dataSet.ClearRowsWithFill(clearWithFillCount.Value);
			else if (clear)
				dataSet.ClearRows();
		}
	}
}
