/*
 * Runs a select query for one data reference in chunks of packetSize rows and hands each chunk to
 * the shared query processing while reporting progress. The query settings, schema and row
 * structure are prepared once, and the chunk callback then wraps each data set, checks for
 * cancellation, processes it, and advances the packet counter. Progress and the packet number are
 * captured by the callback, so their values carry from one chunk to the next.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database.Queries;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using DbConnection = SelroLia.DOCs.SqlMapper.Queries.DbConnection;
using DatabaseInfo = SelroLia.DOCs.SqlMapper.Queries.DatabaseInfo;
using static SelroLia.DOCs.SyncData.Model.DatabaseAdapterHelper;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class QueryChunkDataProcessing
	{
		public static async ValueTask ExecuteAsync(
			LoadSettingsData settingsData,
			int timeout,
			double progress,
			double step,
			DataProcessingActionAsync dataProcessingAction,
			int rowCount,
			int packetSize,
			int count = 0,
			int offset = 0,
			TermGroup where = null)
		{
			var dataProvider = settingsData.DataProvider;
			var progressCallback = dataProvider.ProgressCallback;

			var dataReferenceName = settingsData.DataReferenceInfo.GetName();
			var packetCount = SearchHelper.GetPacketCount(rowCount, packetSize);

			// Each packet moves progress twice, before and after processing, so the step is split
			// into packetCount * 2 parts; for example, a step of 0.4 over 4 packets gives 0.05 per
			// move.
			step /= packetCount * 2;

			var currentPacket = 1;

			if (progressCallback != null)
			{
				// The first packet is reported before the schema and query work begins.
				QueryProcessing.NextStep(progressCallback, progress, dataReferenceName, packetCount, currentPacket);
			}

			var schema = await settingsData.DatabaseConnection.GetSchemaAsync(dataProvider.Token).ConfigureAwait(false);

			// The Excel flag is passed on so that processing can check for empty rows.
			var checkEmptyRow = schema.IsExcelDatabase();

			var (settings, structure) = await QuerySettingsProcessing.BuildAsync(settingsData, count, offset, false, where).ConfigureAwait(false);

			await settingsData.DatabaseConnection.ExecuteChunkSelectQueryAsync(settings, async dataSet =>
			{
				// The matrix text is built in a lambda, so it is produced only when the advanced
				// log asks for it.
				Log.WriteAdvancedLog(dataProvider, () => Environment.NewLine + dataSet.GetMatrixVisualization());

				var resultData = new ResultData(structure, dataSet);

				progress += step;

				if (progressCallback != null)
				{
					var progressText = SyncDataTextHelper.GetProcessing(dataReferenceName, currentPacket, packetCount);
					progressCallback.NextStep(progressText, progress);
				}

				// Cancellation is checked after the progress report and before the chunk is
				// processed.
				dataProvider.Token.ThrowIfCancellationRequested();

				await QueryProcessing.ProcessAsync(
					settingsData,
					dataProcessingAction,
					resultData,
					dataReferenceName,
					schema,
					checkEmptyRow,
					progress,
					step,
					packetCount,
					currentPacket).ConfigureAwait(false);

				currentPacket++;

				progress += step;

				if (progressCallback != null)
				{
					QueryProcessing.NextStep(progressCallback, progress, dataReferenceName, packetCount, currentPacket);
				}
			}, packetSize, timeout, dataProvider.Token).ConfigureAwait(false);
		}
	}
}
