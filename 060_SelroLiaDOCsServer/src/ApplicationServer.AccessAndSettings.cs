using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Encryption;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.Mail;

namespace SelroLia.DOCs.Server
{
	#region Class ApplicationServer

	partial class ApplicationServer
	{
		#region Методы, установленные системой

		/// <summary>
		/// Установить сервер по умолчанию.
		/// </summary>
		/// <param name="fileServerId">Идентификатор файлового сервера.</param>
		public void SetDefaultFileServer(int fileServerId)
		{
			try
			{
				// Every service method follows the same frame: the client method session records
				// the method name and arguments, the gateway does the work inside it, and faults
				// are logged or wrapped below.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetDefaultFileServer", fileServerId))
				using (new DatabaseSession(session.Database))
				{
					StoredProcedureBuilder proc = new StoredProcedureBuilder(StoredProcedures.SetDefaultFileServer, session.Database);
					// The id is passed through Escape before it becomes a parameter of the stored
					// procedure.
					proc.SetParameters(proc.Escape(fileServerId));
					// The result of the procedure is not read; success is only signalled by the
					// absence of an exception.
					proc.ExecuteNonQuery(false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._SetDefaultFileServer, exception);
			}
		}

		/// <summary>
		/// Проверить значения свойств, имеющих в объекте <see cref="SelroLia.DOCs.Data.ReferenceDataObject"/> атрибут <see cref="SelroLia.DOCs.Data.AttributeInfo"/> с флагом <see cref="SelroLia.DOCs.Data.AttributeFlag.Unique"/>.
		/// </summary>
		/// <param name="groupId">Идентификатор группы подключения пользователя.</param>
		/// <param name="data">Объект, с которым необходимо проверить уникальность значений.</param>
		/// <returns><b>null</b> если для всех свойств, в которых значение должно быть уникальным, установлены уникальные значения, и экземпляр класса <see cref="UniqueIndexCheckError"/> в противном случае.</returns>
		public UniqueIndexCheckError CheckUnique(int groupId, ReferenceDataObject data)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "CheckUnique", groupId, data))
				{
					ReferenceGateway gateway = new ReferenceGateway(session.Database, groupId, SessionData);
					// The second argument 0 is passed unchanged to the gateway; a null result
					// means every unique attribute holds a unique value.
					return gateway.CheckUnique(data, 0);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._CheckUnique, exception);
			}
		}

		/// <summary>
		/// Выполнить выгрузку данных объектов из текущей базы данных.
		/// </summary>
		/// <param name="message">Сообщение, содержащее параметры произведения выгрузки данных.</param>
		public void Export(ExportMessage message)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "Export", message.ObjectsMode))
				using (FixValue<int> sqlCommandTimeout = new FixValue<int>(session.Database, "CommandTimeout", (int)TimeSpan.FromHours(2).TotalSeconds, true))
				{
					ExportToClientGateway gateway = new ExportToClientGateway(session.Database, SessionData, message);
					gateway.Export();
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._Export, exception);
			}
		}

		/// <summary>
		/// Выполнить загрузку данных из файла выгрузки в текущую базу данных.
		/// </summary>
		/// <param name="message">Сообщение, содержащее параметры выполнения импорта данных объектов в текущую базу данных.</param>
		public void Import(ImportMessage message)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "Import"))
				using (DatabaseSession dbSession = new DatabaseSession(session.Database))
				using (FixValue<int> sqlCommandTimeout = new FixValue<int>(dbSession.Database, "CommandTimeout", (int)TimeSpan.FromHours(2).TotalSeconds, true))
				{
					ImportFromClientGateway gateway = new ImportFromClientGateway(session.Database, SessionData, message);
					gateway.Import();
					// After a successful import every reference catalog is refreshed (id 0,
					// ChangeType.None) so cached catalogs pick up the imported data; this only
					// runs if Import did not throw.
					EventServerConnection.RefreshReferenceCatalog(0, ChangeType.None);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._Import, exception);
			}
		}

		/// <summary>
		/// Получить из базы данных имена хостов.
		/// </summary>
		/// <returns>Имена хостов.</returns>
		public System.Collections.Generic.List<string> GetHosts()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetHosts"))
				{
					HostsGateway gateway = new HostsGateway(session.Database, SessionData);
					return gateway.GetHosts();
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetHosts, exception);
			}
		}

		/// <summary>
		/// Определить, разрешено ли соединению с базой данных выполнить указанную команду.
		/// </summary>
		/// <param name="commandId">Идентификатор команды.</param>
		/// <param name="referenceId">Идентификатор справочника, относительно выполнения команды.</param>
		/// <param name="objectId">Идентификатор объека, относительно выполнения которого необходимо проверить доступность команды.</param>
		/// <param name="linkId">Идентификатор связи с родительским объектом при добавлии дочернего объекта.</param>
		/// <returns><b>true</b> если соединению с базой данных разрешено выполнить указанную команду, и <b>false</b> в противном случае.</returns>
		public bool IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId)
		{
			// The raw int is cast before the session opens so the session records the enum value;
			// the cast itself never fails, so undefined values are caught by the check below.
			try
			{
				AccessCommandId command = (AccessCommandId)commandId;
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId,
					"IsCommandAllowed", command, referenceId, objectId, linkId))
				{
					// Any command id outside AccessCommandId returns false instead of reaching the
					// gateway, so unknown commands are denied rather than raising a fault.
					if (!Enum.IsDefined(typeof(AccessCommandId), command))
						return false;

					AccessGateway accessGateway = new AccessGateway(session.Database, SessionData);
					return accessGateway.IsCommandAllowed(command, referenceId, objectId, linkId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._IsCommandAllowed, exception);
			}
		}

		#region Группы доступа

		/// <summary>
		/// Найти группу доступа.
		/// </summary>
		/// <param name="accessGroup">Имя или код группы доступа.</param>
		/// <returns>Группа доступа.</returns>
		public AccessGroup FindAccessGroup(string accessGroup)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "FindAccessGroup", accessGroup))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					return gateway.FindGroup(accessGroup);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._FindAccessGroup, exception);
			}
		}

		/// <summary>
		/// Получить группы доступа, назначенные объекту.
		/// </summary>
		/// <param name="typeId">Тип группы доступа.</param>
		/// <param name="referenceId">Идентификатор справочника, в котором объект может иметь группы доступа.</param>
		/// <param name="objectId">Идентификатор объекта, для которого необходимо получить группы доступа.</param>
		/// <returns>Группы доступа, назначенные объекту.</returns>
		public List<AccessGroup> GetAccessGroups(int typeId, int referenceId, int objectId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetAccessGroups", typeId, referenceId, objectId))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					return gateway.GetGroups(typeId, referenceId, objectId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetAccessGroups, exception);
			}
		}

		/// <summary>
		/// Получить данные группы доступа.
		/// </summary>
		/// <param name="key">Идентификатор запрашиваемой группы доступа.</param>
		/// <returns>Запрашиваемая группа доступа.</returns>
		public AccessGroup GetAccessGroup(GuidKey key)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetAccessGroup", key))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					return gateway.GetGroup(key);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetAccessGroup, exception);
			}
		}

		/// <summary>
		/// Сохранить группу доступа.
		/// </summary>
		/// <param name="group">Группа доступа по сохранить.</param>
		/// <returns>Идентификатор сохраненной группы доступа.</returns>
		public GuidKey SaveAccessGroup(AccessGroup group)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveAccessGroup", group))
				{
					bool isInserted;
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					GuidKey key = gateway.SaveGroup(group, out isInserted);

					// The change event is raised only when the gateway returned a key; a null key
					// means nothing was saved and listeners are not notified.
					if (key != null)
						EventServerConnection.OnAccessGroupChanged(key.Id, isInserted ? ChangeType.Insert : ChangeType.Update);

					return key;
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._SaveAccessGroup, exception);
			}
		}

		/// <summary>
		/// Удалить группу доступа.
		/// </summary>
		/// <param name="groupId">Идентификатор удаляемой группы.</param>
		/// <returns><b>true</b> если группы доступа с указанным идентификатором была успешно удалена, и <b>false</b> в противном случае.</returns>
		public bool DeleteAccessGroup(int groupId)
		{
			try
			{
				// The session is recorded under the name "DeleteAccessGroups", which differs from
				// the method name.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteAccessGroups", groupId))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					// The delete event is sent only when the gateway reports a deleted row; a
					// missing group returns false with no event.
					if (gateway.DeleteGroup(groupId))
					{
						EventServerConnection.OnAccessGroupChanged(groupId, ChangeType.Delete);
						return true;
					}

					return false;
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._DeleteAccessGroup, exception);
			}
		}

		#endregion

		#region Управление доступом

		/// <summary>
		/// Получить информацию о правах доступа к объекту.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта, доступ к которому проверяется.</param>
		/// <param name="stageId">Идентификатор этапа жизненного цикла (состояние объекта).</param>
		/// <param name="type">Вид доступа - группа или явные права.</param>
		/// <param name="currentUser">Проверка доступа для текущего пользователя.</param>
		/// <param name="getParentObjectId">Получить идентификатор родительского объекта.</param>
		/// <param name="options">Параметры загрузки прав доступа.</param>
		public AccessRights GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options = AccessRightsLoadOptions.None)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetAccess", referenceId, objectId, stageId, type, currentUser, getParentObjectId, options))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					return gateway.GetAccess(referenceId, objectId, stageId, type, currentUser, getParentObjectId, options);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetAccess, exception);
			}
		}

		/// <summary>
		/// Установить права доступа к объекту.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта, доступ к которому устанавливается.</param>
		/// <param name="stageId">Идентификатор этапа жизненного цикла (состояние объекта).</param>
		/// <param name="access">Права доступа.</param>
		/// <param name="groups">Группы доступа.</param>
		/// <returns>Идентификаторы группы доступа, назначенные указанному объекту.</returns>
		public List<GuidKey> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetAccess", referenceId, objectId, stageId, access, groups))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					// The final false is passed unchanged to the gateway for every client call.
					return gateway.SetAccess(referenceId, objectId, stageId, access, groups, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._SetAccess, exception);
			}
		}

		/// <summary>
		/// Удалить все существующие права доступа для указанного объекта.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта, права доступа необходимо удалить.</param>
		public void ClearAccess(int referenceId, int objectId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ClearAccess", referenceId, objectId))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					gateway.ClearAccess(referenceId, objectId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._ClearAccess, exception);
			}
		}

		#endregion

		#region Управление доступом (устаревший метод)
		/// <summary>
		/// ЭТОТ МЕТОД БУДЕТ УДАЛЕН ИЗ СЛЕДУЮЩИХ РЕЛИЗОВ, ИСПОЛЬЗОВАТЬ МЕТОД <see cref="ApplicationServer.AccessCacheRefreshStages(Data.Settings, bool)"/>
		/// </summary>
		public void AccessCacheRefreshStages()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "AccessCacheRefreshStages"))
				{
					// Refreshes the stage cache for the View command only, with both flags off;
					// the newer overload takes settings instead.
					AccessRightsCacheGateway.RefreshStages(session.Database, AccessCommandId.View, false, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._AccessCacheRefreshStages, exception);
			}
		}

		/// <summary>
		/// ЭТОТ МЕТОД БУДЕТ УДАЛЕН ИЗ СЛЕДУЮЩИХ РЕЛИЗОВ, ИСПОЛЬЗОВАТЬ МЕТОД <see cref="ApplicationServer.AccessCacheRefreshReferences(Data.Settings, bool)"/>
		/// </summary>
		public void AccessCacheRefreshReferences()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "AccessCacheRefreshReferences"))
				{
					// Refreshes the reference cache for the View command with the fixed value 1
					// and both flags off.
					AccessRightsCacheGateway.RefreshReferences(session.Database, AccessCommandId.View, 1, false, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._AccessCacheRefreshReferences, exception);
			}
		}
		/// <summary>
		/// ЭТОТ МЕТОД БУДЕТ УДАЛЕН ИЗ СЛЕДУЮЩИХ РЕЛИЗОВ, ИСПОЛЬЗОВАТЬ МЕТОД <see cref="ApplicationServer.AccessCacheRefreshReference(Data.Settings, int)"/>
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		public void AccessCacheRefreshReference(int referenceId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "AccessCacheRefreshReference", referenceId))
				{
					// Same as above but limited to one reference.
					AccessRightsCacheGateway.RefreshReference(session.Database, AccessCommandId.View, referenceId, 1, false, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._AccessCacheRefreshReference, exception);
			}
		}

		#endregion

		#region Иерархия справочников

		/// <summary>
		/// Создать значение в таблице "иерархия справочников" для переданного справочника.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		public void Create_xReferences(int referenceId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "Create_xReferences", referenceId))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					gateway.Create_xReferences(referenceId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._Create_xReferences, exception);
			}
		}

		/// <summary>
		/// Удалить значение в таблице "иерархия справочников" для переданного справочника.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		public void Remove_xReferences(int referenceId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "Remove_xReferences", referenceId))
				{
					AccessGateway gateway = new AccessGateway(session.Database, SessionData);
					gateway.Remove_xReferences(referenceId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._Remove_xReferences, exception);
			}
		}

		#endregion

		#region Простые объекты

		/// <summary>
		/// Выбрать простые справочники.
		/// </summary>
		/// <param name="referenceIDs">Идентификаторы справочников для выбора.</param>
		/// <returns>Список простых справочников.</returns>
		public Dictionary<int, SimpleReference> LoadSimpleReferences(params int[] referenceIDs)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "LoadSimpleReferences", referenceIDs))
				{
					return ReferenceGateway.LoadSimpleReferences(session.Database, referenceIDs);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._LoadSimpleReferences, exception);
			}
		}

		/// <summary>
		/// Выбрать простые этапы.
		/// </summary>
		/// <returns>Простые этапы.</returns>
		/// <seealso cref="SelroLia.DOCs.Common.SimpleStage"/>
		/// <seealso cref="SelroLia.DOCs.Common.AccessCommandId"/>
		/// <seealso cref="SelroLia.DOCs.Data.Access.ReferenceCommandPermit"/>
		public Dictionary<int, SimpleStage> LoadSimpleStages()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "LoadSimpleStages"))
				{
					return SchemeStageGateway.LoadSimpleStages(session.Database);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._LoadSimpleStages, exception);
			}
		}

		/// <summary>
		/// Выбрать простые объекты (этапы и привязки) для клиентского представления.
		/// </summary>
		/// <param name="clientViewID">Идентификатор клиентского представления.</param>
		/// <param name="referenceID">Идентификатор спарвочника, для которого запрашиваются простые объекты.</param>
		/// <param name="objectIDs">Идентификаторы объекта для выбора. Если параметр пустой, то будут выбраны все объекты.</param>
		/// <returns>Список простых объектов.</returns>
		public Dictionary<int, SimpleObject> LoadSimpleObjects(int clientViewID, int referenceID, params int[] objectIDs)
		{
			try
			{
				// The client view id argument is not logged in the session; only the reference and
				// object ids are.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "LoadSimpleObjects", referenceID, objectIDs))
				{
					// An empty objectIDs array selects all objects of the reference, as the
					// parameter note states.
					return ReferenceGateway.LoadSimpleObjects(session.Database, clientViewID, referenceID, objectIDs);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._LoadSimpleObjects, exception);
			}
		}

		#endregion

		#region Шифрование

		/// <summary>
		/// Получить список сертификатов, которые используются в системе.
		/// </summary>
		/// <param name="certificateGuid">Идентификатор сертифкиката, по которому искать.</param>
		/// <returns>Список информации о сертификатах, которые используются в системе.</returns>
		/// <remarks>Если <c>certificateGuid</c> = <c>Guid.Empty</c>, то будут возвращены все, которые используются в системе.</remarks>
		public List<EncryptedParameterInfo> CertificateInUse(Guid certificateGuid)
		{
			try
			{
				// Only the method name is logged, not the certificate id; Guid.Empty asks for
				// every certificate in use.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "CertificateInUse"))
				{
					return ParametersGateway.CertificateInUse(session.Database, certificateGuid);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._CertificateInUse, exception);
			}
		}

		public void CloseCertificate(Guid certificateGuid)
		{
            // An unknown certificate returns early without touching the shared cache, so closing
            // the same certificate twice is harmless.
            if (SessionData.GetCertificate(certificateGuid) == null)
                return;

            SessionData.RemoveCertificate(certificateGuid);
            // Clearing the shared certificate cache after removal keeps other gateways from using
            // the removed certificate; it is assumed to be rebuilt on next use.
            DatabaseGateway.CertificatesCommon = null;
		}

        public void ApplyCertificates(CertificateSessionItemsCollection certificates)
        {
            SessionData.ApplyCertificates(certificates);
            // The cache is reset after applying so the next read picks up the new set; resetting
            // before applying could let a reader rebuild it from the old set.
            DatabaseGateway.CertificatesCommon = null;
        }

		/// <summary>
		/// Открыть и закрыть симметричный ключы.
		/// </summary>
		/// <param name="symmkeyName">Имя симметричного ключа, который необходимо открыть.</param>
		/// <param name="asymmkeyName">Имя асимметричного ключа, который необходимо открыть.</param>
		/// <param name="asymmKeyPassword">Пароль асимметричного ключа, который необходимо открыть.</param>
		/// <returns><c>true</c>, если симметричный ключ был закрыт текущим соединением.</returns>
		public bool OpenCloseSymmetricKey(string symmkeyName, string asymmkeyName, string asymmKeyPassword)
		{
			try
			{
				// Key names and the password are deliberately left out of the session arguments,
				// so they are not recorded with the call.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "OpenCloseSymmetricKey"))
				{
					return Keys_Helper.OpenCloseSymmetricKey(session.Database, symmkeyName, asymmkeyName, asymmKeyPassword);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._OpenCloseSymmetricKey, exception);
			}
		}

		/// <summary>
		/// Изменить пароль ассиметричного ключа.
		/// </summary>
		/// <param name="keyName">Имя ключа.</param>
		/// <param name="oldPassword">Старый пароль.</param>
		/// <param name="newPassword">Новый пароль.</param>
		public void AlterAsymmetricKey(string keyName, string oldPassword, string newPassword)
		{
			try
			{
				// The old and new passwords are left out of the session arguments so they are not
				// recorded.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "AlterAsymmetricKey"))
				{
					Keys_Helper.AlterAsymmetricKey(session.Database, keyName, oldPassword, newPassword);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._AlterAsymmetricKey, exception);
			}
		}

		/// <summary>
		/// Создать ключи.
		/// </summary>
		/// <param name="certificateID">Идентификатор сертификата.</param>
		/// <param name="passwordHash">Хеш пароля.</param>
		/// <param name="asymmMethod">Метод асимметричного шифрования.</param>
		/// <param name="symmMethod">Метод симметричного шифрования.</param>
		/// <returns>Имена ассиметричных ключей, первый - открытый, второй - закрытый.</returns>
		public Tuple<string, string> CreateKeysPair(Guid certificateID, string passwordHash, AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.Rsa1024, SymmEncryptionMethod symmMethod = SymmEncryptionMethod.TripleDes)
		{
			try
			{
				// The password hash is not passed to the session, so it is not recorded; the
				// defaults are RSA 1024 and Triple DES.
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "CreateKeysPair"))
				{
					// The returned pair holds the public key name first and the private key name
					// second.
					return Encryption_Helper.CreateKeysPair(session.Database, certificateID, passwordHash, asymmMethod, symmMethod);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._CreateKeysPair, exception);
			}
		}

		/// <summary>
		/// Удалить пару ключей.
		/// </summary>
		/// <param name="certificateGuid">Идентификатор сертификата.</param>
		public void DropKeysPair(Guid certificateGuid)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DropKeysPair"))
				{
					Encryption_Helper.DropKeysPair(session.Database, certificateGuid);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._DropKeysPair, exception);
			}
		}

		#endregion Шифрование

		#endregion

		#region Settings

		/// <summary>
		/// Получить настройки интерфейса пользоватлея.
		/// </summary>
		/// <param name="settings">Шаблон для выбора настроек. Для выбора настроек только для указанного пользователя свойству <see cref="SelroLia.DOCs.Data.Settings.UserId"/> следует присвоить соответствующий идентификатор.
		/// Для выбора настроек для всех пользователей группы следует присвоить свойству <see cref="SelroLia.DOCs.Data.Settings.UserId"/> 0.</param>
		/// <param name="search">Указывает, следует ли искать настройки интерфейса сначала для указанного пользователя, а потом для его группы.</param>
		/// <returns>Запрошенные настройки интерфейса пользоватлея.</returns>
		public Settings GetSettings(Settings settings, bool search)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetSettings", settings, search))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					return gateway.GetSettings(settings, search);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetSettings, exception);
			}
		}

		/// <summary>
		/// Получить представления пользователя.
		/// </summary>
		/// <param name="groupId">Идентификатор группы пользователя.</param>
		/// <param name="interfaceName">Имя интерфейса.</param>
		/// <param name="application">Имя модуля приложения.</param>
		/// <param name="context">Контекст использования представления.</param>
		/// <param name="objectId">Идентификатор объекта, для которого могут быть созданы представления.</param>
		/// <param name="folderGuid">Если искать представления в конкретной папке.</param>
		/// <param name="userId">Идентификатор пользователя, чьи представления необходимо перечислить.</param>
		/// <returns>Представления пользователя.</returns>
		public List<Settings> GetViews(int groupId, string interfaceName, string application, string context, int objectId, Guid folderGuid, int userId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetViews", groupId, interfaceName,
					application, context, objectId, folderGuid, userId))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					// The trailing false is passed unchanged to the gateway for every call from
					// this method.
					return gateway.GetViews(groupId, interfaceName, application, context, objectId, folderGuid, userId, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetViews, exception);
			}
		}

		/// <summary>
		/// Получить данные представления пользователя.
		/// </summary>
		/// <param name="settings">Шаблон для выбора настроек. Для выбора настроек только для указанного пользователя свойству <see cref="SelroLia.DOCs.Data.Settings.UserId"/> следует присвоить соответствующий идентификатор.
		/// Для выбора настроек для всех пользователей группы следует присвоить свойству <see cref="SelroLia.DOCs.Data.Settings.UserId"/> 0.</param>
		/// <param name="viewId">Идентификатор представления.</param>
		/// <returns>Имя приложения-бэкэнда, сохранившего представление.</returns>
		public string ApplyView(SelroLia.DOCs.Data.Settings settings, Guid viewId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ApplyView", settings, viewId))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					// The returned string names the backend application that saved the view.
					return gateway.ApplyView(settings, viewId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._ApplyView, exception);
			}
		}

		/// <summary>
		/// Получить бинарные данные представления пользователя.
		/// </summary>
		/// <param name="viewId">Идентификатор представления.</param>
		/// <returns>Бинарные данные представления.</returns>
		public string GetViewData(Guid viewId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetViewData", viewId))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					return gateway.GetViewData(viewId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetViewData, exception);
			}
		}

		/// <summary>
		/// Сохранить настройки интерфейса пользователя.
		/// </summary>
		/// <param name="settings">Настройки интерфейса пользователя для сохранения в базе данных. Сохранение настроек интерфейса доступно только для совпадающих пар значений свойств
		/// <see cref="SelroLia.DOCs.Data.Settings.UserId"/> и <see cref="SelroLia.DOCs.Data.Settings.Application"/> пользователя, имя которого указано в подключении для
		/// соответствующего соединения с базой данных.
		/// Для группы пользователей сохранение настроек интерфейса недоступно.</param>
		/// <param name="updateData">Указывает, следует ли сохранять бинарные данные, содержащиеся в a <see cref="Data.Settings.Data"/>. Если же бинарные данные в настройках, заданных параметром
		/// <paramref name="settings"/> не сохраняются и уже содержатся в базе данных настоек, то бинарные данные изменены не будут.</param>
		/// <returns>Идентификатор настроек интерфейса, сохраненных в базе данных.</returns>
		public Guid SaveSettings(Settings settings, bool updateData)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveSettings", settings, updateData))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					return gateway.SaveSettings(settings, updateData);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._SaveSettings, exception);
			}
		}

		/// <summary>
		/// Удалить настройки интерфейса пользователя.
		/// </summary>
		/// <param name="id">Идентификатор настроек интерфейса пользователя для сохранения в базе данных.</param>
		/// <returns><b>true</b> если настройки с идентификатором <paramref name="id"/> был успешно удален из базы данных, и <b>false</b> если же ничего удалено не было.</returns>
		public bool DeleteSettings(Guid id)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteSettings", id))
				{
					SettingsGateway gateway = new SettingsGateway(session.Database, SessionData);
					return gateway.DeleteSettings(id);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._DeleteSettings, exception);
			}
		}

		/// <summary>
		/// Получить данные диалога редактирования параметров.
		/// </summary>
		/// <param name="groupId">Идентификатор группы пользователя.</param>
		/// <param name="type">Тип диалога.</param>
		/// <returns>Данные диалога редактирования параметров.</returns>
		public ParameterGroupDialogData GetDialogData(int groupId, DialogType type)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDialogData", groupId, type))
				{
					DialogsGateway gateway = new DialogsGateway(session.Database, SessionData);
					// Both boolean arguments are fixed to false for calls from this method.
					return gateway.GetDialogData(groupId, false, type, false);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetDialogData, exception);
			}
		}

		/// <summary>
		/// Получить данные страницы диалога редактирования параметров.
		/// </summary>
		/// <param name="pageId">Идентификатор страницы диалога.</param>
		/// <returns>Данные страницы диалога редактирования параметров.</returns>
		public byte[] GetDialogPageData(int pageId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDialogPageData", pageId))
				{
					DialogsGateway gateway = new DialogsGateway(session.Database, SessionData);
					return gateway.GetDialogPageData(pageId);
				}
			}
			catch (FaultException exception)
			{
				Fault.LogError(exception);
				throw;
			}
			catch (Exception exception)
			{
				throw Fault.Build(InernalError._GetDialogPageData, exception);
			}
		}

		#endregion
	}

	#endregion
}
