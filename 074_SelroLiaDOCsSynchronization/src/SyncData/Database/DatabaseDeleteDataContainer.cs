/*
 * Records sync objects to delete as rows in a reference table, then sends the collected data to
 * the database as one delete query. Each DeleteAsync call adds one row filled from the object's
 * value parameters. ApplyAsync then passes DataSet to the adapter's delete query, so rows should
 * be added before it is called.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	sealed class DatabaseDeleteDataContainer : DatabaseDataContainer
	{
		public DatabaseDeleteDataContainer( SyncDataProvider dataProvider, DatabaseAdapter database ) :
			base( dataProvider, database )
		{
		}

		public async ValueTask DeleteAsync( SyncDataObject dataObject )
		{
			DatabaseReferenceData tablesSet = await GetReferenceTableAsync( dataObject.DataReferenceInfo, isChange: true ).ConfigureAwait( false );

			await CreateRowAsync( dataObject, tablesSet.ObjectsData ).ConfigureAwait( false );
		}

		private static async ValueTask CreateRowAsync( SyncDataObject dataObject, DatabaseTableData data )
		{
			// The cast throws if dataObject is not a SyncDataKeyObject; its source object is the
			// owner used for every parameter lookup.
			object owner = ((SyncDataKeyObject)dataObject).SourceObject;
			// The row exists before any cell is written, so a column with no matching parameter
			// stays unwritten in it.
			int row = data.DataTable.AddRow();

			foreach( DataColumnWriter columnWriter in data.ColumnWriters )
			{
				string columnName = columnWriter.DataColumn.Name;
				SyncDataParameter dataParameter = dataObject.GetAvailableDataParameterByKey( columnName, owner, isKey: false );

				// Missing parameters and parameters whose type is not Value are skipped.
				if( dataParameter != null && dataParameter.DataParameterInfo.ParameterType == SyncDataParameterType.Value )
				{
					await WriteCellAsync( dataParameter, owner, columnWriter, row ).ConfigureAwait( false );
				}
			}
		}

		public override async ValueTask ApplyAsync()
		{
			DatabaseInfo databaseInfo = await Database.GetSchemaAsync( DataProvider.Token ).ConfigureAwait( false );
			DatabaseRequest databaseRequest = DataProvider.Settings.ExternalData as DatabaseRequest ?? throw new System.ArgumentException( nameof( DatabaseRequest ) );
			// The cast drops fractional seconds, so a timeout of 2.9 seconds becomes 2.
			int timeoutInSeconds = (int)databaseRequest.Timeout.TotalSeconds;

			// Text databases are rejected only after the schema and request settings are read, and
			// before any query runs.
			if( DatabaseAdapterHelper.IsTextDatabase( databaseInfo ) )
			{
				throw new System.NotSupportedException();
			}

			await Database.ExecuteDeleteQueryAsync( DataSet, timeoutInSeconds, DataProvider.Token ).ConfigureAwait( false );
		}
	}
}
