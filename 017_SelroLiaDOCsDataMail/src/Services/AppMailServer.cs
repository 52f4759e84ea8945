using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Data.Notification;

namespace SelroLia.DOCs.Data.Mail.Services
{
	// <summary>
	// Серверная почта + задачи.
	// </summary>
	public abstract class AppMailServer : ServiceServer
	{
		/// <summary>
		/// Service descriptor for this contract: one server instance per application instance, with
		/// responses sent as a stream.
		/// </summary>
		public static ServiceInfo Info { get; } =
			new ServiceInfo(
				"SelroLia.DOCs.Data.Mail.Services",
				"AppMail",
				InstanceMode.Single,
				TransferMode.Streamed
			);

		/// <summary>
		/// Opens the connection to the external mail server with the given parameters before any
		/// mailbox operation.
		/// </summary>
		[AttachedTo(nameof(ConnectMailServer))]
		public abstract ValueTask<ConnectionResult> ConnectMailServer(ConnectionParameters parameters, ServerCallContext context);

		#region Access rights & Categories

		// <summary>
		// Добавить категорию
		// </summary>
		[AttachedTo(nameof(AddCategory))]
		public abstract ValueTask<RequestResult> AddCategory(int category, List<int> userItemId, MailItemType itemType, ServerCallContext context);

		// <summary>
		// Удалить категорию
		// </summary>
		[AttachedTo(nameof(RemoveCategory))]
		public abstract ValueTask<RequestResult> RemoveCategory(int category, List<int> userItemId, MailItemType itemType, ServerCallContext context);

		// <summary>
		// Очистить категории
		// </summary>
		[AttachedTo(nameof(ClearCategories))]
		public abstract ValueTask<RequestResult> ClearCategories(List<int> userItemId, MailItemType itemType, ServerCallContext context);

		// <summary>
		// Сохранить категории
		// </summary>
		[AttachedTo(nameof(SaveCategories))]
		public abstract ValueTask<BooleanRequestResult> SaveCategories(List<MailCategory> categories, ServerCallContext context);

		// <summary>
		// Получить категории
		// </summary>
		[AttachedTo(nameof(GetCategories))]
		public abstract ValueTask<MailCategoryCollectionRequestResult> GetCategories(ServerCallContext context);

		// <summary>
		// Получить права доступа
		// </summary>
		[AttachedTo(nameof(GetAccess))]
		public abstract ValueTask<MailAccessInfoCollectionRequestResult> GetAccess(int? accountId, int? ownerId, MailAccessType accessType, ServerCallContext context);

		// <summary>
		// Сохранить права доступа
		// </summary>
		[AttachedTo(nameof(SaveAccess))]
		public abstract ValueTask<BooleanRequestResult> SaveAccess(List<MailAccessInfo> access, ServerCallContext context);

		#endregion

		// <summary>
		// Получить учётные записи
		// </summary>
		[AttachedTo(nameof(GetAccounts))]
		public abstract ValueTask<MailAccountCollectionResult> GetAccounts(ServerCallContext context);

		// <summary>
		// Получить диалоги учетной записи
		// </summary>
		[AttachedTo(nameof(GetAccountTemplates))]
		public abstract ValueTask<MailAccountCollectionResult> GetAccountTemplates(ServerCallContext context);

		// <summary>
		// Получить зависимые учетные записи
		// </summary>
		[AttachedTo(nameof(GetDependentAccounts))]
		public abstract ValueTask<MailAccountCollectionResult> GetDependentAccounts(int accountId, ServerCallContext context);

		// <summary>
		// Удалить учётную запись
		// </summary>
		[AttachedTo(nameof(DeleteAccount))]
		public abstract ValueTask<BooleanRequestResult> DeleteAccount(GuidKey accountKey, ServerCallContext context);

		// <summary>
		// Сохранить учётную запись
		// </summary>
		[AttachedTo(nameof(SaveAccount))]
		public abstract ValueTask<GuidKeyRequestResult> SaveAccount(Account account, ServerCallContext context);

