/*
 * Reads a table from a database connection and feeds its rows into the synchronization pipeline,
 * using one of four approaches: a single read, parts split by parent/child ids, chunked reads, or
 * position-based packets. ExecuteSelectAsync counts the rows with a scalar query and picks the
 * approach. The part methods call QueryDataProcessing once per part, advance progress by a divided
 * step and clear the data provider between parts. ProcessAsync turns each read result into groups
 * of database objects, and SavingDataAsync hands each group to the processing action. The
 * DataProcessingCache returned for one part is passed to the next part, chaining consecutive
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.Database.Queries;
using SelroLia.DOCs.Synchronization.Macros;
using SelroLia.DOCs.Synchronization.Resources.Strings;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;
using TermGroup = SelroLia.DOCs.Synchronization.Database.Queries.TermGroup;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal static class QueryProcessing
    {
        /// <summary>
        /// Checks the cases in this order and returns at the first match: no paging, empty count,
        /// count within one packet, self-referencing complex hierarchy, non-text database, and
        /// finally text database.
        /// </summary>
        public static async ValueTask ExecuteSelectAsync( LoadSettingsData settingsData, double progress, double step,
            DataProcessingActionAsync dataProcessingAction )
        {
            var dataProvider = settingsData.DataProvider;
            var dataReferenceInfo = settingsData.DataReferenceInfo;
            var key = dataReferenceInfo.GetExternalKey() as string;
            // A packet size on the request overrides the provider's read packet size; zero or
            // negative turns paging off.
            var packetSize = settingsData.Request.PacketSize ?? dataProvider.Settings.ReadPacketSize;
            // The cast drops fractional seconds of the request timeout.
            var timeout = (int)settingsData.Request.Timeout.TotalSeconds;

            // Options are fetched or created per external key, so top, offset and filter come from
            // that key's entry.
            var queryOptions = settingsData.Request.GetOrAddDefaultQueryOption( key );
            var top = queryOptions.Top;
            var offset = queryOptions.Offset;
            var where = queryOptions.Where;

            // Without paging, the whole table is read in one call covering progress 0 to 100, and
            // the row count query is never run.
            if( packetSize <= 0 )
            {
                await QueryDataProcessing.ExecuteAsync( settingsData, timeout, dataProcessingAction, top, offset, where, false, 0d,
                    100d, 1, 0, true ).ConfigureAwait( false );
                return;
            }

            var selectCommand = queryOptions.ToServiceData();
            // The scalar result of the select built from the options is used as the row count
            // (lastRow), which is the upper bound for paging.
            var id = await settingsData.DatabaseConnection.ExecuteSelectScalarQueryAsync( selectCommand, settingsData.IdColumnName,
                timeout, dataProvider.Token ).ConfigureAwait( false );
            var lastRow = id;
            Log.WriteAdvancedLog( dataProvider, () => string.Format( Texts.ReadRowCountInTableFormat, settingsData.TableName, lastRow ) );

            var schema = await settingsData.DatabaseConnection.GetSchemaAsync( dataProvider.Token ).ConfigureAwait( false );

            var rowCount = lastRow;
            var packetOffset = 0;
            // For DBF files, rows before the offset are taken out of the count and paging starts
            // at the offset; for example, 500 rows with offset 100 leave 400 rows starting at
            // position 100.
            if( DatabaseAdapterHelper.IsDbfDatabase( schema ) )
            {
                rowCount -= offset;
                packetOffset = offset;
            }

            // With nothing to read, the processing action is never called.
            if( rowCount <= 0 )
                return;

            // A count that fits in one packet is read in a single call, exactly like the unpaged
            // path.
            if( rowCount <= packetSize )
            {
                await QueryDataProcessing.ExecuteAsync( settingsData, timeout, dataProcessingAction, top, offset, where, false, 0d,
                    100d, 1, 0, true ).ConfigureAwait( false );
                return;
            }

            // A complex hierarchy with IsSelf set is split by parent/child links instead of by row
            // position.
            if( dataReferenceInfo.HierarchyType == SyncDataHierarchyType.Complex && dataReferenceInfo.DataHierarchyInfo is SyncDataComplexHierarchyInfo
                dataHierarchyInfo && dataHierarchyInfo.IsSelf )
            {
                await ExecutePartsByChildrenAsync( settingsData, timeout, progress, step, dataHierarchyInfo, dataProcessingAction, schema,
                    packetSize, where ).ConfigureAwait( false );
                return;
            }

            // Non-text databases are read in chunks by QueryChunkDataProcessing; only text
            // databases reach the position-based packets below.
            if( !DatabaseAdapterHelper.IsTextDatabase( schema.FileExtension ) )
            {
                await QueryChunkDataProcessing.ExecuteAsync( settingsData, timeout, progress, step, dataProcessingAction, rowCount, packetSize,
                    top, offset, where ).ConfigureAwait( false );
                return;
            }

            await ExecutePartsAsync( settingsData, timeout, progress, step, dataProcessingAction, schema, rowCount, packetSize, top, offset,
                where, lastRow, packetOffset ).ConfigureAwait( false );
        }

        /// <summary>
        /// Reads only the id and parent columns of the whole table, then builds id lists with
        /// ChildrenHierarchyHelper.BuildParts. No lists means no read, one list means a single read
        /// with only the caller's filter, and several lists mean one filtered read per list.
        /// </summary>
        private static async ValueTask ExecutePartsByChildrenAsync( LoadSettingsData settingsData, int timeout, double progress, double step,
            SyncDataComplexHierarchyInfo dataHierarchyInfo, DataProcessingActionAsync dataProcessingAction, DatabaseInfo schema, int packetSize,
            TermGroup where )
        {
            var mainRuleGuid = settingsData.DataReferenceInfo.RuleGuid;
            var idColumnName = settingsData.IdColumnName;
            var parentParameter = (SyncDataKeyObject)dataHierarchyInfo.GetSpecialParameter( SyncDataParameterType.Parent );
            // A missing parent parameter yields an empty column name rather than null.
            var parentColumnName = parentParameter?.SourceKey as string ?? string.Empty;
            var table = schema.FindTable( settingsData.TableName );
            var field = table?.FindField( idColumnName );
            // The id column must exist in the schema, because its language type is passed to
            // BuildParts.
            if( field is null )
                throw new InvalidOperationException( nameof(schema) );

            var idType = field.GetLanguageType();

            var queryOptions = new SelectQueryOptions { TableName = settingsData.TableName };
            var readSettings = new TableReadSettings( mainRuleGuid, settingsData.TableName, idColumnName, new[]
            {
                idColumnName,
                parentColumnName
            }, queryOptions, null );
            var data = await QueryDataProcessing.ExecuteAsync( readSettings, settingsData, timeout ).ConfigureAwait( false );

            var intervals = ChildrenHierarchyHelper.BuildParts( data, packetSize, idType );
            if( intervals.Count == 0 )
                return;

            if( intervals.Count == 1 )
            {
                await ExecutePartsByChildrenCoreAsync( settingsData, timeout, progress, step, dataProcessingAction, schema, where ).ConfigureAwait( false );
                return;
            }

            await ExecutePartsByChildrenCoreAsync( settingsData, timeout, progress, step, dataProcessingAction, schema, where, idColumnName,
                intervals ).ConfigureAwait( false );
        }

        private static async ValueTask ExecutePartsByChildrenCoreAsync( LoadSettingsData settingsData, int timeout, double progress,
            double step, DataProcessingActionAsync dataProcessingAction, DatabaseInfo schema, TermGroup where )
        {
            // Sequential read mode is used when the database cannot skip rows by offset.
            var readMode = !schema.SupportOffset;

            // Reads the whole table as one part with the caller's filter, then clears the provider
            // without a data source or cache.
            await QueryDataProcessing.ExecuteAsync( settingsData, timeout, dataProcessingAction, 0, 0, where, readMode, progress, step, 1, 0, false ).ConfigureAwait( false );

            await settingsData.DataProvider.ClearAsync( null, null ).ConfigureAwait( false );
        }

        private static async ValueTask ExecutePartsByChildrenCoreAsync( LoadSettingsData settingsData, int timeout, double progress,
            double step, DataProcessingActionAsync dataProcessingAction, DatabaseInfo schema, TermGroup where, string idColumnName,
            List<List<object>> intervals )
        {
            var readMode = !schema.SupportOffset;
            var packetCount = intervals.Count;

            // Each part gets an equal share of the progress range; for example, step 60 over 3
            // parts advances 20 per part.
            step /= packetCount;

            DataProcessingCache previousCache = null;

            for( var i = 0; i < intervals.Count; i++ )
            {
                var interval = intervals[i];
                TermGroup queryOptions = new TermGroup();
                // Restricts this part to the ids in its interval.
                queryOptions.AddFieldWithValues( idColumnName, interval );

                // A non-empty caller filter is combined with the id filter in a new group holding
                // both as subgroups; a null or empty filter leaves the id filter alone.
                if( where is not null && where.Terms.Count > 0 )
                {
                    TermGroup termGroup = new TermGroup();
                    termGroup.AddGroup( where );
                    termGroup.AddGroup( queryOptions );
                    queryOptions = termGroup;
                }

                var (dataSource, newCache) = await QueryDataProcessing.ExecuteAsync( settingsData, timeout, dataProcessingAction, 0, 0, queryOptions, readMode, progress,
                    step, packetCount, i, false, previousCache ).ConfigureAwait( false );
                // The cache from this part is given to ClearAsync and to the next part's read,
                // which chains the parts.
                previousCache = newCache;

                await settingsData.DataProvider.ClearAsync( dataSource, previousCache ).ConfigureAwait( false );

                progress += step;
            }
        }

        /// <summary>
        /// Reads position-based packets of packetSize rows, passing packetOffset + offset as the
        /// offset of each read.
        /// </summary>
        private static async ValueTask ExecutePartsAsync( LoadSettingsData settingsData, int timeout, double progress, double step,
            DataProcessingActionAsync dataProcessingAction, DatabaseInfo schema, int rowCount, int packetSize, int top, int offset,
            TermGroup where, int lastRow, int packetOffset )
        {
            var dataProvider = settingsData.DataProvider;
            var readMode = !schema.SupportOffset;
            var packetCount = SearchHelper.GetPacketCount( rowCount, packetSize );

            step /= packetCount;

            // When a top limit is set, the last packet is trimmed to end at lastRow and the loop
            // stops after it. For example, with lastRow 250 and packet size 100, offsets 0 and 100
            // read 100 rows each, and at offset 200 the size becomes 50 and the loop breaks.
            var checkOffset = top > 0;
            var canBreak = false;
            for( var i = 0; i < packetCount; i++ )
            {
                if( checkOffset && packetOffset + packetSize > lastRow )
                {
                    packetSize = lastRow - packetOffset;
                    canBreak = true;
                }

                await QueryDataProcessing.ExecuteAsync( settingsData, timeout, dataProcessingAction, packetSize, packetOffset + offset, where, readMode, progress, step,
                    packetCount, i, true ).ConfigureAwait( false );

                progress += step;
                if( canBreak )
                    break;

                // The offset advances by the size of the packet just read.
                packetOffset += packetSize;

                // The provider is cleared after each packet except a trimmed final one, which
                // breaks out of the loop before reaching this point.
                await dataProvider.ClearAsync().ConfigureAwait( false );
            }
        }

        /// <summary>
        /// Returns the result's data source together with either a new cache or, when every object
        /// group is empty (including when there are no groups), the unchanged previous cache. A
        /// part without rows therefore keeps the cache chain intact.
        /// </summary>
        public static async ValueTask<(object, DataProcessingCache)> ProcessAsync( LoadSettingsData settingsData, DataProcessingActionAsync dataProcessingAction, ResultData result, string dataReferenceName,
            DatabaseInfo schema, bool checkEmptyRow, double progress, double step, int packetCount, int currentPacket, bool split = true, DataProcessingCache previousCache = null )
        {
            var (databaseObjects, dataSource) = QueryObjectsProcessing.Create( result.DataSet, result.Structure, schema, settingsData.DataProvider, checkEmptyRow, split );

            // The formula filter of a group structure object is applied to the objects before the
            // emptiness check below.
            if( settingsData.DataReferenceInfo is SyncDataGroupStructureObject { SourceMatchingDataFilter: ExternalReferenceRuleFilterFormulaMacro filter } )
                DatabaseDataHelper.ApplyMatchingDataFilter( settingsData.DataReferenceInfo, databaseObjects, filter );

            if( databaseObjects.All( static p => p.Count == 0 ) )
                return (dataSource, previousCache);

            var cache = await SavingDataAsync( settingsData, dataReferenceName, databaseObjects, dataProcessingAction, progress, step, currentPacket, packetCount, previousCache ).ConfigureAwait( false );

            return (dataSource, cache);
        }

        /// <summary>
        /// Passes each object group to DataProcessingAsync as its own packet, sharing one cache
        /// that holds all the groups and links to the previous part's cache.
        /// </summary>
        private static async ValueTask<DataProcessingCache> SavingDataAsync( LoadSettingsData settingsData, string dataReferenceName,
            List<List<DatabaseObject>> databaseObjects, DataProcessingActionAsync dataProcessingAction, double progress, double step,
            int mainCurrentPacket, int mainPacketCount, DataProcessingCache previousCache )
        {
            var dataProvider = settingsData.DataProvider;
            var progressCallback = dataProvider.ProgressCallback;

            var packetSize = dataProvider.Settings.WritePacketSize;

            var packetCount = databaseObjects.Count;
            var currentPacket = 0;
            // ProcessAsync only calls this method when some group has objects, so the count here
            // is at least one.
            step /= packetCount;

            DataProcessingCache cache = new( settingsData.DataReferenceInfo )
            {
                AllObjects = databaseObjects,
                PreviousCache = previousCache,
            };
            // Cuts the previous cache's link to its own predecessor, so at most two caches are
            // reachable from the newest one.
            if( previousCache is not null )
                previousCache.PreviousCache = null;

            foreach( var objects in databaseObjects )
            {
                // The provider is cleared before each group except the first.
                if( currentPacket > 0 )
                    await dataProvider.ClearAsync().ConfigureAwait( false );

                currentPacket++;

                if( progressCallback is not null )
                {
                    // The text combines this group's position with the outer part's position, so
                    // both counters are shown.
                    var text = SyncDataTextHelper.GetModifyWithMain( dataReferenceName, currentPacket, packetCount, mainCurrentPacket,
                        mainPacketCount, dataProvider.IsDeleteMode );
                    progressCallback.NextStep( text, progress );
                }

                var token = dataProvider.Token;
                // Cancellation is checked once per group, before that group is processed.
                token.ThrowIfCancellationRequested();

                var metaText = SyncDataTextHelper.GetWithMain( currentPacket, packetCount, mainCurrentPacket, mainPacketCount );
                await SyncDataNativeHelper.DataProcessingAsync( dataProvider, settingsData.DataReferenceInfo, objects, packetSize,
                    packetCount, currentPacket, dataProcessingAction, progress, step, previousCache: cache, metaText: metaText ).ConfigureAwait( false );

                progress += step;
            }

            return cache;
        }

        /// <summary>
        /// Uses the part-numbered text only when there is more than one packet; a single packet
        /// gets the plain loading text.
        /// </summary>
        public static void NextStep( ISynchronizerProgressCallback progressCallback, double progress, string dataReferenceName,
            int packetCount, int currentPacket )
        {
            string text = packetCount > 1
                ? string.Format( Texts.PartLoadingFromDatabaseFormat, currentPacket, packetCount,
                    dataReferenceName )
                : string.Format( Texts.LoadingFromDatabaseFormat, dataReferenceName );

            progressCallback.NextStep( text, progress );
        }
    }
}
