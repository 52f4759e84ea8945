#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	/// <summary>
	/// Логгирование событий отмены получения объектов из справочника для редактирования из хранилища данных.
	/// </summary>
	internal class DataLogWriteCheckOutUndoGateway : Gateway
	{
		public DataLogWriteCheckOutUndoGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		public DataLogWriteCheckOutUndoGateway(Gateway parentGateway)
			: base(parentGateway)
		{
		}

		/// <summary>
		/// Логгирует выполнение отмены получения объектов из справочника для редактирования из хранилища данных.
		/// </summary>
		/// <param name="info"> Информация о получении объектов из справочника для редактирования из хранилища данных. </param>
		public void LogPacketOperationInfo(PacketOperationInfo info, List<SimpleObject> objects)
		{
			foreach (int groupId in info.GetParameterGroups())
			{
				HashSet<int> groupObjects = info.GetGroupObjects(groupId: groupId, withDependentObjects: true);
				LogGroupObjectCheckoutUndo(groupId, groupObjects, objects);
			}
		}

		/// <summary>
		/// Записывает события отмены получения объектов из справочника для редактирования из хранилища данных.
		/// </summary>
		/// <param name="parameterGroupId"> Идентификатор группы параметров получаемых объектов.</param>
		/// <param name="groupObjects"> Набор прошедших проверку и получаемых объектов справочника.</param>
		private void LogGroupObjectCheckoutUndo(int parameterGroupId, HashSet<int> groupObjects, List<SimpleObject> objects)
		{
			ParameterGroup parameterGroup = DatabaseObjectsReader.GetParameterGroup(parameterGroupId, Database);
			// Groups with data logging turned off log no undo events at all.
			if (parameterGroup.LogData == false)
				return;

			// Deferred filter: each missing record rescans the caller's list for entries of this
			// group only.
			IEnumerable<SimpleObject> derivedObjects = objects.Where(o => o.ReferenceID == parameterGroupId);

			var logParameterGroup = new DataLogParameterGroup(parameterGroup);
			var logSession = new LogSession(Session);
			// With IgnoreNotExists, records that no longer exist come back with an empty object
			// description instead of being dropped, so their undo is still logged.
			var referenceObjectDescriptionReader = new ReferenceObjectDescriptionReader(Database, Session, parameterGroup.Key.Id)
			{
				IgnoreNotExists = true,
			};
			var descriptions = new List<(DataLogContext, ReferenceObjectDescription)>(groupObjects.Count);
			var objectVersions = new List<ObjectVersion>();
			objectVersions.AddRange(groupObjects.Select(x => new ObjectVersion(x)));
			var objectDescriptions = referenceObjectDescriptionReader.GetReferenceObjects(objectVersions);
			foreach (KeyValuePair<int, ReferenceObjectDescription> objectDescription in objectDescriptions)
			{
				ReferenceObjectDescription referenceObjectDescription = objectDescription.Value;
				int objectId = objectDescription.Key;
				bool objectExists = !referenceObjectDescription.ObjectDescription.IsEmpty;
				if (!objectExists) // Объекта уже нет и описание об этом объекте является пустым.
				{
					// The record is gone, so its name and Guid come from the caller's list,
					// matched by object id within this group.
					SimpleObject derivedObject = derivedObjects.FirstOrDefault(o => o.s_ObjectID == objectId);
					referenceObjectDescription.ObjectDescription = new ObjectGuidNameDescription(derivedObject.Name, derivedObject.s_Guid);
					// A missing record's description lacks reference data, so the group's own Guid
					// and caption are used.
					referenceObjectDescription.ReferenceGuid = parameterGroup.Key.Guid;
					referenceObjectDescription.ReferenceName = parameterGroup.Caption;
				}

				// Only existing records have their class looked up in the cache; a missing record
				// is logged with an empty class.
				var logClassObject = objectExists ?
					new LogClassObject(ClassesCache.GetOrAdd(referenceObjectDescription.ClassDescription.Guid)) :
					LogClassObject.Empty;
				var logContext = new DataLogContext(logParameterGroup, logClassObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);
				descriptions.Add(new(logContext, referenceObjectDescription));
			}

			new DataLoggerDesktopActions().LogEventCheckoutUndoObjects(descriptions);
		}
	}
}