		// <summary>
		// Сохранить входящее сообщение
		// </summary>
		[AttachedTo(nameof(SaveReceivedMessage))]
		public abstract ValueTask<MessageSaveRequestResult> SaveReceivedMessage(MailMessage message, int userId, bool incoming, ServerCallContext context);

		// <summary>
		// Переместить письма, сохраненные из OutBox, в папку SentItems
		// </summary>
		[AttachedTo(nameof(MoveMessagesToSentFolder))]
		public abstract ValueTask<BooleanRequestResult> MoveMessagesToSentFolder(List<Tuple<int, int>> userMessageIds, int folderId, int userId, ServerCallContext context);

		// <summary>
		// Синхронизировать статусы прочтения писем
		// </summary>
		// <param name="unreadUids">UIDы непрочитанных писем</param>
		[AttachedTo(nameof(SyncMessagesReadState))]
		public abstract ValueTask<MessageCountRequestResult> SyncMessagesReadState(int folderId, List<int> unreadUids, int userId, ServerCallContext context);

		// <summary>
		// Удалить письма, которых больше нет в почтовом ящике.
		// </summary>
		[AttachedTo(nameof(DeleteUnusedMessages))]
		public abstract ValueTask<DeleteUnusedMessagesResult> DeleteUnusedMessages(int folderId, List<int> actualUids, ServerCallContext context);

		// <summary>
		// Получить минимальный и максимальный UID писем в папке
		// </summary>
		[AttachedTo(nameof(GetFolderMinMaxUids))]
		public abstract ValueTask<MailFolderUidsResult> GetFolderMinMaxUids(int folderId, int userId, ServerCallContext context);

		#region MailRules
		// <summary>
		// Получить список правил, для записи accountId и для пользователя userId
		// </summary>
		[AttachedTo(nameof(GetRules))]
		public abstract ValueTask<MailRuleCollectionResult> GetRules(int? accountId, int? userId, ServerCallContext context);

		// <summary>
		// Сохранить правила
		// </summary>
		[AttachedTo(nameof(SaveRules))]
		public abstract ValueTask<BooleanRequestResult> SaveRules(List<MailRule> rules, ServerCallContext context);
		#endregion

		#region Folders
		// <summary>
		// Получить список папок, для записи accountId и для пользователя userId
		// </summary>
		[AttachedTo(nameof(GetFolders))]
		public abstract ValueTask<MailFolderCollectionResult> GetFolders(int accountId, int userId, List<MailItemType> folderTypes, ServerCallContext context);

		// <summary>
		// Сохранить папку
		// </summary>
		[AttachedTo(nameof(SaveFolder))]
		public abstract ValueTask<GuidKeyRequestResult> SaveFolder(MailFolder folder, int userId, ServerCallContext context);

		// <summary>
		// Переместить папку
		// </summary>
		[AttachedTo(nameof(MoveFolder))]
		public abstract ValueTask<BooleanRequestResult> MoveFolder(int folderId, int newParentId, ServerCallContext context);

		// <summary>
		// Удалить папку
		// </summary>
		[AttachedTo(nameof(DeleteFolder))]
		public abstract ValueTask<BooleanRequestResult> DeleteFolder(int folderId, int userId, ServerCallContext context);
		#endregion

		#region Messages
		// <summary>
		// Получить письмо объекта
		// </summary>
		// <param name="messageId">Идентификатор письма</param>
		// <param name="readBody">Необходимо ли получить тело письма</param>
		[AttachedTo(nameof(GetAttachedMessage))]
		public abstract ValueTask<MessageRequestResult> GetAttachedMessage(int messageId, bool readBody, ServerCallContext context);

