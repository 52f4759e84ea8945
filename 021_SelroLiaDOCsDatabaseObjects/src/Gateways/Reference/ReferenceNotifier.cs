/*
 * Turns added or changed reference records into client notifications and server events. Each
 * public method first sends one Objects notification per record through NotificationManager, then
 * picks a server event type for each record, groups the records by that type and raises events
 * only for types that have a registered handler for the group. The single-record overloads wrap
 * their object in a one-element array and reuse the batch methods. In merge-mode imports the event
 * type comes from the temporary import objects in the data cache, and the event data carries one
 * extra parameter built from the record's stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Вспомогательный класс для взаимодействия со службами уведомлений и серверными событиями
	/// </summary>
	internal static class ReferenceNotifier
	{
		#region Уведомления

		/// <summary>
		/// Уведомить о добавлении записи (объекта)
		/// </summary>
		/// <param name="gateway">Шлюз</param>
		/// <param name="dataObject">Объект</param>
		/// <param name="context">Контекст импорта</param>
		/// <param name="dataCache">Кэш данных</param>
		public static void NotifyAddRecord(ReferenceGateway gateway, ReferenceDataObject dataObject, ImportContext context, ReferenceDataCache dataCache)
		{
			NotifyAddRecords(gateway, new ReferenceDataObject[] { dataObject }, context, dataCache);
		}

		/// <summary>
		/// Уведомить о добавлении записей (объектов)
		/// </summary>
		/// <param name="gateway">Шлюз</param>
		/// <param name="dataObjects">Объекты</param>
		/// <param name="context">Контекст импорта</param>
		/// <param name="dataCache">Кэш данных</param>
		public static void NotifyAddRecords(ReferenceGateway gateway, IEnumerable<ReferenceDataObject> dataObjects, ImportContext context, ReferenceDataCache dataCache)
		{
			ParameterGroup group = gateway.Group;

			// Groups that support the desktop get neither notifications nor server events; the
			// return comes before any record is touched.
			if (group.SupportsDesktop)
				return;

			foreach (ReferenceDataObject dataObject in dataObjects)
			{
				NotificationManager.Notify(
					NotificationType.Objects,
					group.Key.Id,
					dataObject.ParentId,
					dataObject.Key.Id,
					ChangeType.Added,
					gateway.ClientViewId,
					true);
			}

			// Computed once per call so every raised event for this call gets the same decision
			// about adding the extra stage parameter.
			bool isMergeMode = context != null && context.IsMergeMode;

			// GroupBy works out each record's event type once, which lets the handler check below
			// run once per event type rather than once per record. Example: in merge mode, three
			// records where two match a temp object with a nonzero ExistingDatabaseId give a
			// Changed group of two and a Created group of one.
			var groups = dataObjects.GroupBy(
				obj => GetAddRecordEvent(obj, context, dataCache));

			foreach (IGrouping<ServerEventType, ReferenceDataObject> eventGroup in groups)
			{
				ServerEventType eventType = eventGroup.Key;

				// Records whose event type has no handler for this group are skipped without
				// building any event data.
				if (ContainsServerEventHandlers(group.Key.Id, eventType))
				{
					foreach (ReferenceDataObject dataObject in eventGroup)
						AddRecordServerEventRaised(group.Key.Id, dataObject, eventType, includeSystemParameters: isMergeMode);
				}
			}
		}

		/// <summary>
		/// Уведомить об изменении записи (объекта)
		/// </summary>
		/// <param name="gateway">Шлюз</param>
		/// <param name="dataObject">Объект</param>
		/// <param name="context">Контекст импорта</param>
		/// <param name="dataCache">Кэш данных</param>
		public static void NotifyUpdateRecord(ReferenceGateway gateway, ReferenceDataObject dataObject, ImportContext context, ReferenceDataCache dataCache)
		{
			NotifyUpdateRecords(gateway, new ReferenceDataObject[] { dataObject }, context, dataCache);
		}

		/// <summary>
		/// Уведомить об изменении записей (объектов)
		/// </summary>
		/// <param name="gateway">Шлюз</param>
		/// <param name="dataObjects">Объекты</param>
		/// <param name="context">Контекст импорта</param>
		/// <param name="dataCache">Кэш данных</param>
		public static void NotifyUpdateRecords(ReferenceGateway gateway, IEnumerable<ReferenceDataObject> dataObjects, ImportContext context, ReferenceDataCache dataCache)
		{
			ParameterGroup group = gateway.Group;

			if (group.SupportsDesktop)
				return;

			foreach (ReferenceDataObject dataObject in dataObjects)
			{
				NotificationManager.Notify(
					NotificationType.Objects,
					group.Key.Id,
					dataObject.Key.Id,
					dataObject.Key.Id,
					ChangeType.Changed,
					gateway.ClientViewId,
					true);
			}

			bool isMergeMode = context != null && context.IsMergeMode;

			var groups = dataObjects.GroupBy(
				obj => GetUpdateRecordEvent(obj, context, dataCache));

			foreach (IGrouping<ServerEventType, ReferenceDataObject> eventGroup in groups)
			{
				ServerEventType eventType = eventGroup.Key;

				if (ContainsServerEventHandlers(group.Key.Id, eventType))
				{
					foreach (ReferenceDataObject dataObject in eventGroup)
						UpdateRecordServerEventRaised(group.Key.Id, dataObject, eventType, includeSystemParameters: isMergeMode);
				}
			}
		}

		/// <summary>
		/// Only called after ContainsServerEventHandlers returned true, so
		/// ServerEventsManager.Instance is known to be non-null here.
		/// </summary>
		private static void AddRecordServerEventRaised(int groupId, ReferenceDataObject dataObject, ServerEventType eventType, bool includeSystemParameters)
		{
			ChangedReferenceData serverEventArgs = new ChangedReferenceData
			{
				Parameters = GetParameters(dataObject, includeSystemParameters)
			};

			ServerEventsManager.Instance.ServerEventRaised(
				groupId,
				dataObject.Key.Id,
				serverEventArgs,
				eventType);
		}

		/// <summary>
		/// Unlike the add path, the event data also carries the record's added and deleted links.
		/// </summary>
		private static void UpdateRecordServerEventRaised(int groupId, ReferenceDataObject dataObject, ServerEventType eventType, bool includeSystemParameters)
		{
			ChangedReferenceData serverEventArgs = new ChangedReferenceData
			{
				Parameters = GetParameters(dataObject, includeSystemParameters),
				AddedLinks = dataObject.GetLinks(),
				DeletedLinks = dataObject.GetDeletedLinks()
			};

			ServerEventsManager.Instance.ServerEventRaised(
				groupId,
				dataObject.Key.Id,
				serverEventArgs,
				eventType);
		}

		/// <summary>
		/// With system parameters, ToList makes a new list, so adding the stage parameter leaves
		/// the record's own Parameters untouched; a null Parameters becomes an empty list holding
		/// only that one entry. Without system parameters the record's list is returned as is, and
		/// it may be null.
		/// </summary>
		private static List<Parameter> GetParameters(ReferenceDataObject dataObject, bool includeSystemParameters)
		{
			if (includeSystemParameters)
			{
				List<Parameter> parameters = dataObject.Parameters?.ToList() ?? new List<Parameter>();

				parameters.Add(ParametersFactory.Create(-22, dataObject.StageId));

				return parameters;
			}

			return dataObject.Parameters;
		}

		#endregion

		#region События

		/// <summary>
		/// In merge mode dataCache must be non-null, because its TempObjects is read without a
		/// check. Temp objects are matched to the record with ==, and a nonzero ExistingDatabaseId
		/// turns the add into Changed; with no match, or outside merge mode, the result is Created.
		/// </summary>
		private static ServerEventType GetAddRecordEvent(ReferenceDataObject dataObject, ImportContext context, ReferenceDataCache dataCache)
		{
			if (context != null && context.IsMergeMode)
			{
				TempImportObject tempObject = dataCache.TempObjects?.FirstOrDefault(obj => obj.DataObject == dataObject);

				if (tempObject != null && tempObject.ExistingDatabaseId != 0)
					return ServerEventType.Changed;

				return ServerEventType.Created;
			}

			return ServerEventType.Created;
		}

		private static ServerEventType GetUpdateRecordEvent(ReferenceDataObject dataObject, ImportContext context, ReferenceDataCache dataCache)
		{
			if (context != null && context.IsMergeMode)
			{
				TempImportObject tempObject = dataCache.TempObjects?.FirstOrDefault(obj => obj.DataObject == dataObject);

				if (tempObject != null && tempObject.ExistingDatabaseId != 0)
					return ServerEventType.Changed;

				return ServerEventType.Created;
			}

			// Outside merge mode, a record flagged as a clone is reported as Created even though
			// it goes through the update path.
			if (dataObject.State.HasFlag(ReferenceDataObject.States.Clone))
				return ServerEventType.Created;

			return ServerEventType.Changed;
		}

		private static Boolean ContainsServerEventHandlers(Int32 groupId, ServerEventType eventType)
		{
			// A missing manager instance counts as having no handlers, so nothing is raised.
			return ServerEventsManager.Instance?.ContainsHandler(groupId, eventType) ?? false;
		}

		#endregion
	}
}
