/*
 * Turns adds, updates, deletions, moves to the recycle bin, deletions from it and restores of
 * reference objects into log events. Each method builds one DataLogContext per object from a
 * DataLogParameterGroup wrapping the group and its tree, the object's class from ClassesCache, a
 * LogSession over the current session, and the gateway's date-time and event GUID providers. It
 * then passes the contexts with the object data to DataLoggerObjects or DataLoggerRecycleBin. The
 * add methods first read the stored objects back through ReferenceObjectDescriptionReader, and the
 * update methods take descriptions ready-made. The add, delete and recycle-bin methods return
 * early when the group's LogData is false, but the two update methods do not check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	/// <summary>
	/// Шлюз методов добавления логеров записей работы с объектами.
	/// </summary>
	internal class DataLogWriteObjectsGateway : Gateway
	{
		/// <summary>
		/// Шлюз методов добавления логеров записей работы с объектами.
		/// </summary>
		/// <param name="gateway">Шлюз для работы с базой данных.</param>
		public DataLogWriteObjectsGateway(Gateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Добавление события о добавлении объекта.
		/// </summary>
		/// <param name="group">Группа параметров, содержащая описание добавленного объекта.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="newObjectData">Данные добавленного объекта.</param>
		public void LogAddObject(ParameterGroup group, ParameterGroupCollection groups,
			ReferenceDataObject newObjectData)
		{
			// The LogData check comes before any database read, so a group with logging off costs
			// nothing.
			if (!group.LogData)
				return;

			DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(group, groups);
			// The class is looked up by the object's ClassId, so the log records the class of the
			// object itself.
			LogClassObject logClassObject = new LogClassObject(ClassesCache.GetOrAdd(newObjectData.ClassId));
			LogSession logSession = new LogSession(Session);

			DataLogContext logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
				logSession, ObjectActionDateTimeProvider, EventGuidProvider);

			DataLoggerObjects logger = new DataLoggerObjects();

			// Only the parameters present in the new data are loaded, and the hash set folds
			// repeated parameter ids into one.
			var parameters = newObjectData.Parameters.Select(p => p.ParameterId).ToHashSet();

			var descriptionReader = new ReferenceObjectDescriptionReader(Database, Session,
				group.Key.Id)
			{
				ParametersToLoad = parameters
			};

			// The object is read back by id and version, so the event describes what was stored
			// rather than the incoming data.
			ReferenceObjectDescription objectDescription = descriptionReader
				.GetReferenceObject(newObjectData.Key.Id, newObjectData.Version);

			logger.LogEventAddRecord(logContext, objectDescription, false);
		}

		/// <summary>
		/// Добавление события о добавлении объектов.
		/// </summary>
		/// <param name="group">Группа параметров, содержащая описание добавленных объектов.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="newObjectDataList">Данные добавленных объектов.</param>
		public void LogAddObjects(ParameterGroup group, ParameterGroupCollection groups,
			ICollection<ReferenceDataObject> newObjectDataList)
		{
			// Returns without reading anything when logging is off or there are no objects.
			if (!group.LogData || newObjectDataList.IsNullOrEmpty())
				return;

			// Each object is paired with its context here so that descriptions from the batch read
			// can be matched back to it later, in input order.
			List<(ReferenceDataObject NewObjectData, DataLogContext LogContext)> logContextses =
				new List<(ReferenceDataObject NewObjectData, DataLogContext LogContext)>(newObjectDataList.Count);

			// The group wrapper and session are built once and shared by all contexts, while the
			// class is resolved per object inside the loop.
			DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(group, groups);
			LogSession logSession = new LogSession(Session);

			foreach (ReferenceDataObject newObjectData in newObjectDataList)
			{
				LogClassObject logClassObject = new LogClassObject(ClassesCache.GetOrAdd(newObjectData.ClassId));

				DataLogContext logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
					logSession, ObjectActionDateTimeProvider, EventGuidProvider);

				logContextses.Add((newObjectData, logContext));
			}

			// The reader receives the union of the parameter ids of all objects, so it loads them
			// together. For example, an object with parameters {1, 2} and another with {2, 3} make
			// the reader load {1, 2, 3}.
			var parameters = new HashSet<Int32>();
			
			foreach (ReferenceDataObject newObjectData in newObjectDataList)
				parameters.AddRange(newObjectData.Parameters.Select(p => p.ParameterId));

			var readerObjectDescription = new ReferenceObjectDescriptionReader(Database, Session,
				group.Key.Id)
			{
				ParametersToLoad = parameters
			};

			// All objects are requested in one call to the reader, each by its id and version.
			var lookupDataObjectId = logContextses.Select(d => new ObjectVersion(d.NewObjectData.Key.Id,
				d.NewObjectData.Version)).ToList();

			// The result is keyed by object id alone, so the version only affects what is read,
			// not how it is matched.
			Dictionary<int, ReferenceObjectDescription?> dataObjectByDataObjectId =
				readerObjectDescription.GetReferenceObjects(lookupDataObjectId);

			var loggerData = new
				List<(DataLogContext LogContext, ReferenceObjectDescription? RecordDescription)>(logContextses.Count);

			foreach ((ReferenceDataObject newObjectData, DataLogContext logContext) in logContextses)
			{
				// An id missing from the result stops the whole batch with
				// InvalidOperationException, and nothing is logged for any object. An id that is
				// present with a null description is passed on as null.
				if (!dataObjectByDataObjectId.TryGetValue(newObjectData.Key.Id,
					out ReferenceObjectDescription? objectDescription))
				{
					throw new InvalidOperationException($"DataObject:{newObjectData.Key}");
				}

				loggerData.Add((logContext, objectDescription));
			}

			DataLoggerObjects logger = new DataLoggerObjects();
			logger.LogEventAddRecords(loggerData);
		}

		/// <summary>
		/// Добавление события об обновлении объекта.
		/// </summary>
		/// <param name="group">Группа параметров, содержащая самую свежую версию объекта.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="prevRecordData">Раннее записанное описание объекта.</param>
		/// <param name="updatedObjectData">Обновлённое описание объекта.</param>
		/// <param name="updateFromImport">Обновление выполняется из импорта.</param>
		public void LogUpdateObject(
			ParameterGroup group,
			ParameterGroupCollection groups,
			ReferenceObjectDescription? prevRecordData,
			ReferenceObjectDescription updatedObjectData,
			bool updateFromImport)
		{
			// The parameter type allows null, but this method rejects a null previous record.
			if (prevRecordData == null)
				throw new ArgumentNullException(nameof(prevRecordData));

			if (updatedObjectData == null)
				throw new ArgumentNullException(nameof(updatedObjectData));

			using (var session = new DatabaseSession(Database))
			{
				DataLogParameterGroup dataLogParameterGroup =
					new DataLogParameterGroup(group, groups);

				// The class comes from the previous record's class description Guid, not from the
				// updated object.
				var logClassData = new LogClassObject(ClassesCache.GetOrAdd(prevRecordData.ClassDescription.Guid));
				var logSession = new LogSession(Session);

				var logContext = new DataLogContext(dataLogParameterGroup, logClassData,
					logSession, ObjectActionDateTimeProvider, EventGuidProvider);

				var logger = new DataLoggerObjects();
				logger.LogEventUpdateRecord(logContext, prevRecordData, updatedObjectData, updateFromImport);
			}
		}

		/// <summary>
		/// Добавление события об обновлении объектов.
		/// </summary>
		/// <param name="importContext">Контекст импорта.</param>
		/// <param name="updatedObjects">Обновлённые объекты.</param>
		public void LogUpdateObjects(
			IImportContext? importContext,
			List<(ParameterGroup Group,
				ParameterGroupCollection Groups,
				ReferenceObjectDescription? PrevRecordData,
				ReferenceObjectDescription UpdatedObject)>? updatedObjects)
		{
			// Only a null list returns here, and an empty list still reaches the logger with no
			// entries.
			if (updatedObjects == null)
				return;

			var objects = new List<(DataLogContext Context, ReferenceObjectDescription? PrevRecordData,
				ReferenceObjectDescription UpdatedObject, Boolean IsImport)>(updatedObjects.Count);

			foreach (var updatedObject in updatedObjects)
			{
				// Each entry carries its own group and tree, so a new wrapper, class and session
				// are built for every entry.
				DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(updatedObject.Group,
					updatedObject.Groups);

				var logClassObject =
					new LogClassObject(ClassesCache.GetOrAdd(updatedObject.PrevRecordData.ClassDescription.Guid));

				var logSession = new LogSession(Session);
				var logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
					logSession, ObjectActionDateTimeProvider, EventGuidProvider);

				// The flag is true when some entry in the same list has a previous record whose
				// object Guid equals this entry's parent object Guid, with the same ReferenceGuid.
				// For example, if entry A has parent G and entry B's previous record is object G
				// in the same reference, A is flagged. Lifted equality on nullable values makes
				// two nulls compare equal. Each entry scans the whole list.
				Boolean isImport = updatedObjects.Any(obj => updatedObject.PrevRecordData?.ParentObject?.ObjectDescription?.Guid
					== obj.PrevRecordData?.ObjectDescription?.Guid &&
					updatedObject.PrevRecordData?.ReferenceGuid == obj.PrevRecordData?.ReferenceGuid);

				objects.Add((logContext, updatedObject.PrevRecordData, updatedObject.UpdatedObject, isImport));
			}

			var logger = new DataLoggerObjects();
			// The import context is only tested for null, and that result is passed as a flag for
			// the whole batch.
			logger.LogEventUpdateRecords(objects, importContext != null);
		}

		/// <summary>
		/// Добавление события об удалении объекта.
		/// </summary>
		/// <param name="group">Группа параметров, в которой объект был удалён.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="deletedObjectsData">Данные удалённого объекта.</param>
		public void LogDeleteObject(
			ParameterGroup group,
			ParameterGroupCollection groups,
			IReadOnlyCollection<ReferenceDataObject> deletedObjectsData)
		{
			// Because the LogData check comes first, a null list with logging off returns quietly
			// instead of throwing.
			if (!group.LogData)
				return;

			if (deletedObjectsData == null)
				throw new ArgumentNullException(nameof(deletedObjectsData));

			List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>
				deletedDataWithContext =
					new List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>(deletedObjectsData.Count);

			// All contexts share one group wrapper and one session, and each object gets its own
			// class.
			DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(group, groups);
			LogSession logSession = new LogSession(Session);

			foreach (ReferenceDataObject deletedObjectData in deletedObjectsData)
			{
				LogClassObject logClassObject = new LogClassObject(ClassesCache
					.GetOrAdd(deletedObjectData.ClassId));

				var logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
					logSession, ObjectActionDateTimeProvider, EventGuidProvider);

				deletedDataWithContext.Add((logContext, deletedObjectData));
			}

			DataLoggerObjects logger = new DataLoggerObjects();
			logger.LogEventDeleteRecords(deletedDataWithContext);
		}

		/// <summary>
		/// Добавление события об перемещении объекта в корзину.
		/// </summary>
		/// <param name="group">Группа к которой относится объект.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="movedObjects">Перемещённые объекты.</param>
		/// <param name="deletedObjectsData">Удалённые объекты.</param>
		public void LogMoveToRecycleBin(
			ParameterGroup group,
			ParameterGroupCollection groups,
			IReadOnlyCollection<Int32> movedObjects,
			IReadOnlyCollection<ReferenceDataObject> deletedObjectsData)
		{
			if (!group.LogData)
				return;

			// The capacity is the number of moved ids, but the list ends shorter when some ids
			// have no matching data.
			List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)> movedDataWithContext =
				new List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>(movedObjects.Count);

			// Each moved id is matched by Key.Id against the deleted data with a linear search.
			// Ids without a match are skipped, and two data entries with the same id make
			// SingleOrDefault throw InvalidOperationException.
			foreach (Int32 deletedObjectsId in movedObjects)
			{
				ReferenceDataObject? deletedObjectData =
					deletedObjectsData.SingleOrDefault(obj => obj.Key.Id == deletedObjectsId);

				if (deletedObjectData != null)
				{
					DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(group, groups);

					LogClassObject logClassObject = new LogClassObject(ClassesCache
						.GetOrAdd(deletedObjectData.ClassId));

					LogSession logSession = new LogSession(Session);

					var logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
						logSession, ObjectActionDateTimeProvider, EventGuidProvider);

					movedDataWithContext.Add((logContext, deletedObjectData));
				}
			}

			// Only matched objects are logged, in the order of the moved ids.
			var loggerRecycleBin = new DataLoggerRecycleBin();
			loggerRecycleBin.LogEventMoveToRecycleBin(movedDataWithContext);
		}

		/// <summary>
		/// Добавление события об удалении объекта из корзину.
		/// </summary>
		/// <param name="group">Группа к которой относится объект.</param>
		/// <param name="groups">Дерево групп параметров.</param>
		/// <param name="deletedObjectsData">Удалённые объекты.</param>
		public void LogDeleteFromRecycleBin(ParameterGroup group,
			ParameterGroupCollection groups,
			List<ReferenceDataObject> deletedObjectsData)
		{
			// The list is not checked for null, so a null list with logging on fails on the Count
			// access.
			if (!group.LogData)
				return;

			List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>
				deletedDataWithContext =
					new List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>(deletedObjectsData.Count);

			// Every object gets a freshly built group wrapper, class and session context.
			foreach (ReferenceDataObject deletedObjectData in deletedObjectsData)
			{
				DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(group, groups);
				LogClassObject logClassObject = new LogClassObject(ClassesCache.GetOrAdd(deletedObjectData.ClassId));
				LogSession logSession = new LogSession(Session);

				var logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
					logSession, ObjectActionDateTimeProvider, EventGuidProvider);

				deletedDataWithContext.Add((logContext, deletedObjectData));
			}

			DataLoggerRecycleBin recycleBin = new DataLoggerRecycleBin();
			recycleBin.LogEventDeleteFromRecycleBin(deletedDataWithContext);
		}

		/// <summary>
		/// Добавление события о восстановлении объектов.
		/// </summary>
		/// <param name="restoredObjects">
		/// Словарь, чей ключ - идентификатор группы, а значение - данные групп восстановленных объектов.
		/// </param>
		public void LogRestoreFromRecycleBin(Dictionary<Int32, List<ReferenceDataObject>> restoredObjects)
		{
			// Each key is a parameter group id, and each group is loaded, checked and logged
			// independently of the others.
			foreach (KeyValuePair<Int32, List<ReferenceDataObject>> groupRestoredObject in restoredObjects)
			{
				var parameterGroupId = groupRestoredObject.Key;
				List<ReferenceDataObject> restoredObjectsDataList = groupRestoredObject.Value;

				// The nested gateway is built from this one, so its group reads use the same
				// database connection as this gateway.
				var parameterGroupsGateway = new ParameterGroupsGateway(this);

				// A group that is not found, or has LogData off, is skipped without error, and the
				// other groups are still logged.
				ParameterGroup? parameterGroup = parameterGroupsGateway
					.GetParameterGroup(parameterGroupId, false, false, true);

				if (parameterGroup != null && parameterGroup.LogData)
				{
					// The group tree is loaded without child groups, since only the group's own
					// position is needed for the log context.
					ParameterGroupCollection parameterGroupTree = parameterGroupsGateway
						.GetParameterGroupTree(parameterGroupId, LoadChildParameterGroupsMode.None, false);

					var restoredObjectsWithContext =
						new List<(DataLogContext LogContext, ReferenceDataObject DeletedObjectsData)>
							(restoredObjectsDataList.Count);

					foreach (ReferenceDataObject restoredObjectData in restoredObjectsDataList)
					{
						DataLogParameterGroup dataLogParameterGroup = new DataLogParameterGroup(parameterGroup,
							parameterGroupTree);

						LogClassObject logClassObject =
							new LogClassObject(ClassesCache.GetOrAdd(restoredObjectData.ClassId));

						LogSession logSession = new LogSession(Session);

						var logContext = new DataLogContext(dataLogParameterGroup, logClassObject,
							logSession, ObjectActionDateTimeProvider, EventGuidProvider);

						restoredObjectsWithContext.Add((logContext, restoredObjectData));
					}

					DataLoggerRecycleBin recycleBin = new DataLoggerRecycleBin();
					// The recycle-bin logger is called once per group with that group's restored
					// objects.
					recycleBin.RestoreFromRecycleBin(restoredObjectsWithContext);
				}
			}
		}
	}
}