		// <summary>
		// Получить список почтовых сообщений, по фильтру
		// </summary>
		// <param name="settings">Настройки запроса</param>
		// <param name="response">Поток ответа</param>
		[AttachedTo(nameof(GetMessages))]
		public abstract ValueTask GetMessages(MessageReaderSettings settings, ResponseWriter<List<MailMessage>> response, ServerCallContext context);

		// <summary>
		// Получить письмо
		// </summary>
		// <param name="messageId">Идентификатор письма</param>
		// <param name="folderId">Идентификатор папки</param>
		// <param name="userId">Идентификатор пользователя</param>
		// <param name="readBody">Необходимо ли получить тело письма</param>
		[AttachedTo(nameof(GetMessage))]
		public abstract ValueTask<MessageRequestResult> GetMessage(int messageId, int folderId, int userId, bool readBody, ServerCallContext context);

		// <summary>
		// Получить вложения сообщения/задачи
		// </summary>
		// <param name="itemId">Идентификатор письма/задачи</param>
		// <param name="userId">Идентификатор пользователя</param>
		// <param name="type">Тип письма/задачи</param>
		[AttachedTo(nameof(GetAttachments))]
		public abstract ValueTask<AttachmentCollectionResult> GetAttachments(int itemId, int userId, MailItemType type, ServerCallContext context);

		// <summary>
		// Получить текст письма (для формирования меньшего файла-заготовка, чтобы в конце подгрузить текст письма/массив байт вложения)
		// (Может пригодиться для файлов с типом письма, так как файл-заготовка у нас делается всегда сразу, 
		// но тогда в вызове должны быть проверки на тип документа вложения, чтобы вызывать либо данный метод, либо метод для работы с вложением как файла DownloadFile)
		// </summary>
		// <param name="itemId">Идентификатор письма/задачи</param>
		// <param name="type">Тип письма/задачи</param>
		[AttachedTo(nameof(GetBody))]
		public abstract ValueTask<StringRequestResult> GetBody(int itemId, MailItemType type, ServerCallContext context);

		// <summary>
		// Сохранить сообщение
		// </summary>
		[AttachedTo(nameof(SaveMessage))]
		public abstract ValueTask<MessageSaveRequestResult> SaveMessage(MailMessage message, int ownerId, ServerCallContext context);

		// <summary>
		// Переместить сообщения в другую папку
		// </summary>
		[AttachedTo(nameof(MoveMessages))]
		public abstract ValueTask<Int32RequestResult> MoveMessages(List<int> userMessageIds, int folderId, int userId, ServerCallContext context);

		// <summary>
		// Удалить сообщения
		// </summary>
		// <param name="userMessageIds">Список идентификаторов вхождений сообщений пользователя</param>
		// <param name="userId">Текущий пользователь, для проверки его прав в эксплуатации</param>
		[AttachedTo(nameof(DeleteMessages))]
		public abstract ValueTask<BooleanRequestResult> DeleteMessages(List<int> userMessageIds, int userId, ServerCallContext context);

		// <summary>
		// Установить время прочтения сообщений
		// </summary>
		// (<param name="readDate"/> имеет значение null с целью проверить, не установлен ли флаг MessageDeliveryOptions.DisableReply)
		[AttachedTo(nameof(SetMessageReadDate))]
		public abstract ValueTask<Int32RequestResult> SetMessageReadDate(List<int> userMessageIds, DateTime? readDate, int ownerId, ServerCallContext context);
		#endregion

		#region Tasks

		/// <summary>
		/// Streams tasks matching the settings through the response writer in batches instead of
		/// returning one result.
		/// </summary>
		[AttachedTo(nameof(GetTasks))]
		public abstract ValueTask GetTasks(TaskReaderSettings settings, ResponseWriter<List<MailTask>> response, ServerCallContext context);

		/// <summary>
		/// Loads a single task as seen by the owner; readBody decides whether the body text is
		/// loaded too.
		/// </summary>
		[AttachedTo(nameof(GetTask))]
		public abstract ValueTask<TaskRequestResult> GetTask(int taskId, bool readBody, int ownerId, ServerCallContext context);

