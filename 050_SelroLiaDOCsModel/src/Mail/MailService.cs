/*
 * Exposes the mail side of one server connection: the list of mail accounts, administrator account
 * templates, reminder and category managers, notifications about new messages and tasks, and a
 * registry of mail item fields. Accounts and templates are loaded from the connection's mail
 * server on first access, and later changes are applied to the same cached lists. Internal Raise
 * methods turn server notifications into updates of folder counters and account state, and then
 * into public events. The field registry is static, so it is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Mail.Reminders;

using RequestProcessor = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailService : IDisposable
	{
		private readonly ServerConnection _connection;

		/// <summary>
		/// Stays null until an administrator first reads the templates; for other users it is never
		/// filled.
		/// </summary>
		private List<ImapAccountTemplate> _accountTemplates;
		/// <summary>
		/// Built once and then changed only through AddAccount and RemoveAccount; index 0 always
		/// holds the connection's own DOCs account.
		/// </summary>
		private List<Account> _accounts;
		private ReminderManager _reminderManager;
		private MailCategoryManager _categoryManager;

		internal MailService(ServerConnection connection)
		{
			_connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection => _connection;

		/// <summary>
		/// Created on first use without locking, so each instance keeps a single manager.
		/// </summary>
		public MailCategoryManager CategoryManager => _categoryManager ?? (_categoryManager = new MailCategoryManager(Connection));

		#region Аккаунты

		#region Синхронный способ

		public ReadOnlyCollection<Account> Accounts
		{
			get
			{
				// Сначала получим аккаунты из базы DOCs
				// потом почтовые аккаунты

				if (_accounts is null)
				{
					// Putting the current user's DOCs account first is what the DOCsAccount
					// property depends on when it casts element 0.
					List<Account> accounts =
					[
						new DOCsAccount(_connection) as Account
					];

					var accountList = LoadAccounts();
					foreach (var account in accountList)
					{
						// An entry with no Key and a positive UserID describes another user's DOCs
						// mailbox; every other entry is treated as an IMAP account.
						if (account.Key is null && account.UserID > 0)
							accounts.Add(new DOCsAccount(_connection, account.UserID, account.Access, account.TaskAccess));
						else
							accounts.Add(new ImapAccount(_connection, account));
					}
					// This is a plain assignment, unlike the async path, which keeps a list that
					// was already stored.
					_accounts = accounts;
				}
				return _accounts.AsReadOnly();
			}
		}

		#endregion

		#region Асинхронный способ

		public async ValueTask<IReadOnlyList<Account>> GetAccountsAsync(CancellationToken token = default)
		{
			// Сначала получим аккаунты из базы DOCs
			// потом почтовые аккаунты

			if (_accounts is null)
			{
				List<Account> accounts =
				[
					new DOCsAccount(_connection) as Account
				];

				// Any number of DOCs and IMAP accounts may follow the leading entry, including
				// none.
				var accountList = await LoadAccountsAsync(token).ConfigureAwait(false);
				foreach (var account in accountList)
				{
					if (account.Key is null && account.UserID > 0)
						accounts.Add(new DOCsAccount(_connection, account.UserID, account.Access, account.TaskAccess));
					else
						accounts.Add(new ImapAccount(_connection, account));
				}
				// If another call stored a list while this one was awaiting, that list is kept so
				// that earlier readers and later ones share the same instance.
				_accounts ??= accounts;
			}
			return _accounts.AsReadOnly();
		}

		#endregion

		public ReadOnlyCollection<ImapAccountTemplate> AccountTemplates
		{
			get
			{
				// For non-administrators the reload returns early, so this getter returns null for
				// them.
				if (_accountTemplates == null)
					ReloadAccountTemplates();
				return _accountTemplates?.AsReadOnly();
			}
		}

		public void ReloadAccountTemplates()
		{
			// Only administrators get templates; the cached list is left as it was.
			if (!Connection.IsAdministrator)
				return;

			// Reusing the existing list means any read-only wrapper handed out earlier sees the
			// reloaded contents.
			if (_accountTemplates == null)
				_accountTemplates = [];
			else
				_accountTemplates.Clear();

			// Each data record is wrapped in an ImapAccountTemplate bound to this connection.
			_accountTemplates.AddRange(LoadAccountTemplates().Select(a => new ImapAccountTemplate(_connection, a)));
		}

		internal void AddAccountTemplate(ImapAccountTemplate account)
		{
			// Assumes the templates were loaded first, because the list is null until then.
			_accountTemplates.Add(account);
		}

		internal void RemoveAccountTemplate(ImapAccountTemplate account)
		{
			_accountTemplates.Remove(account);
		}

		private List<SelroLia.DOCs.Data.Mail.Account> LoadAccountTemplates()
		{
			var request = Connection.MailServer.GetAccountTemplates();
			// The raw request result goes through RequestProcessor.Handle before its Objects are
			// read.
			var response = RequestProcessor.Handle(request);
			return response.Objects;
		}

		public event Action<Account> AccountCreated;
		public event Action<Account> AccountDeleted;

		internal void RemoveAccount(Account account)
		{
			// AccountDeleted is raised only when the account was actually in the list; removing an
			// unknown account raises nothing.
			if (_accounts.Remove(account))
				AccountDeleted?.Invoke(account);
		}

		internal void AddAccount(Account account)
		{
			// Assumes the accounts were already loaded, because _accounts is null before the first
			// read of Accounts or GetAccountsAsync.
			_accounts.Add(account);
			AccountCreated?.Invoke(account);
		}

		private List<SelroLia.DOCs.Data.Mail.Account> LoadAccounts()
		{
			var request = Connection.MailServer.GetAccounts();
			var response = RequestProcessor.Handle(request);
			return response.Objects;
		}

		#region Асинхронные функции

		private async ValueTask<List<SelroLia.DOCs.Data.Mail.Account>> LoadAccountsAsync(CancellationToken token = default)
		{
			var request = Connection.MailServer.GetAccountsAsync(token);
			// Awaits the server call, then handles the response the same way as the synchronous
			// LoadAccounts.
			var response = RequestProcessor.Handle(await request.ConfigureAwait(false));
			return response.Objects;
		}

		#endregion
		#endregion

		/// <summary>
		/// Reading this loads the account list if needed, and relies on the current user's account
		/// being at index 0.
		/// </summary>
		public DOCsAccount DOCsAccount => (DOCsAccount)Accounts[0];

		#region Обработка напоминаний

		public ReminderManager ReminderManager => _reminderManager ?? (_reminderManager = new ReminderManager(_connection));

		#endregion

		#region События новых почтовых сообщений без задач

		public event EventHandler<NewMessageEventArgs> NewMessageReceived
		{
			add
			{
				// When the connection has no mail server, the handler is silently dropped and will
				// never be called.
				if (_connection.MailServer != null)
					_newMessageReceivedEvent += value;
			}

			remove
			{
				_newMessageReceivedEvent -= value;
			}
		}

		private event EventHandler<NewMessageEventArgs> _newMessageReceivedEvent;

		internal void Stop()
		{
			// Does nothing when the reminder manager was never created.
			_reminderManager?.OnReminderChanged();
		}

		internal MailFolder FindFolder(int folderId, int accountId)
		{
			// Account id 0 stands for the current user's own DOCs account, stored with the negated
			// user id; for example, user 15 with accountId 0 is matched against account Id -15.
			var account = Accounts.FirstOrDefault(a => a.Id == (accountId == 0 ? -Connection.ClientView.UserId : accountId));
			if (account == null)
				return null;

			return account.Folders.FirstOrDefault(f => f.Id == folderId);
		}

		internal void RaiseMessageReceived(SelroLia.DOCs.Data.Mail.MailMessage messageData)
		{
			var folder = FindFolder(messageData.FolderId, messageData.AccountId);
			if (folder is null)
				return;

			MailMessage message = null;
			// Counters are updated before the rules run, so a message consumed by a rule is still
			// counted in its folder.
			folder.MessageCount++;
			if (!messageData.ReadDate.HasValue)
				folder.UnreadMessageCount++;

			// A local cache copy is made only for accounts that cannot keep messages on the
			// server; otherwise message stays null.
			if (!folder.Account.CanSaveMessagesOnServer)
				message = folder.AddCacheMessage(messageData);

			var account = Accounts.FirstOrDefault(a => a.Id == (messageData.AccountId == 0 ? -Connection.ClientView.UserId : messageData.AccountId));
			if (folder.Type == MailFolderType.Inbox)
			{
				var imapAccount = account as ImapAccount;
				// Rules apply only to IMAP inbox messages; they may replace message through ref,
				// and a true result means the message was handled and no event is raised.
				if (imapAccount != null && imapAccount.ApplyRules(messageData, ref message))
					return;
			}

			if (_newMessageReceivedEvent != null)
			{
				// Falls back to the owner of the current user's DOCs account when no account
				// matched.
				var ownerId = account != null ? account.OwnerId : DOCsAccount.OwnerId;
				// The event arguments carry the cached message only when one exists; otherwise
				// they carry just the raw data.
				_newMessageReceivedEvent(this, message == null
					? new NewMessageEventArgs(_connection, messageData, ownerId)
					: new NewMessageEventArgs(_connection, messageData, message, ownerId));
			}
		}

		#endregion

		#region События новых почтовых сообщений с задачами

		public event EventHandler<NewTaskEventArgs> NewTaskReceived
		{
			add
			{
				if (_connection.MailServer != null)
					_newTaskReceivedEvent += value;
			}

			remove
			{
				_newTaskReceivedEvent -= value;
			}
		}
		private event EventHandler<NewTaskEventArgs> _newTaskReceivedEvent;

		public event EventHandler<TaskChangedEventArgs> TaskChanged
		{
			add
			{
				if (_connection.MailServer != null)
					_taskChangedEvent += value;
			}

			remove
			{
				_taskChangedEvent -= value;
			}
		}
		private event EventHandler<TaskChangedEventArgs> _taskChangedEvent;

		// Событие приходит, как только меняется количество непрочитанных задач
		internal void RaiseUnreadTaskCountChanged(Int32 accountId)
		{
			// Only DOCs accounts track unread tasks; an IMAP account or an unknown id is ignored.
			var account = Accounts.FirstOrDefault(a => a.Id == accountId) as DOCsAccount;
			account?.RaiseUnreadTaskCountChanged();
		}

		internal void RaiseTaskChanged(Dictionary<int, List<int>> taskIds)
		{
			_taskChangedEvent?.Invoke(this, new TaskChangedEventArgs(_connection, taskIds));
		}

		internal void RaiseTaskReceived(SelroLia.DOCs.Data.Mail.MailTask taskData)
		{
			// Subscribers hear about the task before the unread counter is refreshed.
			if (_newTaskReceivedEvent != null)
				_newTaskReceivedEvent(this, new NewTaskEventArgs(_connection, taskData));

			// Only a task with no read date changes the unread count of its DOCs account.
			if (!taskData.ReadDate.HasValue)
			{
				var account = Accounts.FirstOrDefault(a => a.Id == taskData.AccountId) as DOCsAccount;
				account?.RaiseUnreadTaskCountChanged();
			}
		}

		#endregion

		public void Dispose()
		{
			// Only accounts that implement IDisposable are disposed; the list itself stays in
			// place.
			if (_accounts != null)
				foreach (var account in _accounts.OfType<IDisposable>())
					account.Dispose();
			GC.SuppressFinalize(this);
		}

		#region Поля почтовых сообщений/задач и адресов

		/// <summary>
		/// Static, so fields registered through any MailService are visible to every instance and
		/// connection.
		/// </summary>
		private static readonly Dictionary<string, MailField> _fields = new()
		{
			// Общие поля
			{ MailItemFields.Guid.Name, MailItemFields.Guid },
			{ MailItemFields.Owner.Name, MailItemFields.Owner },
			{ MailItemFields.Category.Name, MailItemFields.Category },
			{ MailItemFields.From.Name, MailItemFields.From },
			{ MailItemFields.SentDate.Name, MailItemFields.SentDate },
			{ MailItemFields.ReceivedDate.Name, MailItemFields.ReceivedDate },
			{ MailItemFields.ReadDate.Name, MailItemFields.ReadDate },
			{ MailItemFields.Subject.Name, MailItemFields.Subject },
			{ MailItemFields.HasAttachments.Name, MailItemFields.HasAttachments },
			// Поля сообщений
			{ MailMessageFields.Folder.Name, MailMessageFields.Folder },
			{ MailItemFields.To.Name, MailItemFields.To },
			// Поля задач
			{ MailTaskFields.OnBehalf.Name, MailTaskFields.OnBehalf },
			{ MailTaskFields.Controller.Name, MailTaskFields.Controller },
			{ MailTaskFields.StartDate.Name, MailTaskFields.StartDate },
			{ MailTaskFields.EndDate.Name, MailTaskFields.EndDate },
			{ MailTaskFields.CheckDate.Name, MailTaskFields.CheckDate },
			{ MailTaskFields.PercentComplete.Name, MailTaskFields.PercentComplete },
			{ MailTaskFields.Status.Name, MailTaskFields.Status },
			{ MailTaskFields.Priority.Name, MailTaskFields.Priority },
		};
		
		#region Регистрация

		/// <summary> Метод регистрации поля для сообщений и задач. </summary>
		/// <param name="field"> Зарегистрированное поле. </param>
		/// <returns> Возвращает true если регистрация поля успешно завершена и false если поле с таким именем уже зарегистрировано ранее. </returns>
		public bool RegisterMailField(MailField field)
		{
			// A null field or a name already registered is rejected without changing the registry;
			// names are compared with the dictionary's default string equality.
			if (field == null || _fields.ContainsKey(field.Name))
				return false;
			
			_fields.Add(field.Name, field);

			return true;
		} // RegisterMailField

		#endregion // Регистрация

		#region Доступ

		/// <summary> Метод для получения поля по имени. </summary>
		/// <param name="name"> Имя свойства. </param>
		/// <returns> Поле. </returns>
		public MailField GetMailField(string name)
		{
			// An unknown name returns null instead of throwing.
			if (!_fields.TryGetValue(name, out MailField field))
				return null;

			return field;
		} // GetMailField

		/// <summary> Метод, возвращающий коллекцию зарегистрированных полей. </summary>
		/// <param name="isInEditor"> Отображаются ли поля в редакторе фильтров. </param>
		public ICollection<MailField> GetMailFields(bool isInEditor = false) => _fields.Values.ToList().FindAll(f => !isInEditor || f.VisibleInEditor);

		#endregion // Доступ
		#endregion // Поля почтовых сообщений/задач и адресов
	}
}
