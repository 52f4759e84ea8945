namespace SelroLia.DOCs.Model.Mail
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using DOCs.Common;
	using Internal;
	using Licensing;
	using RPC.Client;
	using SelroLia.DOCs.Data;
	using res = SelroLia.DOCs.Resources.Strings.Texts;
	using message = Resources.Strings.Messages;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Parameters;

	/// <summary>
	/// Представляет собой поручение.
	/// </summary>
	public class MailTask : MailItem
	{
		// Recognize "\r\n", "\r" и "\n"
		private static readonly char[] _separator = new char[] { '\n', '\r' };
		private readonly DOCsAccount _account;
		private MailUser _onBehalf;
		private MailUser _controller;
		private DateTime? _startDate;
		private DateTime? _endDate;
		private DateTime? _checkDate;
		private int _percentComplete;
		private MailTaskPriority _priority;
		private MailTaskStatus _status;
		private readonly MailTaskToCollection _to;
		private MailTaskExecutorCollection _executors;
		private MailTask _parentTask;

		/// <summary>
		/// Создает новый объект <see cref="MailTask"/>.
		/// </summary>
		[Obsolete("Use MailTask(connection)", false)]
		public MailTask()
			: this(Model.ServerGateway.Connection)
		{
		}

		/// <summary>
		/// Создает новый объект <see cref="MailTask"/>.
		/// </summary>
		/// <param name="account">Учетная запись почтового клиента.</param>
		public MailTask(DOCsAccount account)
			: base(account)
		{
			this._account = account;
			this._to = new MailTaskToCollection(this);
			this._executors = new MailTaskExecutorCollection(this);
		}

		/// <summary>
		/// Создает новый объект <see cref="MailTask"/>.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>connection равно <see langword="null"/>.</para>
		/// </exception>
		public MailTask(ServerConnection connection)
			: base(connection.CheckNull().Mail.DOCsAccount)
		{
			this._account = connection.Mail.DOCsAccount;
			this._to = new MailTaskToCollection(this);
			this._executors = new MailTaskExecutorCollection(this);
		}

		/// <summary>
		/// Создает новый объект <see cref="MailTask"/>.
		/// </summary>
		/// <param name="source">Объект <see cref="MailTask"/>, из которого копируются подписка.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para>source равно <see langword="null"/>.</para>
		/// </exception>
		public MailTask(MailTask source)
			: base(source)
		{
			this._account = source._account;
			this._onBehalf = source._onBehalf;
			this._controller = source._controller;
			this._startDate = source._startDate;
			this._endDate = source._endDate;
			this._checkDate = source._checkDate;
			this._priority = source._priority;
			this._to = new MailTaskToCollection(this, source.To);
			this._executors = new MailTaskExecutorCollection(this, source.Executors);
		}

		[Obsolete("Use MailTask(account, taskData", false)]
		protected MailTask(object taskData)
			: this(DOCsAccount.Instance, taskData)
		{
		}

		protected MailTask(DOCsAccount account, object taskData)
			: this(account, ValidateData(taskData))
		{
			this.SetData(((Data.Mail.MailTask)taskData).ExtendedData);
		}

		private static Data.Mail.MailTask ValidateData(object taskData)
		{
			if (taskData == null)
			{
				throw new ArgumentNullException(nameof(taskData));
			}

			return taskData as Data.Mail.MailTask ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.UnexpectedTypeError, taskData.GetType()), nameof(taskData));
		}

		internal MailTask(DOCsAccount account, Data.Mail.MailTask taskData)
			: base(account, taskData)
		{
			this._account = account;
			if (taskData.SenderId > 0)
			{
				base.From = new MailUser(this.Account.Connection, taskData.SenderId);
			}

			this._startDate = taskData.StartDate;
			if (taskData.OnBehalfId > 0)
			{
				this._onBehalf = new MailUser(this.Account.Connection, taskData.OnBehalfId);
			}

			if (taskData.ControllerId > 0)
			{
				this._controller = new MailUser(this.Account.Connection, taskData.ControllerId);
			}

			this._endDate = taskData.EndDate;
			this._checkDate = taskData.CheckDate;
			this._percentComplete = taskData.PercentComplete;
			this._priority = (MailTaskPriority)(short)taskData.Priority;
			this._status = (MailTaskStatus)(short)taskData.Status;
			this._to = new MailTaskToCollection(this, taskData.To);
		}

		internal void LoadOnBehalf()
		{
			this.OnBehalf?.LoadUser();
		}

		internal void LoadController()
		{
			this.Controller?.LoadUser();
		}

		internal void LoadFrom()
		{
			this.From?.LoadUser();
		}

		internal void LoadToUsers()
		{
			if (this.To.IsNullOrEmpty())
			{
				return;
			}

			foreach (MailUser user in this.To)
			{
				user.LoadUser();
			}
		}

		internal override Data.Mail.MailItemType ItemType => Data.Mail.MailItemType.Task;

		/// <summary>
		/// Учетная запись почтового клиента, из которой загружено поручение.
		/// </summary>
		public override Account Account => this._account;

		public override bool IsTask => true;

		internal override bool ValidateIsSent(bool throwOnError = true)
		{
			if (!this.ValidateDeleted(throwOnError))
			{
				return false;
			}

			if (this.IsSent)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.ChangeSentTaskPropertyError);
				}
				return false;
			}

			return true;
		}

		private bool ValidateIsNotSent(bool throwOnError)
		{
			if (!this.ValidateDeleted(throwOnError))
			{
				return false;
			}

			if (!this.IsSent)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.TaskNotSentError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Отправитель поручения.
		/// </summary>
		/// <value>
		/// <para>E-mail адрес отправителя в виде объекта <see cref="MailUser"/>.</para>
		/// <para>Значение определяется владельцем из локальной БД.</para>
		/// </value>
		public new MailUser From => (MailUser)base.From;

		/// <summary>
		/// От имени кого создается поручение.
		/// </summary>
		/// <value>
		/// <para>E-mail адрес в виде объекта <see cref="MailUser"/>.</para>
		/// <para>Значение не определяется автоматически.</para>
		/// <para>Если значением свойства является <see langword="null"/>, то поручение создается от имени владельца учетной записи.</para>
		/// <para>При приеме поручения на это поле также копируется e-mail адрес.</para>
		/// </value>
		public MailUser OnBehalf
		{
			get => this._onBehalf;
			set
			{
				this.ValidateIsSent(true);
				if (!ReferenceEquals(this._onBehalf, value))
				{
					this._onBehalf = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// E-mail контроллера.
		/// </summary>
		/// <value>
		/// <para>E-mail адрес в виде объекта <see cref="MailUser"/>.</para>
		/// <para>Значение не определяется автоматически.</para>
		/// <para>Если значением свойства является <see langword="null"/>, то у поручения не указан контроллер.</para>
		/// </value>
		public MailUser Controller
		{
			get => this._controller;
			set
			{
				this.ValidateChangeController(true);
				if (!ReferenceEquals(this._controller, value))
				{
					this._controller = value;
					this.SetModified();
				}
			}
		}

		public bool CanChangeController => this.ValidateChangeController(false);

		private bool ValidateChangeController(bool throwOnError)
		{
			if (!this.ValidateDeleted(throwOnError))
			{
				return false;
			}

			if (this.IsSent && this.From.UserId != this.Account.OwnerId)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.ChangeSentTaskControllerError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Список исполнителей.
		/// </summary>
		public MailTaskExecutorCollection Executors
		{
			get
			{
				if (this._executors == null && this.GlobalId > 0)
				{
					var result = Internal.Connection.RequestProcessor.Handle<Data.Mail.TaskExecutorCollectionResult>(this._account.Connection.MailServer.GetTaskExecutors(this.GlobalId, this.IsAttachment ? -1 : this.Account.OwnerId, null));
					this._executors = new MailTaskExecutorCollection(this, result.Objects);
				}

				return this._executors;
			}
		}

		/// <summary>
		/// Получатели поручения.
		/// </summary>
		public MailTaskToCollection To => this._to;

		protected override IEnumerable<MailAddress> GetToList()
		{
			return this._to;
		}

		internal override EMailAddress[] GetToEmails()
		{
			return this.Emails?.ToArray() ?? Array.Empty<EMailAddress>();
		}

		internal override EMailAddress[] GetCopyToEmails() => Array.Empty<EMailAddress>();

		public List<EMailAddress> Emails { get; set; }

		/// <summary>
		/// Дата начала выполнения поручения.
		/// </summary>
		public DateTime? StartDate
		{
			get => this._startDate;
			set
			{
				this.ValidateIsSent(true);
				if (this._startDate != value)
				{
					this._startDate = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Дата окончания выполнения поручения.
		/// </summary>
		public DateTime? EndDate
		{
			get => this._endDate;
			set
			{
				this.ValidateChangeEndDate(true);
				if (this._endDate == value)
				{
					return;
				}

				this._endDate = value;
				this.SetModified();
			}
		}

		public bool CanChangeEndDate => this.ValidateChangeEndDate(false);

		protected virtual bool ValidateChangeEndDate(bool throwOnError = true)
		{
			return this.ValidateIsSent(throwOnError);
		}

		/// <summary>
		/// Дата проверки поручения.
		/// </summary>
		public DateTime? CheckDate
		{
			get => this._checkDate;
			set
			{
				this.ValidateChangeCheckDate(true);
				if (this._checkDate != value)
				{
					this._checkDate = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// The permission check reuses the controller rule, which has the same sent-and-not-owner
		/// condition as ValidateChangeCheckDate but throws a different message.
		/// </summary>
		public bool CanChangeCheckDate => this.ValidateChangeController(false);

		private bool ValidateChangeCheckDate(bool throwOnError)
		{
			if (!this.ValidateDeleted(throwOnError))
			{
				return false;
			}

			if (this.IsSent && this.From.UserId != this.Account.OwnerId)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.ChangeSentTaskCheckDateError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Процент выполнения.
		/// </summary>
		public int PercentComplete
		{
			get => this._percentComplete;
			set
			{
				this.ValidateIsSent(true);
				if (this._percentComplete != value)
				{
					this._percentComplete = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Приоритет поручения.
		/// </summary>
		public MailTaskPriority Priority
		{
			get => this._priority;
			set
			{
				this.ValidateIsSent(true);
				if (this._priority != value)
				{
					this._priority = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Статус поручения.
		/// </summary>
		/// <value>
		/// <para>Рассчитывается автоматически после отправки.</para>
		/// </value>
		public MailTaskStatus Status => this._status;

		/// <summary>
		/// Родительское поручение.
		/// </summary>
		/// <value>
		/// <para>Возможно значение null, если родительское поручение не пришло на текущий компьютер.</para>
		/// </value>
		public MailTask ParentTask
		{
			get
			{
				if (this._parentTask == null && this.ParentItemId > 0)
				{
					this._parentTask = this._account.FindTask(this.ParentItemId);
				}

				return this._parentTask;
			}
			internal set => this._parentTask = value;
		}

		// IsAttachment флаг означает, что поручение лежит в коллекции Attachments.

		/// <summary>
		/// Флаг, отображает, является ли поручение вложением в другое поручение.
		/// </summary>
		public bool IsAttachment { get; internal set; }

		/// <summary>
		/// Вызывается при возникновении любой ошибки при попытке отправить поручение на другой компьютер. Этот метод можно переопределить, чтобы обработать ошибку самостоятельно.
		/// </summary>
		/// <returns>Флаг, показывающий, что ошибку нужно передать дальше. Если возвращает <see langword="true"/>, то ошибка возникает с помощью вызова метода <see cref="MailTask.Send"/>.</returns>
		protected virtual bool HandleSendEMailErrors(Exception exception)
		{
			return true;
		}

		/// <summary>
		/// Сохраняет поручение без отправки.
		/// </summary>
		// В случае существенных ошибок вылетает исключение
		public virtual void Save()
		{
			this.Save(false);
		}

		/// <summary>
		/// Отправка неотправленного поручения адресатам.
		/// </summary>
		public virtual void Send()
		{
			if (this.IsSent || this.Status != MailTaskStatus.New)
			{
				throw new InvalidOperationException(message.TaskWasSentOrHasInvalidStatus);
			}

			this.Save(true);
		}

		internal override void ValidateReply()
		{
		}

		protected override void ValidateForward()
		{
		}

		private void Save(bool send)
		{
			this.ValidateDeleted(true);
			if (send && this._account.TaskAccess != MailTasksAccess.All
				|| !send && this._account.TaskAccess != MailTasksAccess.All && this._account.TaskAccess != MailTasksAccess.ReadExecute)
			{
				throw new InvalidOperationException(message.NoRightsForOperation);
			}

			if (send)
			{
				if (this.Executors.Count == 0)
				{
					throw new InvalidOperationException(message.EmptyTaskExecutorsError);
				}
			}
			else if (!this.IsModified && this.GlobalId > 0)
			{
				return;
			}

			// With automatic acceptance, a sent task goes straight to InProgress and executors are
			// told via OnTaskSent that no accept step is pending.
			bool auto = this.AcceptType == MailTaskAcceptType.Auto;
			var mailTask = new Data.Mail.MailTask();
			Dictionary<Guid, Attachment> attachmentMap = this.FillItemData(mailTask, send);
			mailTask.SenderId = this.From.UserId;
			if (this._onBehalf != null)
			{
				mailTask.OnBehalfId = this._onBehalf.UserId;
			}

			if (this._controller != null)
			{
				mailTask.ControllerId = this._controller.UserId;
			}

			mailTask.StartDate = this._startDate;
			mailTask.EndDate = this._endDate;
			mailTask.CheckDate = this._checkDate;
			mailTask.PercentComplete = this._percentComplete;
			mailTask.Priority = (Data.Mail.TaskPriorityType)this._priority;
			// Once sent, the status is computed by the server, so a resave passes the stored value
			// back instead of resetting it to New.
			if (this.IsSent)
			{
				mailTask.Status = (Data.Mail.TaskStatus)this._status;
			}
			else
			{
				mailTask.Status = send && auto ? Data.Mail.TaskStatus.InProgress : Data.Mail.TaskStatus.New;
			}

			// A null executor list means it was reset by ReloadExecutors and not reloaded, so
			// executors are left out of the saved data rather than sent as an empty list.
			if (this._executors != null)
			{
				mailTask.Executors = new List<Data.Mail.TaskExecutor>(this._executors.Count);
				foreach (MailTaskExecutor executor in this._executors)
				{
					mailTask.Executors.Add(executor.ToServerExecutor());
				}
			}

			// Only subclasses store their type name and extended data, so the server can recreate
			// the subclass later and hand the data to SetData.
			var type = this.GetType();
			if (type != typeof(MailTask))
			{
				mailTask.ExtendedType = type.AssemblyQualifiedName;
				mailTask.ExtendedData = this.GetData();
			}

			// The email goes out before the server save. If HandleSendEMailErrors returns false,
			// the failure is swallowed and the task is still saved as sent.
			if (send)
			{
				try
				{
					this._account.SendEmailMessage(this);
				}
				catch (Exception exception)
				{
					this._account.RaiseSendEMailError(exception);
					if (this.HandleSendEMailErrors(exception))
					{
						throw;
					}
				}
			}

			var result = Internal.Connection.RequestProcessor.Handle<Data.Mail.TaskSaveRequestResult>(this._account.Connection.MailServer.SaveTask(mailTask, this.Account.OwnerId),
				error =>
			{
				if (((Data.Mail.RequestResultError)error).Code == Data.Mail.RequestErrorCode.NoFileToAttach)
				{
					throw new InvalidOperationException(string.Format(message.FileNotUploadedError, error.Data[0]));
				}

				return false;
			});

			this.OnSave(attachmentMap, result.Value);
			// CountManager wraps the state changes so folder counters react to them as a group.
			using (new MailFolder.CountManager())
			{
				if (send)
				{
					this.SentDate = mailTask.SentDate;
					this._status = (MailTaskStatus)(short)mailTask.Status;

					foreach (MailTaskExecutor executor in this._executors)
					{
						executor.OnTaskSent(this, auto);
					}
				}
				
				// The modified flag is cleared only after a successful server save, so a failed
				// save leaves the task marked as modified.
				this.SetModified(false);
				if (send)
				{
					// Emails is cleared after sending so the next send does not reuse the extra
					// recipient list.
					this.Emails = null;
					this._account.RaiseTaskSent(this);
				}
			}
		}

		protected internal virtual void SetReferencesStorage(ReferencesStorage storage)
		{
		}

		/// <summary>
		/// Вызывается при сохранении поручения. Этот метод позволяет переопределить данные, хранимые в расширенной информации поручения.
		/// </summary>
		/// <returns>Данные в виде строки.</returns>
		protected virtual string GetData()
		{
			return string.Empty;
		}

		/// <summary>
		/// Вызывается при получении поручения. Этот метод позволяет получить доступ к данным, хранимым в расширенной информации поручения.
		/// </summary>
		/// <param name="data">Данные в виде строки.</param>
		protected virtual void SetData(string data)
		{
		}

		// Метод проверки возможности добавления нового исполнителя
		public virtual bool CanAddExecutor(MailTaskExecutor item)
		{
			return true;
		}

		/// <summary>
		/// Тип приема поручения.
		/// </summary>
		public virtual MailTaskAcceptType AcceptType => MailTaskAcceptType.AllExecutors;

		private bool ValidateIsExecutor(bool throwOnError, out MailTaskExecutor executor)
		{
			executor = this.Executors.FirstOrDefault(e => e.UserId == this.Account.OwnerId);
			if (executor == null)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.CurrentUserIsNotExecutorError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Проверяет, можно ли принять поручение.
		/// </summary>
		public virtual bool CanAccept => this.ValidateAccept(false);

		private bool ValidateAccept(bool throwOnError)
		{
			if (!this.ValidateExecuteAccess(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			if (executor.Status != MailTaskStatus.New)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.TaskIsAcceptedOrRejectedError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Принять поручение.
		/// </summary>
		/// <returns><see langword="true"/> - если поручение принято, <see langword="false"/> - если поручение отклонено.</returns>
		public virtual bool Accept()
		{
			// The validator throws when the action is not allowed, so the CanAccept check below
			// only repeats it and cannot normally return false.
			this.ValidateAccept(true);
			if (!this.CanAccept)
			{
				return false;
			}

			// With FirstExecutor the server may give the task to whoever accepts first. A status
			// other than InProgress in the result means this acceptance did not take effect.
			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.AcceptTask(this.Id, this.Account.OwnerId,
				DateTime.Now, this.AcceptType == MailTaskAcceptType.FirstExecutor, null).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			if (result.Executor.Status == Data.Mail.TaskStatus.InProgress)
			{
				foreach (MailTaskExecutor executor in this.Executors)
				{
					if (executor.UserId == result.Executor.UserId)
					{
						executor.Update(result.Executor, false);
					}
					else if (this.AcceptType == MailTaskAcceptType.FirstExecutor)
					{
						executor.Status = MailTaskStatus.Canceled;
					}
				}

				this._account.RaiseTaskAccepted(this);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Проверяет, можно ли отклонить поручение.
		/// </summary>
		public virtual bool CanReject => this.ValidateAccept(false);

		/// <summary>
		/// Отклонить поручение.
		/// </summary>
		/// <param name="comment">Комментарий. Может быть <see langword="null"/>.</param>
		/// <returns><see langword="true"/> - если для текущего пользователя статус поручения все исполнители, изменится на отказ, <see langword="false"/> - если это еще не произошло.</returns>
		public virtual bool Reject(string comment)
		{
			this.ValidateAccept(true);
			if (!this.CanReject)
			{
				return false;
			}

			var subject = string.Format(res.RejectTaskNotificationSubject, this.Account.Owner.FullName);
			Data.Mail.MailMessage notification = this.CreateNotification(subject, res.RejectTaskNotificationText, comment,
				false, true);

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.RejectTask(this.Id, this.Account.OwnerId, comment, notification).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			MailTaskExecutor executor = this.Executors.First(e => e.UserId == result.Executor.UserId);
			executor.Update(result.Executor, false);
			// An owner who is both sender and executor sees the task-wide status and percent, not
			// just their own executor row.
			if (executor.UserId == this.Account.OwnerId && this.From.UserId == this.Account.OwnerId)
			{
				this._status = (MailTaskStatus)(short)result.Status;
				this._percentComplete = result.PercentComplete;
			}
			bool rejected = executor.Status == MailTaskStatus.Rejected;
			if (rejected)
			{
				this._account.RaiseTaskRejected(this);
			}
			return rejected;
		}

		/// <summary>
		/// Проверяет, можно ли завершить поручение.
		/// </summary>
		public virtual bool CanComplete => this.ValidateComplete(false);

		protected bool ValidateComplete(bool throwOnError)
		{
			if (!this.ValidateExecuteAccess(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			// In FirstExecutor mode a New executor must accept before completing; in other modes a
			// New executor may complete directly by falling through to InProgress.
			switch (executor.Status)
			{
				case MailTaskStatus.New:
					if (this.AcceptType == MailTaskAcceptType.FirstExecutor)
					{
						if (throwOnError)
						{
							throw new InvalidOperationException(message.TaskNotAcceptedError);
						}
						return false;
					}
					goto case MailTaskStatus.InProgress;

				default:
					if (throwOnError)
					{
						throw new InvalidOperationException(message.TaskIsCompleteError);
					}
					return false;

				case MailTaskStatus.InProgress:
				case MailTaskStatus.Suspended:
					return true;
			}
		}

		/// <summary>
		/// Завершить поручение.
		/// </summary>
		/// <param name="comment">Комментарий. Может быть <see langword="null"/>.</param>
		/// <param name="state">Расширенная информация, которая может быть отработана при обработке поручения. Например, объект результата заполнения задачи.</param>
		/// <returns><see langword="true"/> - если для текущего пользователя статус поручения изменен на завершено, <see langword="false"/> - если это еще не произошло.</returns>
		public virtual bool Complete(string comment, object state = null)
		{
			this.ValidateComplete(true);
			if (!this.CanComplete)
			{
				return false;
			}

			string subject = string.Format(res.CompleteTaskNotificationSubject, this.Account.Owner.FullName);
			Data.Mail.MailMessage notification = this.CreateNotification(subject, res.CompleteTaskNotificationText, comment, false, true);

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.CompleteTask(this.Id, this.Account.OwnerId, comment,
				DateTime.Now, this.GetCompleteData(state), notification).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			MailTaskExecutor executor = this.Executors.First(e => e.UserId == result.Executor.UserId);
			executor.Update(result.Executor, true);
			if (executor.UserId == this.Account.OwnerId && this.From.UserId == this.Account.OwnerId)
			{
				this._status = (MailTaskStatus)(short)result.Status;
				this._percentComplete = result.PercentComplete;
			}
			bool completed = executor.Status == MailTaskStatus.Completed;
			if (completed)
			{
				this._account.RaiseTaskCompleted(this);
			}
			return completed;
		}

		/// <summary>
		/// Вызывается при завершении поручения. Этот метод позволяет переопределить выполняемое действие.
		/// </summary>
		/// <param name="state">Расширенная информация поручения. Например, объект результата заполнения задачи.</param>
		/// <returns>Данные в виде строки.</returns>
		protected virtual string GetCompleteData(object state)
		{
			return string.Empty;
		}

		/// <summary>
		/// Проверяет, можно ли отменить поручение.
		/// </summary>
		public virtual bool CanCancel => this.ValidateCancel(false);

		private bool ValidateCancel(bool throwOnError)
		{
			if (!this.ValidateExecuteAccess(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			// Only the sender or the assigned controller may cancel; any other user is refused
			// even with full access.
			if (this.From.UserId != this.Account.OwnerId)
			{
				if (this.Controller == null || this.Controller.UserId != this.Account.OwnerId)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(message.CancelTaskError);
					}
					return false;
				}
			}

			MailTaskStatus status = this.Status;
			if (status != MailTaskStatus.New && status != MailTaskStatus.InProgress && status != MailTaskStatus.Suspended)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.CancelCompleteTaskError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Отменить поручение.
		/// </summary>
		/// <param name="comment">Комментарий. Может быть <see langword="null"/>.</param>
		public virtual bool Cancel(string comment = null)
		{
			this.ValidateCancel(true);
			if (!this.CanCancel)
			{
				return false;
			}

			var subject = string.Format(res.CancelTaskNotificationSubject, this.Account.Owner.FullName);
			Data.Mail.MailMessage notification = this.CreateNotification(subject, res.CancelTaskNotificationText,
				comment, true, true);

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.CancelTask(this.Id, this.Account.OwnerId,
				comment, notification).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			// A result other than Canceled means the server did not cancel the task, and the local
			// executors are left unchanged.
			this._status = (MailTaskStatus)(short)result.Executor.Status;
			if (this._status != MailTaskStatus.Canceled)
			{
				return false;
			}

			// Only executors still active are moved to Canceled; finished, rejected or already
			// cancelled ones keep their status.
			foreach (MailTaskExecutor executor in this.Executors)
			{
				switch (executor.Status)
				{
					case MailTaskStatus.New:
					case MailTaskStatus.InProgress:
					case MailTaskStatus.Suspended:
						executor.Status = MailTaskStatus.Canceled;
						break;
				}
			}

			this._account.RaiseTaskCanceled(this);
			return true;
		}

		/// <summary>
		/// Проверяет, можно ли приостановить поручение.
		/// </summary>
		public virtual bool CanSuspend => this.ValidateSuspend(false);

		private bool ValidateSuspend(bool throwOnError)
		{
			if (!this.ValidateExecuteAccess(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			if (executor.Status != MailTaskStatus.InProgress)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.SuspendTaskError);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Приостановить поручение.
		/// </summary>
		/// <returns><see langword="true"/> - если для текущего пользователя статус поручения изменен на приостановлено, <see langword="false"/> - если это еще не произошло.</returns>
		public virtual bool Suspend()
		{
			this.ValidateSuspend(true);
			if (!this.CanSuspend)
			{
				return false;
			}

			string subject = string.Format(res.SuspendTaskNotificationSubject, this.Account.Owner.FullName);
			Data.Mail.MailMessage notification = this.CreateNotification(subject,
				res.SuspendTaskNotificationText, null, false, true);

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.SuspendTask(this.Id, this.Account.OwnerId,
				notification, null).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			MailTaskExecutor executor = this.Executors.First(e => e.UserId == result.Executor.UserId);
			executor.Update(result.Executor, false);
			return executor.Status == MailTaskStatus.Suspended;
		}

		/// <summary>
		/// Проверяет, можно ли возобновить выполнение поручения.
		/// </summary>
		public virtual bool CanRestore => this.ValidateRestore(false);

		private bool ValidateRestore(bool throwOnError)
		{
			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			if (executor.Status != MailTaskStatus.Suspended)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.RestoreTaskError);
				}
				return false;
			}

			// The access check comes last here, unlike the other validators, so state errors are
			// reported before rights errors.
			return this.ValidateExecuteAccess(throwOnError);
		}

		/// <summary>
		/// Возобновить выполнение поручения.
		/// </summary>
		/// <returns><see langword="true"/> - если для текущего пользователя статус поручения изменен на в процессе, <see langword="false"/> - если это еще не произошло.</returns>
		public virtual bool Restore()
		{
			this.ValidateRestore(true);
			if (!this.CanRestore)
			{
				return false;
			}

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.RestoreTask(this.Id, this.Account.OwnerId, null).Value;

			if (!this.ReadDate.HasValue)
			{
				this.ReadDate = result.ReadDate;
			}

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			MailTaskExecutor executor = this.Executors.First(e => e.UserId == result.Executor.UserId);
			executor.Update(result.Executor, false);
			var inProgress = executor.Status == MailTaskStatus.InProgress;
			if (inProgress)
			{
				this._account.RaiseTaskRestored(this);
			}
			return inProgress;
		}

		/// <summary>
		/// Перезагружает коллекцию исполнителей и контроллеров.
		/// </summary>
		public void ReloadExecutors()
		{
			// Setting the list to null makes the next Executors read fetch it again from the
			// server when GlobalId is positive.
			this._executors = null;
		}

		/// <summary>
		/// Проверяет, можно ли обновить процент выполнения поручения.
		/// </summary>
		public virtual bool CanUpdatePercentComplete => this.ValidateUpdatePercentComplete(false);

		private bool ValidateUpdatePercentComplete(bool throwOnError)
		{
			if (!this.ValidateExecuteAccess(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			switch (executor.Status)
			{
				case MailTaskStatus.InProgress:
				case MailTaskStatus.Suspended:
					return true;
			}

			if (throwOnError)
			{
				throw new InvalidOperationException(message.UpdateTaskPercentCompleteError);
			}

			return false;
		}

		/// <summary>
		/// Обновить процент выполнения.
		/// </summary>
		/// <returns><see langword="true"/> - если для текущего пользователя процент выполнения обновлен, <see langword="false"/> - если обновление не произошло.</returns>
		public virtual bool UpdatePercentComplete(int percentComplete)
		{
			this.ValidateUpdatePercentComplete(true);
			if (!this.CanUpdatePercentComplete)
			{
				return false;
			}

			// The range 0 to 100 is checked only after the status check, so a task that cannot be
			// updated returns false even for an invalid value.
			if (percentComplete < 0 || percentComplete > 100)
			{
				throw new ArgumentOutOfRangeException(nameof(percentComplete));
			}

			string subject = string.Format(res.UpdatePercentCompleteTaskNotificationSubject, this.Account.Owner.FullName);
			string firstLine = res.UpdatePercentCompleteTaskNotificationText.Replace("[REPLACE_PERCENT]", percentComplete.ToString());
			Data.Mail.MailMessage notification = this.CreateNotification(subject, firstLine,
				null, false, true);

			Data.Mail.ChangeTaskStatusResult result = this._account.Connection.MailServer.UpdateTaskPercentComplete(this.Id,
				this.Account.OwnerId, percentComplete, notification).Value;

			this._status = (MailTaskStatus)(short)result.Executor.Status;
			this._percentComplete = result.Executor.PercentComplete;
			MailTaskExecutor executor = this.Executors.First(e => e.UserId == result.Executor.UserId);
			executor.Update(result.Executor, false);
			// The return value is true only when the server stored exactly the requested value;
			// for example, a request of 50 returns false if the server keeps 40.
			return percentComplete == this._percentComplete;
		}

		/// <summary>
		/// Вызывается при необходимости проверить лицензию. Этот метод можно переопределить, чтобы обработать определенные лицензии.
		/// </summary>
		/// <returns>Возвращается запрашиваемая функция лицензии.</returns>
		protected virtual IEnumerable<LicenseFunction> GetLicenses()
		{
			yield break;
		}

		/// <summary>
		/// Проверяет, есть ли физический доступ к исполнению поручения.
		/// </summary>
		protected bool ValidateExecuteAccess(bool throwOnError)
		{
			if (this._account.TaskAccess != MailTasksAccess.All && this._account.TaskAccess != MailTasksAccess.ReadExecute || this.Id == 0)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.NoRightsForOperation);
				}
				return false;
			}

			ServerConnection connection = this.Account.Connection;
			if (this.GetLicenses().Any(l => !connection.HasLicense(l)))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.NoMailLicense);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Помечает поручение как прочитанное.
		/// </summary>
		/// <returns>Возвращает True если состояние элемента изменилось.</returns>
		public bool SetRead()
		{
			return SetRead([this]);
		}

		/// <summary>
		/// Помечает поручение как непрочитанное.
		/// </summary>
		/// <returns>Возвращает True если состояние элемента изменилось.</returns>
		public bool SetUnread()
		{
			return SetUnread([this]);
		}

		/// <summary>
		/// Помечает указанные поручения как прочитанные.
		/// </summary>
		/// <param name="tasks">Список поручений.</param>
		/// <returns>Возвращает True если состояние элементов изменилось.</returns>
		public static bool SetRead(IEnumerable<MailTask> tasks)
		{
			return SetReadDate(tasks, DateTime.Now);
		}

		/// <summary>
		/// Помечает указанные поручения как непрочитанные.
		/// </summary>
		/// <param name="tasks">Список поручений.</param>
		/// <returns>Возвращает True если состояние элементов изменилось.</returns>
		public static bool SetUnread(IEnumerable<MailTask> tasks)
		{
			return SetReadDate(tasks, null);
		}

		private static bool SetReadDate(IEnumerable<MailTask> tasks, DateTime? readDate)
		{
			if (tasks == null)
			{
				return false;
			}

			DOCsAccount account = null;
			var idList = new List<int>();
			foreach (MailTask task in tasks)
			{
				if (task == null)
				{
					continue;
				}

				// Only tasks whose read state would change and that exist on the server are sent.
				// Unsaved tasks (Id 0) change only locally.
				if (task.ReadDate.HasValue != readDate.HasValue && task.Id > 0)
				{
					idList.Add(task.Id);
					// The account is taken from the first task that changes, and the rights check
					// and server call use it for the whole batch.
					account ??= (DOCsAccount)task.Account;
				}
			}

			if (account == null)
			{
				return false;
			}

			if (account.TaskAccess != MailTasksAccess.All)
			{
				throw new InvalidOperationException(message.NoRightsForOperation);
			}

			var result = false;

			if (idList.Count > 0)
			{
				// Отметить как прочитанные/непрочитанные серверные объекты.
				result = Internal.Connection.RequestProcessor.Handle<Data.Mail.Int32RequestResult>(account.Connection.MailServer.SetTaskReadDate(idList, account.OwnerId, readDate)).Value > 0;
			}

			foreach (MailTask task in tasks)
			{
				if (task == null)
				{
					continue;
				}

				if (task.ReadDate.HasValue != readDate.HasValue)
				{
					task.ReadDate = readDate;
					MailTaskExecutor executor = task.Executors.FirstOrDefault(e => e.UserId == account.OwnerId);
					if (executor != null)
					{
						executor.ReadDate = readDate;
					}

					// Unsaved tasks have no server row, so a local change alone counts as success
					// for them.
					if (task.Id == 0)
					{
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Проверяет, можно ли удалить поручение.
		/// </summary>
		public virtual bool CanDelete => this.ValidateDelete(false);

		private bool ValidateDelete(bool throwOnError)
		{
			if (this._account.TaskAccess != MailTasksAccess.All)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.NoRightsForOperation);
				}
				return false;
			}

			if (this.Id <= 0)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(message.UnsavedTaskDeleteDenied, this.ToString()));
				}
				return false;
			}

			// A sent task may be deleted only once it has reached a final status: Completed,
			// Rejected or Canceled.
			if (this.SentDate.HasValue)
			{
				MailTaskStatus status = this.Status;
				if (status != MailTaskStatus.Completed && status != MailTaskStatus.Rejected && status != MailTaskStatus.Canceled)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(string.Format(message.UncompletedTaskDeleteDenied, this.ToString()));
					}
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Удалить поручение в корзину.
		/// </summary>
		/// <returns>True, если объект был удален.</returns>
		public bool Delete()
		{
			return Delete([this]);
		}

		/// <summary>
		/// Удалить указанные поручения в корзину.
		/// </summary>
		/// <param name="tasks">Список поручений.</param>
		/// <returns>True, если объекты были удалены.</returns>
		public static bool Delete(IEnumerable<MailTask> tasks)
		{
			if (tasks == null)
			{
				return false;
			}

			var taskList = new List<MailTask>();
			foreach (MailTask task in tasks)
			{
				if (task != null)
				{
					// Any task that cannot be deleted throws here, which aborts the whole batch
					// before the server is called.
					task.ValidateDelete(true);
					if (task.CanDelete)
					{
						taskList.Add(task);
					}
				}
			}

			if (taskList.Count == 0)
			{
				return false;
			}

			// All tasks are deleted through the first task's account and owner.
			DOCsAccount account = taskList[0]._account;
			// Удалить серверные объекты.
			if (!Internal.Connection.RequestProcessor.Handle<Data.Mail.BooleanRequestResult>(account.Connection.MailServer.DeleteTasks(taskList.Select(t => t.Id).ToList(), account.OwnerId)).Value)
			{
				return false;
			}

			foreach (MailTask task in taskList)
			{
				task.OnDelete();
				// After deletion the local status goes back to New, the same default as an unsaved
				// task.
				task._status = MailTaskStatus.New;
			}

			return true;
		}

		/// <summary>
		/// Проверяет, можно ли делегировать поручение.
		/// </summary>
		public virtual bool CanDelegate => this.ValidateDelegate(false);

		private bool ValidateDelegate(bool throwOnError)
		{
			if (this._account.TaskAccess != MailTasksAccess.All)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(message.NoRightsForOperation);
				}
				return false;
			}

			if (!this.ValidateIsNotSent(throwOnError))
			{
				return false;
			}

			if (!this.ValidateIsExecutor(throwOnError, out MailTaskExecutor executor))
			{
				return false;
			}

			switch (executor.Status)
			{
				case MailTaskStatus.New:
					if (throwOnError)
					{
						throw new InvalidOperationException(message.DelegateTaskError);
					}
					return false;

				default:
					if (throwOnError)
					{
						throw new InvalidOperationException(message.TaskIsCompleteError);
					}
					return false;

				case MailTaskStatus.InProgress:
				case MailTaskStatus.Suspended:
					return true;
			}
		}

		/// <summary>
		/// Делегировать поручение.
		/// </summary>
		/// <returns>Новое поручение-делегат.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// <para>Если <see cref="CanDelegate"/> возвращает <see langword="false"/>.</para>
		/// </exception>
		public MailTask Delegate()
		{
			this.ValidateDelegate(true);
			// The delegate task is created through a virtual hook so subclasses can supply their
			// own task type.
			MailTask task = this.CreateDelegateTask();
			// The delegate is linked to this task by GlobalId and shares its thread, so it appears
			// as a child in the same thread.
			task.ParentItemId = this.GlobalId;
			task._parentTask = this;
			task.ThreadGuid = this.ThreadGuid;
			task.Subject = this.Subject;
			task.BodyType = this.BodyType;
			task.Body = this.Body;
			foreach (Attachment attachment in this.Attachments)
			{
				task.Attachments.Add(attachment);
			}

			task.StartDate = this.StartDate;
			task.EndDate = this.EndDate;
			task.CheckDate = this.CheckDate;
			task.Priority = this.Priority;
			// The copied fields are set through property setters, which mark the task as modified.
			// Clearing the flag leaves the new delegate looking untouched.
			task.SetModified(false);
			return task;
		}

		/// <summary>
		/// Перепланировать поручение.
		/// </summary>
		/// <returns>Новое поручение-перепланы.</returns>
		public MailTask Replan()
		{
			// Replanning has the same preconditions as cancellation: sender or controller, with
			// the task still New, InProgress or Suspended.
			this.ValidateCancel(true);
			if (!this.CanCancel)
			{
				return null;
			}

			// The copy keeps this task's parent rather than pointing to this task, so the
			// replanned task becomes its sibling.
			return new MailTask(this) { ParentItemId = this.ParentItemId, _parentTask = this._parentTask };
		}

		// Вызывается при создании задачи-делегата
		protected virtual MailTask CreateDelegateTask()
		{
			return new MailTask(this._account);
		}

		protected override void OnReply(MailMessage replyMessage)
		{
			replyMessage.Attachments.Insert(0, new MailItemAttachment(this));
		}

		protected override void OnReplyAll(MailMessage replyMessage)
		{
			replyMessage.Attachments.Insert(0, new MailItemAttachment(this));
			foreach (MailTaskExecutor executor in this.Executors)
			{
				if (executor.UserId != this.Account.OwnerId && executor.User != null)
				{
					replyMessage.To.AddUser(executor.User);
				}
			}
		}

		protected override void OnForward(MailMessage forwardMessage)
		{
			forwardMessage.Attachments.Insert(0, new MailItemAttachment(this));
		}

		protected override string GetLinkedTextBody()
		{
			return this.InsertBodyText(builder =>
				{
					builder.AppendLine();
					builder.AppendLine();
					builder.AppendLine(string.Empty.PadRight(50, '-'));
					builder.AppendFormat("{0}: {1}", res.FromText, this.From).AppendLine();
					// SentDate.Value throws if the task has never been sent, so linked bodies
					// assume a sent task.
					builder.AppendFormat("{0}: {1:f}", res.SentText, this.SentDate.Value).AppendLine();
					builder.AppendFormat("{0}: {1}", res.ExecutorsText, this.Executors).AppendLine();
					builder.AppendFormat("{0}: {1}", res.SubjectText, this.Subject).AppendLine();
					builder.AppendLine();
				});
		}

		protected override string GetLinkedHtmlBody()
		{
			return this.InsertBodyHtml(builder =>
				{
					builder.Append("<br />");
					builder.Append("<hr />");
					builder.Append("<p style='font-size:0.8em;'>");
					builder.AppendFormat("<b>{0}:</b> {1}<br />", res.FromText, System.Net.WebUtility.HtmlEncode(this.From?.ToString()));
					builder.AppendFormat("<b>{0}:</b> {1:f}<br />", res.SentText, this.SentDate.Value);
					builder.AppendFormat("<b>{0}:</b> {1}<br />", res.ExecutorsText, System.Net.WebUtility.HtmlEncode(this.Executors?.ToString()));
					builder.AppendFormat("<b>{0}:</b> {1}", res.SubjectText, System.Net.WebUtility.HtmlEncode(this.Subject));
					builder.Append("</p>");
				});
		}

		/// <summary>
		/// The method builds a evretro message to the sender and, optionally, to active
		/// executors. The current owner is never a recipient and duplicates are removed by user id.
		/// It returns null when there is no one to notify or no evretro.
		/// </summary>
		private Data.Mail.MailMessage CreateNotification(string subject, string firstLine, string comment, bool toExecuters, bool toSender)
		{
			var recipients = new Dictionary<int, Data.Mail.MailAddress>();
			if (toSender && this.From.UserId != this.Account.OwnerId)
			{
				recipients.Add(this.From.UserId, this.From.ToServerAddress(Data.Mail.MessageAddressType.To));
			}

			if (toExecuters)
			{
				foreach (MailTaskExecutor executor in this.Executors)
				{
					if (executor.UserId != this.Account.OwnerId && !recipients.ContainsKey(executor.UserId)
						&& executor.Status != MailTaskStatus.Completed && executor.Status != MailTaskStatus.Rejected && executor.Status != MailTaskStatus.Canceled)
					{
						recipients.Add(executor.UserId, new Data.Mail.MailAddress { Name = executor.User.FullName, UserId = executor.UserId, Type = Data.Mail.MessageAddressType.To });
					}
				}
			}

			if (recipients.Count == 0)
			{
				return null;
			}

			if (!(this.Account.Connection.References.Users.Find(User.EvreTro) is User evreTro))
			{
				return null;
			}

			var notification = new Data.Mail.MailMessage
				{
					Subject = subject,
					Body = this.InsertBodyHtml(builder => builder.Append("<p>").AppendFormat(firstLine, System.Net.WebUtility.HtmlEncode(this.Account.Owner.FullName), System.Net.WebUtility.HtmlEncode(this.Subject)).AppendLine("</p>")
							.Call(_ =>
								{
									if (string.IsNullOrWhiteSpace(comment))
									{
										return;
									}

									// Splitting on both CR and LF and dropping empty entries
									// treats "\r\n" as one break; for example, "a\r\nb" gives two
									// lines.
									string[] lines = comment.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
									if (lines.Length > 0)
									{
										builder.AppendLine().Append("<p><b>").Append(res.UserCommentText).Append(":</b> ");
										if (lines.Length == 1)
										{
											builder.Append(System.Net.WebUtility.HtmlEncode(lines[0]));
										}
										else
										{
											foreach (string l in lines)
											{
												builder.Append(System.Net.WebUtility.HtmlEncode(l)).AppendLine("<br />");
											}
										}

										builder.AppendLine("</p>");
									}
								}).Append("<p><b>").Append(res.TaskBodyText).AppendLine(":</b></p>")),
					BodyType = Data.Mail.MailBodyType.Html,
					Attachments = new List<Data.Mail.Attachment>(1)
						{
							new Data.Mail.MailItemAttachment
								{
									// The task itself is attached by GlobalId; inline HTML images
									// are added after it so the notification body can show them.
									Key = new PrimaryKey { Id = this.GlobalId }
								}
						}
				};

			foreach (HtmlImageAttachment attachment in this.Attachments.OfType<HtmlImageAttachment>())
			{
				notification.Attachments.Add(attachment.ToServerAttachment());
			}

			notification.AttachmentCount = notification.Attachments.Count;
			// Only the task attachment is counted as visible; the inline images are excluded from
			// the visible count.
			notification.VisibleAttachmentCount = 1;
			notification.ParentId = this.GlobalId;
			notification.SentDate = DateTime.Now;
			notification.ThreadGuid = this.Guid;

			notification.Addresses = new Data.Mail.MailAddressCollection { Capacity = recipients.Count + 1 };
			notification.Addresses.Add(new Data.Mail.MailAddress { Name = evreTro.FullName, UserId = evreTro.Id, Type = Data.Mail.MessageAddressType.From });
			notification.Addresses.AddRange(recipients.Values);
			return notification;
		}
	}
}
