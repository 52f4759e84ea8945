/*
 * Runs the data set as a modify query through the database adapter. Then it adds the settings'
 * external file path to the provider's results.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal sealed class FileDatabaseWriter : DatabaseWriter
    {
        public FileDatabaseWriter(SelroLia.DOCs.SyncData.Model.DatabaseAdapter database, SyncDataProvider dataProvider) 
            : base(database, dataProvider)
        {
        }

        protected sealed override async ValueTask WriteAsync(DynamicDataSet dataSet)
        {
            // External data must be a DatabaseRequest; null or any other type throws
            // ArgumentException before anything is written.
            DatabaseRequest request = (DataProvider.Settings.ExternalData as DatabaseRequest) ?? throw new ArgumentException("DatabaseRequest");

            // The cast drops fractional seconds, so a timeout of 90.7 seconds becomes 90.
            int timeout = (int)request.Timeout.TotalSeconds;

            await Database.ExecuteModifyQueryAsync(dataSet, timeout, DataProvider.Token).ConfigureAwait(false);

            // Runs only after the query completes without throwing.
            DataProvider.Results.AppendFilePath(DataProvider.Settings.ExternalFilePath);
        }
    }
}
