/*
 * Runs the data set as a modify query through the database adapter and returns the adapter's task
 * directly, without awaiting it; no file path is added to the results.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal sealed class NativeDatabaseWriter : DatabaseWriter
    {
        public NativeDatabaseWriter(SelroLia.DOCs.SyncData.Model.DatabaseAdapter database, SyncDataProvider dataProvider) 
            : base(database, dataProvider)
        {
        }

        protected sealed override ValueTask WriteAsync(DynamicDataSet dataSet)
        {
            // Because the method is not async, bad external data throws on the call itself, before
            // any task is returned.
            DatabaseRequest request = (DataProvider.Settings.ExternalData as DatabaseRequest) ?? throw new ArgumentException("DatabaseRequest");

            int timeout = (int)request.Timeout.TotalSeconds;

            return Database.ExecuteModifyQueryAsync(dataSet, timeout, DataProvider.Token);
        }
    }
}
