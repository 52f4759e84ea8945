namespace SelroLia.DOCs.Server.Services
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using SelroLia.DOCs.AuthenticationService.Contract;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Services;
	using SelroLia.DOCs.Data.DesignContexts.Events;
	using DataLog = SelroLia.DOCs.Data.Logging.DataLog;
	using SelroLia.DOCs.DatabaseObjects;
	using SelroLia.DOCs.DatabaseObjects.Export;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
	using SelroLia.DOCs.DatabaseObjects.Import;
	using SelroLia.DOCs.DatabaseObjects.Logging;
	using SelroLia.DOCs.RPC.Server;
	using SelroLia.DOCs.Server.EventServer;
	using SelroLia.DOCs.Server.Sessions;
    using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
    using SelroLia.DOCs.FullTextSearch.Infastructure;

    /// <summary>Представляет реализацию сервиса приложения, выполняемого на сервере</summary>
    internal sealed partial class AppServerImpl : AppServer, IDisposable
	{
        /// <summary>Получить информацию о пользователях, подключенных к серверу</summary>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Информация о пользователях, подключенных к серверу</returns>
        public override ValueTask<List<ConnectionInfo>> GetConnectedUsers(ServerCallContext context)
        {
            // Every method opens this method session first and keeps it until it returns. The
            // gateways below are built on its Database, so they must not outlive it.
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new ClientViewsGateway(client.Database, this.SessionData);
            var connections = new Dictionary<int, ConnectionInfo>();

            // Sessions are grouped by client view, so one entry stands for all connections of that
            // view. For example, three sessions where two share view 7 give two entries, and the
            // entry for view 7 has Count 2.
            foreach (var clientData in SessionManager.GetSessions())
            {
                // Repeat sessions of a view only raise the count and add their licences. The
                // HashSet drops licences that are already present, so two sessions holding the
                // same licence still list it once.
                if (connections.TryGetValue(clientData.ClientViewId, out var existInfo))
                {
                    existInfo.Count++;
                    // A session with null Products adds no licences but is still counted.
                    clientData.Products?.ForEach(p => existInfo.Licenses.Add(p.License));
                }
                else
                {
                    // The first session of a view creates the entry. A null Products list gives an
                    // empty licence set rather than a null one, so the later Add calls never hit a
                    // null set.
                    var info = new ConnectionInfo
                    {
                        Count = 1,
                        Licenses = clientData.Products == null ? new HashSet<LicenseId>() : new HashSet<LicenseId>(clientData.Products.Select(p => p.License)),
                    };

                    connections.Add(clientData.ClientViewId, info);
                }
            }

            // View details are loaded in one call for all collected ids, not once per session.
            // User options are skipped because only the view itself is reported.
            foreach (var clientView in gateway.GetClientViews(connections.Keys, skip: false))
            {
                // The indexer expects every returned view id to be a key collected above, and it
                // throws if one is not. An id the gateway does not return keeps a null ClientView
                // in the result.
                connections[clientView.Key.Id].ClientView = clientView;
            }

            // The entries are returned in dictionary order, one per distinct client view. With no
            // sessions the list is empty.
            return new ValueTask<List<ConnectionInfo>>(connections.Values.ToList());
        }

        /// <summary>Получить представление клиента</summary>
        /// <param name="id">Идентификатор представления</param>
        /// <param name="options">Загружать опции представления</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Представление</returns>
        public override ValueTask<ClientView> GetClientView(int id, bool options, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new ClientViewsGateway(client.Database, this.SessionData);

            // A negative id stands for the caller's own view, taken from the session data. Zero
            // and positive ids are passed through as given.
            return new ValueTask<ClientView>(gateway.GetClientView(id < 0 ? this.SessionData.ClientViewId : id, options));
        }

        /// <summary>Смена пароля</summary>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Результат смены пароля</returns>
        public override ValueTask<bool> ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new UserParametersGateway(client.Database, this.SessionData);

            return new ValueTask<bool>(gateway.ChangePassword(userId, oldPassword, newPassword, expirationDate));
        }

        /// <summary>Определяет есть ли мастер пароль у пользователя</summary>
        /// <param name="userId">Идентификатор пользователя</param>
        public override ValueTask<bool> IsMasterPasswordExists(int userId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new UserParametersGateway(client.Database, this.SessionData);

            return new ValueTask<bool>(gateway.IsMasterPasswordExists(userId));
        }

        /// <summary>Устанавливает мастер пароля пользователю</summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="masterPassword">Мастер пароль</param>
        public override ValueTask<bool> SetMasterPassword(int userId, string masterPassword, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new UserParametersGateway(client.Database, this.SessionData);

            return new ValueTask<bool>(gateway.SetMasterPassword(userId, masterPassword));
        }

        /// <summary>Устанавливает пароль из мастер пароля, если есть времени действия которого ещё не истекло</summary>
        /// <param name="userId">Идентификатор пользователя</param>
        public override ValueTask<bool> SetPasswordFromMasterPassword(int userId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new UserParametersGateway(client.Database, this.SessionData);

            return new ValueTask<bool>(gateway.SetPasswordFromMasterPassword(userId));
        }

        /// <summary>Получение пользователя по Sid</summary>
        /// <param name="sid">Sid пользователя</param>
        public override ValueTask<int> GetUserBySid(string sid, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new UsersGateway(client.Database, this.SessionData);

            return new ValueTask<int>(gateway.GetUserIdBySid(sid));
        }

		/// <summary>Получить список представлений пользователя</summary>
		/// <param name="skip">Идентификаторы пропускаемых представлений</param>
		/// <param name="context">Контекст сервера</param>
		/// <returns>Список представлений пользователя</returns>
		public override ValueTask<List<ClientView>> GetClientViews(int[] skip, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new ClientViewsGateway(client.Database, this.SessionData);

            return new ValueTask<List<ClientView>>(gateway.GetClientViews(skip, skip: true));
        }

        /// <summary>Обновить опции представлений</summary>
        /// <param name="clientView">Представление</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask UpdateCurrentUserOptions(ClientView clientView, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new ClientViewsGateway(client.Database, this.SessionData);

            gateway.UpdateCurrentUserOptions(clientView);

            return new ValueTask();
        }

        /// <summary>Выполнить экспорт данных из БД</summary>
        /// <param name="message">Информация для экспорта данных</param>
        /// <param name="response">Поток для записи данных экспорта</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override async ValueTask Export(ExportMessage message, ResponseWriter<ExportPartMessage> response, ServerCallContext context)
        {
            using var session = new DatabaseClientMethodSession(this.SessionData, context);
            {
                // The database session is declared before the timeout override, so it is disposed
                // after it. With using declarations the braces around these lines do not shorten
                // their lifetime; all of them live to the end of the method.
                using var dbSession = new DatabaseSession(session.Database);
                // This sets the command timeout to 7200 seconds, two hours, because an export can
                // run long. The using declaration holds it until the method ends, and disposal is
                // expected to restore the previous value before the database session is disposed.
                using var fix = new FixValue<int>(session.Database, "CommandTimeout", (int)TimeSpan.FromHours(2).TotalSeconds, true);
                {
                    // The gateway writes parts straight to the response stream. It is disposed
                    // before the timeout and the sessions, in reverse order of declaration.
                    using var exportGateway = new ExportToClientGateway(session.Database, this.SessionData, message, response);

                    await exportGateway.ExportAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>Выполнить импорт данных в БД</summary>
        /// <param name="request">Поток данных для импорта</param>
        /// <param name="response">Информация об импорте</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override async ValueTask Import(RequestReader<ImportMessage> request, ResponseWriter<ImportPartMessage> response, ServerCallContext context)
        {
            using var session = new DatabaseClientMethodSession(this.SessionData, context);
            {
                using var dbSession = new DatabaseSession(session.Database);

                // Import gets the same two-hour command timeout as export, and it lasts for the
                // whole call, including the catalog refresh.
                using var fix = new FixValue<int>(session.Database, "CommandTimeout", (int)TimeSpan.FromHours(2).TotalSeconds, true);

                // The result of MoveNextAsync is not checked. If the stream is empty, Current is
                // not a DataImportMessage and the check below throws.
                await request.MoveNextAsync().ConfigureAwait(false);

                // The first message in the stream must be the DataImportMessage header. The
                // gateway reads the rest of the request itself, so this header must be taken off
                // before the gateway is built.
                if (request.Current as DataImportMessage is not { } message)
                {
                    throw new InvalidOperationException($"{nameof(request)}.{nameof(request.Current)} is not {typeof(DataImportMessage)}");
                }

                using var importGateway = new ImportFromClientGateway(session.Database, this.SessionData, message, request, response);

                await importGateway.Import().ConfigureAwait(false);

                // Runs only after the import has finished without an exception, so clients are
                // asked to refresh their reference catalogs only for data that was actually
                // imported.
                EventServerConnection.RefreshReferenceCatalog(0, ChangeType.None);
            }
        }

        /// <summary>Получить узлы дерева активного каталога доступные клиенту для прикрепления</summary>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Список имён узлов активного каталога</returns>
        public override ValueTask<List<string>> GetHosts(ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new HostsGateway(client.Database, this.SessionData);

            return new ValueTask<List<string>>(gateway.GetHosts());
        }

		/// <summary>Подписаться на событие</summary>
		/// <param name="type">Тип события</param>
		/// <param name="objects">Объекты для отслеживания</param>
		/// <param name="context">Контекст сервера</param>
		/// <returns>Идентификатор подписки</returns>
		public override ValueTask<int> Subscribe(NotificationType type, ObjectKeyCollection objects, ServerCallContext context)
        {
            using (new DatabaseClientMethodSession(this.SessionData, context))
            {
                // The subscription store and the watcher id counter are passed in by reference, so
                // ids come from this instance's counter and advance with each subscription.
                return new ValueTask<int>(App.Subscription.Subscribe(this.SessionData, this.Notify, context, type, objects, this._subscriptions, ref this._nextWatcherId));
            }
        }

        /// <summary>Отписаться от события</summary>
        /// <param name="watcherId">Идентификатор подписки</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask Unsubscribe(int watcherId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            // Only the watcher id is given, and removal goes through this instance's subscription
            // store.
            App.Subscription.Unsubscribe(this.SessionData, context, watcherId, this._subscriptions);

            return new ValueTask();
        }

        /// <summary>Получить список приложений</summary>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Список приложений</returns>
        public override ValueTask<List<ApplicationDataObject>> GetApplications(ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            ApplicationsGateway gateway = new ApplicationsGateway(client.Database, this.SessionData);

            return new ValueTask<List<ApplicationDataObject>>(gateway.GetApplications());
        }

        /// <summary>Сохранить сведения о приложении</summary>
        /// <param name="applicationDataObject">Сведения о приложении</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask SaveApplication(ApplicationDataObject applicationDataObject, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            ApplicationsGateway gateway = new ApplicationsGateway(client.Database, this.SessionData);

            gateway.SaveApplication(applicationDataObject);
            return new ValueTask();
        }

        /// <summary>Удалить сведения о приложении</summary>
        /// <param name="applicationDataObject">Приложение</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask DeleteApplication(ApplicationDataObject applicationDataObject, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            ApplicationsGateway gateway = new ApplicationsGateway(client.Database, this.SessionData);

            gateway.DeleteApplication(applicationDataObject);
            return new ValueTask();
        }

        /// <summary>Получить окна в режиме совместимости</summary>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Список окон в режиме совместимости</returns>
        public override ValueTask<List<CompatibilityWindow>> GetWindowsInCompatibilityMode(ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            WindowsInCompatibilityModeGateway gateway = new WindowsInCompatibilityModeGateway(client.Database, this.SessionData);

            return new ValueTask<List<CompatibilityWindow>>(gateway.GetWindowsInCompatibilityMode());
        }

        /// <summary>Устновить окна в режиме совместимости</summary>
        /// <param name="ids">Идентификаторы окон</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask SetWindowsInCompatibilityMode(List<Guid> ids, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            WindowsInCompatibilityModeGateway gateway = new WindowsInCompatibilityModeGateway(client.Database, this.SessionData);
            gateway.SetWindowsInCompatibilityMode(ids);
            return new ValueTask();
        }

        /// <summary>Создать токен для сервиса выдачи ссылок авторизации</summary>
        /// <param name="authInfo">Информация об авторизации</param>
        /// <param name="content">Содержимое подписи</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Подписанный токен</returns>
        public override ValueTask<FileAuthTokenData> CreateToken(AuthInfo authInfo, byte[] content, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            // The token is valid for five minutes from the request. UtcNow is read twice, so
            // ExpirationDate may fall a little more than five minutes after RequestDate.
            var fileAuthTokenData = new FileAuthTokenData
            {
                RequestDate = DateTime.UtcNow,
                ExpirationDate = DateTime.UtcNow.AddMinutes(5),
                RequestId = Guid.NewGuid()
            };
            // Signing has to come after all fields are set, because any later change to the token
            // would not be covered by the signature.
            fileAuthTokenData.Sign(authInfo, content);

            return new ValueTask<FileAuthTokenData>(fileAuthTokenData);
        }

        /// <summary>Пересоздать индексы для группы справочников</summary>
        /// <param name="groupId">Идентификатор группы справочников</param>
        /// <param name="context">Контекст сервера</param>
        /// <returns>Асинхронная задача</returns>
        public override ValueTask RecreateFullTextSearchIndicies(int groupId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            // The setting is checked before any database work. When full-text search is off, the
            // call fails with the setting's name as the message.
            if (!ApplicationServerService.Config.FullTextSearchingEnabled)
            {
                throw new InvalidOperationException(nameof(ApplicationServerService.Config.FullTextSearchingEnabled));
            }
            // The whole subtree under the group is loaded, so indexes are rebuilt for all nested
            // groups, not just the given one.
            var group = new ParameterGroupsGateway(client.Database, this.SessionData).
                                           GetParameterGroupTree(groupId, LoadChildParameterGroupsMode.All, true);

            FullTextSearchFactory.
                CreateReferenceGroupService(client.Database, ApplicationServerService.Config).
                RecreateIndicies(new ReferenceGroup(group));

            return new ValueTask();
        }

        /// <summary>
        /// Список таблиц и полей, за которыми включено логирование
        /// </summary>
        public override ValueTask<DataLog.DataLogReference[]> GetReferencesWithDataLogging(ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            // A caller who is not an administrator gets an empty array instead of an error, and no
            // database session is opened. The detail methods below reject such callers instead.
            if (!this.SessionData.Access.IsAdministrator)
            {
                return new ValueTask<DataLog.DataLogReference[]>(Array.Empty<DataLog.DataLogReference>());
            }

            // The database session is opened only after the access check, so denied calls never
            // open it.
            using var dbSession = new DatabaseSession(client.Database);
            using var gateway = new DataLogReadGateway(client.Database, this.SessionData);

            return new ValueTask<DataLog.DataLogReference[]>(gateway.GetLoggedReferences());
        }

        /// <summary>
        /// Детали записи журнала данных. Полученные детали объекта ограничены заданным Top 
        /// – количеством строк в детальной информации, типом дельта-файла и другими критериями.
        /// </summary>
        /// <param name="referenceId">Идентификатор таблицы.</param>
        /// <param name="eventId">Идентификатор события зафиксированного в логе.</param>
        public override ValueTask<DataLog.DataLogEventDetails> GetDataChangeEventDetail(int referenceId, long eventId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            // The access check comes before the database session and the gateway are created, so a
            // denied caller causes no reads.
            LogAccessValidator.ValidateAdministratorAccess(this.SessionData.Access.IsAdministrator);

            using var dbSession = new DatabaseSession(client.Database);
            using var gateway = new DataLogReadGateway(client.Database, this.SessionData);

            // A single id is sent through the batch query. SingleOrDefault returns null when the
            // event is not found and throws if more than one detail comes back.
            return new ValueTask<DataLog.DataLogEventDetails>(gateway.GetDataChangeEventDetails(referenceId, new long[] { eventId }).SingleOrDefault());
        }

        /// <summary>
        /// Детали записи журнала данных. Полученные детали объекта ограничены заданным Top 
        /// – количеством строк в детальной информации, типом дельта-файла и другими критериями.
        /// </summary>
        /// <param name="referenceId">Идентификатор таблицы.</param>
        /// <param name="events">Идентификаторы событий зафиксированных в логе.</param>
        public override ValueTask<DataLog.DataLogEventDetails[]> GetDataChangeEventDetails(int referenceId, ICollection<long> events, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            // Same administrator check as the single-event method. Here a denied caller gets an
            // error, not an empty result.
            LogAccessValidator.ValidateAdministratorAccess(this.SessionData.Access.IsAdministrator);

            using var dbSession = new DatabaseSession(client.Database);
            using var gateway = new DataLogReadGateway(client.Database, this.SessionData);

            // Details for several events of one reference are read in a single batch call.
            return new ValueTask<DataLog.DataLogEventDetails[]>(gateway.GetDataChangeEventDetails(referenceId, events));
        }

        /// <summary>Получает идентификаторы замещенных дочерних элементов в контексте применяемости</summary>
        public override ValueTask<List<int>> GetSubstitutesForDesignContext(int referenceId, int contextId, DateTime? date, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            // The gateway is tied to one reference, so every id passed to these design-context
            // methods must belong to the given referenceId.
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            return new ValueTask<List<int>>(gateway.GetSubstitutesForDesignContext(contextId, date));
        }

        /// <summary>Сделать копию замещенных дочерних элементов в контексте применяемости</summary>
        public override ValueTask<List<DesignContextEvent>> CopyMoveDesignContextChanges(int referenceId, Dictionary<int, bool> substituteIds, int contextId, DateTime date, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            // Each key of the dictionary is a substitute id; the bool is passed to CopyMoveChanges
            // unchanged. The returned events describe the changes that were made.
            return new ValueTask<List<DesignContextEvent>>(gateway.CopyMoveChanges(substituteIds, contextId, date));
        }

        /// <summary>Удалить замещения для дочерних элементов</summary>
        public override ValueTask DeleteDesignContextChanges(int referenceId, List<int> substituteIds, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            gateway.DeleteDesignContextChanges(substituteIds);
            return new ValueTask();
        }

        /// <summary>Подтвердить актуальность конфликтных замещений в контексте применяемости</summary>
        public override ValueTask ConfirmConflictChanges(int referenceId, List<int> substituteIds, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            // Confirming marks the substitutes as no longer in conflict with their substituted
            // originals. The third argument is passed as true.
            gateway.SetConflictWithSubstitutedObjects(substituteIds, ConflictWithOriginal.None, true);
            return new ValueTask();
        }

        /// <summary>Проверка замещений дочерних элементов с условиями применяемости в контексте применяемости</summary>
        public override ValueTask<Dictionary<int, int>> CheckApplicabilityChangedInContext(int referenceId, List<int> objectIds, int contextId, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            // The result maps ids to integers produced by the gateway for the given context.
            return new ValueTask<Dictionary<int, int>>(gateway.CheckApplicabilityChangedInContext(objectIds, contextId));
        }

        /// <summary>Применить изменения замещения в контекст применяемости</summary>
        public override ValueTask<List<DesignContextEvent>> ApplyDesignContextChanges(int referenceId, List<int> substituteIds, DateTime date, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);
            var gateway = new DesignContextsGateway(client.Database, referenceId, this.SessionData);
            // The changes are applied as of the given date, and the events produced are returned
            // to the caller.
            return new ValueTask<List<DesignContextEvent>>(gateway.ApplyChanges(substituteIds, date));
        }

        /// <summary>
        /// Выполнить операцию "Поместить на редактирование" с возможностью перемещения области видимости
        /// объекта <paramref name="info"/> и его связанных данных в рамках теккущего сеанса.
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <param name="checkOutParameters">Дополнительные параметры выполнения.</param>
        /// <returns>Список объектов, помещенных на редактирование, лишенных данных о содержимом.</returns>
        public override ValueTask<List<GroupObjects<ReferenceDataObject>>> CheckOut(PacketOperationInfo info, CheckOutParameters checkOutParameters, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopCheckOutGateway(client.Database, this.SessionData);

            // The returned objects carry no content data, only what is needed to describe them.
            return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(gateway.CheckOut(info, checkOutParameters));
        }

        /// <summary>
        /// Выполнить операцию "Отменить редактирование" объекта <paramref name="info"/> и его связанных 
        /// данных в рамках теккущего сеанса.
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <returns>Список отмененных объектов, лишенных данных о содержимом.</returns>
        public override ValueTask<List<GroupObjects<ReferenceDataObject>>> UndoCheckOut(PacketOperationInfo info, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopUndoCheckOutGateway(client.Database, this.SessionData);

            return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(gateway.UndoCheckOut(info));
        }

        /// <summary>
        /// Выполнить операцию "Сохранить изменения" с возможностью перемещения области видимости объекта 
        /// <paramref name="info"/> и его связанных данных в рамках теккущего сеанса. 
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <param name="checkInParameters">Информация о новой области видимости и о комментарии к новой версии файла.</param>
        /// <returns>Список объектов сохраненных объектов, лишенных данных о содержимом.</returns>
        public override ValueTask<List<GroupObjects<ReferenceDataObject>>> CheckIn(PacketOperationInfo info, CheckInParameters checkInParameters, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopCheckInGateway(client.Database, this.SessionData);

            // The call is passed true and a null import context, because this is an interactive
            // check-in and not part of an import. The cast picks the overload that takes an
            // ImportContext.
            return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(gateway.CheckIn(info, checkInParameters, true, (ImportContext)null));
        }

        /// <summary>
        /// Выполнить операцию "Восстановить" с возвожностью задания комментария для объекта 
        /// <paramref name="info"/> и его связанных данных в рамках теккущего сеанса.
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <param name="skipLinks">Задает режим обработки настроек ссылок на объекты.</param>
        /// <param name="comment">Комментарий.</param>
        /// <returns>Список восстановленных объектов, лишенных данных о содержимом.</returns>
        public override ValueTask<List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, 
            string comment, RestoreDuplicatesMode restoreDuplicatesMode, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopGateway(client.Database, this.SessionData);

            // No batch is passed, so the restore runs on its own. The cast to Batch picks the
            // right overload, and the final true is passed as is.
            return new ValueTask<List<GroupObjects<ReferenceDataObject>>>(gateway.RestoreRecycleBin(info, skipLinks, comment, restoreDuplicatesMode, (Batch)null, true));
        }

        /// <summary>
        /// Получить дубликаты объекта <paramref name="info"/> и его связанных данных 
        /// для восстановления из области восстановления.
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <returns>Список сведений о дубликатах.</returns>
        public override ValueTask<List<DuplicateInfo>> GetDuplicateObjectsForRecycleRestore(PacketOperationInfo info, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopGateway(client.Database, this.SessionData);

            // The duplicate list lets the caller choose a RestoreDuplicatesMode before it calls
            // the restore.
            return new ValueTask<List<DuplicateInfo>>(gateway.GetDuplicateObjectsForRecycleRestore(info));
        }

        /// <summary>
        /// Выполнить операцию "Очистить область восстановления" для объекта <paramref name="info"/> и его связанных данных 
        /// в рамках теккущего сеанса.
        /// </summary>
        /// <param name="info">Информация об объекте операции.</param>
        /// <returns>Результат выполнения операции</returns>
        public override ValueTask<EmptyRecycleBinResult> EmptyRecycleBin(PacketOperationInfo info, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopGateway(client.Database, this.SessionData);

            return new ValueTask<EmptyRecycleBinResult>(gateway.EmptyRecycleBin(info));
        }

        /// <summary>
        /// Содержатся ли на рабочем столе или в области восстановления объекты,
        /// ограниченные областью видимости, для заданных представлений
        /// </summary>
        /// <param name="clientViewIds">Идентификаторы представлений.</param>
        public override ValueTask<bool> HasDesktopObjects(int[] clientViewIds, ServerCallContext context)
        {
            using var client = new DatabaseClientMethodSession(this.SessionData, context);

            var gateway = new DesktopGateway(client.Database, this.SessionData);

            // The check covers every view id given, and the result tells whether any of them has
            // such objects.
            return new ValueTask<bool>(gateway.HasDesktopObjects(clientViewIds));
        }
    }
}
