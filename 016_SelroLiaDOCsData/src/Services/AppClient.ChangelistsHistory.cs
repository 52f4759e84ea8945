namespace SelroLia.DOCs.Data.Services
{
	#region Using Directives

	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data.DesignContexts.Events;
	using SelroLia.DOCs.Data.Logging.DataLog;
	using SelroLia.DOCs.RPC.Client;
	using SelroLia.DOCs.RPC.Services;

	#endregion

	/// <summary>
	/// Класс - прокси, который обеспечивает взаимодействие с сервером приложений.
	/// </summary>
	/// 
	public abstract partial class AppClient : ServiceClient
	{
		#region Declarations

		#region Calls

		/// <summary>
		/// Получает код пользователя, который попытался авторизоваться, по его SID.
		/// </summary>
		/// <param name="sid">SID пользователя.</param>
		/// <returns>Код пользователя, с которым был связан SID.</returns>
		/// <exception cref="ArgumentException">
		/// Не задан SID пользователя.
		/// </exception>
		/// <remarks>
		/// <note type="caution">
		/// При любых проблемах с авторизацией пользователя возбуждается исключение.
		/// </note>
		/// </remarks>
		/// 
		[AttachedTo("GetUserBySid")]
		public virtual int GetUserBySid(string sid, ClientCallContext context = null)
		{
			// The user code comes from the async call. Per the contract above, authorisation
			// problems surface as exceptions rather than as a special return value.
			return TaskSyncCall.Execute(GetUserBySidAsync, sid, context);
		}

		/// <summary>
		/// Получает список видов клиента, в которых пользователь для которого была создана сессия имеет просмотр.
		/// </summary>
		/// <param name="skip">Список элементов, которые необходимо пропустить, так как на клиенте они уже есть.</param>
		/// <returns>
		/// Список видов клиента пользователя для которого была создана сессия.
		/// </returns>
		/// 
		[AttachedTo("GetClientViews")]
		public virtual List<ClientView> GetClientViews(int[] skip = null, ClientCallContext context = null)
		{
			// A null skip is forwarded as null. Any meaning of null versus an empty array is left
			// to GetClientViewsAsync.
			return TaskSyncCall.Execute(GetClientViewsAsync, skip, context);
		}

		/// <summary>
		/// Обновляет пользовательские настройки и другие параметры в таблице пользователя для вида клиента.
		/// </summary>
		/// <param name="clientView">Вид клиента.</param>
		/// <exception cref="Exception">
		/// Если вид клиента является пустым <see langword="null"/> или не существует в базе данных.
		/// </exception>
		/// 
		[AttachedTo("UpdateCurrentUserOptions")]
		public virtual void UpdateCurrentUserOptions(ClientView clientView, ClientCallContext context = null)
		{
			// The client view is forwarded without a null check. A null or unknown view is
			// rejected by the server call, not here.
			TaskSyncCall.Execute(UpdateCurrentUserOptionsAsync, clientView, context);
		}

		/// <summary>
		/// Экспортирует объекты на сервере, передаёт файл по частям с сервера и удаляет файл с сервера.
		/// </summary>
		/// <param name="message">Данные для формирования файла.</param>
		/// <returns>Поток данных файла, передаваемый по частям.</returns>
		/// 
		[AttachedTo("Export")]
		public virtual ResponseReader<ExportPartMessage> Export(ExportMessage message, ClientCallContext context = null)
		{
			// The result is a reader over parts, so file data arrives as the caller reads it, not
			// inside this return value. The argument order must match ExportAsync, and the context
			// is passed through unchanged.
			return TaskSyncCall.Execute(ExportAsync, message, context);
		}

		/// <summary>
		/// Получает имена хостов созданных для профилей.
		/// </summary>
		/// <returns>Список имен хостов.</returns>
		/// 
		[AttachedTo("GetHosts")]
		public virtual List<string> GetHosts(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetHostsAsync, context);
		}

		/// <summary>
		/// Регистрирует подписку для объекта заданного типа.
		/// </summary>
		/// <param name="type">Тип уведомлений.</param>
		/// <param name="objects">Список объектов.</param>
		/// <returns>Идентификатор наблюдателя.</returns>
		/// 
		[AttachedTo("Subscribe")]
		public virtual int Subscribe(NotificationType type, ObjectKeyCollection objects, ClientCallContext context = null)
		{
			// The returned watcher id is the only handle for this subscription. Keep it so that
			// Unsubscribe can be called with it later.
			return TaskSyncCall.Execute(SubscribeAsync, type, objects, context);
		}

		/// <summary>
		/// Удаляет подписку в соответствии с указанным идентификатором наблюдателя.
		/// </summary>
		/// <param name="watcherId">Идентификатор наблюдателя.</param>
		/// 
		[AttachedTo("Unsubscribe")]
		public virtual void Unsubscribe(int watcherId, ClientCallContext context = null)
		{
			// watcherId must be a value returned by Subscribe on this server.
			TaskSyncCall.Execute(UnsubscribeAsync, watcherId, context);
		}

		/// <summary>
		/// Возвращает список объектов клиентских приложений (Desktop, WebClient).
		/// </summary>
		/// <returns>Список объектов клиентских приложений.</returns>
		/// <remarks>
		/// <note type="caution">
		/// Метод будет перемещён в интерфейс SessionAdmin.
		/// </note>
		/// </remarks>
		/// 
		[AttachedTo("GetApplications")]
		public virtual List<ApplicationDataObject> GetApplications(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetApplicationsAsync, context);
		}

		/// <summary>
		/// Сохраняет клиентское приложение.
		/// </summary>
		/// <param name="applicationDataObject">Именованный объект клиентского приложения.</param>
		/// <remarks>
		/// <note type="caution">
		/// Метод будет перемещён в интерфейс SessionAdmin.
		/// </note>
		/// </remarks>
		/// 
		[AttachedTo("SaveApplication")]
		public virtual void SaveApplication(ApplicationDataObject applicationDataObject, ClientCallContext context = null)
		{
			// The application object is forwarded unchanged to SaveApplicationAsync.
			TaskSyncCall.Execute(SaveApplicationAsync, applicationDataObject, context);
		}

		/// <summary>
		/// Удаляет клиентское приложение.
		/// </summary>
		/// <param name="applicationDataObject">Именованный объект клиентского приложения.</param>
		/// <remarks>
		/// <note type="caution">
		/// Метод будет перемещён в интерфейс SessionAdmin.
		/// </note>
		/// </remarks>
		/// 
		[AttachedTo("DeleteApplication")]
		public virtual void DeleteApplication(ApplicationDataObject applicationDataObject, ClientCallContext context = null)
		{
			// The application object is forwarded unchanged to DeleteApplicationAsync.
			TaskSyncCall.Execute(DeleteApplicationAsync, applicationDataObject, context);
		}

		/// <summary>
		/// Получает список окон работающих в режиме совместимости.
		/// </summary>
		/// <returns>Список окон работающих в режиме совместимости.</returns>
		/// 
		[AttachedTo("GetWindowsInCompatibilityMode")]
		public virtual List<CompatibilityWindow> GetWindowsInCompatibilityMode(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetWindowsInCompatibilityModeAsync, context);
		}

		/// <summary>
		/// Задает список окон работающих в режиме совместимости.
		/// </summary>
		/// <param name="ids">Ids компонент окон, которые будут работать в режиме совместимости.</param>
		/// 
		[AttachedTo("SetWindowsInCompatibilityMode")]
		public virtual void SetWindowsInCompatibilityMode(List<Guid> ids, ClientCallContext context = null)
		{
			// The id list is forwarded as given and, per the summary above, sets the list of
			// windows in compatibility mode.
			TaskSyncCall.Execute(SetWindowsInCompatibilityModeAsync, ids, context);
		}

		/// <summary>
		/// Создает токен авторизации для файлов.
		/// </summary>
		/// <param name="authInfo">Данные для авторизации.</param>
		/// <param name="content">Контент файла.</param>
		/// <returns>Данные токена авторизации.</returns>
		[AttachedTo("CreateToken")]
		public virtual AuthenticationService.Contract.FileAuthTokenData CreateToken(AuthenticationService.Contract.AuthInfo authInfo, byte[] content, ClientCallContext context = null)
		{
			// The file content is passed as given, so the whole byte array is held in memory for
			// the call.
			return TaskSyncCall.Execute(CreateTokenAsync, authInfo, content, context);
		}

		/// <summary>
		/// Генерирует токен авторизации для указанного пользователя.
		/// </summary>
		/// <param name="clientId">Идентификатор клиента.</param>
		/// <param name="parameters">Параметры подключения.</param>
		/// <returns>Данные токена авторизации.</returns>
		[AttachedTo("GenerateAuthToken")]
		public virtual AuthenticationService.Contract.AuthTokenData GenerateAuthToken(string clientId, ConnectionParameters parameters, ClientCallContext context = null)
		{
			// clientId and the connection parameters are forwarded unchanged. No token caching is
			// done on the client side here, so every call reaches the server.
			return TaskSyncCall.Execute(GenerateAuthTokenAsync, clientId, parameters, context);
		}

		/// <summary>
		/// Обновляет токен авторизации с помощью токена обновления для указанного пользователя.
		/// </summary>
		/// <param name="refreshToken">Токен обновления.</param>
		/// <param name="clientId">Идентификатор клиента.</param>
		/// <param name="parameters">Параметры подключения.</param>
		/// <returns>Данные токена авторизации.</returns>
		[AttachedTo("RefreshAuthToken")]
		public virtual AuthenticationService.Contract.AuthTokenData RefreshAuthToken(string refreshToken, string clientId, ConnectionParameters parameters, ClientCallContext context = null)
		{
			// refreshToken and clientId are both strings. Swapping them still compiles but sends
			// the refresh token as the client identifier.
			return TaskSyncCall.Execute(RefreshAuthTokenAsync, refreshToken, clientId, parameters, context);
		}

		/// <summary>
		/// Производит перестроение индексов полнотекстового поиска для группы.
		/// </summary>
		/// <param name="groupId">Код группы.</param>
		[AttachedTo("RecreateFullTextSearchIndicies")]
		public virtual void RecreateFullTextSearchIndicies(int groupId, ClientCallContext context = null)
		{
			// groupId is forwarded as is, and the call blocks until the async rebuild call
			// completes.
			TaskSyncCall.Execute(RecreateFullTextSearchIndiciesAsync, groupId, context);
		}

		/// <summary>
		/// Возвращает справочники для которых включена запись журнала событий.
		/// </summary>
		/// <returns>Список справочников для которых включена запись журнала событий.</returns>
		[AttachedTo("GetReferencesWithDataLogging")]
		public virtual DataLogReference[] GetReferencesWithDataLogging(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetReferencesWithDataLoggingAsync, context);
		}

		/// <summary>
		/// Возвращает детали события для указанного события журнала событий.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника для которого создано событие.</param>
		/// <param name="eventId">Идентификатор события.</param>
		/// <returns>Детали события журнала событий.</returns>
		[AttachedTo("GetDataChangeEventDetail")]
		public virtual DataLogEventDetails GetDataChangeEventDetail(int referenceId, long eventId, ClientCallContext context = null)
		{
			// eventId is long and referenceId is int, so swapping them does not compile silently
			// in the way swapped int pairs do.
			return TaskSyncCall.Execute(GetDataChangeEventDetailAsync, referenceId, eventId, context);
		}

		/// <summary>
		/// Возвращает детали событий для указанного набора событий для журнала событий.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника для которого созданы события.</param>
		/// <param name="events">Список идентификаторов событий.</param>
		/// <returns>Детали событий журнала событий.</returns>
		[AttachedTo("GetDataChangeEventDetails")]
		public virtual DataLogEventDetails[] GetDataChangeEventDetails(int referenceId, ICollection<long> events, ClientCallContext context = null)
		{
			// events is an ICollection and is forwarded as is. The caller keeps ownership and
			// should not change it while the call is in progress.
			return TaskSyncCall.Execute(GetDataChangeEventDetailsAsync, referenceId, events, context);
		}

		/// <summary>
		/// Производит получение множества идентификаторов замен с учетом даты и контекста дизайна.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="contextId">Контекст дизайна.</param>
		/// <param name="date">Дата дизайна.</param>
		/// <returns>Список идентификаторов замен.</returns>
		[AttachedTo("GetSubstitutesForDesignContext")]
		public virtual List<int> GetSubstitutesForDesignContext(int referenceId, int contextId, DateTime? date, ClientCallContext context = null)
		{
			// referenceId and contextId are both int, and the compiler will not catch them being
			// swapped. The date is nullable and is forwarded as is; this method does not replace
			// null with a default.
			return TaskSyncCall.Execute(GetSubstitutesForDesignContextAsync, referenceId, contextId, date, context);
		}

		/// <summary>
		/// Удаляет изменения для переданных идентификаторов объектов дизайна.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="substituteIds">Множество идентификаторов объектов дизайна.</param>
		[AttachedTo("DeleteDesignContextChanges")]
		public virtual void DeleteDesignContextChanges(int referenceId, List<int> substituteIds, ClientCallContext context = null)
		{
			// The substitute ids are forwarded by reference as a List. The caller should not
			// change the list until this blocking call returns.
			TaskSyncCall.Execute(DeleteDesignContextChangesAsync, referenceId, substituteIds, context);
		}

		/// <summary>
		/// Производит перемещение/копирование изменений дизайна в указанный контекст и на указанную дату.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="substituteIds">
		/// Идентификаторы объектов дизайна для которых следует произвести перемещение/копирование изменений.
		/// Key - идентификатор объекта дизайна. 
		/// Value - <see langword="true"/> переместить изменения, <see langword="false"/> скопировать изменения.
		/// </param>
		/// <param name="contextId">Контекст дизайна, в который следует переместить/скопировать изменения.</param>
		/// <param name="date">Дата, на которую следует переместить/скопировать изменения.</param>
		/// <returns>Список событий, описывающих перемещение/копирование изменения дизайна.</returns>
		[AttachedTo("CopyMoveDesignContextChanges")]
		public virtual List<DesignContextEvent> CopyMoveDesignContextChanges(int referenceId, Dictionary<int, bool> substituteIds, int contextId, DateTime date, ClientCallContext context = null)
		{
			// referenceId and contextId are both int. If they are swapped here, the code still
			// compiles but targets the wrong reference or context. In substituteIds, each value
			// picks move (true) or copy (false) for its own key, so one call can mix both.
			return TaskSyncCall.Execute(CopyMoveDesignContextChangesAsync, referenceId, substituteIds, contextId, date, context);
		}

		/// <summary>
		/// Производит подтверждение конфликтных изменений на указанных объектах дизайна.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="substituteIds">Множество идентификаторов объектов дизайна для которых следует подтвердить конфликтные изменения.</param>
		[AttachedTo("ConfirmConflictChanges")]
		public virtual void ConfirmConflictChanges(int referenceId, List<int> substituteIds, ClientCallContext context = null)
		{
			// Same argument shape as DeleteDesignContextChanges, which makes the two easy to mix
			// up at call sites.
			TaskSyncCall.Execute(ConfirmConflictChangesAsync, referenceId, substituteIds, context);
		}

		/// <summary>
		/// Проверяет изменилась ли применимость объектов в контексте.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="objectIds">Множество идентификаторов объектов для проверки.</param>
		/// <param name="contextId">Контекст дизайна, для которого производится проверка.</param>
		/// <returns>Словарь идентификаторов объектов и контекстов.</returns>
		[AttachedTo("CheckApplicabilityChangedInContext")]
		public virtual Dictionary<int, int> CheckApplicabilityChangedInContext(int referenceId, List<int> objectIds, int contextId, ClientCallContext context = null)
		{
			// referenceId and contextId are both int, with objectIds between them. Keep this order
			// in line with CheckApplicabilityChangedInContextAsync, or the call will quietly check
			// against the wrong context.
			return TaskSyncCall.Execute(CheckApplicabilityChangedInContextAsync, referenceId, objectIds, contextId, context);
		}

		/// <summary>
		/// Производит применение изменений в контексте дизайна.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника с объектами.</param>
		/// <param name="substituteIds">Множество объектов для которых следует применить изменения.</param>
		/// <param name="date">Дата дизайна.</param>
		/// <returns>Список событий описывающих применение изменений дизайна.</returns>
		[AttachedTo("ApplyDesignContextChanges")]
		public virtual List<DesignContextEvent> ApplyDesignContextChanges(int referenceId, List<int> substituteIds, DateTime date, ClientCallContext context = null)
		{
			// The date is a non-nullable DateTime here, unlike the nullable date in
			// GetSubstitutesForDesignContext.
			return TaskSyncCall.Execute(ApplyDesignContextChangesAsync, referenceId, substituteIds, date, context);
		}

		/// <summary>
		/// Производит резервирование указанных объектов.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="checkOutParameters">Параметры резервирования.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("CheckOut")]
		public virtual List<GroupObjects<ReferenceDataObject>> CheckOut(PacketOperationInfo info, CheckOutParameters checkOutParameters, ClientCallContext context = null)
		{
			// The check-out parameters are forwarded after the packet info. The grouped objects
			// come back from the server call.
			return TaskSyncCall.Execute(CheckOutAsync, info, checkOutParameters, context);
		}

		/// <summary>
		/// Производит разблокирование указанных объектов.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="checkInParameters">Параметры разблокирования.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("CheckIn")]
		public virtual List<GroupObjects<ReferenceDataObject>> CheckIn(PacketOperationInfo info, CheckInParameters checkInParameters, ClientCallContext context = null)
		{
			// Mirrors CheckOut, but takes CheckInParameters.
			return TaskSyncCall.Execute(CheckInAsync, info, checkInParameters, context);
		}

		/// <summary>
		/// Производит отмену резервирования указанных объектов.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("UndoCheckOut")]
		public virtual List<GroupObjects<ReferenceDataObject>> UndoCheckOut(PacketOperationInfo info, ClientCallContext context = null)
		{
			// Needs only the packet info and has no parameters object, unlike CheckIn and
			// CheckOut.
			return TaskSyncCall.Execute(UndoCheckOutAsync, info, context);
		}

		/// <summary>
		/// Восстанавливает указанные объекты из корзины и добавляет заданный комментарий.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="skipLinks">
		/// <see langword="true"/> - пропустить восстановление связей для восстанавливаемых объектов;
		/// иначе <see langword="false"/>.
		/// </param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="restoreDuplicatesMode">Режим, в котором будут восстановлены дубликаты.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("RestoreRecycleBinWithComment")]
		public virtual List<GroupObjects<ReferenceDataObject>> RestoreRecycleBinWithComment(PacketOperationInfo info, bool skipLinks, string comment,
																							RestoreDuplicatesMode restoreDuplicatesMode, ClientCallContext context = null)
		{
			// skipLinks, comment and restoreDuplicatesMode are forwarded in this order. Results
			// from GetDuplicateObjectsForRecycleRestore can guide the choice of mode before
			// calling.
			return TaskSyncCall.Execute(RestoreRecycleBinWithCommentAsync, info, skipLinks, comment, restoreDuplicatesMode, context);
		}

		/// <summary>
		/// Получает список уже существующих объектов, для указанных объектов, которые находятся в корзине.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <returns>Список информации о дубликатах.</returns>
		[AttachedTo("GetDuplicateObjectsForRecycleRestore")]
		public virtual List<DuplicateInfo> GetDuplicateObjectsForRecycleRestore(PacketOperationInfo info, ClientCallContext context = null)
		{
			// This only reads duplicate information and restores nothing. It takes the same packet
			// info as the restore calls.
			return TaskSyncCall.Execute(GetDuplicateObjectsForRecycleRestoreAsync, info, context);
		}

		/// <summary>
		/// Очищает содержимое корзины, учитывая указанные в пакете параметры.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <returns>Результат операции очистки корзины.</returns>
		[AttachedTo("EmptyRecycleBin")]
		public virtual EmptyRecycleBinResult EmptyRecycleBin(PacketOperationInfo info, ClientCallContext context = null)
		{
			// Emptying is driven by the packet info alone, and the outcome is returned as an
			// EmptyRecycleBinResult instead of a boolean.
			return TaskSyncCall.Execute(EmptyRecycleBinAsync, info, context);
		}

		/// <summary>
		/// Определяет, есть ли объекты на рабочем столе.
		/// </summary>
		/// <param name="clientViewIds">Массив, содержащий идентификаторы видов клиента.</param>
		/// <returns><see langword="true"/> Если объекты есть, иначе <see langword="false"/>.</returns>
		[AttachedTo("HasDesktopObjects")]
		public virtual bool HasDesktopObjects(int[] clientViewIds, ClientCallContext context = null)
		{
			// This is a cheaper presence check than fetching the count or the objects themselves.
			return TaskSyncCall.Execute(HasDesktopObjectsAsync, clientViewIds, context);
		}

		/// <summary>
		/// Получает объекты рабочего стола с сервера по частям.
		/// </summary>
		/// <param name="clientViewIds">Массив, содержащий идентификаторы видов клиента.</param>
		/// <returns>Поток данных, передаваемый по частям.</returns>
		[AttachedTo("GetDesktopObjects")]
		public virtual ResponseReader<DynamicDataSet> GetDesktopObjects(int[] clientViewIds, ClientCallContext context = null)
		{
			// Like Export, this returns a reader that yields DynamicDataSet parts one at a time.
			// Use GetDesktopObjectsCount or HasDesktopObjects when only the size or presence of
			// desktop objects is needed.
			return TaskSyncCall.Execute(GetDesktopObjectsAsync, clientViewIds, context);
		}

		/// <summary>
		/// Получает количество объектов рабочего стола.
		/// </summary>
		/// <param name="clientViewIds">Массив, содержащий идентификаторы видов клиента.</param>
		/// <returns>Количество объектов.</returns>
		[AttachedTo("GetDesktopObjectsCount")]
		public virtual int GetDesktopObjectsCount(int[] clientViewIds, ClientCallContext context = null)
		{
			// The count covers the same client view ids that GetDesktopObjects accepts.
			return TaskSyncCall.Execute(GetDesktopObjectsCountAsync, clientViewIds, context);
		}

		/// <summary>
		/// Производит получение коллекции наборов изменений, удовлетворяющих переданным параметрам.
		/// </summary>
		/// <param name="userId">Id пользователя, который зарегистрировал наборы изменений.</param>
		/// <param name="fromDateTime">Начальная дата регистрации наборов изменений.</param>
		/// <param name="toDateTime">Конечная дата регистрации наборов изменений.</param>
		/// <param name="fromNumber">Начальный номер в истории наборов изменений.</param>
		/// <param name="toNumber">Конечный номер в истории наборов изменений.</param>
		/// <param name="hostName">Имя хоста.</param>
		/// <param name="loadType">Режим загрузки данных.</param>
		/// <returns>Коллекция наборов изменений, удовлетворяющих переданным параметрам.</returns>
		[AttachedTo("GetChangelists")]
		public virtual List<Changelist> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber,
			string hostName, ChangelistLoadType loadType, ClientCallContext context = null)
		{
			// userId, fromNumber and toNumber are all int, and fromDateTime and toDateTime share
			// one type. Their order must match GetChangelistsAsync exactly, because a swap still
			// compiles and silently changes the filter.
			return TaskSyncCall.Execute(GetChangelistsAsync, userId, fromDateTime, toDateTime, fromNumber, toNumber, hostName, loadType, context);
		}

		/// <summary>
		/// Получает список наборов изменений для указанного объекта.
		/// </summary>
		/// <param name="groupId">Идентификатор группы в которой находится объект.</param>
		/// <param name="objectId">Идентификатор объекта.</param>
		/// <param name="loadType">Режим загрузки данных.</param>
		/// <returns>Коллекция наборов изменений объекта.</returns>
		[AttachedTo("GetObjectChangelists")]
		public virtual List<ObjectChangelist> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType, ClientCallContext context = null)
		{
			// groupId and objectId are both int, so their order must match
			// GetObjectChangelistsAsync.
			return TaskSyncCall.Execute(GetObjectChangelistsAsync, groupId, objectId, loadType, context);
		}

		/// <summary>
		/// Получает объекты для указанного набора изменений.
		/// </summary>
		/// <param name="changelistId">Идентификатор набора изменений.</param>
		/// <returns>Объекты указанного набора изменений.</returns>
		[AttachedTo("GetChangelistObjects")]
		public virtual List<ChangelistObject> GetChangelistObjects(int changelistId, ClientCallContext context = null)
		{
			// changelistId should come from GetChangelists or GetObjectChangelists.
			return TaskSyncCall.Execute(GetChangelistObjectsAsync, changelistId, context);
		}

		/// <summary>
		/// Производит добавление метки на указанные объекты.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="label">Метка.</param>
		/// <param name="comment">Комментарий.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("AddLabel")]
		public virtual List<GroupObjects<ReferenceDataObject>> AddLabel(PacketOperationInfo info, string label, string comment, ClientCallContext context = null)
		{
			// label and comment are both strings. Swapping them still compiles, so keep the order
			// in line with AddLabelAsync.
			return TaskSyncCall.Execute(AddLabelAsync, info, label, comment, context);
		}

		/// <summary>
		/// Восстанавливает указанные объекты из корзины.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="skipLinks"><see langword="true"/> - пропустить восстановление связей для объектов; иначе <see langword="false"/>.</param>
		/// <returns>Коллекция групп объектов.</returns>
		[AttachedTo("RestoreRecycleBin")]
		public virtual List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks, ClientCallContext context = null)
		{
			// This is the restore without a comment or duplicate mode. Use
			// RestoreRecycleBinWithComment when either is needed.
			return TaskSyncCall.Execute(RestoreRecycleBinAsync, info, skipLinks, context);
		}

		/// <summary>
		/// Производит очистку истории для указанных объектов.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="withLabel"><see langword="true"/> - учитывать версии с метками; иначе <see langword="false"/>.</param>
		/// <returns><see langword="true"/>, если объекты обработаны; иначе <see langword="false"/>.</returns>
		[AttachedTo("PurgeObjectHistory")]
		public virtual bool PurgeObjectHistory(PacketOperationInfo info, bool withLabel, ClientCallContext context = null)
		{
			// The boolean result reports whether the objects were processed. Failures that the
			// async call raises reach the caller from this blocking wrapper.
			return TaskSyncCall.Execute(PurgeObjectHistoryAsync, info, withLabel, context);
		}

		/// <summary>
		/// Производит очистку истории для указанных объектов ниже указанной версии.
		/// </summary>
		/// <param name="info">Информация о пакетной операции.</param>
		/// <param name="withLabel"><see langword="true"/> - учитывать версии с метками; иначе <see langword="false"/>.</param>
		/// <param name="version">Номер версии, ниже которой происходит очистка.</param>
		/// <returns><see langword="true"/>, если объекты обработаны; иначе <see langword="false"/>.</returns>
		[AttachedTo("PurgeObjectHistoryBelowVersion")]
		public virtual bool PurgeObjectHistoryBelowVersion(PacketOperationInfo info, bool withLabel, int version, ClientCallContext context = null)
		{
			// info, withLabel and version are forwarded in this order. Only the boolean and the
			// int differ in type from their neighbours, so changing the async signature must be
			// mirrored here.
			return TaskSyncCall.Execute(PurgeObjectHistoryBelowVersionAsync, info, withLabel, version, context);
		}
		#endregion

		#endregion
	}
}