		// <summary>
		// Установить время прочтения задач
		// </summary>
		[AttachedTo(nameof(SetTaskReadDate))]
		public abstract ValueTask<Int32RequestResult> SetTaskReadDate(List<int> taskUserIds, int ownerId, DateTime? readDate, ServerCallContext context);

		// <summary>
		// Сохранить задачу
		// </summary>
		[AttachedTo(nameof(SaveTask))]
		public abstract ValueTask<TaskSaveRequestResult> SaveTask(MailTask task, int ownerId, ServerCallContext context);

		// <summary>
		// Удалить задачи
		// </summary>
		// <param name="taskUserIds">Список идентификаторов вхождений задачи в почтовый ящик пользователей</param>
		// <param name="ownerId">Текущий пользователь, для проверки его прав в эксплуатации</param>
		[AttachedTo(nameof(DeleteTasks))]
		public abstract ValueTask<BooleanRequestResult> DeleteTasks(List<int> taskUserIds, int ownerId, ServerCallContext context);

		// <summary>
		// Получить список исполнителей задачи
		// </summary>
		// <param name="taskId"> Id задачи</param>
		// </summary>
		[AttachedTo(nameof(GetTaskExecutors))]
		public abstract ValueTask<TaskExecutorCollectionResult> GetTaskExecutors(int taskId, int ownerId, ServerCallContext context);

		// <summary>
		// Получить количество непрочитанных задач
		// </summary>
		// <param name="userId"> Id пользователя</param>
		[AttachedTo(nameof(GetUnreadTaskCount))]
		public abstract ValueTask<Int32RequestResult> GetUnreadTaskCount(int userId, ServerCallContext context);

