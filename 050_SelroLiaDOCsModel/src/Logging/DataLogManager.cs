/*
 * Loads data-change log entries for one reference and fetches event details from the server. Each
 * load builds DataLogLoadSettings from a reference id, an optional filter and a count, then has
 * DataTableLoader call GetLogs through a DataLogConverter bound to the shared connection. The
 * detail-object methods make two server calls: one loads the DataLog rows matching the event ids,
 * the other fetches the raw descriptions. They join the two by event id and pass each description
 * to DataLogXmlDescriptionDeserializer. The inherited filter-only load and clean overloads throw
 * NotSupportedException, so callers must use the overloads that take a reference id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class DataLogManager : SpecialLogManager<DataLog>
	{
		public DataLogManager(ServerConnection connection) : base(connection)
		{
		}

		protected override LogManagerType Type => LogManagerType.Data;

		/// <summary>
		/// Rejected because every load here needs a reference id; use Load(referenceId, filter,
		/// count) instead.
		/// </summary>
		public override List<DataLog> Load(Filter filter, Int32 count = -1, LogLoadSettings loadSettings = null)
		{
			throw new NotSupportedException();
		}

		public override Task<List<DataLog>> LoadAsync(Filter filter, Int32 count = -1, LogLoadSettings loadSettings = null, CancellationToken token = default(CancellationToken))
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// count is passed into the settings unchanged. The converter is disposed only after
		/// DataTableLoader has produced the returned list.
		/// </summary>
		public List<DataLog> Load(Int32 referenceId, Filter filter, Int32 count = -1)
		{
			DataLogLoadSettings settings = CreateSettings(referenceId, filter, count);

			using (DataTableConverter<DataLog> converter = CreateConverter())
			{
				// The lambda captures settings and forwards the loader's arguments to GetLogs for
				// the Data log type.
				return DataTableLoader.Load<DataLog>(converter, (s, c) => s.GetLogs(Type, settings, c), false);
			}
		}

		/// <summary>
		/// Same flow as Load. The token goes to the converter, the loader and the server call, and
		/// ConfigureAwait(false) lets the continuation and the converter's disposal run off the
		/// caller's context.
		/// </summary>
		public async Task<List<DataLog>> LoadAsync(Int32 referenceId, Filter filter, Int32 count = -1, CancellationToken token = default(CancellationToken))
		{
			DataLogLoadSettings settings = CreateSettings(referenceId, filter, count);

			using (DataTableConverter<DataLog> converter = CreateConverter(token))
			{
				return await DataTableLoader.LoadAsync<DataLog>(converter, (s, c) => s.GetLogsAsync(Type, settings, c), false, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Goes straight to the server on each call, with no caching on this side.
		/// </summary>
		public Data.Logging.DataLog.DataLogReference[] GetReferencesWithDataLogging()
		{
			return Connection.Server.GetReferencesWithDataLogging();
		}

		public ValueTask<Data.Logging.DataLog.DataLogReference[]> GetReferencesWithDataLoggingAsync(CancellationToken token = default(CancellationToken))
		{
			return Connection.Server.GetReferencesWithDataLoggingAsync(token);
		}

		public DataLogEventDescription GetDataLogEventDetails(Int32 referenceId, Int64 eventId)
		{
			Data.Logging.DataLog.DataLogEventDetails details = Connection.Server.GetDataChangeEventDetail(referenceId, eventId);
			// The event id is taken from the argument, not from the reply.
			return new DataLogEventDescription(eventId, details.Description);
		}

		public async Task<DataLogEventDescription> GetDataLogEventDetailsAsync(Int32 referenceId, Int64 eventId, CancellationToken token = default(CancellationToken))
		{
			Data.Logging.DataLog.DataLogEventDetails details = await Connection.Server.GetDataChangeEventDetailAsync(referenceId, eventId, token).ConfigureAwait(false);
			return new DataLogEventDescription(eventId, details.Description);
		}

		/// <summary>
		/// A null or empty id array returns an empty array without calling the server.
		/// </summary>
		public DataLogEventDescription[] GetDataLogEventDetails(Int32 referenceId, Int64[] eventIds)
		{
			if (eventIds.IsNullOrEmpty())
				return Array.Empty<DataLogEventDescription>();

			Data.Logging.DataLog.DataLogEventDetails[] details = Connection.Server.GetDataChangeEventDetails(referenceId, eventIds);

			// The result follows the reply's order and length, and each id is taken from the
			// reply, so the result is shorter than eventIds whenever the reply is.
			DataLogEventDescription[] result = new DataLogEventDescription[details.Length];
			for (Int32 index = 0; index < details.Length; index++)
				result[index] = new DataLogEventDescription(details[index].EventId, details[index].Description);

			return result;
		}

		public async Task<DataLogEventDescription[]> GetDataLogEventDetailsAsync(Int32 referenceId, Int64[] eventIds, CancellationToken token = default(CancellationToken))
		{
			if (eventIds.IsNullOrEmpty())
				return Array.Empty<DataLogEventDescription>();

			Data.Logging.DataLog.DataLogEventDetails[] details = await Connection.Server.GetDataChangeEventDetailsAsync(referenceId, eventIds, token).ConfigureAwait(false);

			DataLogEventDescription[] result = new DataLogEventDescription[details.Length];
			for (Int32 index = 0; index < details.Length; index++)
				result[index] = new DataLogEventDescription(details[index].EventId, details[index].Description);

			return result;
		}
		
		/// <summary>
		/// Builds typed description objects keyed by event id. A null or empty id array returns an
		/// empty dictionary.
		/// </summary>
		public Dictionary<Int64, DataLogBaseLogDescription> GetDataLogEventDetailObjects(Int32 referenceId, Int64[] eventIds)
		{
			if (eventIds.IsNullOrEmpty())
				return new Dictionary<Int64, DataLogBaseLogDescription>();

			using (Filter filter = new Filter())
			{
				// IsOneOf on the Id field limits the log load to the requested events.
				filter.Terms.Add(new LogTerm(DataLogFields.Id, ComparisonOperator.IsOneOf, eventIds));

				// count is left at its default of -1, so only the filter narrows the rows.
				List<DataLog> logs = Load(referenceId, filter);

				// Descriptions come from a second server call. A reply entry with no matching
				// loaded DataLog row is skipped below.
				Data.Logging.DataLog.DataLogEventDetails[] responseXmlStrings = Connection.Server.GetDataChangeEventDetails(referenceId, eventIds);

				Dictionary<Int64, DataLogBaseLogDescription> result = new Dictionary<Int64, DataLogBaseLogDescription>(responseXmlStrings.Length);
				var deserializer = new DataLogXmlDescriptionDeserializer(Connection);

				for (Int32 i = 0; i < responseXmlStrings.Length; i++)
				{
					Int64 eventId = responseXmlStrings[i].EventId;
					// Linear search for each reply entry: with 100 ids and 100 rows, that is up to
					// 10,000 comparisons.
					DataLog log = logs.FirstOrDefault(e => e.EventId == eventId);

					if (log != null)
					{
						// Direct cast: if the deserializer returns an object that does not derive
						// from DataLogBaseLogDescription, an InvalidCastException ends the whole
						// call.
						DataLogBaseLogDescription dataLogBaseLogDescription = (DataLogBaseLogDescription)deserializer.GetDescriptionObject(log, responseXmlStrings[i].Description);

						// Add throws if the reply repeats an event id.
						result.Add(eventId, dataLogBaseLogDescription);
					}
				}

				return result;
			}
		}
		
		/// <summary>
		/// Async counterpart of the method above. The log load and the description fetch run one
		/// after the other, not in parallel.
		/// </summary>
		public async Task<Dictionary<Int64, DataLogBaseLogDescription>> GetDataLogEventDetailObjects(Int32 referenceId, Int64[] eventIds, CancellationToken token = default(CancellationToken))
		{
			if (eventIds.IsNullOrEmpty())
				return new Dictionary<Int64, DataLogBaseLogDescription>();

			using (Filter filter = new Filter())
			{
				filter.Terms.Add(new LogTerm(DataLogFields.Id, ComparisonOperator.IsOneOf, eventIds));

				List<DataLog> logs = await LoadAsync(referenceId, filter, token: token).ConfigureAwait(false);
				Data.Logging.DataLog.DataLogEventDetails[] responseXmlStrings = await Connection.Server.GetDataChangeEventDetailsAsync(referenceId, eventIds, token).ConfigureAwait(false);

				Dictionary<Int64, DataLogBaseLogDescription> result = new Dictionary<Int64, DataLogBaseLogDescription>(responseXmlStrings.Length);
				var deserializer = new DataLogXmlDescriptionDeserializer(Connection);

				for (Int32 i = 0; i < responseXmlStrings.Length; i++)
				{
					Int64 eventId = responseXmlStrings[i].EventId;
					DataLog log = logs.FirstOrDefault(e => e.EventId == eventId);

					if (log != null)
					{
						DataLogBaseLogDescription logBaseLogDescription = (DataLogBaseLogDescription)deserializer.GetDescriptionObject(log, responseXmlStrings[i].Description);

						result.Add(eventId, logBaseLogDescription);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// A null filter becomes a null settings filter; otherwise the filter is converted with
		/// ToLoadSettingsFilter.
		/// </summary>
		private static DataLogLoadSettings CreateSettings(Int32 referenceId, Filter filter, Int32 count)
		{
			return new DataLogLoadSettings(referenceId, count, filter?.ToLoadSettingsFilter());
		}

		/// <summary>
		/// Each load gets a new converter tied to the connection and token, and the caller's using
		/// block disposes it.
		/// </summary>
		internal override DataTableConverter<DataLog> CreateConverter(CancellationToken token = default(CancellationToken))
		{
			return new DataLogConverter(Connection, token);
		}

		/// <summary>
		/// Cleans only the given reference's data log, with the date range passed to the server in
		/// DataLogCleanSettings.
		/// </summary>
		public void CleanLog(Int32 referenceId, DateTime fromDate, DateTime toDate)
		{
			Connection.Server.CleanLogs(Type, new DataLogCleanSettings(fromDate, toDate, referenceId));
		}

		public ValueTask CleanLogAsync(Int32 referenceId, DateTime fromDate, DateTime toDate, CancellationToken token)
		{
			return Connection.Server.CleanLogsAsync(Type, new DataLogCleanSettings(fromDate, toDate, referenceId), token);
		}

		/// <summary>
		/// Rejected like the filter-only Load, because cleaning needs a reference id.
		/// </summary>
		public override void CleanLog(DateTime fromDate, DateTime toDate)
		{
			throw new NotSupportedException();
		}

		public override ValueTask CleanLogAsync(DateTime fromDate, DateTime toDate, CancellationToken token = default(CancellationToken))
		{
			throw new NotSupportedException();
		}
	}
}
