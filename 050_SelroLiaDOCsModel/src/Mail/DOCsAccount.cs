using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.RPC.Client;

using RequestProcessor = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// The DOCs mailbox of a user, kept by the application server: message folders (with the
	/// system folders Inbox, Outbox, Sent items, Drafts and Deleted items), task folders and the
	/// tasks. The first account of a connection is the user's own; the others are mailboxes of
	/// other users the user has access to. Mail to e-mail addresses goes out through the SMTP
	/// server of <see cref="GetSmtpServerSettings"/>.
	/// </summary>
	public class DOCsAccount : Account
	{
		private TaskFolderCollection _taskFolders;

		/// <summary>
		/// The own mailbox of the current user.
		/// </summary>
		public DOCsAccount(ServerConnection connection)
			: base(connection)
		{
			TaskAccess = MailTasksAccess.All;
		}

		/// <summary>
		/// The mailbox of another user with the access given to the current user.
		/// </summary>
		internal DOCsAccount(ServerConnection connection, int ownerId, Data.Mail.MailMessagesAccess access, Data.Mail.MailTasksAccess taskAccess)
			: base(connection, ownerId, access.ToModel())
		{
			TaskAccess = taskAccess.ToModel();
		}

		/// <summary>
		/// The own mailbox of the current user of the published connection.
		/// </summary>
		public static DOCsAccount Instance => ServerGateway.Connection.Mail.DOCsAccount;

		/// <summary>
		/// Access to the tasks of the mailbox.
		/// </summary>
		public MailTasksAccess TaskAccess { get; }

		/// <summary>
		/// A DOCs mailbox has no account record; it is known by its owner (the negated user id).
		/// </summary>
		internal override int Id => -OwnerId;

		public override Guid Guid => Guid.Empty;

		/// <summary>
		/// The name of the mailbox owner.
		/// </summary>
		public override string Name => Owner?.ToString() ?? string.Empty;

		public override async ValueTask<string> GetNameAsync(CancellationToken token = default)
		{
			var owner = await GetOwnerAsync(token).ConfigureAwait(false);
			return owner?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// Messages are always kept by the server.
		/// </summary>
		public override bool CanSaveMessagesOnServer => true;

		/// <summary>
		/// The folder of messages waiting to be sent.
		/// </summary>
		public MailFolder Outbox => Folders.Find(MailFolderType.Outbox);

		/// <summary>
		/// The task folders of the mailbox (loaded with the message folders).
		/// </summary>
		public TaskFolderCollection TaskFolders
		{
			get
			{
				lock (_syncRoot)
				{
					if (_taskFolders == null)
						ReloadFolders();

					return _taskFolders ?? new TaskFolderCollection(Connection, Enumerable.Empty<TaskFolder>());
				}
			}
		}

		#region Events

		public event EventHandler<MailTaskEventArgs> TaskSent;
		public event EventHandler<MailTaskEventArgs> TaskAccepted;
		public event EventHandler<MailTaskEventArgs> TaskRejected;
		public event EventHandler<MailTaskEventArgs> TaskCompleted;
		public event EventHandler<MailTaskEventArgs> TaskCanceled;
		public event EventHandler<MailTaskEventArgs> TaskRestored;

		/// <summary>
		/// The number of unread tasks of the mailbox changed.
		/// </summary>
		public event EventHandler UnreadTaskCountChanged;

		/// <summary>
		/// Sending a task's e-mail failed (the task is still handled as its HandleSendEMailErrors says).
		/// </summary>
		public event EventHandler<SendEMailErrorEventArgs> SendEMailError;

		internal void RaiseSendEMailError(Exception error) => SendEMailError?.Invoke(this, new SendEMailErrorEventArgs(error));

		internal void RaiseTaskSent(MailTask task) => TaskSent?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseTaskAccepted(MailTask task) => TaskAccepted?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseTaskRejected(MailTask task) => TaskRejected?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseTaskCompleted(MailTask task) => TaskCompleted?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseTaskCanceled(MailTask task) => TaskCanceled?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseTaskRestored(MailTask task) => TaskRestored?.Invoke(this, new MailTaskEventArgs(task));
		internal void RaiseUnreadTaskCountChanged() => UnreadTaskCountChanged?.Invoke(this, EventArgs.Empty);

		#endregion

		#region Tasks

		/// <summary>
		/// The tasks of the mailbox (all, or as the settings filter and page them).
		/// </summary>
		public List<MailTask> GetTasks(TaskLoadSettings settings = null)
		{
			return new TaskLoader(this).Load(settings ?? new TaskLoadSettings());
		}

		public ValueTask<List<MailTask>> GetTasksAsync(TaskLoadSettings settings = null, CancellationToken token = default)
		{
			return new TaskLoader(this).LoadAsync(settings ?? new TaskLoadSettings(), token);
		}

		/// <summary>
		/// The task by its global id, or null.
		/// </summary>
		public MailTask FindTask(int id)
		{
			return new TaskLoader(this).GetTask(id, OwnerId);
		}

		/// <summary>
		/// Cancels on the server the mailbox's tasks the filter selects (a filter of the mail
		/// fields, as for loading).
		/// </summary>
		public void CancelTasks(SelroLia.DOCs.Model.Search.Filter filter)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			Connection.MailServer.CancelTasks(new TaskReaderSettings
			{
				UserId = OwnerId,
				Filter = filter.ToLoadSettingsFilter(null)
			});
		}

		#endregion

		#region Folders

		internal override MailFolderType GetFolderType(MailFolder folder)
		{
			var guid = folder.Guid;

			if (guid == MailFolders.Inbox)
				return MailFolderType.Inbox;
			if (guid == MailFolders.Outbox)
				return MailFolderType.Outbox;
			if (guid == MailFolders.SentItems)
				return MailFolderType.SentItems;
			if (guid == MailFolders.Drafts)
				return MailFolderType.Drafts;
			if (guid == MailFolders.DeletedItems)
				return MailFolderType.DeletedItems;

			return MailFolderType.User;
		}

		/// <summary>
		/// The mail system folders and the two system task folders.
		/// </summary>
		public override bool IsSystemFolder(MailItemFolder folder)
		{
			var guid = folder.Guid;

			return MailFolders.GetFolders().Contains(guid) || guid == MailFolders.ActiveTasks || guid == MailFolders.CompletedTasks;
		}

		/// <summary>
		/// Message and task folders of the mailbox (DOCs mailboxes are account 0 on the server).
		/// </summary>
		internal override List<Data.Mail.MailFolder> LoadFolders()
		{
			return RequestProcessor.Handle(Connection.MailServer.GetFolders(0, OwnerId, new List<MailItemType> { MailItemType.Message, MailItemType.Task })).Objects;
		}

		internal override async ValueTask<List<Data.Mail.MailFolder>> LoadFoldersAsync(CancellationToken token = default)
		{
			var result = await Connection.MailServer.GetFoldersAsync(0, OwnerId, new List<MailItemType> { MailItemType.Message, MailItemType.Task }, token).ConfigureAwait(false);
			return RequestProcessor.Handle(result).Objects;
		}

		/// <summary>
		/// The task folders come with the message folders; existing ones are refreshed in place.
		/// </summary>
		internal override void OnReloadFolders(List<Data.Mail.MailFolder> serverData)
		{
			var taskFolders = new List<TaskFolder>();

			foreach (var folderData in serverData.Where(f => f.Type == MailItemType.Task))
			{
				var folder = _taskFolders?.Find(folderData.Key.Id);
				if (folder == null)
					folder = new TaskFolder(this, folderData);
				else
					folder.Refresh(folderData);

				taskFolders.Add(folder);
			}

			_taskFolders = new TaskFolderCollection(Connection, taskFolders);
		}

		internal override bool AddFolder(MailItemFolder mailFolder)
		{
			if (!(mailFolder is TaskFolder taskFolder))
				return base.AddFolder(mailFolder);

			lock (_syncRoot)
			{
				var folders = TaskFolders.ToList();
				folders.Add(taskFolder);
				_taskFolders = new TaskFolderCollection(Connection, folders);
				return true;
			}
		}

		internal override bool RemoveFolder(MailItemFolder mailFolder)
		{
			if (!(mailFolder is TaskFolder taskFolder))
				return base.RemoveFolder(mailFolder);

			lock (_syncRoot)
			{
				var folders = TaskFolders.ToList();
				var removed = folders.Remove(taskFolder);
				_taskFolders = new TaskFolderCollection(Connection, folders);
				return removed;
			}
		}

		internal override List<Data.Mail.MailRule> LoadRules()
		{
			return RequestProcessor.Handle(Connection.MailServer.GetRules(null, OwnerId)).Objects;
		}

		#endregion

		#region Messages

		/// <summary>
		/// A DOCs message is sent by saving it; its e-mail recipients get it through the SMTP
		/// server.
		/// </summary>
		public override void SendMessage(MailMessage message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			message.Send();
		}

		public override MailMessage FindMessage(int globalId, int folderId)
		{
			var result = RequestProcessor.Handle(Connection.MailServer.GetMessage(globalId, folderId, OwnerId, true));
			if (result.Value == null)
				return null;

			var folder = Folders.Find(result.Value.FolderId) ?? Inbox;
			return folder == null ? null : new MailMessage(folder, result.Value);
		}

		public override bool SetMessagesRead(IEnumerable<MailMessage> messages)
		{
			return MailMessage.SetRead(messages.Where(m => m.Account == this));
		}

		public override bool SetMessagesUnread(IEnumerable<MailMessage> messages)
		{
			return MailMessage.SetUnread(messages.Where(m => m.Account == this));
		}

		/// <summary>
		/// Marks every message (or task) of the folder read.
		/// </summary>
		public override bool SetFolderRead(MailItemFolder mailItemFolder)
		{
			switch (mailItemFolder)
			{
				case MailFolder folder:
					return MailMessage.SetRead(folder.GetMessages());
				case TaskFolder taskFolder:
					return MailTask.SetRead(taskFolder.GetTasks());
				default:
					return false;
			}
		}

		public override bool SetFolderUnread(MailItemFolder mailItemFolder)
		{
			switch (mailItemFolder)
			{
				case MailFolder folder:
					return MailMessage.SetUnread(folder.GetMessages());
				case TaskFolder taskFolder:
					return MailTask.SetUnread(taskFolder.GetTasks());
				default:
					return false;
			}
		}

		/// <summary>
		/// The owner as a DOCs user.
		/// </summary>
		internal override MailAddress CreateFromAddress()
		{
			return new MailUser(Connection, OwnerId);
		}

		internal override bool IsAccountAddress(MailAddress address)
		{
			return address is MailUser user && user.UserId == OwnerId;
		}

		internal override Stream DownloadFile(FileAttachment attachment)
		{
			var message = new DownloadFile { FileId = attachment.Id, Parameters = Connection.ConnectionParameters.ToServerParameters(Connection) };

			return RequestProcessor.Handle(Connection.MailFileServer.DownloadFile(message), error =>
			{
				if (((RequestResultError)error).Code == RequestErrorCode.FileNotFound)
					throw new FileNotFoundException(Strings.Messages.FileNotLocatedOnServerError);

				return false;
			}).Stream;
		}

		internal override string DownloadBody(MailItem item, out MailBodyType bodyType, out HtmlImageAttachment[] htmlImages)
		{
			htmlImages = null;
			bodyType = item.BodyType;

			return RequestProcessor.Handle(Connection.MailServer.GetBody(item.GlobalId, item.ItemType)).Value ?? string.Empty;
		}

		/// <summary>
		/// Stored attachments are shared by the forwarded item as they are.
		/// </summary>
		internal override Attachment OnForwardAttachment(Attachment attachment)
		{
			return attachment;
		}

		#endregion

		#region E-mail

		/// <summary>
		/// The SMTP server of DOCs mail, or null when none is set.
		/// </summary>
		public SmtpServerSettings GetSmtpServerSettings()
		{
			var data = new SettingsManager(Connection).GetSettingsData(SettingsSharingType.AllUsersOnly, 0, SmtpServerSettings.SettingsName, string.Empty);
			return SmtpServerSettings.Deserialize(data);
		}

		/// <summary>
		/// Sends the item to its e-mail recipients (if it has any) through the SMTP server of DOCs
		/// mail, from the sender's e-mail address or the address the settings give.
		/// </summary>
		internal void SendEmailMessage(MailItem item)
		{
			var to = item.GetToEmails();
			var copy = item.GetCopyToEmails();
			if (to.Length == 0 && copy.Length == 0)
				return;

			var settings = GetSmtpServerSettings() ?? throw new InvalidOperationException(Strings.Messages.EmptyMailServerSettingsWarning);
			if (string.IsNullOrEmpty(settings.ServerName))
				throw new InvalidOperationException(Strings.Messages.SmtpServerNameIsRequiredMessage);

			var sender = Connection.ClientView.GetUser();
			var fromAddress = settings.UseDOCsEMail ? sender?.Email.Value : settings.EMail;
			if (string.IsNullOrEmpty(fromAddress))
				throw new InvalidOperationException(Strings.Messages.ExtMailSenderWarning);

			var data = new Data.Mail.MailMessage
			{
				Subject = item.Subject,
				Body = item.Body,
				BodyType = (Data.Mail.MailBodyType)item.BodyType,
				Addresses = new Data.Mail.MailAddressCollection(),
			};

			data.Addresses.Add(new EMailAddress(fromAddress, sender?.ToString()).ToServerAddress(MessageAddressType.From));
			data.Addresses.AddRange(to.Select(a => a.ToServerAddress(MessageAddressType.To)));
			data.Addresses.AddRange(copy.Select(a => a.ToServerAddress(MessageAddressType.Copy)));

			var files = item.Attachments.OfType<FileAttachment>().ToList();
			if (files.Count > 0)
			{
				data.Attachments = new List<Data.Mail.Attachment>(files.Count);
				foreach (var file in files)
				{
					file.DownloadFile();

					var attachment = file.ToServerAttachment();
					attachment.ExtendedData = file.FilePath;
					data.Attachments.Add(attachment);
				}

				data.AttachmentCount = files.Count;
				data.VisibleAttachmentCount = files.Count(f => !(f is HtmlImageAttachment));
			}

			var exchange = new EmailExchange();
			exchange.InitializeSmtp(settings.ToServerSettings());

			var error = exchange.SendMessage(data);
			if (error.ErrorType != EmailErrorType.None)
				throw new InvalidOperationException(Strings.Messages.SendEMailError + Environment.NewLine + error.Text);
		}

		#endregion
	}
}