		// <summary>
		// Получить задачу объекта
		// </summary>
		// <param name="taskId">Идентификатор задачи</param>
		// <param name="readBody">Необходимо ли получить тело задачи</param>
		[AttachedTo(nameof(GetAttachedTask))]
		public abstract ValueTask<TaskRequestResult> GetAttachedTask(int taskId, bool readBody, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи</param>
		[AttachedTo(nameof(AcceptTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> AcceptTask(int taskUserId, int ownerId, DateTime acceptDate, bool cancelOther, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи в почтовый ящик исполнителя</param>
		[AttachedTo(nameof(RejectTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> RejectTask(int taskUserId, int ownerId, string comment, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи</param>
		[AttachedTo(nameof(CompleteTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> CompleteTask(int taskUserId, int ownerId, string comment, DateTime completeDate, string extendedData, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи в почтовый ящик исполнителя</param>
		[AttachedTo(nameof(CancelTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> CancelTask(int taskUserId, int ownerId, string comment, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи в почтовый ящик исполнителя</param>
		[AttachedTo(nameof(SuspendTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> SuspendTask(int taskUserId, int ownerId, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи в почтовый ящик исполнителя</param>
		[AttachedTo(nameof(RestoreTask))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> RestoreTask(int taskUserId, int ownerId, MailMessage notification, ServerCallContext context);

		// </summary>
		// <param name="taskUserId"> Id вхождения задачи в почтовый ящик исполнителя</param>
		// <param name="percentComplete"> Процент выполнения</param>
		[AttachedTo(nameof(UpdateTaskPercentComplete))]
		public abstract ValueTask<ChangeTaskStatusRequestResult> UpdateTaskPercentComplete(int taskUserId, int ownerId, int percentComplete, MailMessage notification, ServerCallContext context);

		#endregion

		#region Notifications

		/// <summary>
		/// The setup methods are hidden from designers and IntelliSense because only the hosting
		/// infrastructure calls them to attach notification channels.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupNotify(NotifyWriter<NotificationData> notify) =>
			this.Notify = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Stays null until SetupNotify has been called, so a send made earlier hits a null
		/// reference.
		/// </summary>
		public NotifyWriter<NotificationData> Notify { get; private set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupNewMessage(NotifyWriter<MailMessage> notify) =>
			this.NewMessage = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Channel for pushing new messages to clients; null until SetupNewMessage has run.
		/// </summary>
		public NotifyWriter<MailMessage> NewMessage { get; private set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupNewTask(NotifyWriter<MailTask> notify) =>
			this.NewTask = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Channel for pushing new tasks to clients; null until SetupNewTask has run.
		/// </summary>
		public NotifyWriter<MailTask> NewTask { get; private set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupTaskChanged(NotifyWriter<Dictionary<int, List<int>>> notify) =>
			this.TaskChanged = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Payload is a dictionary from an int key to a list of ints, sent when tasks change.
		/// </summary>
		public NotifyWriter<Dictionary<int, List<int>>> TaskChanged { get; private set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupUnreadTaskCountChanged(NotifyWriter<int> notify) =>
			this.UnreadTaskCountChanged = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Sends a single int to clients when the unread task count changes; GetUnreadTaskCount
		/// returns the same kind of value.
		/// </summary>
		public NotifyWriter<int> UnreadTaskCountChanged { get; private set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public void SetupReminderChanged(NotifyWriter<int> notify) =>
			this.ReminderChanged = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Sends a single int to clients when a reminder changes.
		/// </summary>
		public NotifyWriter<int> ReminderChanged { get; private set; }

		#endregion

		#region Reminders, RR-82552 и RR-89870: объекты и письма могут стать напоминаниями

		/// <summary>
		/// Returns an int after saving; DeleteReminder takes an int id in the same form.
		/// </summary>
		[AttachedTo(nameof(SaveReminder))]
		public abstract ValueTask<int> SaveReminder(ReminderData data, ServerCallContext context);

		/// <summary>
		/// Returns a bool for the outcome of deleting the reminder with this id.
		/// </summary>
		[AttachedTo(nameof(DeleteReminder))]
		public abstract ValueTask<bool> DeleteReminder(int id, ServerCallContext context);

		/// <summary>
		/// Returns plain values rather than the RequestResult wrappers used by the other methods.
		/// </summary>
		[AttachedTo(nameof(GetReminders))]
		public abstract ValueTask<List<ReminderData>> GetReminders(ServerCallContext context);

		/// <summary>
		/// Looks up the reminder attached to one object, identified by referenceGuid and objectID.
		/// </summary>
		[AttachedTo(nameof(GetReminderForReferenceObject))]
		public abstract ValueTask<ReferenceObjectReminderData> GetReminderForReferenceObject(int referenceGuid, int objectID, ServerCallContext context);

		/// <summary>
		/// Looks up the reminder attached to one mail item.
		/// </summary>
		[AttachedTo(nameof(GetReminderForMailItem))]
		public abstract ValueTask<MailItemReminderData> GetReminderForMailItem(int mailID, ServerCallContext context);

		/// <summary>
		/// Cancels the tasks selected by the same settings type that GetTasks uses.
		/// </summary>
		[AttachedTo(nameof(CancelTasks))]
		public abstract ValueTask CancelTasks(TaskReaderSettings settings, ServerCallContext context);

		#endregion
	}
}

namespace SelroLia.DOCs.Data.Mail
{
	// <summary>
	// Тип письма / задачи
	// </summary>
	[DataContract]
	public enum MailItemType
	{
		/// <summary>
		/// Numeric values are part of the data contract; renumbering breaks clients that still send
		/// the old numbers.
		/// </summary>
		[EnumMember]
		Message = 0,
		[EnumMember]
		Task = 1
	}

	// <summary>
	// Тип ограничения доступа
	// </summary>
	[DataContract]
	public enum MailAccessType
	{
		/// <summary>
		/// Selects which access set GetAccess returns; the numeric values are part of the contract.
		/// </summary>
		[EnumMember]
		Messages = 0,
		[EnumMember]
		Tasks = 1
	}
}
