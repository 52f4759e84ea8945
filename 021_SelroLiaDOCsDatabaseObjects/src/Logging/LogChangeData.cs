/*
 * Entry point for data-change logging of objects and their links. Every event method follows the
 * same sequence: return at once when the group has logging switched off, build the matching record
 * with its static builder, throw if the builder returned null, and hand the record to a new
 * WriterDataLogRecordToSQL aimed at the group's log table. The two update events also skip writing
 * when the record reports IsEmpty. All state comes from the LogContext passed in; the class keeps
 * none between calls.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Class for processing events related to the change of an object.
	/// </summary>
	internal class LogChangeData : ILogChangeData
	{
		public LogChangeData()
		{
			
		}

		public void LogEventAddRecord(LogContext context, ReferenceDataObject createdObject, IReadOnlyCollection<LogLink> linkedObjects)
		{
			// LogData has a public setter, so the flag is read at call time even though LogContext
			// already required it to be true when the context was built.
			if (!context.ParameterGroup.LogData)
				return;
			
			LogRecordAddData logRecord = BuilderLogRecordAddData.BuildLogRecordAddData(context, createdObject, linkedObjects);
			// A null record is reported here as a NullReferenceException naming the variable,
			// before anything reaches the writer.
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			// A writer is created per event for the group's log table; nothing is cached between
			// calls.
			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventUpdateRecord(LogContext context, ReferenceDataObject prevObject, ReferenceDataObject currentObject, IReadOnlyCollection<LogLink> prevLinkedObjects, IReadOnlyCollection<LogLink> currentLinkedObjects)
		{
			if (!context.ParameterGroup.LogData)
				return;

			LogRecordUpdateData logRecord = BuilderLogRecordUpdateData.BuildLogRecordUpdateData(context, prevObject, currentObject, prevLinkedObjects, currentLinkedObjects);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			// IsEmpty is checked only after the null check. When it is true, no row is written for
			// this update.
			if (logRecord.IsEmpty)
				return;

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventDeleteRecord(LogContext context, ReferenceDataObject deletedObject)
		{
			if (!context.ParameterGroup.LogData)
				return;

			// Delete and recycle-bin events have no emptiness check, so once logging is enabled
			// and the builder returns a record, a row is always handed to the writer.
			LogRecordDeleteData logRecord = BuilderLogRecordDeleteData.BuildLogRecordDeleteData(context, deletedObject);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");
			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventMoveToRecycleBin(LogContext context, ReferenceDataObject movedObject)
		{
			if (!context.ParameterGroup.LogData)
				return;

			LogRecordMoveToRecycleBin logRecord = BuilderLogRecordMoveToRecycleBin.BuildLogRecordMoveToRecycleBin(context, movedObject);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void RestoreFromRecycleBin(LogContext context, ReferenceDataObject restoredObject)
		{
			if (!context.ParameterGroup.LogData)
				return;

			// Restoring uses the same guard, build and write sequence as moving to the recycle
			// bin.
			LogRecordRestoreFromRecycleBin logRecord = BuilderLogRecordRestoreFromRecycleBin.BuildLogRecordRestoreFromRecycleBin(context, restoredObject);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventCreateLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject)
		{
			if (!context.ParameterGroup.LogData)
				return;

			LogRecordCreateLink logRecord = BuilderLogRecordCreateLink.BuildLogRecordCreateLink(context, parentObject, childObject);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventUpdateLink(LogContext context, ParameterGroup hierarchyGroup, ReferenceDataObject parentObject, LinkInfo prevLink, LinkInfo currentLink)
		{
			if (!context.ParameterGroup.LogData)
				return;

			// hierarchyGroup, prevLink and currentLink go straight to the builder; as with record
			// updates, an empty result is dropped below without writing.
			LogRecordUpdateLink logRecord = BuilderLogRecordUpdateLink.BuildLogRecordupdateLink(context, hierarchyGroup, parentObject, prevLink, currentLink);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			if (logRecord.IsEmpty)
				return;

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}

		public void LogEventDeleteLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject)
		{
			if (!context.ParameterGroup.LogData)
				return;

			LogRecordDeleteLink logRecord = BuilderLogRecordDeleteLink.BuildLogRecordDeleteLink(context, parentObject, childObject);
			if (logRecord == null)
				throw new NullReferenceException("logRecord");

			var writer = new WriterDataLogRecordToSQL(context.ParameterGroup.LogDataTableName);
			writer.WriteLogRecord(logRecord);
		}
	}
}
