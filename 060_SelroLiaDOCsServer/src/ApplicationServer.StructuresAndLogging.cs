/*
 * Exposes service operations that each open a per-call database client session tagged with the
 * caller's client view id, the operation name and its arguments, then hand the work to a gateway
 * built on that session's database. In the database-backed operations a FaultException is logged
 * and rethrown as is, while any other exception is wrapped by Fault.Build with an
 * operation-specific code; the mail operations instead put errors into the returned RequestResult.
 * Paged reads go through ReadObjects, which streams pages to the client's callback channel and
 * stops early when CancelReadObjects has flagged the same request id in the shared cancellation
 * map. Subscriptions are registered with NotificationManager and also kept in a locked list, and
 * every operation depends on SessionData being set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.WebClients;
using SelroLia.DOCs.Server.Mail;

namespace SelroLia.DOCs.Server
{
	internal partial class ApplicationServer :
		IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
	{
		#region Список номеров шагов

		/// <summary>
		/// Passes the operation id, first value, step and length straight to the technology gateway
		/// and returns its list of number-text pairs unchanged; nothing is computed here.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateTechnologyStepNumbers(int operationId, int first, int step, int length)
		{
			try
			{
				// SessionData is read inside the try, so when no session data exists the resulting
				// ApplicationException reaches the generic catch and is wrapped like any other
				// failure.
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "UpdateTechnologyStepNumbers", (object)operationId, first, step, length))
					return new TechnologyGateway(session.Database, SessionData).UpdateStepNumbers(operationId, first, step, length);
			}
			catch (FaultException ex)
			{
				// Faults are already in the form sent to the client, so they are only logged; the
				// bare throw keeps the original stack trace.
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				// Any other exception becomes a fault carrying this operation's error code, so the
				// client never receives a raw exception from this method.
				throw DatabaseObjects.Fault.Build(InernalError.UpdateTechnologyStepNumbers, e);
			}
		}

		#endregion

		#region Подписи на документах

		/// <summary>
		/// Copies signatures from one object version to another within the given reference; the
		/// clearDestSignatures flag is passed to the gateway as given.
		/// </summary>
		public void CopyObjectSignatures(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "CopyObjectSignatures",
					referenceId, clearDestSignatures, sourceObjectId, sourceObjectVersion, destObjectId, destObjectVersion))
					new SignatureGateway(session.Database, SessionData).CopyObjectSignatures(referenceId,
						clearDestSignatures, sourceObjectId, sourceObjectVersion, destObjectId, destObjectVersion);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.CopyObjectSignatures, e);
			}
		}

		#endregion

		#region Приложения

		/// <summary>
		/// Returns the gateway's list as is; the three application methods share one session and
		/// error pattern and differ only in the gateway call and the error code.
		/// </summary>
		public List<ApplicationDataObject> GetApplications()
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetApplications"))
					return new ApplicationsGateway(session.Database, SessionData).GetApplications();
			}
			catch (FaultException ex)
			{
                DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetApplications, e);
			}
		}

		public void SaveApplication(ApplicationDataObject applicationDataObject)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveApplication", applicationDataObject))
					new ApplicationsGateway(session.Database, SessionData).SaveApplication(applicationDataObject);
			}
			catch (FaultException ex)
			{
                DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.SaveApplication, e);
			}
		}

		/// <summary>
		/// The whole data object is handed to the gateway, and also to the session along with the
		/// operation name, rather than just an id.
		/// </summary>
		public void DeleteApplication(ApplicationDataObject applicationDataObject)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteApplication", applicationDataObject))
					new ApplicationsGateway(session.Database, SessionData).DeleteApplication(applicationDataObject);
			}
			catch (FaultException ex)
			{
                DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.DeleteApplication, e);
			}
		}
		
		#endregion

		#region Методы структур изделий
		/// <summary>
		/// The four product structure methods below each build a fresh ProductStructuresGateway on
		/// the session database, pass their ids through unchanged and map failures to their own
		/// error code; none of them checks the ids before the gateway call.
		/// </summary>
		public List<Guid> GetExcludedLinks(int productStructureId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetExcludedLinks", productStructureId))
					return new ProductStructuresGateway(session.Database, SessionData).GetExcludedLinks(productStructureId);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetExcludedLinks, e);
			}
		}

		/// <summary>
		/// Changes go from sourceId to destinationId; the argument order is the same in the session
		/// arguments and in the gateway call.
		/// </summary>
		public void CopyProductStructureChanges(int sourceId, int destinationId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "CopyProductStructureChanges", sourceId, destinationId))
					new ProductStructuresGateway(session.Database, SessionData).CopyStructureChanges(sourceId, destinationId);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.CopyProductStructureChanges, e);
			}
		}

		public void RestoreHierarchyLinkInPS(Guid linkId, int productStructureId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "RestoreHierarchyLinkInPS", linkId, productStructureId))
					new ProductStructuresGateway(session.Database, SessionData).RestoreHierarchyLink(linkId, productStructureId);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.RestoreHierarchyLinkInPS, e);
			}
		}

		public int[] GetEntrancesInStructures(int objectId)
		{
			try
			{
				// The session is opened across two lines, but the pattern is unchanged: the int
				// array comes from the gateway untouched.
				using (var session = new DatabaseClientMethodSession(
					SessionData.ClientViewId, "GetEntrancesInStructures", objectId))
						return new ProductStructuresGateway(session.Database, SessionData)
							.GetEntrances(objectId);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetEntrancesInStructures, e);
			}
		}
		#endregion

		#region Ранжирование объектов выбора
		/// <summary>
		/// Both ranking methods pass the same triple of reference id, object id and context string
		/// to the gateway; this one returns nothing, the next returns the gateway's int.
		/// </summary>
		public void IncreaseSelectionObjectRank(int referenceId, int objectId, string context)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "IncreaseSelectionObjectRank", referenceId, objectId, context))
					new SelectionObjectsRankingGateway(session.Database, SessionData).IncreaseSelectionObjectRank(referenceId, objectId, context);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.IncreaseSelectionObjectRank, e);
			}
		}

		public int GetSelectionObjectRank(int referenceId, int objectId, string context)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetSelectionObjectRank", referenceId, objectId, context))
					return new SelectionObjectsRankingGateway(session.Database, SessionData).GetSelectionObjectRank(referenceId, objectId, context);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetSelectionObjectRank, e);
			}
		}
		#endregion

		#region Методы, выполняющие операции над структурами изделий в одну транзакцию
		/// <summary>
		/// Unlike the other methods, this one does not build ProductStructuresGateway from the
		/// session directly: it loads the Nomenclature system parameter group, wraps it in a
		/// ComplexHierarchyReferenceGateway and builds the product structures gateway on top, so
		/// all three share one session database.
		/// </summary>
		public void ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ReplaceProductByStructure", productStructure, hierarchyLink, replacement))
				{
					ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, SessionData);
					// The two flags are passed as given; if loading the group throws, the
					// exception is wrapped with the ReplaceProductByStructure code like any other
					// failure.
					ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(Common.SystemParameterGroups.Nomenclature, false, true);
					ComplexHierarchyReferenceGateway gateway = new ComplexHierarchyReferenceGateway(parameterGroupsGateway, parameterGroup);
					ProductStructuresGateway productStructuresGateway = new ProductStructuresGateway(gateway);
					productStructuresGateway.ReplaceProductByStructure(productStructure, hierarchyLink, replacement);
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.ReplaceProductByStructure, e);
			}
		}
		#endregion

		/// <summary>
		/// Sets a flag for the request id in the shared cancellation map; the running read for the
		/// same id removes the flag and stops before sending its next part. The session is opened
		/// only to wrap the call and does no database work. A read with Guid.Empty never checks the
		/// map.
		/// </summary>
		public void CancelReadObjects(Guid requestGuid)
		{
			try
			{
				using (new DatabaseClientMethodSession(SessionData.ClientViewId, "CancelReadObjects", requestGuid))
					_cancelledReadRequests[requestGuid] = true;
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.CancelReadObjects, e);
			}
		}

		/// <summary>
		/// Экспорт обработчиков сервера по списку идентификаторов
		/// </summary>
		public byte[] ExportServerEventHandlers(List<Guid> ids)
		{
			try
			{
                // The exported handler data is the gateway's byte array; ImportServerEventHandlers
                // below takes such a byte array and returns the handler list the gateway produces
                // from it.
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ExportServerEventHandlers", ids))
                    return new ServerTasksGateway(session.Database, SessionData).ExportEventHandlers(ids);
            }
			catch (FaultException ex)
            {
                DatabaseObjects.Fault.LogError(ex);
				throw;
            }
			catch (Exception e)
            {
                throw DatabaseObjects.Fault.Build(InernalError.ExportServerEventHandlers, e);
            }
		}

		/// <summary>
		/// Импорт обработчиков сервера из данных
		/// </summary>
		public List<ServerEventHandler> ImportServerEventHandlers(byte[] data)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ImportServerEventHandlers", data))
					return new ServerTasksGateway(session.Database, SessionData).ImportEventHandlers(data);
			}
			catch (FaultException ex)
            {
                DatabaseObjects.Fault.LogError(ex);
				throw;
            }
			catch (Exception e)
            {
                throw DatabaseObjects.Fault.Build(InernalError.ImportServerEventHandlers, e);
            }
		}

		/// <summary>
		/// Обновляет историю загрузок файлов
		/// </summary>
		/// <param name="fileId">Идентификатор версии файла</param>
		public void UpdateFileDownloadHistory(int fileId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "UpdateFileDownloadHistory", fileId))
					new FileReferenceGateway(session.Database, SessionData).UpdateFileDownloadHistory(fileId);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.UpdateFileDownloadHistory, e);
			}
		}
		
		/// <summary>
		/// Возвращает историю загрузок файлов. Если loadSettings.CountOnlyMode == true, вернёт только количество записей (totalCount).
		/// Иначе вернёт объекты - для загрузки первой порции напишем 0. Остальные вернутся в CommunicationObject
		/// </summary>
		public int GetFilesHistory(Guid requestGuid, FileHistoryLoadSettings loadSettings)
		{
			try
			{
				// The session stays open until ReadObjects returns, so the reader can keep pulling
				// pages while parts are sent to the client.
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetFilesHistory", requestGuid, loadSettings))
				{
					FileHistoryReader reader =
						new FileReferenceGateway(session.Database, SessionData).CreateFileHistoryReader(loadSettings);

					// ReadObjects takes over the reader and disposes it on every path. With
					// CountOnlyMode set it returns the total count; otherwise, with three pages
					// and no cancellation, it returns 3, the number of parts sent.
					return ReadObjects(requestGuid, reader);
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetFilesHistory, e);
			}
		}
		
		/// <summary>
		/// Возвращает список ссылок на объекты, открытыие при помощи компонентов, работающих в режиме совместимости.
		/// </summary>
		public List<CompatibilityWindow> GetWindowsInCompatibilityMode()
		{
			try
			{
				// Get returns the gateway's CompatibilityWindow list, while Set below takes only
				// Guids and passes them on unchanged.
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetWindowsInCompatibilityMode"))
					return new WindowsInCompatibilityModeGateway(session.Database, SessionData).GetWindowsInCompatibilityMode();
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetWindowsInCompatibilityMode, e);
			}
		}

		/// <summary>
		/// Сохраняет в БД список ссылок на объекты, открытыие при помощи компонентов, работающих в режиме совместимости.
		/// </summary>
		public void SetWindowsInCompatibilityMode(List<Guid> ids)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetWindowsInCompatibilityMode", ids))
					new WindowsInCompatibilityModeGateway(session.Database, SessionData).SetWindowsInCompatibilityMode(ids);
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.SetWindowsInCompatibilityMode, e);
			}
		}

        /// <summary>
        /// Метод проверяет, можно ли с текущим сервером использовать открытый или закрытый ключ сертификата.
        /// </summary>
        public bool SupportCertificates()
        {
            try
            {
                // Opens a session only to inspect its database: the result is true exactly when
                // the server type is Direct, and any other type gives false.
                using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SupportCertificates"))
                    return session.Database.DatabaseServer == DatabaseServerType.Direct;
            }
            catch (FaultException ex)
            {
                DatabaseObjects.Fault.LogError(ex);
                throw;
            }
            catch (Exception e)
            {
                throw DatabaseObjects.Fault.Build(InernalError.SupportCertificates, e);
            }
        }

        #region Public & IDisposable Members

        /// <summary>
        /// Every operation goes through this getter, so any call made before session data is set
        /// fails here with an ApplicationException that has no message.
        /// </summary>
        private ClientSessionData SessionData
		{
			get
			{
				if (_sessionData == null)
					throw new ApplicationException();
				return _sessionData;
			}
		}

		/// <summary>
		/// Returns either the total count or the number of parts streamed. The reader is disposed
		/// when this method leaves, whichever branch runs.
		/// </summary>
		private int ReadObjects(Guid requestGuid, PageReader<DynamicDataSet> reader)
		{
			using (reader)
			{
				// In count-only mode one MoveNext is made before TotalCount is read, and nothing
				// is sent through the callback.
				if (reader.CountOnlyMode)
				{
					reader.MoveNext();
					return reader.TotalCount;
				}

				// The callback channel of the current WCF operation is used, so this has to run
				// within the service operation that received the request.
				IApplicationServerCallback callback = OperationContext.Current.GetCallbackChannel<IApplicationServerCallback>();
				IContextChannel callbackChannel = (IContextChannel)callback;
				TimeSpan prevTimeout = callbackChannel.OperationTimeout;
				// Each part is a callback call; the timeout is raised to 15 minutes for the whole
				// stream and restored in finally, so the channel gets its old timeout back even if
				// sending throws.
				callbackChannel.OperationTimeout = TimeSpan.FromMinutes(15);
				try
				{
					return ReadAndSendObjectsToClient(requestGuid, reader, callback, callbackChannel);
				}
				finally
				{
					callbackChannel.OperationTimeout = prevTimeout;
				}
			}
		}

		private int ReadAndSendObjectsToClient(Guid requestGuid, PageReader<DynamicDataSet> reader, IApplicationServerCallback callback, IContextChannel callbackChannel, int previousSendingsCount = 0)
		{
			// previousSendingsCount is both the index sent with each part and the result: the
			// first part goes out with index 0, and after three parts the method returns 3.
			while (reader.MoveNext())
			{
				// If the client channel is no longer Opened or Created, the method returns 0, not
				// the number of parts already sent.
				if (
					!callbackChannel.State.OneOf(CommunicationState.Opened, CommunicationState.Created)
					)
					return 0;
				// TryRemove both checks and clears the cancel flag, so one CancelReadObjects stops
				// one read. Breaking here returns the count sent so far, for example 2 when the
				// cancel is seen after two parts; the page just read is not sent.
				if (requestGuid != Guid.Empty && _cancelledReadRequests.TryRemove(requestGuid, out _))
					break;
				DynamicDataSet objects = reader.Current;
				objects.Optimize();
				callback.ReceiveObjectsPart(requestGuid, previousSendingsCount, objects);
				previousSendingsCount++;
			}

			return previousSendingsCount;
		}

		/// <summary>
		/// Reads the remote endpoint property WCF attaches to incoming messages; when it is missing
		/// or of another type, an empty string is returned instead of an address.
		/// </summary>
		private static string GetClientAddress()
        {
            object prop;
            if (OperationContext.Current.IncomingMessageProperties.TryGetValue(System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name, out prop))
            {
                if (prop is System.ServiceModel.Channels.RemoteEndpointMessageProperty endpoint)
                    return endpoint.Address;
            }
            return string.Empty;
		}

		/// <summary>
		/// Builds a six-item array in this order: the version available for update, the auto-update
		/// show-request setting as text, a fixed version string, the user, the host and the client
		/// address. The user is the SID under Windows authentication and the login otherwise. It
		/// calls GetClientAddress, so it needs a current OperationContext.
		/// </summary>
		public static string[] GetVersionErrorDetails(ConnectionParameters parameters)
		{
			return new[]
			{
				ApplicationServerService.VersionAvailableForUpdate,
				ApplicationServerService.Config.AutoUpdate.ShowRequest.ToString(),
				"15.1.0.500",
				string.Format("User: {0}", parameters.WindowsAuthentication ? parameters.Sid : parameters.Login),
				string.Format("HostName: {0}", parameters.Host),
				string.Format("Address: {0}", GetClientAddress())
			};
		}
		#endregion

		#region Subscriptions

		/// <summary>
		/// Registers the key and item with NotificationManager first and only then records the
		/// subscription in _subscriptions; the lock serialises additions with any other code that
		/// locks the same list.
		/// </summary>
		private Subscription Subscribe(WatchKey key, WatcherItem item)
		{
			var subscription = new Subscription
			{
				Key = key,
				Item = item
			};

			NotificationManager.Subscribe(subscription.Key, subscription.Item);
			lock (_subscriptions)
			{
				_subscriptions.Add(subscription);
			}

			// The caller gets the same Subscription instance that was stored in the list.
			return subscription;
		}
		#endregion

		#region ILoggingData Members

		/// <summary>
		/// The logging methods wrap the gateway call in an extra DatabaseSession over the method
		/// session's database; because the using blocks are nested, it is disposed before the
		/// method session.
		/// </summary>
		public LoggedReference[] GetReferencesWithDataLogging()
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetReferencesWithDataLogging"))
				{
					using (new DatabaseSession(session.Database))
						return new LoggingDataChangeGateway(session.Database, SessionData).GetLoggedReferences();
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetLoggedReferences, e);
			}
		}

		public LoggedEventBase[] GetDataChangeEvents(int referenceId, LoggedEventFilter filter)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDataChangeEvents", referenceId, filter))
				{
					using (new DatabaseSession(session.Database))
						return new LoggingDataChangeGateway(session.Database, SessionData).GetDataChangeEvents(referenceId, filter);
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetLoggedEvents, e);
			}
		}

		public LoggedEventDetailsDataChange GetDataChangeEventDetail(int referenceId, long eventId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDataChangeEventDetail", referenceId, eventId))
				{
					using (new DatabaseSession(session.Database))
						return
							new LoggingDataChangeGateway(session.Database, SessionData).GetDataChangeEventDetails(
								referenceId, new[] { eventId }).SingleOrDefault();
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetLoggedEventDetails, e);
			}
		}

		/// <summary>
		/// Both detail methods report failures with the same GetLoggedEventDetails code.
		/// </summary>
		public LoggedEventDetailsDataChange[] GetDataChangeEventDetails(int referenceId, ICollection<long> events)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDataChangeEventDetails", referenceId, events))
				{
					using (new DatabaseSession(session.Database))
						return
							new LoggingDataChangeGateway(session.Database, SessionData).GetDataChangeEventDetails(
								referenceId, events);
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetLoggedEventDetails, e);
			}
		}

		public LoggedEventFilterParameters GetLoggedEventFilterParameters(int referenceId)
		{
			try
			{
				using (var session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetLoggedEventFilterParameters", referenceId))
				{
					using (new DatabaseSession(session.Database))
						return new LoggingDataChangeGateway(session.Database, SessionData).GetLoggedEventFilterParameters(referenceId);
				}
			}
			catch (FaultException ex)
			{
				DatabaseObjects.Fault.LogError(ex);
				throw;
			}
			catch (Exception e)
			{
				throw DatabaseObjects.Fault.Build(InernalError.GetLoggedEventFilterParameters, e);
			}
		}


		#endregion

		/// <summary>
		/// Connects first and then subscribes the current user to mail and reminder notifications,
		/// adding two subscriptions per call. There is no try here, so failures from Connect or
		/// Subscribe reach the caller unwrapped, and if Connect throws no subscription is made.
		/// SessionData must be available once Connect returns, or the getter throws after the
		/// connection is already made.
		/// </summary>
		public ConnectionResult ConnectMailServer(ConnectionParameters parameters)
		{
			ConnectionResult connectResult = Connect(parameters);

			MailWatchKey connectMailKey = new MailWatchKey(SessionData.UserId);
			MailWatcherItem subscriptionMailItem = new MailWatcherItem();
			// The returned Subscription objects are not kept here; they stay reachable through
			// _subscriptions.
			Subscribe(connectMailKey, subscriptionMailItem);
			ReminderWatchKey connectReminderKey = new ReminderWatchKey(SessionData.UserId);
			ReminderWatcherItem subscriptionReminderItem = new ReminderWatcherItem();
			Subscribe(connectReminderKey, subscriptionReminderItem);

			return connectResult;
		}

		/// <summary>
		/// Mail methods report failures in the returned RequestResult instead of throwing: a
		/// QueryExecuteException keeps its query, message and database error type, while any other
		/// exception is built from the method name alone. Error is set only when the gateway call
		/// fails.
		/// </summary>
		public RequestResult AddCategory(int category, List<int> userItemId, MailItemType itemType)
		{
			var res = new RequestResult();
			// SessionData is read before the try, so a missing session throws ApplicationException
			// to the caller instead of filling the result; errors while opening or disposing the
			// mail session also escape the try.
			using (var session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "AddCategory"))
			{
				try
				{
					var gateway = new MailGateway(session.Database, SessionData);
					gateway.AddCategory(category, userItemId, itemType);
				}
				catch (QueryExecuteException ex)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, ex.Query, ex.ErrorMessage, ex.DatabaseErrorType);
				}
				catch (Exception e)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}
			return res;

		}

		public RequestResult RemoveCategory(int category, List<int> userItemId, MailItemType itemType)
		{
			var res = new RequestResult();
			using (var session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "RemoveCategory"))
			{
				try
				{
					var gateway = new MailGateway(session.Database, SessionData);
					gateway.RemoveCategory(category, userItemId, itemType);
				}
				catch (QueryExecuteException ex)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, ex.Query, ex.ErrorMessage, ex.DatabaseErrorType);
				}
				catch (Exception e)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}
			return res;

		}

		/// <summary>
		/// Works like AddCategory and RemoveCategory, but without a category argument; only the
		/// item ids and their type go to the gateway.
		/// </summary>
		public RequestResult ClearCategories(List<int> userItemId, MailItemType itemType)
		{
			var res = new RequestResult();
			using (var session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "ClearCategories"))
			{
				try
				{
					var gateway = new MailGateway(session.Database, SessionData);
					gateway.ClearCategories(userItemId, itemType);
				}
				catch (QueryExecuteException ex)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, ex.Query, ex.ErrorMessage, ex.DatabaseErrorType);
				}
				catch (Exception e)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}
			return res;
		}

		/// <summary>
		/// Uses AccountsGateway rather than MailGateway and returns its boolean in Value; when an
		/// error is caught, Value keeps its default.
		/// </summary>
		public BooleanRequestResult SaveCategories(List<MailCategory> categories)
		{
			var res = new BooleanRequestResult();
			using (var session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "SaveCategories"))
			{
				try
				{
					var gateway = new AccountsGateway(session.Database, SessionData);
					res.Value = gateway.SaveCategories(categories);
				}
				catch (QueryExecuteException ex)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, ex.Query, ex.ErrorMessage, ex.DatabaseErrorType);
				}
				catch (Exception e)
				{
					res.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}
			return res;
		}

	}
}
