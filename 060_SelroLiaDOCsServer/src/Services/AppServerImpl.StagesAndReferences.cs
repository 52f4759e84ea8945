using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.EventServer;

using StagesLog = SelroLia.DOCs.Data.Logging.StagesLog;

namespace SelroLia.DOCs.Server.Services
{
	internal sealed partial class AppServerImpl : Data.Services.AppServer, System.IDisposable
	{
		#region Подписи

		/// <summary>Создает подпись для объекта</summary>
		/// <param name="sign">Подпись</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<Signature> CreateNewVersionOfSignature(Signature sign, ServerCallContext context)
		{
			// Each call opens its own method session bound to the caller's context and disposes it
			// before returning.
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// The gateway runs synchronously, so the result is wrapped in an already completed
				// ValueTask.
				return new ValueTask<Signature>(new SignatureGateway(session.Database, SessionData).CreateNewVersionOfSignature(sign));
			}
		}

		/// <summary>Удаляет подпись для объекта</summary>
		/// <param name="sign">Подпись</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DelSignature(Signature sign, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<bool>(new SignatureGateway(session.Database, SessionData).DeleteSignature(sign));
			}
		}

		/// <summary>Получает подписи для объекта</summary>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="objectId">Идентификатор объекта</param>
		/// <param name="objectVersion">Идентификатор версии объекта</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>Список найденных подписей</returns>
		public override ValueTask<List<Signature>> GetSignatures(int referenceId, int objectId, int objectVersion, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<List<Signature>>(new SignatureGateway(session.Database, SessionData).GetSignatures(referenceId, objectId, objectVersion));
			}
		}

		/// <summary>Получает подписи для объектов из переданных таблиц</summary>
		/// <param name="objectTables">Таблицы с объектами из справочников</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>Найденные подписи</returns>
		public override ValueTask<Dictionary<int, SignatureCollection>> GetObjectsSignatures(DynamicDataSet objectTables, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Dictionary<int, SignatureCollection>>(new SignatureGateway(session.Database, SessionData).GetSignatures(objectTables));
			}
		}

		/// <summary>Удаляет подписи у объекта</summary>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="objectId">Идентификатор объекта</param>
		/// <param name="objectVersion">Версия объекта, или 0 для подписей у последней версии</param>
		/// <param name="setNotActual">Пометить удалённые подписи как неактуальные</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>true если были удалены подписи, иначе false</returns>
		public override ValueTask<bool> ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// A version of 0 targets the signatures of the latest version of the object.
				return new ValueTask<bool>(new SignatureGateway(session.Database, SessionData).ClearObjectSignatures(referenceId, objectId, objectVersion, setNotActual));
			}
		}

		/// <summary>Копирует подписи из одного объекта в другой</summary>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="clearDestSignatures">Удалить уже существующие подписи в объекте назначения</param>
		/// <param name="sourceObjectId">Идентификатор объект-источника</param>
		/// <param name="sourceObjectVersion">Версия объекта-источника</param>
		/// <param name="destObjectId">Идентификатор объекта назначения</param>
		/// <param name="destObjectVersion">Версия объекта назначения</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>Пустую задачу ValueTask</returns>
		public override ValueTask CopyObjectSignatures(int referenceId,
			bool clearDestSignatures,
			int sourceObjectId,
			int sourceObjectVersion,
			int destObjectId,
			int destObjectVersion,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				new SignatureGateway(session.Database, SessionData).CopyObjectSignatures(referenceId,
					clearDestSignatures,
					sourceObjectId,
					sourceObjectVersion,
					destObjectId,
					destObjectVersion);

				// The work runs synchronously inside the session, so a completed default ValueTask
				// is returned.
				return default;
			}
		}

		#endregion

		#region Схемы и стадии

		/// <summary>Вернуть данные схемы жизненного цикла</summary>
		/// <param name="ids">Идентификаторы схем</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<SchemeData> GetSchemes(List<int> ids, ServerCallContext context)
		{
			// Scheme and stage calls open an extra DatabaseSession over the method session's
			// database, disposed in reverse order before the method session.
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				return new ValueTask<SchemeData>(new SchemeStageGateway(session.Database, SessionData).GetSchemes(ids));
			}
		}

		/// <summary>Сохранить схему жизненного цикла</summary>
		/// <param name="scheme">Схема</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<GuidKey> SaveScheme(SelroLia.DOCs.Data.Stages.Scheme scheme, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				// Null is passed as the second argument for all scheme saves made through this
				// service.
				return new ValueTask<GuidKey>(new SchemeStageGateway(session.Database, SessionData).SaveScheme(scheme, null));
			}
		}

		/// <summary>Удалить схему жизненного цикла</summary>
		/// <param name="schemeId">Идентификатор схемы</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteScheme(int schemeId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				var gateway = new SchemeStageGateway(session.Database, SessionData);

				// The name is read before deletion because once the row is gone the log entry
				// could no longer carry it.
				string schemeName = gateway.GetSchemeName(schemeId);

				// Logging happens only on a successful deletion; the scheme id goes in the scheme
				// slot and the stage slot stays null.
				if (gateway.DeleteScheme(schemeId))
				{
					((IStagesLogger)new StagesLogger()).LogEvent(
						StagesLog.StagesLogEventType.StageSchemeDelete,
						SessionData.UserId,
						SessionData.HostId,
						null,
						schemeId,
						string.Empty,
						schemeName);

					return new ValueTask<bool>(true);
				}

				return new ValueTask<bool>(false);
			}
		}

		/// <summary>Вернуть список стадий по идентификатору схемы</summary>
		/// <param name="groupId">Идентификатор схемы</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<List<Stage>> GetStages(int groupId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				return new ValueTask<List<Stage>>(new SchemeStageGateway(session.Database, SessionData).GetStages(groupId));
			}
		}

		/// <summary>Вернуть стадию по ключу</summary>
		/// <param name="key">Ключ стадии</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<Stage> GetStage(GuidKey key, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				return new ValueTask<Stage>(new SchemeStageGateway(session.Database, SessionData).GetStage(key));
			}
		}

		/// <summary>Вернуть стадию по имени</summary>
		/// <param name="stage">Наименование или код стадии</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<Stage> FindStage(string stage, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				return new ValueTask<Stage>(new SchemeStageGateway(session.Database, SessionData).FindStage(stage));
			}
		}

		/// <summary>Сохранить стадию</summary>
		/// <param name="stage">Стадия</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<GuidKey> SaveStage(Stage stage, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				var gateway = new SchemeStageGateway(session.Database, SessionData);

				GuidKey key = gateway.SaveStage(stage, out bool isNewStage);

				// A null key means nothing was saved, so no notification or log entry is produced
				// and null is returned to the caller.
				if (key != null)
				{
					// The name is looked up by the returned key, which holds the saved id for a
					// new stage as well.
					string stageName = gateway.GetStage(key.Id)?.Name;

					// Clients are notified before the log entry is written; a new stage goes out
					// as ObjectAdded and an existing one as ObjectUpdated, following the flag from
					// SaveStage.
					EventServerConnection.OnStageChanged(key.Id, isNewStage ? ChangeType.Added : ChangeType.Changed);

					IStagesLogger logger = new StagesLogger();

					if (isNewStage)
					{
						logger.LogEvent(
							StagesLog.StagesLogEventType.StageCreate,
							SessionData.UserId,
							SessionData.HostId,
							key.Id,
							null,
							stageName,
							string.Empty);
					}
					else
					{
						logger.LogEvent(
							StagesLog.StagesLogEventType.StageUpdate,
							SessionData.UserId,
							SessionData.HostId,
							key.Id,
							null,
							stageName,
							string.Empty);
					}
				}

				return new ValueTask<GuidKey>(key);
			}
		}

		/// <summary>Удалить стадию</summary>
		/// <param name="stageId">Идентификатор стадии</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteStage(int stageId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				var gateway = new SchemeStageGateway(session.Database, SessionData);

				// The stage name is captured before deletion so the log entry can still record it;
				// a missing stage yields null here through the null-conditional operator.
				string stageName = gateway.GetStage(stageId)?.Name;

				// Notification and logging happen only when the gateway reports a deletion, so
				// deleting an absent stage returns false with no side effects.
				if (gateway.DeleteStage(stageId))
				{
					EventServerConnection.OnStageChanged(stageId, ChangeType.Deleted);

					((IStagesLogger)new StagesLogger()).LogEvent(
						StagesLog.StagesLogEventType.StageDelete,
						SessionData.UserId,
						SessionData.HostId,
						stageId,
						null,
						stageName,
						string.Empty);

					return new ValueTask<bool>(true);
				}

				return new ValueTask<bool>(false);
			}
		}

		/// <summary>Установить определённую стадию объектам из одного или нескольких справочников</summary>
		/// <param name="objects">Объекты, у которых нужно установить стадию, сгруппированные по идентификатору справочника</param>
		/// <param name="stageId">Идентификатор стадии</param>
		/// <param name="comment">Комментарий</param>
		/// <param name="checkTransitions">Тип проверки переходов для контроля прав доступа</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>Подробности операции установки стадий в виде <see cref="SetObjectsStageResult"/></returns>
		public override ValueTask<SetObjectsStageResult> SetObjectsStage(List<GroupObjects<int>> objects,
			int stageId,
			string comment,
			SelroLia.DOCs.Data.Stages.TransitionCheckType checkTransitions,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				// The final true is passed to the gateway on every call from this service; the
				// transition check type from the client is forwarded unchanged.
				return new ValueTask<SetObjectsStageResult>(new ObjectStagesGateway(session.Database, SessionData).
					SetObjectsStage(objects, stageId, comment, checkTransitions, true));
			}
		}

		/// <summary>
		/// Возвращает список стадий объекта, отсортированных по номеру версии и по истории хождения по стадиям в пределах каждой версии
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="objectId">Идентификатор объекта</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<IReadOnlyList<ObjectStageData>> GetObjectStagesHistory(int referenceId, int objectId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				return new ValueTask<IReadOnlyList<ObjectStageData>>(new ObjectStagesGateway(session.Database, SessionData).
					GetObjectStagesHistory(referenceId, objectId));
			}
		}

		/// <summary>Взвращает параметры фильтра события журнала стадий по умолчанию</summary>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<StagesLog.StagesLogFilterParameters> GetStagesEventFilterParameters(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (new DatabaseSession(session.Database))
			{
				// The log read gateway is disposable and is released before the surrounding
				// sessions.
				using (StagesLogReadGateway gateway = new StagesLogReadGateway(session.Database, SessionData))
				{
					return new ValueTask<StagesLog.StagesLogFilterParameters>(gateway.GetLoggedEventFilterParameters());
				}
			}
		}

		#endregion

		#region Контент справочников

		/// <summary>Вернуть каталог справочников</summary>
		public override ValueTask<List<ReferenceCatalogFolder>> GetReferenceCatalog(
			ServerCallContext context)
		{
			// Using declarations keep the session open until the method returns, after the gateway
			// call has finished.
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// Both flags are passed as true on every call to the catalog gateway from this
			// service.
			return new ValueTask<List<ReferenceCatalogFolder>>(
				new ReferenceCatalogGateway(session.Database, SessionData).GetReferenceCatalog(true, true));
		}

		/// <summary>Сохранить изменения в папке каталога справочников</summary>
		public override ValueTask<GuidKey> SaveReferenceCatalogFolder(
			ReferenceCatalogFolder folder,
			ServerCallContext context)
		{
			using var session =
				new DatabaseClientMethodSession(SessionData, context);

			return new ValueTask<GuidKey>(
				new ReferenceCatalogGateway(session.Database, SessionData).
					SaveFolder(folder));
		}

		/// <summary>Удалить папку каталога справочников</summary>
		public override ValueTask<bool> DeleteReferenceCatalogFolder(
			GuidKey key,
			ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			return new ValueTask<bool>(
				new ReferenceCatalogGateway(session.Database, SessionData).
					DeleteFolder(key));
		}

		/// <summary>Переместить папку каталога справочников</summary>
		public override ValueTask MoveReferenceCatalogFolder(
			int folderId,
			int newParentFolderId,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				new ReferenceCatalogGateway(session.Database, SessionData).MoveFolder(folderId, newParentFolderId);

				return default;
			}
		}

		/// <summary>Переместить элемент справочника в другую папку каталогов справочников</summary>
		public override ValueTask MoveReferenceCatalogItem(
			int groupId,
			int folderId,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				new ReferenceCatalogGateway(session.Database, SessionData).
					MoveReferenceCatalogItem(groupId, folderId);

				return default;
			}
		}

		/// <summary>Вернуть коллекцию передаваемых на клиент данных: типов объекта, их детей, их атрибутов и атрибутов их детей</summary>
		/// <param name="groupId">Идентификатор справочника</param>
		/// <param name="context">Контекст вызова сервиса</param>
		public override ValueTask<ReferenceClassesInfo> GetReferenceClasses(int groupId, ServerCallContext context)
		{
			using DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context);

			// Both flags are passed as false, matching what this service sends for client
			// requests.
			return new ValueTask<ReferenceClassesInfo>(new ClassesGateway(session.Database, SessionData)
				.GetReferenceClasses(groupId, false, false));
		}

		/// <summary>Сохраняет или создаёт новый объект-тип</summary>
		/// <param name="classObject">Сохраняемый объект-тип</param>
		/// <param name="changes">Список всех изменённых данных объекта-типа (атрибутов, дочерних типов и их атрибутов)</param>
		/// <param name="context">Контекст вызова сервиса</param>
		public override ValueTask<GuidKey> SaveClassObject(ClassObject classObject, ClassObjectChanges changes,
			ServerCallContext context)
		{
			using DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context);

			// No extra context is passed as the third argument, and the last flag is false for
			// client saves.
			return new ValueTask<GuidKey>(new ClassesGateway(session.Database, SessionData)
				.SaveClassObject(classObject, changes, null, false));
		}

		/// <summary>Удаляет объект-тип</summary>
		/// <param name="key">Ключ удаляемого объекта-типа</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteClassObject(GuidKey key, ServerCallContext context)
		{
			using DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context);

			ClassesGateway gateway = new ClassesGateway(session.Database, SessionData);

			// A type that still has objects is refused with a fault rather than deleted, so the
			// client gets an error instead of false.
			if (gateway.CheckObjectExistence(key))
			{
				throw Fault.Build(FaultType.ObjectOfClassExistsError);
			}

			return new ValueTask<bool>(gateway.DeleteClassObject(key));
		}

		/// <summary>Получить группу справочника</summary>
		/// <param name="guid">Код группы</param>
		/// <param name="parameters">true - требуется загрузка параметров</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<ParameterGroup> GetParameterGroup(System.Guid guid, bool parameters, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<ParameterGroup>(new ParameterGroupsGateway(session.Database, SessionData).GetParameterGroup(guid, parameters));
			}
		}

		/// <summary>Получает группу справочника, в котором содержится параметр с указанным идентификатором</summary>
		/// <param name="parameterId">Идентификатор параметра</param>
		/// <param name="parameters">true - требуется загрузка параметров</param>
		/// <param name="context">Контекст вызова</param>
		/// <returns>Группу данных, в которой содержится параметр с указанным идентификатором</returns>
		public override ValueTask<ParameterGroup> GetParameterGroupByParameter(int parameterId, bool parameters,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var parameterGateway = ParametersGatewayFactory.Create(parameterId, session.Database, SessionData);
				var parameter = parameterGateway.GetParameter(parameterId);

				// An unknown parameter yields a null group rather than a fault.
				if (parameter == null)
				{
					return new ValueTask<ParameterGroup>((ParameterGroup)null);
				}

				// The group gateway reuses the database gateway chosen by the factory for this
				// parameter, so both lookups go through the same data source.
				return new ValueTask<ParameterGroup>(new ParameterGroupsGateway(parameterGateway.Gateway).GetParameterGroup(parameter.GroupId,
					parameters, true, true));
			}
		}

		/// <summary>Получить описание группы справочника</summary>
		/// <param name="rootGroupKey">Ключ группы</param>
		/// <param name="parameters">true - требуется загрузка параметров, false - отсутствует</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<ParameterGroupCollection> GetReferenceDescription(GuidKey rootGroupKey,
			bool parameters,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// The reference id is recorded for the profiler before the tree is loaded so the
				// request can be attributed to that reference.
				session.SetProfilerRequestData(new MethodParameters
				{
					ReferenceId = rootGroupKey.Id,
				});

				// Child groups are loaded recursively, so the whole subtree under the root group
				// is returned in one call.
				return new ValueTask<ParameterGroupCollection>(new ParameterGroupsGateway(session.Database, SessionData).
					GetParameterGroupTree(rootGroupKey, LoadChildParameterGroupsMode.All, parameters, false));
			}
		}

		/// <summary>Вернуть описания группы справочников</summary>
		/// <param name="rootGroupKeys">Ключи групп</param>
		/// <param name="parameters">true - требуется загрузка параметров, false - отсутствует</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<Dictionary<GuidKey, ParameterGroupCollection>> GetReferencesDescription(List<GuidKey> rootGroupKeys,
			bool parameters,
			ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Dictionary<GuidKey, ParameterGroupCollection>>(new ParameterGroupsGateway(
						session.Database,
						SessionData).
					GetParameterGroupsTree(
						rootGroupKeys,
						LoadChildParameterGroupsMode.All,
						parameters,
						false));
			}
		}

		/// <summary>Сохранить группу справочника</summary>
		/// <param name="group">Группа</param>
		/// <param name="classId">Идентификатор класса объекта - корневого типа подключенного справочника</param>
		/// <param name="folderId">Идентификатор папки каталога в которой располагается группа</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<ParameterGroup> SaveParameterGroup(ParameterGroup group, int? classId,
			int? folderId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new ParameterGroupsGateway(session.Database, SessionData);

				int groupId = gateway.SaveParameterGroup(group, classId, folderId, null, out bool isNewGroup);

				// Clients refresh the catalog only for a newly created component group with a
				// valid id; edits to existing groups send no catalog notification here.
				if (groupId > 0 && isNewGroup && group.GroupType == ParameterGroupType.Reference)
				{
					EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Added);
				}

				// A non-positive id means the save did not produce a group, and null is returned
				// instead of a reload.
				return new ValueTask<ParameterGroup>(groupId > 0 ? gateway.GetParameterGroup(groupId, true, true, true) : null);
			}
		}

		/// <summary>Удалить группу справочника</summary>
		/// <param name="groupId">Идентификатор группы</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask DeleteParameterGroup(int groupId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new ParameterGroupsGateway(session.Database, SessionData);

				// The group is loaded with its parameters before deletion because its type is
				// needed afterwards to decide on the catalog notification.
				ParameterGroup group = gateway.GetParameterGroup(groupId, true);

				gateway.DeleteParameterGroup(group, false);

				// Only component groups appear in the reference catalog, so only their deletion is
				// pushed to clients.
				if (group.GroupType == ParameterGroupType.Reference)
				{
					EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Deleted);
				}

				return default;
			}
		}

		/// <summary>Сохранить индекс в справочнике</summary>
		/// <param name="index">Индекс</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<GuidKey> SaveIndex(Data.Index index, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// Null is passed as the second argument for all index saves made through this
				// service.
				return new ValueTask<GuidKey>(new IndexesGateway(session.Database, SessionData).SaveIndex(index, null));
			}
		}

		/// <summary>Удалить индекс справочника</summary>
		/// <param name="groupId">Идентификатор группы</param>
		/// <param name="indexId">Идентификатор индекса</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteIndex(int groupId, int indexId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<bool>(new IndexesGateway(session.Database, SessionData).DeleteIndex(groupId, indexId));
			}
		}

		/// <summary>Устанавливает статус активации указанной группы параметров типа "Справочник"</summary>
		public override ValueTask SetReferenceActivityStatus(int groupId, bool active, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new ParameterGroupsGateway(session.Database, SessionData);
				// Null is passed as the last argument for activity changes made through this
				// service.
				gateway.SetReferenceActivityStatus(groupId, active, null);

				// Every activity change is announced as an update of that catalog entry.
				EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Changed);

				return default;
			}
		}

		/// <summary>Сохранить значения списка в параметре списка</summary>
		/// <param name="parameterId">Идентификатор параметра</param>
		/// <param name="values">Значения</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask SaveParameterListValues(int parameterId, ParameterListValueCollection values, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ParametersGatewayFactory.Create(parameterId, session.Database, SessionData).SaveListValues(parameterId, values);

				return default;
			}
		}

		/// <summary>Сохранить обработчика в объекте</summary>
		/// <param name="handler">Обработчик</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<int> SaveEventHandler(ParameterGroupEventHandler handler, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new EventHandlersGateway(session.Database, SessionData);

				// Both flags are passed as true for handler saves from clients.
				var id = gateway.SaveEventHandler(handler, true, true);

				// The catalog refresh is keyed by the handler's group and sent regardless of the
				// returned id.
				EventServerConnection.RefreshReferenceCatalog(handler.GroupId, ChangeType.Changed);

				return new ValueTask<int>(id);
			}
		}

		/// <summary>Удалить обработчика объекта</summary>
		/// <param name="id">Идентификатор обработчика</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteEventHandler(int id, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new EventHandlersGateway(session.Database, SessionData);

				// The gateway reports the owning group id through the out value, because after
				// deletion the handler can no longer be read to find it.
				bool result = gateway.DeleteEventHandler(id, out int groupId);

				// Clients are notified only when something was actually removed.
				if (result)
				{
					EventServerConnection.RefreshReferenceCatalog(groupId, ChangeType.Changed);
				}

				return new ValueTask<bool>(result);
			}
		}

		/// <summary>Сохранить пользовательское событие в объекте</summary>
		/// <param name="groupEvent">Обработчик</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<int> SaveUserEvent(ParameterGroupEvent groupEvent, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// The flag is passed as true for user event saves from clients.
				return new ValueTask<int>(new EventHandlersGateway(session.Database, SessionData).SaveEvent(groupEvent, true));
			}
		}

		/// <summary>Удалить пользовательское событие объекта</summary>
		/// <param name="id">Идентификатор события</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<bool> DeleteUserEvent(int id, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<bool>(new EventHandlersGateway(session.Database, SessionData).DeleteEvent(id));
			}
		}

		/// <summary>Вернуть иконку объекта с указанным идентификатором</summary>
		/// <param name="type">Тип объекта</param>
		/// <param name="objectId">Идентификатор объекта</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<byte[]> GetIcon(IconType type, int objectId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<byte[]>(new IconsGateway(session.Database, SessionData).GetIcon(type, objectId));
			}
		}

		/// <summary>Вернуть иконки объектов с переданными идентификаторами</summary>
		/// <param name="type">Тип объектов, чьи иконки мы получаем</param>
		/// <param name="objectIds">Идентификаторы объектов, чьи иконки мы получаем</param>
		/// <param name="context">Контекст вызова</param>
		public override ValueTask<Dictionary<int, byte[]>> GetIcons(IconType type, ICollection<int> objectIds, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Dictionary<int, byte[]>>(new IconsGateway(session.Database, SessionData).GetIcons(type, objectIds));
			}
		}

		#endregion
	}
}
