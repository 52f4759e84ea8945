/*
 * Runs one packet of a database read: it builds the query settings, executes the select, reports
 * progress, loads the schema and passes the result to QueryProcessing.ProcessAsync together with
 * the caller's action. The first public overload drives this flow. The private overload builds the
 * query and pairs its structure with the returned data set. The second public overload runs the
 * select and hands back a data set with a non-null table list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Synchronization.Database.Queries;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal static class QueryDataProcessing
    {
        public static async ValueTask<(object result, DataProcessingCache cache)> ExecuteAsync( LoadSettingsData settingsData,
            int timeout, DataProcessingActionAsync dataProcessingAction, int count = 0, int offset = 0,
            TermGroup where = null, bool readMode = false, double progress = 0, double step = 100, int packetCount = 1,
            int currentPacket = 0, bool split = true, DataProcessingCache previousCache = null )
        {
            var dataProvider = settingsData.DataProvider;
            var progressCallback = dataProvider.ProgressCallback;

            var dataReferenceName = settingsData.DataReferenceInfo.GetName();

            // The packet number is incremented before reporting, so a caller passing 0 reports
            // packet 1 of packetCount.
            currentPacket++;

            if( progressCallback != null )
                QueryProcessing.NextStep( progressCallback, progress, dataReferenceName, packetCount, currentPacket );

            var resultData = await ExecuteAsync( settingsData, timeout, count, offset, readMode, where ).ConfigureAwait( false );

            // Half of the step is spent once the query returns, and the other half is passed on to
            // ProcessAsync; for example, progress 0 and step 100 report 50 and pass on a step of
            // 50.
            step /= 2;
            progress += step;

            if( progressCallback != null )
            {
                var message = SyncDataTextHelper.GetProcessing( dataReferenceName, currentPacket, packetCount );
                progressCallback.NextStep( message, progress );
            }

            var databaseSchema = await settingsData.DatabaseConnection.GetSchemaAsync( dataProvider.Token ).ConfigureAwait( false );

            var isExcelDatabase = DatabaseAdapterHelper.IsExcelDatabase( databaseSchema );

            // Cancellation is checked after the schema load and before any row processing starts.
            dataProvider.Token.ThrowIfCancellationRequested();

            return await QueryProcessing.ProcessAsync( settingsData, dataProcessingAction,
                resultData, dataReferenceName, databaseSchema, isExcelDatabase, progress, step,
                packetCount, currentPacket, split, previousCache ).ConfigureAwait( false );
        }

        private static async ValueTask<ResultData> ExecuteAsync( LoadSettingsData settingsData, int timeout, int count, int offset,
            bool readMode, TermGroup where )
        {
            var ( settings, structure ) = await QuerySettingsProcessing.BuildAsync( settingsData, count, offset, readMode, where ).ConfigureAwait( false );

            var dataSet = await ExecuteAsync( settings, settingsData, timeout ).ConfigureAwait( false );

            // The text is passed as a delegate, so the matrix visualization is built only if the
            // log invokes it.
            Log.WriteAdvancedLog( settingsData.DataProvider, () => Environment.NewLine + dataSet.GetMatrixVisualization() );

            return new ResultData( structure, dataSet );
        }

        public static async ValueTask<DynamicDataSet> ExecuteAsync( TableReadSettings settings, LoadSettingsData settingsData,
            int timeout )
        {
            // A null result from the connection becomes an empty DynamicDataSet, and the next line
            // gives it a table list, so callers need no null checks.
            var dataSet = await settingsData.DatabaseConnection.ExecuteSelectQueryAsync( settings, timeout, settingsData.DataProvider.Token ).ConfigureAwait( false ) ?? new DynamicDataSet();

            dataSet.Tables ??= new List<DynamicDataTable>();

            return dataSet;
        }
    }
}
