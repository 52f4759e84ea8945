/*
 * Queues object-change notifications, each carrying a reference group id, object id and version,
 * and handles them on a dedicated worker thread. For each event the worker loads the object's
 * parameter group and classifies the event as created or changed. It then tests every registered
 * handler against the event by group, event-type flags, object or folder source, onset-date,
 * stage, parameter-value and link conditions. Each match becomes a ProcessedEventInfo, and the
 * batch is saved through the owning ServerEventsManager after every event. Callers of
 * ServerEventRaised and Stop share the queue, the AutoResetEvent and the stop flag with the
 * worker, and all database reads run in administrator sessions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents.Managers
{
	internal sealed class DesktopEventsManager : IDisposable
	{
		/// <summary>
		/// A version value passed to ServerEventRaised for a stage transition instead of a stored
		/// version. UpdateRaisedEventInfo classifies it as Changed without querying, and
		/// CheckSystemParameters evaluates stage conditions only for events carrying it.
		/// </summary>
		public const int StageChangedObjectVersion = -1;

		private readonly ServerEventsManager _serverEventsManager;
		/// <summary>
		/// Set by ServerEventRaised and Stop to wake the worker. Because it auto-resets, several
		/// Sets before one wait collapse into a single wakeup, which is enough because the worker
		/// drains the whole queue on each pass.
		/// </summary>
		private readonly AutoResetEvent _autoResetEvent;
		private readonly ConcurrentQueue<RaisedEventInfo> _eventsQueue;
		/// <summary>
		/// The worker reads this only after a drain pass has ended, so a pass already in progress
		/// finishes before the thread returns.
		/// </summary>
		private bool _stopped;

		private DatabaseGateway Database => _serverEventsManager.Database;

		public DesktopEventsManager(ServerEventsManager owner)
		{
			_serverEventsManager = owner;
			_eventsQueue = new ConcurrentQueue<RaisedEventInfo>();
			_autoResetEvent = new AutoResetEvent(false);

			// The worker starts inside the constructor, so the owner's Database and handler list
			// must already be usable when this manager is created.
			var thread = new Thread(WorkerThread);
			thread.Start();
		}

		public void Stop()
		{
			_stopped = true;
			_autoResetEvent.Set();
		}

		/// <summary>
		/// Callable from any thread. It only enqueues and signals, so the caller never waits for
		/// the database work.
		/// </summary>
		public void ServerEventRaised(int referenceId, int objectId, int version)
		{
			_eventsQueue.Enqueue(new RaisedEventInfo { ReferenceId = referenceId, ObjectId = objectId, Version = version });
			_autoResetEvent.Set();
		}

		private void WorkerThread()
		{
			// Reused across events and cleared in the finally after each save, so matches from one
			// event never reach the next event's batch, even when a save throws.
			var processedEvents = new List<ProcessedEventInfo>();

			while (true)
			{
				try
				{
					while (_eventsQueue.TryDequeue(out var raisedEvent))
					{
						// An event whose reference group cannot be loaded is dropped without
						// checking any handler.
						if (!UpdateRaisedEventInfo(raisedEvent))
						{
							continue;
						}

						// Handlers are fetched again for every event, so registration changes
						// apply from the next dequeued event.
						var eventHandlers = _serverEventsManager.GetEventHandlers();

						foreach (var eventHandler in eventHandlers)
						{
							// Each handler check runs in its own TryExecute call, so a failure for
							// one handler is logged and the remaining handlers and the save still
							// run.
							var result = ServerEventsManager.TryExecute(
								() =>
								{
									if (CheckRaisedEvent(eventHandler, raisedEvent, out var eventInfo))
									{
										if (eventInfo != null)
										{
											processedEvents.Add(eventInfo);
										}
									}
								},
							3,
							out var error);

							if (!result)
							{
								Fault.LogError(error);
							}
						}

						try
						{
							// The save runs once per event, even when no handler matched and the
							// list is empty.
							_serverEventsManager.SaveProcessedEvents(processedEvents);
						}
						finally
						{
							processedEvents.Clear();
						}
					}
				}
				catch (Exception ex)
				{
					// An exception that escapes here, for example from UpdateRaisedEventInfo or
					// the save, ends the current pass. Events still queued stay in the queue until
					// the next signal.
					Fault.LogError(ex);
				}

				// Each WaitOne lasts at most one minute. A timeout only rechecks _stopped and
				// waits again, so the queue is drained only after a signal. Checking _stopped
				// before each wait lets the Set from Stop end the thread.
				do
				{
					if (_stopped)
					{
						return;
					}

				} while (!_autoResetEvent.WaitOne(1 * 60 * 1000));
			}
		}

		/// <summary>
		/// Returns false only when the reference group cannot be loaded. Otherwise it stores the
		/// group and event type on the event. For example, version 5 is looked up by object id and
		/// version, and a nonzero PreviousVersion gives Changed, while zero gives Created.
		/// </summary>
		private bool UpdateRaisedEventInfo(RaisedEventInfo raisedEvent)
		{
			bool objectChanged = false;

			using (var session = ClientSessionData.CreateAdministratorSession((Database)))
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(Database, session);
				raisedEvent.ReferenceGroup = parameterGroupsGateway.GetParameterGroup(raisedEvent.ReferenceId);

				if (raisedEvent.ReferenceGroup == null)
				{
					return false;
				}

				if (raisedEvent.Version == StageChangedObjectVersion)
				{
					raisedEvent.EventType = ServerEventType.Changed;
					return true;
				}

				// The first version of an object is always reported as Created without a query.
				if (raisedEvent.Version == 1)
				{
					raisedEvent.EventType = ServerEventType.Created;
					return true;
				}

				//Проверяем объект на новую версию
				var query = SelectQueryBuilder.Create(raisedEvent.ReferenceGroup, Database).AddField(SystemFields.PreviousVersion);
				query.Where.AddTerm(SystemFields.ObjectID, OperationType.Equal, query.Escape(raisedEvent.ObjectId));
				query.Where.AddTerm(SystemFields.Version, OperationType.Equal, query.Escape(raisedEvent.Version));

				// The query executes inside its own DatabaseSession, nested in the administrator
				// session opened above.
				using (new DatabaseSession(Database))
				{
					objectChanged = query.ExecuteInt() != 0;
				}
			}

			raisedEvent.EventType = objectChanged ? ServerEventType.Changed : ServerEventType.Created;
			return true;
		}

		/// <summary>
		/// Returns true with eventInfo set whenever the handler fires. The checks run in this
		/// order: group and type, source scope, then either onset-date scheduling or the condition
		/// checks, and the first passing check wins.
		/// </summary>
		private bool CheckRaisedEvent(ServerEventHandler handler, RaisedEventInfo raisedEvent, out ProcessedEventInfo eventInfo)
		{
			eventInfo = null;

			//Если событие происходило с данной группой и имеет другой тип, то выходим
			if ((handler.Reference != raisedEvent.ReferenceId) || !((ServerEventType)handler.EventType).HasFlag(raisedEvent.EventType))
			{
				return false;
			}

			var eventSource = (ServerEventSource)handler.EventSource;

			if (eventSource == ServerEventSource.Object)
			{
				if (handler.Object != raisedEvent.ObjectId)
				{
					return false;
				}
			}
			else if (eventSource == ServerEventSource.Folder)
			{
				// A folder handler fires for the folder object itself or for an object that
				// CheckParentId places under that folder within the handler's reference.
				if (handler.Object != raisedEvent.ObjectId && !_serverEventsManager.CheckParentId(raisedEvent.ObjectId, handler.Object, handler.Reference))
				{
					return false;
				}
			}

			//Проверим не наступила ли дата для оповещения
			if (((ServerEventType)handler.EventType).HasFlag(ServerEventType.OnsetDate))
			{
				// The first LessThan or LessThanOrEqual condition is taken as the one naming the
				// date parameter.
				var condition = handler.Conditions.FirstOrDefault(c => c.Condition == (int)ComparisonOperatorType.LessThanOrEqual || c.Condition == (int)ComparisonOperatorType.LessThan);

				//Если не нашли параметр, проверяющий условие выполнения напоминания
				if (condition == null)
				{
					return false;
				}

				//Если параметр обновлялся, то удалим все ранее созданные напоминания о наступлении даты
				if (!CheckParameterModified(raisedEvent.ObjectId, raisedEvent.Version, condition.ParameterId, raisedEvent.ReferenceGroup))
				{
					return false;
				}

				//Установим признак, что нужно запланировать обработчик в указанную дату
				eventInfo = new ProcessedEventInfo
				{
					HandlerId = handler.Id,
					ObjectId = raisedEvent.ObjectId,
					Date = DateTime.MaxValue,
					UpdateIfExist = true
				};

				return true;
			}

			// With conditions present, system, parameter and link checks run in that order, and a
			// failed system check falls through to the others. A handler with no conditions fires
			// on every event that passed the scope checks.
			if (handler.Conditions != null && handler.Conditions.Count > 0)
			{
				if (handler.Conditions.Any(c => c.ParameterId < 0))
				{
					if (CheckSystemParameters(handler, raisedEvent))
					{
						eventInfo = new ProcessedEventInfo { HandlerId = handler.Id, ObjectId = raisedEvent.ObjectId };
						return true;
					}
				}

				//Проверяем выполнение условий
				if (CheckParameters(handler, raisedEvent))
				{
					eventInfo = new ProcessedEventInfo { HandlerId = handler.Id, ObjectId = raisedEvent.ObjectId };
					return true;
				}

				//Проверяем изменение активных связей об
				if (CheckLinks(handler, raisedEvent, out var changedLinks))
				{
					eventInfo = new ProcessedEventInfo { HandlerId = handler.Id, ObjectId = raisedEvent.ObjectId, ChangedLinks = changedLinks };
					return true;
				}

				return false;
			}

			eventInfo = new ProcessedEventInfo { HandlerId = handler.Id, ObjectId = raisedEvent.ObjectId };
			return true;
		}

		/// <summary>
		/// Only conditions with a positive LinkGroupId count, and each distinct link group is read
		/// once. The method returns true when any condition matches the added and removed ids of
		/// its group. On a false result changedLinks may still hold data, but the caller discards
		/// it.
		/// </summary>
		private bool CheckLinks(ServerEventHandler handler, RaisedEventInfo raisedEvent, out List<ChangedLinkInfo> changedLinks)
		{
			changedLinks = null;
			var linkConditions = handler.Conditions.Where(c => c.LinkGroupId > 0).ToList();

			//Проверим наличие условий контроля изменения связей
			if (linkConditions.Count == 0)
			{
				return false;
			}

			//Получим список связей на изменение
			changedLinks = ReadChangedLinks(raisedEvent, linkConditions.Select(c => c.LinkGroupId).Distinct().ToArray());

			//Если изменений нет, то выходим
			if (changedLinks.Count == 0)
			{
				return false;
			}

			foreach (var condition in linkConditions)
			{
				var link = changedLinks.FirstOrDefault(l => l.GroupId == condition.LinkGroupId);

				if (link == null)
				{
					continue;
				}

				if (condition.IsMatch(link.Added, link.Removed))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Получаются записи со ссылками в списке linkIDs и полем изменения. 
		/// Затем все ссылки сортируются по группам и решается, добавлен новый или изменена существующая связь
		/// </summary>
		private List<ChangedLinkInfo> ReadChangedLinks(RaisedEventInfo raisedEvent, int[] linkIDs)
		{
			var result = new List<ChangedLinkInfo>();

			using (var session = ClientSessionData.CreateAdministratorSession(Database))
			{
				var desktopGateway = new DesktopGateway(Database, session);
				// The changelist belongs to this exact object version. A negative id means there
				// is nothing to compare, so an empty list is returned.
				int changelistId = desktopGateway.FindChangelistId(raisedEvent.ReferenceId, raisedEvent.ObjectId, raisedEvent.Version);

				if (changelistId < 0)
				{
					return result;
				}

				var parameterGroupsGateway = new ParameterGroupsGateway(Database, session);
				var linkGroups = parameterGroupsGateway.GetParameterGroups(linkIDs, false, false, true);

				if (linkGroups.Count == 0)
				{
					return result;
				}

				foreach (var group in linkGroups)
				{
					// When the raised group is the slave side, the query filters on SlaveID and
					// reads MasterID, so linkedObjectId is always the object on the other end of
					// the link.
					bool reverseLink = group.SlaveGroupId == raisedEvent.ReferenceId;
					var query = SelectQueryBuilder.Create(group, Database);
					query.Where.AddTerm(reverseLink ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID, OperationType.Equal, raisedEvent.ObjectId);
					// This block holds the two changelist terms and limits the rows to links
					// created or deleted in this changelist. Each row is then classified by its
					// created changelist.
					var typeTerm = query.Where.AddBlockInversed("");
					typeTerm.AddTerm(LinkSystemFields.CreatedChangelistID, OperationType.Equal, changelistId);
					typeTerm.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, changelistId);
					query.AddField(reverseLink ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
					query.AddField(LinkSystemFields.CreatedChangelistID);
					ChangedLinkInfo info = null;

					using (new DatabaseSession(Database))
					{
						using (var reader = query.ExecuteReader())
						{
							while (reader.Read())
							{
								if (info == null)
								{
									info = new ChangedLinkInfo { GroupId = group.Key.Id };
								}

								int linkedObjectId = reader.GetInt32(0);

								//Получили ссылку. Нужно определить, новая это связь или обновленная
								if (reader.GetInt32(1) == changelistId)
								{
									if (info.Added == null)
									{
										info.Added = new List<int> { linkedObjectId };
									}
									else
									{
										info.Added.Add(linkedObjectId);
									}
								}
								else
								{
									if (info.Removed == null)
									{
										info.Removed = new List<int> { linkedObjectId };
									}
									else
									{
										info.Removed.Add(linkedObjectId);
									}
								}
							}
						}
					}

					// Groups without matching rows add no entry, so every returned item has at
					// least one added or removed id.
					if (info != null)
					{
						result.Add(info);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true when the parameter's value differs between recordVersion and recordVersion
		/// minus 1, or when only one of those rows exists. It returns false when the parameter info
		/// or its group is missing or when no row is found. Row order is irrelevant because the two
		/// values are only compared for equality.
		/// </summary>
		private bool CheckParameterModified(int recordId, int recordVersion, int parameterId, ParameterGroup referenceGroup)
		{
			//Получим информацию о параметре
			var parametersInfo = _serverEventsManager.GetParametersInfo(new[] { parameterId });

			if (parametersInfo == null)
			{
				return false;
			}

			var parameterInfo = parametersInfo[0];

			using (var session = ClientSessionData.CreateAdministratorSession(Database))
			{
				var parameterGroup = referenceGroup;

				// The parameter may live in a group other than the object's reference group, and
				// then it is read from that group's own table.
				if (parameterInfo.GroupId != referenceGroup.Key.Id)
				{
					parameterGroup = new ParameterGroupsGateway(Database, session).GetParameterGroup(parameterInfo.GroupId);

					if (parameterGroup == null)
					{
						return false;
					}
				}

				var query = SelectQueryBuilder.Create(Database);
				query.TableName = query.Table(parameterGroup);
				query.AddField(parameterGroup, parameterInfo);
				query.Where.AddTerm(parameterGroup, SystemFields.ObjectID, OperationType.Equal, query.Escape(recordId));
				query.Where.AddOneOfTerm(parameterGroup, SystemFields.Version, new[] { recordVersion, recordVersion - 1 });

				using (new DatabaseSession(Database))
				{
					using (var reader = query.ExecuteReader())
					{
						if (reader.Read())
						{
							var currentValue = reader.GetValue(0);

							// Only one row means there is no previous version to compare with, so
							// the value counts as modified.
							if (!reader.Read())
							{
								return true;
							}

							var prevValue = reader.GetValue(0);

							//Возможно, значения в БД хранятся в различном представлении, которое не отличается при компиляции
							return !EqualsDBValues(currentValue, prevValue);
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only positive parameter ids are read. A new object with no previous row is matched on
		/// its current values alone. Otherwise only parameters whose values differ are matched, so
		/// a condition on parameter 7 fires only if its value changed from version 4 to 5 and
		/// IsMatch accepts the new value.
		/// </summary>
		private bool CheckParameters(ServerEventHandler handler, RaisedEventInfo raisedEvent)
		{
			//Получаем идентификаторы параметров
			var parameterIdArray = handler.Conditions.Select(o => o.ParameterId).Where(id => id > 0).ToArray();

			if (parameterIdArray.Length == 0)
			{
				return false;
			}

			//Получим информацию о параметрах
			var parametersInfo = _serverEventsManager.GetParametersInfo(parameterIdArray);

			//Считываем значения параметров объекта
			var changedInfo = ReadChangedParameters(raisedEvent.ReferenceGroup, parametersInfo, raisedEvent.ObjectId, raisedEvent.Version);

			if (changedInfo == null)
			{
				return false;
			}

			var currentValues = changedInfo.Item1;
			var prevValues = changedInfo.Item2;
			var parameters = changedInfo.Item3;

			if (prevValues == null)
			{
				//Допишем параметры для дальнейшего анализа
				foreach (var condition in handler.Conditions)
				{
					var parameterIndex = parameters.FindIndex(p => p.Key.Id == condition.ParameterId);

					//Параметр не найден
					if (parameterIndex < 0)
					{
						continue;
					}

					if (condition.IsMatch(parameters[parameterIndex], currentValues[parameterIndex]))
					{
						return true;
					}
				}
			}
			else
			{
				//Проверяем изменения параметров объекта
				for (int i = 0; i < currentValues.Length; i++)
				{
					var paramInfo = parameters[i];

					//Проверяем, совпали ли значения параметров
					if (EqualsDBValues(currentValues[i], prevValues[i]))
					{
						continue;
					}

					var conditions = handler.Conditions.Where(c => c.ParameterId == paramInfo.Key.Id);

					//Значения параметров разные, проверяем условие контроля объекта
					if (conditions.Any(c => c.IsMatch(paramInfo, currentValues[i])))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Builds one query over the reference group and joins every other group that owns a
		/// parameter on ObjectID and Version. It reads the current and previous versions, sorted by
		/// version in descending order, so the first row is current and the second is previous. It
		/// returns null when no row exists, and Item2 is null when only one row exists.
		/// </summary>
		private Tuple<object[], object[], List<ParameterInfo>> ReadChangedParameters(ParameterGroup referenceGroup, ParameterInfoCollection parameters, int recordId, int recordVersion)
		{
			using (var session = ClientSessionData.CreateAdministratorSession(Database))
			{
				var parameterInfoCollection = new List<ParameterInfo>();

				//Получаем группу параметров
				var parameterGroupsGateway = new ParameterGroupsGateway(Database, session);

				var query = SelectQueryBuilder.Create(Database);
				query.TableName = query.Table(referenceGroup);

				// Grouping by GroupId reorders the parameters, so the caller must index by the
				// returned list and not by the input collection.
				foreach (var groupParameters in parameters.GroupBy(p => p.GroupId))
				{
					ParameterGroup group;

					//Если группа параметров не являет исходной, то добавим связь по ссылке
					if (referenceGroup.Key.Id != groupParameters.Key)
					{
						//Загрузим группу данных
						group = parameterGroupsGateway.GetParameterGroup(groupParameters.Key);
						var join = query.AddJoin(group, query.Alias(group));
						join.On.AddTerm(referenceGroup, SystemFields.ObjectID, OperationType.Equal, group, SystemFields.ObjectID);
						join.On.AddTerm(referenceGroup, SystemFields.Version, OperationType.Equal, group, SystemFields.Version);
					}
					else
					{
						group = referenceGroup;
					}

					foreach (var param in groupParameters)
					{
						query.AddField(group, param);
						parameterInfoCollection.Add(param);
					}
				}

				query.Where.AddTerm(referenceGroup, SystemFields.ObjectID, OperationType.Equal, query.Escape(recordId));
				query.Where.AddOneOfTerm(referenceGroup, SystemFields.Version, new[] { recordVersion, recordVersion - 1 });
				query.AddOrder(query.Alias(referenceGroup), SystemFields.Version, SortOrder.Descending);

				//Выполняем запрос на получение требуемых параметров
				var currentRow = new object[parameterInfoCollection.Count];
				object[] prevRow = null;

				using (new DatabaseSession(Database))
				{
					using (var reader = query.ExecuteReader())
					{
						if (!reader.Read())
						{
							return null;
						}

						reader.GetValues(currentRow);

						if (reader.Read())
						{
							prevRow = new object[parameterInfoCollection.Count];
							reader.GetValues(prevRow);
						}

						return Tuple.Create(currentRow, prevRow, parameterInfoCollection);
					}
				}
			}
		}

		/// <summary>
		/// Only conditions with parameter id -22 are evaluated here, and only for stage-change
		/// events. The method returns true if any of them holds for the object's current stage.
		/// </summary>
		private bool CheckSystemParameters(ServerEventHandler handler, RaisedEventInfo raisedEvent)
		{
			//Определим количество условий, по которым контроль идет по системным параметрам
			var systemConditions = handler.Conditions.Where(c => c.ParameterId == -22).ToList();

			//Если контроля нет или для событий, кроме перехода по маршруту, то просто выходим
			if (systemConditions.Count == 0 || raisedEvent.Version != StageChangedObjectVersion)
			{
				return false;
			}

			using (ClientSessionData.CreateAdministratorSession(Database))
			{
				foreach (var condition in systemConditions)
				{
					if (CheckObjectStageCondition(raisedEvent.ReferenceGroup, raisedEvent.ObjectId, (ComparisonOperatorType)condition.Condition, condition.Value))
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Joins the object's rows to the stages table through StateID and keeps rows with IsLocked
		/// equal to 1. It compares the stage Guid with value directly for Equal and NotEqual, or
		/// against a deserialized Guid list for IsOneOf and IsNotOneOf. For any other operator no
		/// stage term is added.
		/// </summary>
		private bool CheckObjectStageCondition(ParameterGroup group, int objectId, ComparisonOperatorType operation, string value)
		{
			var query = SelectQueryBuilder.Create(Database).WithNoLock();
			query.TableName = query.Table(group);
			string stagesTable = query.Table(SystemTables.Stages);
			query.AddJoin(stagesTable).JoinWithNoLock().On.AddTerm(group, SystemFields.StateID, OperationType.Equal, stagesTable, Fields.Stages.PK);
			query.Where.AddTerm(group, SystemFields.ObjectID, OperationType.Equal, query.Escape(objectId));
			query.Where.AddTerm(group, SystemFields.IsLocked, OperationType.Equal, 1);

			if ((operation == ComparisonOperatorType.Equal) || (operation == ComparisonOperatorType.NotEqual))
			{
				query.Where.AddTerm(stagesTable, Fields.Stages.Guid, operation == ComparisonOperatorType.Equal ? OperationType.Equal : OperationType.NotEqual, query.Escape(value));
			}
			else if (operation == ComparisonOperatorType.IsOneOf || operation == ComparisonOperatorType.IsNotOneOf)
			{
				var list = ServerEventHandlerConditionExt.DeserializeCollection(value, typeof(Guid)).OfType<Guid>();
				// One list term serves both operators, and setting Not turns it into the negated
				// form.
				query.Where.AddOneOfTerm(stagesTable, Fields.Stages.Guid, list).Not = (operation == ComparisonOperatorType.IsNotOneOf);
			}

			query.AddField(SystemFields.ID);

			return query.ExecuteInt(true) > 0;
		}

		/// <summary>
		/// Two nulls are equal, and one null is unequal to any value. Otherwise the boxed values'
		/// Equals is used, so values of different types, such as int 1 and long 1, compare unequal
		/// and count as a change.
		/// </summary>
		public static bool EqualsDBValues(object firstValue, object secondValue)
		{
			if (firstValue == null && secondValue == null)
			{
				return true;
			}

			if (firstValue == null || secondValue == null)
			{
				return false;
			}

			//Не очень красиво, но более точного способа сравнить значения не нашел
			return firstValue.Equals(secondValue);
		}

		public void Dispose()
		{
			// Releases only the wait handle, while Stop ends the worker thread.
			_autoResetEvent?.Dispose();
		}

		/// <summary>
		/// A mutable carrier created in ServerEventRaised. ReferenceGroup and EventType are filled
		/// in by UpdateRaisedEventInfo on the worker thread before any handler sees the event.
		/// </summary>
		private class RaisedEventInfo
		{
			public int ReferenceId;
			public int ObjectId;
			public int Version;
			public ServerEventType EventType;
			public ParameterGroup ReferenceGroup;
		}
	}
}
