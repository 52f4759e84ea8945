/*
 * Stores DataLog records as rows in the table named at construction: one insert for a single
 * record, and multi-row inserts for several. Each record is prepared with PrepareToSave before any
 * row is built. Its Description is serialized to XML without namespaces into the Description
 * column. Link events also fill LinkGuid from the matching link record class. Failures are logged
 * through NLog and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.NLog.Extensions;

using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal class WriterDataLogRecord : IWriterDataLogRecord
	{
		/// <summary>
		/// Logical table name, mapped to the physical name through db.Naming on every write.
		/// </summary>
		private readonly string _logTableName;

		public WriterDataLogRecord(string logTableName)
		{
			_logTableName = logTableName;
		}

		public void WriteLogRecord(LogRecordBaseData logRecord)
		{
			try
			{
				logRecord.PrepareToSave();
				WriteLogRecordToDb(logRecord, _logTableName);
			}
			catch (Exception exception)
			{
				// The record's dump goes into the error message so the failing row can be
				// identified; the bare throw keeps the original exception and stack trace.
				string logRecordDump = logRecord.GetDump();
				string message = $"{nameof(WriterDataLogRecord)} error: {logRecordDump}";
				NLogHelper.Log.Error(exception, message);
				throw;
			}
		}
		public void WriteLogRecords(IReadOnlyList<LogRecordBaseData> logRecords)
		{
			// Null or empty input writes nothing. A single record goes through WriteLogRecord, so
			// its errors are logged with the record dump.
			if (logRecords.IsNullOrEmpty())
			{
				return;
			}
			if (logRecords.Count == 1)
			{
				WriteLogRecord(logRecords.Single());
				return;
			}

			try
			{
				foreach (LogRecordBaseData logRecord in logRecords)
				{
					// All records are prepared before any insert, so a failure in PrepareToSave
					// stops the call before any row is written.
					logRecord.PrepareToSave();
				}

				// Сначала обрабатываем логи увеличивающие версию, так как в таблице vLinks
				// поле Version по линкам обновляется только при увеличении версии объекта
				WriteLogRecordsToDb(logRecords.Where(log => !NeedWriteLogRecords(log.EventType)), _logTableName);
				// The two filters split the list so that each batch is all non-link events or all
				// link events. WriteLogRecordsToDb relies on this because it picks its columns
				// from the first record only. Example: two object events and one CreateLink event
				// give a two-row batch, then a one-row batch.
				WriteLogRecordsToDb(logRecords.Where(log => NeedWriteLogRecords(log.EventType)), _logTableName);
			}
			catch (Exception exception)
			{
				string message = $"{nameof(WriterDataLogRecord)} error";
				NLogHelper.Log.Error(exception, message);
				throw;
			}
		}

		private static void WriteLogRecordToDb(
			LogRecordBaseData logRecord, string logTableName)
		{
			string description = logRecord.Description.SerializeWithoutNamespace();
			using (DatabaseGateway db = DatabaseGateway.CreateDefaultGateway())
			{
				var insertQuery = InsertQueryBuilder.Create(db.Naming.GetTableName(logTableName), db);
				insertQuery.QueryName = "Insert DataLog record";

				insertQuery.SetFieldValue(DataLog.EventTime, logRecord.EventTime);
				insertQuery.SetFieldValue(DataLog.EventGuid, logRecord.EventGuid);
				insertQuery.SetFieldValue(DataLog.UserId, logRecord.UserId);
				insertQuery.SetFieldValue(DataLog.HostId, logRecord.HostId);
				insertQuery.SetFieldValue(DataLog.EventType, logRecord.EventType);
				insertQuery.SetFieldValue(DataLog.Guid, logRecord.ObjectGuid);
				insertQuery.SetFieldValue(DataLog.Name, logRecord.Name);
				insertQuery.SetFieldValue(DataLog.Description, description);

				// Only link events set LinkGuid, and each link event type must arrive as its
				// matching record class, otherwise ArgumentException is thrown. The history link
				// types share the classes of the plain create and delete links.
				switch (logRecord.EventType)
				{
					case DataLogEventType.CreateLink:
					case DataLogEventType.CreateHistoryLink:
						Guid linkGuid = (logRecord as LogRecordCreateLink ??
							throw new ArgumentException("logRecord")).LinkGuid;
						insertQuery.SetFieldValue(DataLog.LinkGuid, linkGuid);
						break;
					case DataLogEventType.UpdateLink:
						linkGuid = (logRecord as LogRecordUpdateLink ??
							throw new ArgumentException("logRecord")).LinkGuid;
						insertQuery.SetFieldValue(DataLog.LinkGuid, linkGuid);
						break;
					case DataLogEventType.DeleteLink:
					case DataLogEventType.DeleteHistoryLink:
						linkGuid = (logRecord as LogRecordDeleteLink ??
							throw new ArgumentException("logRecord")).LinkGuid;
						insertQuery.SetFieldValue(DataLog.LinkGuid, linkGuid);
						break;
				}

				insertQuery.ExecuteNonQuery();
			}
		}
		private static void WriteLogRecordsToDb(
			IEnumerable<LogRecordBaseData> logRecords, string logTableName)
		{
			// The input is a lazy filter, so Any, First and the loop each run it again over the
			// list.
			if (logRecords == null || !logRecords.Any())
			{
				return;
			}

			using (DatabaseGateway db = DatabaseGateway.CreateDefaultGateway())
			{
				var insertMultipleQuery = new InsertMultipleRowsQueryBuilder(
					db.Naming.GetTableName(logTableName), db, 9, 4, false)
				{
					QueryName = "Insert DataLog records"
				};

				insertMultipleQuery.AddField(DataLog.EventTime);
				insertMultipleQuery.AddField(DataLog.EventGuid);
				insertMultipleQuery.AddField(DataLog.UserId);
				insertMultipleQuery.AddField(DataLog.HostId);
				insertMultipleQuery.AddField(DataLog.EventType);
				insertMultipleQuery.AddField(DataLog.Guid);
				insertMultipleQuery.AddField(DataLog.Name);
				insertMultipleQuery.AddField(DataLog.Description);

				// The column list is fixed by the first record, so every record in the batch must
				// agree on whether it is a link event. The same five types that
				// NeedWriteLogRecords accepts add the LinkGuid column.
				DataLogEventType eventType = logRecords.First().EventType;
				if (eventType == DataLogEventType.CreateLink ||
					eventType == DataLogEventType.CreateHistoryLink ||
					eventType == DataLogEventType.UpdateLink ||
					eventType == DataLogEventType.DeleteLink ||
					eventType == DataLogEventType.DeleteHistoryLink)
				{
					insertMultipleQuery.AddField(DataLog.LinkGuid);
				}

				foreach (var logRecord in logRecords)
				{
					// Values must follow the AddField order above, with the link Guid appended
					// last to match the optional LinkGuid column.
					var values = new List<EscapedValue>
					{
						insertMultipleQuery.EscapeDateTime(logRecord.EventTime),
						insertMultipleQuery.EscapeGuid(logRecord.EventGuid),
						insertMultipleQuery.EscapeInt(logRecord.UserId),
						insertMultipleQuery.EscapeInt(logRecord.HostId),
						insertMultipleQuery.EscapeInt((int)logRecord.EventType),
						insertMultipleQuery.EscapeGuid(logRecord.ObjectGuid),
						insertMultipleQuery.EscapeString(logRecord.Name),
						insertMultipleQuery.EscapeXML(XmlHelper.SerializeWithoutNamespace(logRecord.Description)),
					};

					Guid linkGuid;
					switch (logRecord.EventType)
					{
						case DataLogEventType.CreateLink:
						case DataLogEventType.CreateHistoryLink:
							linkGuid = (logRecord as LogRecordCreateLink ??
								throw new ArgumentException("logRecord")).LinkGuid;
							values.Add(insertMultipleQuery.EscapeGuid(linkGuid));
							break;
						case DataLogEventType.UpdateLink:
							linkGuid = (logRecord as LogRecordUpdateLink ??
								throw new ArgumentException("logRecord")).LinkGuid;
							values.Add(insertMultipleQuery.EscapeGuid(linkGuid));
							break;
						case DataLogEventType.DeleteLink:
						case DataLogEventType.DeleteHistoryLink:
							linkGuid = (logRecord as LogRecordDeleteLink ??
								throw new ArgumentException("logRecord")).LinkGuid;
							values.Add(insertMultipleQuery.EscapeGuid(linkGuid));
							break;
					}

					insertMultipleQuery.AddRow(values.ToArray());
				}

				insertMultipleQuery.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// True only for the five link event types, which are written in the second batch.
		/// </summary>
		private static bool NeedWriteLogRecords(DataLogEventType eventType)
		{
			return
				eventType == DataLogEventType.CreateLink ||
				eventType == DataLogEventType.UpdateLink ||
				eventType == DataLogEventType.DeleteLink ||
				eventType == DataLogEventType.CreateHistoryLink ||
				eventType == DataLogEventType.DeleteHistoryLink;
		}
	}
}
