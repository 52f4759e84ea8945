/*
 * Represents an IMAP/SMTP mail account: it keeps the account settings and saves them through
 * Connection.MailServer, and it runs every mail-server operation through one lazily created
 * EmailExchange. InitializeImap and InitializeSmtp build that exchange on demand, asking for
 * passwords through the delegates when needed, so each server method calls one of them before
 * touching _exchange. Folders and messages are synchronized between the IMAP server and one of two
 * stores, chosen by SaveOnServer: the DOCs server (true) or a local cache (false). Most exchange
 * results pass through AnalyzeAndGenerateException, which logs failures and tracks the login
 * state. Watchers are notified of progress, and the *Async methods run work on the thread pool and
 * hand exceptions to an ISynchronizeInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Collections;
using SelroLia.DOCs.Resources;
using RequestProcessor = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class ImapAccount : Account, IDisposable
	{
		/// <summary>
		/// Account identity: a new account gets a fresh Guid, a loaded one takes data.Key.Guid. It
		/// is combined with _id into the GuidKey used by Save and Delete.
		/// </summary>
		private Guid _guid;
		/// <summary>
		/// Copied from the loaded data and written back as ParentID in ToServerSettings.
		/// </summary>
		internal int _parentId;
		/// <summary>
		/// Stays 0 until the first Save stores the id returned by the server, and is reset to 0 by
		/// a successful Delete. Save, Delete and the Id &lt;= 0 checks in the Initialize methods
		/// branch on it.
		/// </summary>
		private int _id;
		private string _name;
		/// <summary>
		/// Set only by the loading constructor and read only by SetServersSettings.
		/// </summary>
		Data.Mail.Account _data;

		/// <summary>
		/// Both settings objects are rebuilt by SetServersSettings from loaded data; Clone gives
		/// the copy its own instances through Clone().
		/// </summary>
		private Smtp _smtp;
		private IMap _imap;

		/// <summary>
		/// Set by the property setters through SetModified and cleared at the end of Save.
		/// IsModified also takes into account the Smtp and Imap settings objects.
		/// </summary>
		private bool _isModified;

		/// <summary>
		/// Created lazily by InitializeImap or InitializeSmtp and set back to null by StopExchange
		/// and Reconnect. The next initialization then builds a new one with the current settings.
		/// </summary>
		EmailExchange _exchange;

		/// <summary>
		/// Filled by OnReceiveMessageFromServer and drained from the front by
		/// SaveReceivedMessagesToServer.
		/// </summary>
		List<SelroLia.DOCs.Data.Mail.MailMessage> _receivedMessages;
		MailFolder _folder;
		/// <summary>
		/// Per folder the tuple holds (number of running checks, message count reported by the
		/// server). It is guarded by _syncRoot. CheckFolderMessages increments Item1 on entry and
		/// decrements it in its finally block, removing the entry instead of letting it reach 0.
		/// </summary>
		Dictionary<MailFolder, Tuple<Int32, Int32>> _checkingFolders;
		/// <summary>
		/// Checked at the start of SendMessage and SendMessages so that a send started while
		/// another is running returns at once.
		/// </summary>
		private volatile Boolean _isSending;

		private String _email;
		private String _userName;
		private String _inboxFolderName;
		private String _sentFolderName;
		private String _deletedFolderName;
		private String _draftsFolderName;
		private Boolean _saveOnServer;
		/// <summary>
		/// Holds the SaveOnServer value from before the latest change. CheckServerTypeChange
		/// compares it after a Save to detect a switch of storage mode.
		/// </summary>
		private Boolean _oldSaveOnServer;

		/// <summary>
		/// Created on the first RegisterWatcher under _lockObject; Dispose sets it to null.
		/// </summary>
		private List<ImapAccountWatcher> _watchers;
		/// <summary>
		/// Written only by AnalyzeAndGenerateException. It starts as false, so the first call that
		/// reports a non-login error flips it to true and raises LoginStatusChanged.
		/// </summary>
		private Boolean _isLoggedIn;

		/// <summary>
		/// _lockObject guards _watchers, _lockAnalyze serializes error analysis and log writes, and
		/// _lockReceive is held while new messages are downloaded into the shared receive fields.
		/// </summary>
		private Object _lockObject = new Object();
		private Object _lockAnalyze = new Object();
		private Object _lockReceive = new Object();
		/// <summary>
		/// While set, LoadFolders and LoadFoldersAsync return an empty list instead of starting a
		/// second load.
		/// </summary>
		private volatile Boolean _folderLoading;

		/// <summary>
		/// Returns true when the user supplied a password; savePassword chooses between storing it
		/// in the settings and keeping it for the session only.
		/// </summary>
		public delegate Boolean SessionPasswordDelegate(ImapAccount account, out String password, out Boolean savePassword);

		public SessionPasswordDelegate ImapPasswordAction { get; set; }

		public SessionPasswordDelegate SmtpPasswordAction { get; set; }

		public override Boolean IsLoggedIn => _isLoggedIn;
		/// <summary>
		/// Set true after the IMAP prompt has run once, even if it was cancelled or no delegate was
		/// set, so InitializeImap does not ask again; IsFoldersAvailable depends on it.
		/// </summary>
		public Boolean IsImapSessionPasswordEntered  { get; private set; }
		/// <summary>
		/// Set true only when the SMTP prompt returned a password, and false when it was cancelled,
		/// so a cancelled prompt is shown again on the next initialization.
		/// </summary>
		public Boolean IsSmtpSessionPasswordEntered { get; private set; }
		// Создание нового почтового аккаунта
		public ImapAccount(ServerConnection connection) :
			base(connection)
		{
			// A new account starts unsaved (_id 0) with SaveOnServer on and "INBOX" as the inbox
			// name.
			_guid = Guid.NewGuid();
			_smtp = new Smtp();
			_imap = new IMap();
			_saveOnServer = true;
			_oldSaveOnServer = _saveOnServer;
			_inboxFolderName = "INBOX";
			_checkingFolders = new Dictionary<MailFolder, Tuple<int, int>>();
		}

		internal override Int32 Id => _id;

		// Загрузка почтового аккаунта
		internal ImapAccount(ServerConnection connection, Data.Mail.Account data) :
			base(connection, data.UserID, data.Access.ToModel())
		{
			// _data has to be assigned before SetServersSettings, which reads it to build the Imap
			// and Smtp settings and the folder names.
			_data = data;
			SetServersSettings();

			_guid = data.Key.Guid;
			_id = data.Key.Id;
			_name = data.Name;
			_email = data.Email;
			_userName = data.UserName;
			_parentId = data.ParentID;
			_checkingFolders = new Dictionary<MailFolder, Tuple<int, int>>();
		}

		/// <summary>
		/// Static check that uses only the arguments given, not any account state; sslMode is
		/// converted to the server-side enum.
		/// </summary>
		public static Boolean CheckImapConnection(String serverName, Int32 port, SSLMode sslMode, String login, String password)
		{
			return EmailExchange.CheckConnection(serverName, port, sslMode.ToServer(), login, password);
		}

		/// <summary>
		/// Only Inbox, Sent and Deleted count here, although GetFolderType also recognizes Drafts.
		/// A folder of another account is rejected with ArgumentException instead of returning
		/// false.
		/// </summary>
		public override Boolean IsSystemFolder(MailItemFolder folder)
		{
			if (folder.Account != this)
			{
				throw new ArgumentException(Strings.Messages.FolderNotBelongToAccount);
			}

			return folder == Inbox || folder == SentItems || folder == DeletedItems;
		}

		/// <summary>
		/// The password is converted to bytes by IMap.SetBytePassword before the re-login. This
		/// requires _exchange to exist already, that is, an earlier call went through
		/// InitializeImap.
		/// </summary>
		public EmailErrorType Relogin(String password)
		{
			Byte[] passwordBytes = new Byte[0];
			IMap.SetBytePassword(password, ref passwordBytes);

			EmailErrorType errorType = _exchange.Relogin(passwordBytes);
			AnalyzeAndGenerateException(errorType);
			
			return errorType;
		}

		/// <summary>
		/// InitializeImap already runs a connection check when it builds the exchange. This runs
		/// another one and returns the full EmailError rather than just its type.
		/// </summary>
		public SelroLia.DOCs.Data.Mail.EmailError CheckConnection()
		{
			InitializeImap();

			SelroLia.DOCs.Data.Mail.EmailError emailError = _exchange.CheckConnection();
			AnalyzeAndGenerateException(emailError.ErrorType);

			return emailError;
		}

		/// <summary>
		/// The clone comes from the public constructor, so it has a new Guid and Id 0.
		/// _checkingFolders and _watchers are assigned by reference, so the clone and the original
		/// share the same dictionary and watcher list.
		/// </summary>
		public ImapAccount Clone()
		{
			// 14.06.2017 - Необходимо создавать Smtp и IMap заново, иначе у клонов общие объекты
			var clone = new ImapAccount(Connection)
			{
				_smtp = _smtp.Clone(),
				_imap = _imap.Clone(),
				_saveOnServer = _saveOnServer,
				_oldSaveOnServer = _oldSaveOnServer,
				_inboxFolderName = _inboxFolderName,
				_checkingFolders = _checkingFolders,
				_parentId = _parentId,
				_name = _name,
				_folder = _folder,
				_email = _email,
				_userName = _userName,
				_sentFolderName = _sentFolderName,
				_deletedFolderName = _deletedFolderName,
				_draftsFolderName = _draftsFolderName,
				_watchers = _watchers,
				_isLoggedIn = _isLoggedIn,
				ImapPasswordAction = ImapPasswordAction,
				SmtpPasswordAction = SmtpPasswordAction
			};

			// Остальные поля намеренно не клонируются, потому что клон будет отображаться в настройках почтового аккаунта
			// И данные по ним могут быть изменены (например, стоит галка "запомнить пароль") до сохранения, вследствие чего нет смысла их клонировать
			return clone;
		}

		/// <summary>
		/// Walks up the parents until a known system folder is met. A folder under Inbox, such as
		/// Inbox/Work, returns Inbox; only a folder whose whole chain reaches a root that is not a
		/// system folder returns User.
		/// </summary>
		internal override MailFolderType GetFolderType(MailFolder folder)
		{
			MailFolder parent = folder.GetParent();

			if (folder == Inbox)
			{
				return MailFolderType.Inbox;
			}

			if (folder == SentItems)
			{
				return MailFolderType.SentItems;
			}

			if (folder == DeletedItems)
			{
				return MailFolderType.DeletedItems;
			}

			if (folder == Drafts)
			{
				return MailFolderType.Drafts;
			}

			if (parent == null)
			{
				return MailFolderType.User;
			}

			return GetFolderType(parent);
		}

		/// <summary>
		/// Async form of the Inbox property: it loads the folders first, then matches by name,
		/// falling back to "INBOX" when the configured name is empty.
		/// </summary>
		public override async ValueTask<MailFolder> GetInboxAsync(CancellationToken token = default)
		{
			MailFolder inboxFolder = (await GetFoldersAsync(token).ConfigureAwait(false))
				.FirstOrDefault(f => f.Name == (String.IsNullOrEmpty(_inboxFolderName) ? "INBOX" : _inboxFolderName));

			return inboxFolder;
		}

		/// <summary>
		/// For an unsaved account (Id 0), an existing exchange gets null IMAP settings on every
		/// call, before the initialization check below.
		/// </summary>
		private void InitializeImap()
		{
			if (Id <= 0)
			{
				_exchange?.ChangeImapSettings(null);
			}

			// Only builds when there is no exchange or IMAP is not initialized, so repeated calls
			// from every server method are cheap.
			if (_exchange == null || !_exchange.IsImapInitialized)
			{
				var settings = Imap.ToServerSettings();
				// With AskPassword the session password is used by default. The prompt below runs
				// at most once per instance because of IsImapSessionPasswordEntered.
				if (Imap.AskPassword)
				{
					settings.Password = Imap._sessionPassword;
					if (!IsImapSessionPasswordEntered)
					{
						String password;
						Boolean save;
						if (ImapPasswordAction != null && ImapPasswordAction.Invoke(this, out password, out save))
						{
							// Choosing to save stores the password permanently through
							// Save(false), which skips the edit-rights check. Save also calls
							// StopExchange, which nulls _exchange, so the null check below must
							// follow this step.
							if (save)
							{
								Imap.AskPassword = false;
								Imap.Password = password;
								Save(false);
								settings.Password = Imap._password;
							}
							else
							{
								Imap.SessionPassword = password;
								settings.Password = Imap._sessionPassword;
							}
						}
						// Set even when no delegate exists or the prompt was cancelled; the
						// settings then keep whatever session password was already there.
						IsImapSessionPasswordEntered = true;
					}
				}

				if (_exchange == null)
				{
					_exchange = new EmailExchange();
				}
				_exchange.InitializeImap(settings);

				// AnalyzeAndGenerateException logs and updates the login state but does not throw,
				// so a failed connection still leaves the exchange initialized.
				var error = _exchange.CheckConnection().ErrorType;
				AnalyzeAndGenerateException(error);
			}
		}

		/// <summary>
		/// A separate SMTP prompt is needed only when SMTP authenticates with its own credentials
		/// and AskPassword is set. In every other case (no authentication, the incoming-mail
		/// credentials, or a stored password) IMAP is initialized first instead.
		/// </summary>
		private void InitializeSmtp()
		{
			if (Id <= 0)
			{
				_exchange?.ChangeSmtpSettings(null);
			}

			if (_exchange == null || !_exchange.IsSmtpInitialized)
			{
				var settings = Smtp.ToServerSettings();
				if (Smtp.UseAuthentication && !Smtp.AuthenticationAsIncomingMail && Smtp.AskPassword)
				{
					settings.Password = Smtp._sessionPassword;

					// Without a delegate nothing is asked and the flag stays false, so a later
					// call still has a chance to prompt.
					if (!IsSmtpSessionPasswordEntered && SmtpPasswordAction != null)
					{
						String password;
						Boolean save;
						if (SmtpPasswordAction.Invoke(this, out password, out save))
						{
							IsSmtpSessionPasswordEntered = true;
							if (save)
							{
								Smtp.AskPassword = false;
								Smtp.Password = password;
								// Save(false) stops and nulls the exchange, which is why the
								// exchange is created again below when it is missing.
								Save(false);
								settings.Password = Smtp._password;
							}
							else
							{
								Smtp.SessionPassword = password;
								settings.Password = Smtp._sessionPassword;
							}
						}
						else
						{
							IsSmtpSessionPasswordEntered = false;
						}
					}
				}
				else
				{
					InitializeImap();
				}

				if (_exchange == null)
				{
					_exchange = new EmailExchange();
				}

				// Unlike InitializeImap, no connection check follows; send errors appear only in
				// the SendMessage result.
				_exchange.InitializeSmtp(settings);
			}
		}

		/// <summary>
		/// Sets the flag first so that InitializeImap will not prompt. An account without
		/// AskPassword always stores the password; with AskPassword, save chooses between stored
		/// and session-only. In the session-only branch the current exchange is not touched, so it
		/// keeps its old settings until Reconnect or Save.
		/// </summary>
		public void ChangeImapPassword(String password, Boolean save)
		{
			IsImapSessionPasswordEntered = true;

			if (Imap.AskPassword)
			{
				if (save)
				{
					Imap.AskPassword = false;
					Imap.Password = password;
					Save(false);
				}
				else
				{
					Imap.SessionPassword = password;
				}
			}
			else
			{
				Imap.Password = password;
				Save(false);
			}
		}

		/// <summary>
		/// Ignored once an SMTP password has been entered. An exchange that still exists gets the
		/// new SMTP settings directly; after the save branch it may already be null because
		/// Save(false) stopped it.
		/// </summary>
		public void ChangeSmtpSessionPassword(String password, Boolean save)
		{
			if (IsSmtpSessionPasswordEntered)
			{
				return;
			}
			IsSmtpSessionPasswordEntered = true;
			var settings = Smtp.ToServerSettings();
			if (save)
			{
				Smtp.AskPassword = false;
				Smtp.Password = password;
				Save(false);
				settings.Password = Smtp._password;
			}
			else
			{
				Smtp.SessionPassword = password;
				settings.Password = Smtp._sessionPassword;
			}

			if (_exchange != null)
			{
				_exchange.ChangeSmtpSettings(settings);
			}
		}

		/// <summary>
		/// Same choice as ChangeImapPassword for ask-password accounts, but it does nothing when a
		/// password was already entered this session.
		/// </summary>
		public void ChangeImapSessionPassword(String password, Boolean save)
		{
			if (IsImapSessionPasswordEntered)
			{
				return;
			}

			IsImapSessionPasswordEntered = true;
			if (save)
			{
				Imap.AskPassword = false;
				Imap.Password = password;
				Save(false);
			}
			else
			{
				Imap.SessionPassword = password;
			}
		}

		public String[] GetServerFolders()
		{
			InitializeImap();
			String[] folders;
			_exchange.GetFolders(out folders);
			return folders;
		}

		/// <summary>
		/// Separator reported by the server; every folder path in this class is joined and split
		/// with it.
		/// </summary>
		public char GetFolderSeparator()
		{
			InitializeImap();
			return _exchange.GetFolderSeparator();
		}

		/// <summary>
		/// Stops and drops the exchange; the next server call builds a new one. The password flags
		/// are kept, so no new prompt appears.
		/// </summary>
		public void Reconnect()
		{
			if (_exchange != null)
			{
				_exchange.Stop();
				_exchange = null;
			}
		}

		/// <summary>
		/// Non-MailFolder items return false and system folders throw. An unchanged folder that is
		/// already saved is skipped.
		/// </summary>
		public override Boolean SaveFolder(MailItemFolder folder)
		{
			if(!(folder is MailFolder mailFolder))
			{
				return false;
			}
			
			if (mailFolder.IsSystem)
			{
				throw new InvalidOperationException(String.Format(Strings.Messages.CannotEditSystemObject, this));
			}

			if (!mailFolder.IsModified && mailFolder.Id > 0)
			{
				return false;
			}

			InitializeImap();
			EmailErrorType serverErrorType = default;
			// A new folder is created on the server by its full path, even when it has a parent.
			// An existing folder is renamed only when _oldName is set; for example, renaming Work
			// under Projects to Jobs sends Projects/Work and then Projects/Jobs. A change without
			// a rename makes no server call and keeps the default None.
			if (folder.Id == 0)
			{
				serverErrorType = _exchange.CreateRootFolder(GetFolderPath(mailFolder));
			}
			else
			{
				if (!String.IsNullOrEmpty(folder._oldName))
				{
					serverErrorType = _exchange.RenameFolder(GetFolderPath(mailFolder, mailFolder._oldName), GetFolderPath(mailFolder));
				}
			}

			AnalyzeAndGenerateException(serverErrorType);

			// Any server error stops the save, so the local or DOCs record is written only after
			// the server succeeded.
			if (serverErrorType != default)
			{
				return false;
			}

			return base.SaveFolder(folder);
		}

		public override Boolean MoveMailFolderTo(MailFolder folder, MailFolder newParentFolder)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// With useAccountSettings and MoveToDeleted, the messages of the whole subtree are moved
		/// to the Deleted folder and then the folder is deleted for good. A folder already inside
		/// Deleted is deleted directly. Without useAccountSettings the folder is deleted on the
		/// server and then through the base implementation.
		/// </summary>
		public override Boolean DeleteFolder(MailItemFolder folder, Boolean useAccountSettings = false)
		{
			if (!(folder is MailFolder mailFolder))
			{
				return false;
			}

			if (useAccountSettings)
			{
				if (Imap.MoveToDeleted)
				{
					// The Deleted folder is searched for by the configured path, then by two
					// resource names in the whole folder list, and created as a new root folder if
					// still missing. If saving it fails, nothing is deleted.
					MailFolder deleted = DeletedItems;

					if (deleted == null)
					{
						deleted = Folders.FirstOrDefault(f => f.Name == Strings.Texts.Deleted);
						if (deleted == null)
						{
							deleted = Folders.FirstOrDefault(f => f.Name == Strings.Texts.DeletedWithPoints);
						}

						if (deleted == null)
						{
							deleted = CreateRootFolder();
							deleted.Name = Strings.Texts.Deleted;
							if (!SaveFolder(deleted))
							{
								return false;
							}
						}
					}

					// The walk starts at the parent, so the Deleted folder itself is not treated
					// as lying inside Deleted.
					MailFolder parent = mailFolder.GetParent();
					while (parent != deleted && parent != null)
					{
						parent = parent.GetParent();
					}

					if (parent == deleted)
					{
						return DeleteFolder(mailFolder);
					}

					List<MailMessage> messages = new List<MailMessage>();
					GetAllFolderMessages(mailFolder, messages);
					String path = GetFolderPath(deleted);

					InitializeImap();
					// Moves are done per source folder because a UID is unique only within one
					// folder. A failure of any group stops the operation, and groups moved earlier
					// stay moved on the server.
					foreach (IGrouping<MailFolder, MailMessage> grouping in messages.GroupBy(m => m.Folder))
					{
						Int32[] availablUids;
						EmailErrorType serverErrorType = _exchange.MoveMessages(grouping.Select(m => m.Uid).ToArray(), GetFolderPath(grouping.Key), path, out availablUids);

						AnalyzeAndGenerateException(serverErrorType);

						if (serverErrorType != default)
						{
							return false;
						}
					}
					return DeleteFolder(folder);
				}

				return DeleteFolder(folder);
			}
			else
			{
				InitializeImap();
				EmailErrorType tfErrorType = _exchange.DeleteFolder(GetFolderPath(mailFolder));

				AnalyzeAndGenerateException(tfErrorType);

				if (tfErrorType != default)
				{
					return false;
				}

				return base.DeleteFolder(folder, useAccountSettings);
			}
		}

		/// <summary>
		/// Depth-first collection: a folder's own messages come before those of its subfolders; a
		/// null folder adds nothing.
		/// </summary>
		private void GetAllFolderMessages(MailFolder folder, List<MailMessage> messages)
		{
			if (folder == null)
			{
				return;
			}

			messages.AddRange(folder.GetMessages());
			foreach (MailFolder childFolder in folder.GetSubfolders())
			{
				GetAllFolderMessages(childFolder, messages);
			}
		}

		/// <summary>
		/// After the server move, the local copies of the messages the server reported as moved are
		/// deleted. Nothing here adds them to toFolder; a later CheckFolderMessages on that folder
		/// sees them as new UIDs. Returns false when the server reported no moved UIDs, and also on
		/// the first failed group.
		/// </summary>
		public override Boolean MoveMessagesTo(MailFolder toFolder, IEnumerable<MailMessage> messages)
		{
			if (toFolder == null)
			{
				throw new ArgumentNullException(nameof(toFolder));
			}

			InitializeImap();

			List<MailMessage> availableMessages = new List<MailMessage>();

			foreach (IGrouping<MailFolder, MailMessage> grouping in messages.GroupBy(m => m.Folder))
			{
				Int32[] availablUids;
				EmailErrorType serverErrorType = _exchange.MoveMessages(grouping.Select(m => m.Uid).ToArray(), GetFolderPath(grouping.Key), GetFolderPath(toFolder), out availablUids);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return false;
				}

				if (availablUids != null && availablUids.Length > 0)
				{
					HashSet<Int32> hash = new HashSet<Int32>(availablUids);
					// Filtering uses the current group, because a uid is unique only within one
					// folder.
					availableMessages.AddRange(grouping.Where(m => hash.Contains(m.Uid)));
				}
			}

			if (availableMessages.Count > 0)
			{
				return MailMessage.Delete(availableMessages);
			}

			return false;
		}

		/// <summary>
		/// Requires full message access. With useAccountSettings and MoveToDeleted, messages
		/// already inside the Deleted tree are deleted permanently and the rest are moved there.
		/// For example, one message in Deleted/Old and two in Inbox lead to one delete and one move
		/// of two, and the result is true only if both succeed.
		/// </summary>
		public override Boolean DeleteMessages(IEnumerable<MailMessage> messages, Boolean useAccountSettings = false)
		{
			if(MessagesAccess != MailMessagesAccess.All)
			{
				throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
			}

			if (useAccountSettings)
			{
				if (Imap.MoveToDeleted)
				{
					MailFolder deleted = DeletedItems;
					if (deleted == null)
					{
						deleted = Folders.FirstOrDefault(f => f.Name == Strings.Texts.Deleted);
						if (deleted == null)
						{
							deleted = Folders.FirstOrDefault(f => f.Name == Strings.Texts.DeletedWithPoints);
						}

						if (deleted == null)
						{
							deleted = CreateRootFolder();
							deleted.Name = Strings.Texts.Deleted;
							if (!SaveFolder(deleted))
							{
								return false;
							}
						}
					}

					List<MailMessage> deletedItems = new List<MailMessage>();
					List<MailMessage> notDeletedItems = new List<MailMessage>();

					foreach (MailMessage message in messages)
					{
						var folder = message.Folder;
						while (folder != deleted && folder != null)
						{
							folder = folder.GetParent();
						}

						if (folder == deleted)
						{
							deletedItems.Add(message);
						}
						else
						{
							notDeletedItems.Add(message);
						}
					}

					// An empty side counts as success, so deleting only messages that are already
					// in Deleted does not call MoveMessagesTo.
					bool movedToDeletedResult = notDeletedItems.Count <= 0 || MoveMessagesTo(deleted, notDeletedItems);
					bool deleteResult = deletedItems.Count <= 0 || DeleteMessages(deletedItems);

					return movedToDeletedResult && deleteResult;
				}

				return DeleteMessages(messages);
			}

			// Messages of other accounts are dropped silently. Only messages whose UIDs the server
			// confirms as deleted are removed locally, and the result is false when none were
			// confirmed.
			List<MailMessage> availableMessages = new List<MailMessage>();
			List<MailMessage> accountMessages = new List<MailMessage>(messages.Where(o => o.Account == this));

			InitializeImap();
			
			foreach (IGrouping<MailFolder, MailMessage> grouping in accountMessages.GroupBy(m => m.Folder))
			{
				Int32[] deleted;
				EmailErrorType serverErrorType = _exchange.DeleteMessages(GetFolderPath(grouping.Key), grouping.Select(m => m.Uid).ToArray(), out deleted);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return false;
				}

				if (deleted != null && deleted.Length > 0)
				{
					HashSet<Int32> hash = new HashSet<Int32>(deleted);
					availableMessages.AddRange(grouping.Where(m => hash.Contains(m.Uid)));
				}
			}

			if (availableMessages.Count > 0)
			{
				return MailMessage.Delete(availableMessages);
			}

			return false;
		}

		/// <summary>
		/// The log file lies in the temp folder and is named after the account; for example, an
		/// account named Work writes Work.log there.
		/// </summary>
		public String GetLogFilePath()
		{
			return Path.Combine(Path.GetTempPath(), Name + ".log");
		}

		/// <summary>
		/// Maps an exchange error to a message resource, but never throws. ComponentLocked,
		/// ConnectionFailed and LoginFailed mean logged out; every other value, including None,
		/// counts as logged in. A change of login state raises LoginStatusChanged while
		/// _lockAnalyze is still held, and any error is appended to the log file with the
		/// connection state.
		/// </summary>
		private void AnalyzeAndGenerateException(EmailErrorType e)
		{
			Boolean isLoggedIn = true;
			lock (_lockAnalyze)
			{
				String error = null;
				switch (e)
				{
					case EmailErrorType.ComponentLocked:
						error = Strings.Messages.ImapComponentLockedError;
						isLoggedIn = false;
						break;

					case EmailErrorType.ConnectionFailed:
						error = Strings.Messages.ImapConnectionFailedError;
						isLoggedIn = false;
						break;

                    case EmailErrorType.LoginFailed:
						error = Strings.Messages.ImapLoginFailedError;
						isLoggedIn = false;
                        break;

                    case EmailErrorType.SelectMailboxFailed:
						error = Strings.Messages.ImapSelectMailBoxError;
                        break;

					case EmailErrorType.AppendMessageFailed:
						error = Strings.Messages.ImapAppendMessageError;
						break;

					case EmailErrorType.MoveMessageFailed:
						error = Strings.Messages.ImapMoveMessageError;
						break;

					case EmailErrorType.CreateRootFolderFailed:
						error = Strings.Messages.ImapCreateRootFoolderError;
						break;

					case EmailErrorType.DeleteFolderFailed:
						error = Strings.Messages.ImapDeleteFolderError;
						break;

					case EmailErrorType.RenameFolderFailed:
						error = Strings.Messages.ImapRenameFolderError;
						break;

					case EmailErrorType.SendMessageFailed:
						error = Strings.Messages.ImapSendMessageError;
						break;

					case EmailErrorType.SetSeenFlagFailed:
						error = Strings.Messages.ImapSetSeenFlagError;
						break;

					case EmailErrorType.SetDeletedFlagFailed:
						error = Strings.Messages.ImapSetDeletedFlagError;
						break;

					case EmailErrorType.None:
						break;

					default:
						error = Strings.Messages.ImapCommonError;
						break;
				}

				if (isLoggedIn != _isLoggedIn)
				{
					_isLoggedIn = isLoggedIn;
					RaiseLoginStatusChanged();
				}

				if(error != null)
				{
					using (var stream = new StreamWriter(GetLogFilePath(), true))
					{
						TextWriter.Synchronized(stream).WriteLine("{0}({1}): {2}, Connected - {3}, LoggedIn - {4}",
							Name, DateTime.Now, error, _exchange.IsConnected(), _exchange.IsLoggedIn());
					}
				}
			}
		}

		/// <summary>
		/// Returns an unsaved folder with a name that is unique among the root folders; the caller
		/// has to save it.
		/// </summary>
		public MailFolder CreateRootFolder()
		{
			return new MailFolder(this, GenerateNewName());
		}

		/// <summary>
		/// Tries the base resource text first and then numbered forms. If the base name and its [1]
		/// form are taken, the loop produces the base name followed by [2].
		/// </summary>
		private String GenerateNewName(MailFolder parentFolder = null)
		{
			String newName = Strings.Texts.NewFolder;
			HashSet<String> names;
			if (parentFolder == null)
			{
				names = new HashSet<String>(Folders.Select(f => f.Name));
			}
			else
			{
				names = new HashSet<String>(parentFolder.GetSubfolders().Select(f => f.Name));
			}

			Int32 i = 1;
			while (names.Contains(newName))
			{
				newName = String.Format("{0} [{1}]", Strings.Texts.NewFolder, i++);
			}

			return newName;
		}

		/// <summary>
		/// Runs CheckServerFolders on the thread pool; exceptions are passed to the synchronization
		/// object.
		/// </summary>
		public void CheckServerFoldersAsync(ISynchronizeInvoke synchronizationObject)
		{
			if (synchronizationObject == null)
			{
				throw new ArgumentNullException($"{nameof(synchronizationObject)} is null");
			}

			DoAsync(new Action(CheckServerFolders), null, synchronizationObject);
		}

		/// <summary>
		/// In DOCs-server mode the DOCs folder tree is made to match the IMAP folder list: missing
		/// folders are created level by level and local folders absent on the server are deleted.
		/// FoldersChecked is raised in the finally block, so it also fires after an error or an
		/// early return. In local mode the folders are just reloaded.
		/// </summary>
		public void CheckServerFolders()
		{
			if (SaveOnServer)
			{
				try
				{
					String[] serverFolders = null;

					InitializeImap();
					EmailErrorType serverErrorType = _exchange.GetFolders(out serverFolders);

					AnalyzeAndGenerateException(serverErrorType);

					if (serverErrorType != default)
					{
						return;
					}

					FoldersTree tree = new FoldersTree();
					foreach (var serverFolder in serverFolders)
					{
						// Each server entry is a full path; for example, Projects/Work/Old is
						// split into three names that are followed from the root.
						String[] folders = serverFolder.Split(_exchange.GetFolderSeparator());

						List<MailFolder> folderCollection = GetRootFolders();
						MailFolder parentFolder = null;
						List<FoldersTree.Folder> treeFolderCollection = tree.Folders;
						foreach (var folder in folders)
						{
							var tf = treeFolderCollection.FirstOrDefault(f => f.Name == folder);
							// The tree records each path segment once, so entries sharing a prefix
							// share nodes; it is later used to find local folders that are no
							// longer on the server.
							if (tf == null)
							{
								var treeFolder = new FoldersTree.Folder
								{
									Name = folder
								};
								treeFolderCollection.Add(treeFolder);
								treeFolderCollection = treeFolder.Chidren;
							}
							else
							{
								treeFolderCollection = tf.Chidren;
							}

							// A folder that exists at the current level is reused. Once a level
							// had to be created, folderCollection becomes empty, so every deeper
							// segment of that path is created as well.
							var f = folderCollection.FirstOrDefault(f1 => f1.Name == folder);

							if (f != null)
							{
								parentFolder = f;
								folderCollection = f.GetSubfolders();
								continue;
							}


							// A root folder gets its name from the constructor; a child is created
							// under its parent and named afterwards.
							var mailFolder = parentFolder == null ? new MailFolder(this, folder) : new MailFolder(parentFolder);
							if (parentFolder != null)
							{
								mailFolder.Name = folder;
							}
							mailFolder.Save(false);
							parentFolder = mailFolder;
							folderCollection = new List<MailFolder>();
						}
					}

					List<MailFolder> unusedFolders = new List<MailFolder>();

					// Comparison by names level by level; each local folder missing from the
					// server tree is deleted together with its branch.
					CheckUnusedFolders(tree.Folders, GetRootFolders(), unusedFolders);

					unusedFolders.ForEach(f =>
					{
						f.Delete(false, false);
					});
				}
				finally
				{
					RaiseFoldersChecked();
				}
			}
			else
			{
				ReloadFolders();
			}
		}

		/// <summary>
		/// A local folder with no tree node of the same name at its level is added to the list and
		/// its children are not visited; matching folders are compared recursively.
		/// </summary>
		private void CheckUnusedFolders(List<FoldersTree.Folder> treeFolderCollection, List<MailFolder> folderCollection, List<MailFolder> unusedFolders)
		{
			foreach (var folder in folderCollection)
			{
				var tf = treeFolderCollection.FirstOrDefault(f => f.Name == folder.Name);
				if (tf == null)
				{
					unusedFolders.Add(folder);
				}
				else
				{
					CheckUnusedFolders(tf.Chidren, folder.GetSubfolders(), unusedFolders);
				}
			}
		}

		/// <summary>
		/// True while at least one CheckFolderMessages call for the folder is running.
		/// </summary>
		public Boolean IsCheckFolderMessages(MailFolder folder)
		{
			lock (_syncRoot)
			{
				if (_checkingFolders.TryGetValue(folder, out Tuple<Int32, Int32> v))
				{
					return v.Item1 > 0;
				}

				return false;
			}
		}

		/// <summary>
		/// Returns the server message count recorded during a running check; it is 0 before the
		/// UIDs arrive and when no check is running.
		/// </summary>
		public Int32 GetCheckingFolderMaxMessagesCount(MailFolder folder)
		{
			lock (_syncRoot)
			{
				if (_checkingFolders.TryGetValue(folder, out Tuple<Int32, Int32> v))
				{
					return v.Item2;
				}
			}

			return 0;
		}

		/// <summary>
		/// True while any folder has a running check.
		/// </summary>
		public Boolean IsCheckAnyFolderMessages()
		{
			return _checkingFolders.Count > 0;
		}


		public void CheckFoldersMessagesAsync(ISynchronizeInvoke synchronizationObject)
		{
			if (synchronizationObject == null)
			{
				throw new ArgumentNullException($"{nameof(synchronizationObject)} is null");
			}

			DoAsync(new Action(CheckFoldersMessages), null, synchronizationObject);
		}

		/// <summary>
		/// Checks Inbox first and then every other folder one after another on the calling thread,
		/// without cancellation.
		/// </summary>
		public void CheckFoldersMessages()
		{
			if (Inbox != null)
			{
				CheckFolderMessages(Inbox, CancellationToken.None);
			}

			foreach (MailFolder folder in Folders)
			{
				if (folder != Inbox)
				{
					CheckFolderMessages(folder, CancellationToken.None);
				}
			}
		}

		public void CheckFolderMessagesAsync(MailFolder folder, CancellationToken token, ISynchronizeInvoke synchronizationObject)
		{
			if (synchronizationObject == null)
			{
				throw new ArgumentNullException($"{nameof(synchronizationObject)} is null");
			}

			DoAsync(new Action<MailFolder, CancellationToken>(CheckFolderMessages), new Object[] { folder, token }, synchronizationObject);
		}

		/// <summary>
		/// Synchronizes one folder with the server in a fixed order: the UID list, then removal of
		/// messages gone from the server, then the unread state, then download of new UIDs.
		/// Concurrent checks of the same folder share one counter, and the start and stop events
		/// fire only for the first and the last of them. Early returns on errors still pass through
		/// the finally block.
		/// </summary>
		public void CheckFolderMessages(MailFolder folder, CancellationToken token)
		{
			if (folder == null)
			{
				throw new ArgumentNullException(nameof(folder));
			}

			Tuple<Int32, Int32> value;

			lock (_syncRoot)
			{
				if (_checkingFolders.TryGetValue(folder, out value))
				{
					_checkingFolders[folder] = new Tuple<Int32, Int32>(value.Item1 + 1, value.Item2);
				}
				else
				{
					_checkingFolders[folder] = new Tuple<Int32, Int32>(1, 0);
				}
			}

			// value is null only when no other check of this folder was running.
			if (value == null)
			{
				RaiseCheckFMStart(folder);
			}

			try
			{
				InitializeImap();
				List<Int32> serverUids = null;
				EmailErrorType serverErrorType = _exchange.GetFolderUids(GetFolderPath(folder), out serverUids);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return;
				}

				// The server UID count replaces Item2 so that GetCheckingFolderMaxMessagesCount
				// and the start-load event can report the total.
				lock (_syncRoot)
				{
					value = _checkingFolders[folder];
					_checkingFolders[folder] = new Tuple<Int32, Int32>(value.Item1, serverUids == null ? 0 : serverUids.Count);
				}

				if (serverUids == null)
				{
					serverUids = new List<Int32>();
				}
				else
				{
					serverUids.Sort();
				}

				Int32[] newUids = null;
				Int32[] deletedUids = null;
				// In DOCs-server mode the server removes messages whose UIDs are gone and returns
				// the UIDs it does not have yet. In local mode the difference is computed here;
				// for example, server UIDs 3, 5 and 9 against local 3 and 4 give new UIDs 5 and 9,
				// and message 4 is dropped from the cache.
				if (SaveOnServer)
				{
					var result = RequestProcessor.Handle(Connection.MailServer.DeleteUnusedMessages(folder.Id, serverUids));

					newUids = result.NotLoaded?.ToArray();
					deletedUids = result.Deleted?.ToArray();
				}
				else
				{
					List<MailMessage> messages = folder.GetMessages();
					HashSet<Int32> folderUidsHash = new HashSet<Int32>(messages.Select(m => m.Uid));

					HashSet<Int32> serverUidsHash = new HashSet<Int32>(serverUids);

					newUids = serverUids.Where(uid => !folderUidsHash.Contains(uid)).ToArray();

					IEnumerable<MailMessage> deletedMessages = messages.Where(m => !serverUidsHash.Contains(m.Uid));

					deletedUids = deletedMessages.Select(o => o.Uid).ToArray();

					folder.DeleteCacheMessages(deletedMessages);
				}

				RaiseCheckFMDeleteUnused(folder, deletedUids);

				serverErrorType = _exchange.GetFolderUnreadMessagesUids(GetFolderPath(folder), out serverUids);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return;
				}

				if (serverUids == null)
				{
					serverUids = new List<Int32>();
				}
				else
				{
					serverUids.Sort();
				}

				// In DOCs-server mode the server applies the unread list and returns new counts.
				// In local mode a message in the unread list loses its ReadDate, and a message
				// outside it gets the current time. Watchers are told through the last argument
				// whether the local messages were already updated.
				if (SaveOnServer)
				{
					var result = RequestProcessor.Handle(Connection.MailServer.SyncMessagesReadState(folder.Id, serverUids, OwnerId));
					if(result.Value)
					{
						folder.MessageCount = result.MessageCount;
						folder.UnreadMessageCount = result.UnreadMessageCount;
					}
					RaiseCheckFMSyncUnread(folder, serverUids.ToArray(), false);
				}
				else
				{
					MailFolder.CountManager countManager = new MailFolder.CountManager();

					HashSet<Int32> serverUidsHash = new HashSet<Int32>(serverUids);
					List<MailMessage> messages = folder.GetMessages();
					Boolean changed = false;
					foreach (MailMessage message in messages)
					{
						if (serverUidsHash.Contains(message.Uid))
						{
							if (message.ReadDate != null)
							{
								countManager.OnReadStateChanged(message);
								message.ReadDate = null;
								changed = true;
							}
						}
						else
						{
							if (message.ReadDate == null)
							{
								countManager.OnReadStateChanged(message);
								message.ReadDate = DateTime.Now;
								changed = true;
							}
						}
					}

					if (changed)
					{
						countManager.UpdateCount();
						RaiseCheckFMSyncUnread(folder, serverUids.ToArray(), true);
					}
				}


				// With nothing new to download, the check ends here.
				if (newUids == null || newUids.Length == 0)
				{
					return;
				}

				// Reports the total server message count, not the number of new UIDs.
				RaiseCheckFMStartLoad(folder, _checkingFolders[folder].Item2);

				String path = GetFolderPath(folder);

				// _receivedMessages and _folder are shared by all checks on this account. The
				// receive callback relies on them, so checks hold _lockReceive while they use
				// these fields.
				lock (_lockReceive)
				{
					_receivedMessages = new List<Data.Mail.MailMessage>();
					_folder = folder;

					serverErrorType = _exchange.GetMessages(path, newUids, token, OnReceiveMessageFromServer, !SaveOnServer);
					AnalyzeAndGenerateException(serverErrorType);

					if (serverErrorType != default)
					{
						return;
					}

					// The callback already saves each message as it arrives; this drains anything
					// still left in the buffer.
					SaveReceivedMessagesToServer(token);
				}
			}
			finally
			{
				// Runs on every exit path: it decrements the counter of running checks, removes
				// the entry for the last one and raises the stop event once.
				Tuple<Int32, Int32> newValue = null;
				lock (_syncRoot)
				{
					newValue = _checkingFolders[folder];
					if (newValue.Item1 <= 1)
					{
						_checkingFolders.Remove(folder);
					}
					else
					{
						_checkingFolders[folder] = new Tuple<Int32, Int32>(newValue.Item1 - 1, newValue.Item2);
					}
				}

				if (newValue.Item1 <= 1)
				{
					RaiseCheckFMStop(folder);
				}
			}
		}

		/// <summary>
		/// Called by the exchange for each downloaded message. In DOCs-server mode the key holds
		/// only a new Guid; in local mode the IMAP UID becomes the key id. The folder and account
		/// come from the shared receive fields set by CheckFolderMessages.
		/// </summary>
		private void OnReceiveMessageFromServer(Data.Mail.MailMessage message, CancellationToken token)
		{
			message.Key = SaveOnServer ? new GuidKey(Guid.NewGuid()) : new GuidKey(message.Uid, Guid.NewGuid());
			message.FolderId = _folder.Id;
			message.AccountId = Id;

			if (SaveOnServer)
			{
				// File attachments are uploaded from a temp file built from their file name. That
				// file is deleted only when no remaining attachment of the message has the same
				// name, since attachments with equal names share one temp path.
				if (!(message.Attachments?.IsNullOrEmpty() ?? true))
				{
					List<SelroLia.DOCs.Data.Mail.FileAttachment> attachments = message.Attachments.OfType<SelroLia.DOCs.Data.Mail.FileAttachment>().ToList();
					foreach (var attachmentData in attachments.ToArray())
					{
						String tempPath = GetTempAttachmentPath(attachmentData.FileName);
						try
						{
							attachments.Remove(attachmentData);
							FileAttachment.UploadFile(Connection, attachmentData.Guid, tempPath, token);
						}
						finally
						{
							if (!attachments.Any(f => f.FileName == attachmentData.FileName))
							{
								File.Delete(tempPath);
							}
						}
					}
				}

				// In DOCs-server mode each message is saved right after it is buffered.
				_receivedMessages.Add(message);
				if (_receivedMessages.Count > 0)
				{
					SaveReceivedMessagesToServer(token);
				}
			}
			else
			{
				// In local mode the message is not stored here but handed to the MessageReceived
				// event.
				Connection.Mail.RaiseMessageReceived(message);
			}
		}

		/// <summary>
		/// Resolves the name inside the temp folder and rejects any result outside it or equal to
		/// it. For example, a name starting with ..\ resolves above the temp folder and throws, and
		/// an empty name resolves to the folder itself and fails the length test.
		/// </summary>
		private static String GetTempAttachmentPath(String fileName)
		{
			String tempFolder = Path.GetFullPath(Path.GetTempPath());
			String path = Path.GetFullPath(Path.Combine(tempFolder, fileName));
			if (path.Length <= tempFolder.Length || !path.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.FileNotUploadedError, fileName));
			}

			return path;
		}

		/// <summary>
		/// A message is removed only after its save returns, so if a save throws, the message stays
		/// at the front of the buffer.
		/// </summary>
		private void SaveReceivedMessagesToServer(CancellationToken token)
		{
			while (_receivedMessages.Count > 0)
			{
				SaveReceivedMessage(_receivedMessages[0], token);
				_receivedMessages.RemoveAt(0);
			}
		}

		/// <summary>
		/// A cancelled token skips the save silently, and the calling loop still removes the
		/// message. The server errors for a missing attachment file and a missing account are
		/// turned into InvalidOperationException.
		/// </summary>
		private void SaveReceivedMessage(Data.Mail.MailMessage message, CancellationToken token)
		{
			if(token.IsCancellationRequested)
			{
				return;
			}
			RequestProcessor.Handle(Connection.MailServer.SaveReceivedMessage(message, OwnerId, true),
				error =>
				{
					switch (((RequestResultError)error).Code)
					{
						case RequestErrorCode.NoFileToAttach:
							throw new InvalidOperationException(string.Format(Strings.Messages.FileNotUploadedError, error.Data[0]));
						case RequestErrorCode.AccountNotFound:
							throw new InvalidOperationException(string.Format(Strings.Messages.AccountNotFound, Name));
					}

					return false;
				});
		}

		public override Guid Guid => _guid;

		public override bool CanSaveMessagesOnServer => _saveOnServer;

		/// <summary>
		/// Needs the edit right. The previous value is remembered so that CheckServerTypeChange can
		/// act on a switch after Save.
		/// </summary>
		public bool SaveOnServer
		{
			get
			{
				return _saveOnServer;
			}
			set
			{
				ValidateEdit();

				if (_saveOnServer == value)
				{
					return;
				}

				_oldSaveOnServer = _saveOnServer;
				_saveOnServer = value;
				SetModified();
			}
		}

		public Int32 ParentId => _parentId;

		public override List<MailFolder> GetRootFolders()
		{
			return Folders.Where(f => f.GetParent() == null).ToList();
		}

		public override async ValueTask<List<MailFolder>> GetRootFoldersAsync(CancellationToken token = default)
		{
			return (await GetFoldersAsync(token).ConfigureAwait(false)).Where(f => f.GetParent() == null).ToList();
		}

		/// <summary>
		/// True if the account fields or either settings object changed since the last save.
		/// </summary>
		public Boolean IsModified => _isModified || Smtp.IsModified || Imap.IsModified;

		/// <summary>
		/// Matched by name across the whole folder list, not by server path; an empty configured
		/// name falls back to "INBOX".
		/// </summary>
		public override MailFolder Inbox => Folders.FirstOrDefault(f => f.Name == (String.IsNullOrEmpty(_inboxFolderName) ? "INBOX" : _inboxFolderName));

		/// <summary>
		/// Resolved by server path through FindFolder, which initializes IMAP, so reading these
		/// properties can open a server connection.
		/// </summary>
		public override MailFolder SentItems => FindFolder(_sentFolderName);

		public override MailFolder DeletedItems => FindFolder(_deletedFolderName);

		public Smtp Smtp => _smtp;

		public IMap Imap => _imap;

		/// <summary>
		/// Like the other editable properties, setting Email needs the edit right and marks the
		/// account modified only when the value really changes.
		/// </summary>
		public String Email
		{
			get
			{
				return _email;
			}
			set
			{
				ValidateEdit();
				if (_email == value)
				{
					return;
				}
				_email = value;
				SetModified();
			}
		}

		public String UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				ValidateEdit();
				if (_userName == value)
				{
					return;
				}
				_userName = value;
				SetModified();
			}
		}

		public String InboxFolderName
		{
			get
			{
				return _inboxFolderName;
			}
			set
			{
				ValidateEdit();
				if (value == _inboxFolderName)
				{
					return;
				}
				_inboxFolderName = value;
				SetModified();
			}
		}

		public String SentFolderName
		{
			get
			{
				return _sentFolderName;
			}
			set
			{
				ValidateEdit();
				if (value == _sentFolderName)
				{
					return;
				}
				_sentFolderName = value;
				SetModified();
			}
		}

		public String DeletedFolderName
		{
			get
			{
				return _deletedFolderName;
			}
			set
			{
				ValidateEdit();
				if (value == _deletedFolderName)
				{
					return;
				}
				_deletedFolderName = value;
				SetModified();
			}
		}

		public String DraftsFolderName
		{
			get
			{
				return _draftsFolderName;
			}
			set
			{
				ValidateEdit();
				if (value == _draftsFolderName)
				{
					return;
				}
				_draftsFolderName = value;
				SetModified();
			}
		}

		/// <summary>
		/// Folders are available unless a password has to be asked for and has not been entered in
		/// this session.
		/// </summary>
		protected override Boolean IsFoldersAvailable()
		{
			return Imap.AskPassword && IsImapSessionPasswordEntered || !Imap.AskPassword;
		}

		/// <summary>
		/// A configured Sent or Deleted folder name switches CopyToSent or MoveToDeleted on in the
		/// loaded data before the settings objects are built from it. Without data, default
		/// settings objects are created.
		/// </summary>
		private void SetServersSettings()
		{
			if (_data != null)
			{
				if (!String.IsNullOrEmpty(_data.Settings.SentFolderName))
				{
					_data.Settings.Smtp.CopyToSent = true;
				}
				if (!String.IsNullOrEmpty(_data.Settings.DeletedFolderName))
				{
					_data.Settings.IMap.MoveToDeleted = true;
				}

				_imap = new IMap(_data.Settings.IMap);
				_smtp = new Smtp(_data.Settings.Smtp);
				_inboxFolderName = _data.Settings.InboxFolderName;
				_sentFolderName = _data.Settings.SentFolderName;
				_deletedFolderName = _data.Settings.DeletedFolderName;
				_draftsFolderName = _data.Settings.DraftsFolderName;
				_saveOnServer = _data.Settings.SaveOnServer;
				_oldSaveOnServer = _saveOnServer;
			}
			else
			{
				_imap = new IMap();
				_smtp = new Smtp();
			}
		}
		/// <summary>
		/// Always asks the DOCs server, whatever the storage mode. A folder id missing from the
		/// list falls back to Inbox, and null is returned only when there is no Inbox either.
		/// </summary>
		public override MailMessage FindMessage(int globalId, int folderId)
		{
			var result = RequestProcessor.Handle(Connection.MailServer.GetMessage(globalId, folderId, OwnerId, true));
			if (result.Value == null)
			{
				return null;
			}
			var folder = Folders.Find(result.Value.FolderId) ?? Inbox;
			if (folder == null)
			{
				return null;
			}
			return new MailMessage(folder, result.Value);
		}

		/// <summary>
		/// Returns an empty list while another load is running. In DOCs-server mode the server's
		/// folder records are returned; otherwise they are built from the IMAP folder list.
		/// </summary>
		internal override List<Data.Mail.MailFolder> LoadFolders()
		{
			if (_folderLoading)
			{
				return new List<Data.Mail.MailFolder>(); //Для избежания многопоточности
			}
			_folderLoading = true;
			try
			{
				if (SaveOnServer)
				{
					return RequestProcessor.Handle(Connection.MailServer.GetFolders(_id, OwnerId, new List<MailItemType> { MailItemType.Message })).Objects;
				}
				else
				{
					return LoadFoldersWithoutSavingOnServer();
				}
			}
			finally
			{
				_folderLoading = false;
			}
		}

		internal override async ValueTask<List<Data.Mail.MailFolder>> LoadFoldersAsync(CancellationToken token = default)
		{
			if (_folderLoading)
			{
				return new List<Data.Mail.MailFolder>(); //Для избежания многопоточности
			}
			_folderLoading = true;
			try
			{
				if (SaveOnServer)
				{
					return RequestProcessor.Handle(await Connection.MailServer.GetFoldersAsync(_id, OwnerId, new List<MailItemType> { MailItemType.Message }, token).ConfigureAwait(false)).Objects;
				}
				else
				{
					return LoadFoldersWithoutSavingOnServer();
				}
			}
			finally
			{
				_folderLoading = false;
			}
		}

		/// <summary>
		/// Builds folder records from the IMAP paths. Ids are numbered from 1 in the order segments
		/// first appear, and each ParentId points to the id of the parent node (0 for roots). For
		/// example, INBOX, INBOX/Work and Archive give ids 1, 2 and 3 with parents 0, 1 and 0. A
		/// server error gives an empty list.
		/// </summary>
		private List<Data.Mail.MailFolder> LoadFoldersWithoutSavingOnServer()
		{
			InitializeImap();
			String[] serverFolders;
			EmailErrorType serverErrorType = _exchange.GetFolders(out serverFolders);
			IEnumerable<MailFolder> localFolders = _folders;

			AnalyzeAndGenerateException(serverErrorType);

			if (serverErrorType != default)
			{
				return new List<Data.Mail.MailFolder>();
			}

			List<Data.Mail.MailFolder> folders = new List<Data.Mail.MailFolder>();
			Int32 id = 1;

			FoldersTree tree = new FoldersTree();
			foreach (String serverFolder in serverFolders)
			{
				String[] folderNames = serverFolder.Split(_exchange.GetFolderSeparator());
				var treeFolderCollection = tree.Folders;
				Int32 folderParentId = 0;
				for (int i = 0; i < folderNames.Length; i++)
				{
					String folder = folderNames[i];
					var treeFolder = treeFolderCollection.FirstOrDefault(f => f.Name == folder);

					if (treeFolder != null)
					{
						treeFolderCollection = treeFolder.Chidren;
						folderParentId = treeFolder.Id;
						continue;
					}

					treeFolder = new FoldersTree.Folder
					{
						Name = folder,
						Id = id
					};
					id++;
					treeFolderCollection.Add(treeFolder);
					treeFolderCollection = treeFolder.Chidren;

					Data.Mail.MailFolder mailFolder = new Data.Mail.MailFolder
					{
						AccountId = Id,
						Key = new GuidKey(treeFolder.Id, Guid.NewGuid()),
						Name = folder,
						Type = MailItemType.Message,
						ParentId = folderParentId
					};

					// A folder already loaded with the same full path keeps its Id and Guid, and
					// the tree node takes that Id too, so its children get the existing id as
					// ParentId.
					if (localFolders != null)
					{
						List<String> path = new List<String>();
						for (int y = 0; y <= i; y++)
						{
							path.Add(folderNames[y]);
						}
						String folderPath = String.Join(_exchange.GetFolderSeparator().ToString(), path);

						MailFolder localFolder = localFolders.FirstOrDefault(f => GetFolderPath(f) == folderPath);
						if (localFolder != null)
						{
							mailFolder.Key.Id = localFolder.Id;
							mailFolder.Key.Guid = localFolder.Guid;
							treeFolder.Id = localFolder.Id;
						}
					}

					folderParentId = treeFolder.Id;
					folders.Add(mailFolder);
				}
			}

			return folders;
		}

		/// <summary>
		/// Loads all rules of this account from the DOCs server.
		/// </summary>
		internal override List<Data.Mail.MailRule> LoadRules()
		{
			return RequestProcessor.Handle(Connection.MailServer.GetRules(Id, null)).Objects;
		}

		public override String Name => _name;

		public override ValueTask<String> GetNameAsync(CancellationToken token = default) => new ValueTask<String>(_name);

		/// <summary>
		/// Needs the edit right; an unchanged name does not mark the account modified.
		/// </summary>
		public void SetName(String name)
		{
			ValidateEdit();
			if (_name == name)
			{
				return;
			}

			_name = name;
			SetModified();
		}

		/// <summary>
		/// Follows the server path from the root level by folder name; an empty path or any missing
		/// segment gives null.
		/// </summary>
		private MailFolder FindFolder(String serverFolder)
		{
			if (String.IsNullOrEmpty(serverFolder))
			{
				return null;
			}

			List<MailFolder> folders = GetRootFolders();
			MailFolder folder = null;

			InitializeImap();
			String[] folderNames = serverFolder.Split(_exchange.GetFolderSeparator());
			for (Int32 i = 0; i < folderNames.Length; i++)
			{
				String folderName = folderNames[i];
				folder = folders.FirstOrDefault(f => f.Name == folderName);
				if (folder == null)
				{
					return null;
				}
				folders = folder.GetSubfolders();
			}

			return folder;
		}

		private void SetModified()
		{
			_isModified = true;
		}

		/// <summary>
		/// The account's Email is used as the address, or the IMAP login when Email is empty, with
		/// UserName as display name.
		/// </summary>
		internal override MailAddress CreateFromAddress()
		{
			return new EMailAddress(string.IsNullOrEmpty(Email) ? Imap.Login : Email, UserName);
		}

		/// <summary>
		/// Compares case-insensitively with the same address that CreateFromAddress uses; addresses
		/// that are not e-mail addresses never match.
		/// </summary>
		internal override Boolean IsAccountAddress(MailAddress address)
		{
			if (address is EMailAddress eMailAddress)
			{
				return String.Compare(eMailAddress.Address, string.IsNullOrEmpty(Email) ? Imap.Login : Email, StringComparison.InvariantCultureIgnoreCase) == 0;
			}

			return false;
		}

		/// <summary>
		/// Checks only the edit right, without throwing.
		/// </summary>
		public Boolean CanDelete()
		{
			return ValidateEdit(false);
		}

		/// <summary>
		/// Needs the edit right and a saved account. The exchange is stopped before the server
		/// call; on success the id is cleared and the account is removed from Connection.Mail.
		/// </summary>
		public Boolean Delete()
		{
			ValidateEdit();

			if (_id == 0)
			{
				throw new InvalidOperationException(String.Format(Strings.Messages.AccountNotExistsOrDeleted, this));
			}

			StopExchange();
			var result = RequestProcessor.Handle(Connection.MailServer.DeleteAccount(new GuidKey(_id, _guid)));
			if (result.Value)
			{
				_id = 0;
				Connection.Mail.RemoveAccount(this);
			}
			return result.Value;
		}

		/// <summary>
		/// Joins the names from the root down with the server separator. folderName replaces only
		/// the last segment; for example, Work under Projects with folderName Old gives
		/// Projects/Old, which SaveFolder uses as the old path of a rename.
		/// </summary>
		public String GetFolderPath(MailFolder folder, String folderName = null)
		{
			List<String> result = new List<String>() { String.IsNullOrEmpty(folderName) ? folder.Name : folderName };
			folder = folder.GetParent();
			while (folder != null)
			{
				result.Add(folder.Name);
				folder = folder.GetParent();
			}

			result.Reverse();

			InitializeImap();
			return String.Join(_exchange.GetFolderSeparator().ToString(), result);
		}

		/// <summary>
		/// Sends a message from the account's own address to the same address. The error is
		/// returned without passing through AnalyzeAndGenerateException.
		/// </summary>
		public SelroLia.DOCs.Data.Mail.EmailError SendTestMessage()
		{
			InitializeSmtp();

			SelroLia.DOCs.Data.Mail.MailMessage message = new SelroLia.DOCs.Data.Mail.MailMessage();

			message.Addresses = new SelroLia.DOCs.Data.Mail.MailAddressCollection();
			message.Addresses.Add(CreateFromAddress().ToServerAddress(MessageAddressType.From));
			message.Addresses.Add(CreateFromAddress().ToServerAddress(MessageAddressType.To));
			message.Subject = String.Format(Strings.Texts.TestMailMessageText, Email);

			return _exchange.SendMessage(message);
		}

		/// <summary>
		/// Returns silently when another send is in progress; the flag is cleared in the finally
		/// block even if sending throws.
		/// </summary>
		public override void SendMessage(MailMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			if (_isSending)
			{
				return;
			}

			_isSending = true;
			try
			{
				SendMessageCore(message);
			}
			finally
			{
				_isSending = false;
			}
		}

		/// <summary>
		/// Stores the message in the DOCs outbox first, then sends it through SMTP. If the copy
		/// appended to the Sent folder returned a UID, the message is moved to that folder. A send
		/// without that UID deletes it, and a failed send leaves it in the outbox for SendMessages.
		/// </summary>
		private void SendMessageCore(MailMessage message)
		{
			InitializeSmtp();

			message.ValidateDeleted();

			// Only e-mail addresses in To and Copy are sent; other address kinds are dropped, and
			// no e-mail recipient at all throws.
			EMailAddress[] addresses = message.To.OfType<EMailAddress>().ToArray();
			if (addresses.Length == 0)
			{
				throw new InvalidOperationException(Strings.Messages.ToIsEmptyError);
			}

			SelroLia.DOCs.Data.Mail.MailMessage data = new SelroLia.DOCs.Data.Mail.MailMessage();
			Dictionary<Guid, Attachment> resentLoadAttachments = message.FillItemData(data, false);

			data.Addresses = new SelroLia.DOCs.Data.Mail.MailAddressCollection();
			data.Addresses.Add(CreateFromAddress().ToServerAddress(MessageAddressType.From));
			foreach (var address in addresses.Select(address => address.ToServerAddress(MessageAddressType.To)))
			{
				data.Addresses.Add(address);
			}

			foreach (var address in message.Copy.OfType<EMailAddress>().Select(address => address.ToServerAddress(MessageAddressType.Copy)))
			{
				data.Addresses.Add(address);
			}

			// A Sender entry with the current user's id is added for accounts that are not the
			// client-view account.
			if (!IsClientViewAccount)
			{
				data.Addresses.Add(new SelroLia.DOCs.Data.Mail.MailAddress()
				{
					UserId = Connection.ClientView.UserId,
					Type = MessageAddressType.Sender
				});
			}

			data.FolderId = Connection.Mail.DOCsAccount.Outbox.Id;
			data.AccountId = Id;

			var result = RequestProcessor.Handle(Connection.MailServer.SaveReceivedMessage(data, OwnerId, false),
				error =>
				{
					if (((RequestResultError)error).Code == RequestErrorCode.NoFileToAttach)
					{
						throw new InvalidOperationException(string.Format(Strings.Messages.FileNotUploadedError, error.Data[0]));
					}

					return false;
				});

			// Captured before OnSave, so it reflects whether the message existed before this save;
			// only a new message increases the outbox count.
			var newMessage = message.GlobalId <= 0;
			message.OnSave(resentLoadAttachments, result.Value);

			var outboxManager = new MailFolder.CountManager();
			if (newMessage)
			{
				outboxManager.OnMessageAdded(Connection.Mail.DOCsAccount.Outbox, message.IsRead);
			}
			outboxManager.UpdateCount();
			message.SetModified(false);

			MailFolder sentFolder = GetSentFolder();
			var sendResult = SendMessageUsingExchange(data, sentFolder);
			if (!sendResult.success)
			{
				return;
			}
			else if (sendResult.messageId > 0)
			{
				MoveToSentFolder(new List<Tuple<MailMessage, Int32>>(1)
				{
					new Tuple<MailMessage, Int32>(message, sendResult.messageId)
				}, sentFolder);
			}
			else
			{
				message.Delete();
			}
		}

		public void SendMessageAsync(MailMessage message, ISynchronizeInvoke synchronizationObject)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			if (synchronizationObject == null)
			{
				throw new ArgumentNullException(nameof(synchronizationObject));
			}

			DoAsync(new Action<MailMessage>(SendMessage), new Object[] { message }, synchronizationObject);
		}

		public void SendMessagesAsync(ISynchronizeInvoke synchronizationObject)
		{
			if (synchronizationObject == null)
			{
				throw new ArgumentNullException($"{nameof(synchronizationObject)} is null");
			}

			DoAsync(new Action(SendMessages), null, synchronizationObject);
		}

		/// <summary>
		/// Sends every outbox message of this account. Failed messages stay in the outbox. Sent
		/// messages with an appended Sent UID are moved to the Sent folder, and the other sent
		/// messages are deleted. The flag blocks a second send while this runs.
		/// </summary>
		public void SendMessages()
		{
			if (_isSending)
			{
				return;
			}

			_isSending = true;

			try
			{
				InitializeSmtp();

				List<Tuple<MailMessage, Int32>> sentMessages = new List<Tuple<MailMessage, Int32>>();
				IEnumerable<MailMessage> messages = Connection.Mail.DOCsAccount.Outbox.GetMessages().Where(m => m.AccountId == Id);
				MailFolder sentFolder = GetSentFolder();
				foreach (var message in messages)
				{
					SelroLia.DOCs.Data.Mail.MailMessage data = new SelroLia.DOCs.Data.Mail.MailMessage();
					FillMailMessageData(data, message, true);

					data.Addresses = new SelroLia.DOCs.Data.Mail.MailAddressCollection();
					data.Addresses.Add(message.From.ToServerAddress(MessageAddressType.From));
					foreach (var address in message.To.Select(address => address.ToServerAddress(MessageAddressType.To)))
					{
						data.Addresses.Add(address);
					}

					foreach (var address in message.Copy.Select(address => address.ToServerAddress(MessageAddressType.Copy)))
					{
						data.Addresses.Add(address);
					}

					var sendResult = SendMessageUsingExchange(data, sentFolder);
					if (sendResult.success)
					{
						sentMessages.Add(new Tuple<MailMessage, Int32>(message, sendResult.messageId));
					}
				}

				if (sentMessages.Count > 0)
				{
					MoveToSentFolder(sentMessages.Where(m => m.Item2 > 0).ToList(), sentFolder);
					MailMessage.Delete(sentMessages.Where(m => m.Item2 <= 0).Select(i => i.Item1));
				}
			}
			finally
			{
				_isSending = false;
			}
		}

		/// <summary>
		/// Returns false when SMTP fails. After a successful send, with CopyToSent and a Sent
		/// folder, a copy is appended and its UID returned; otherwise the UID is -1, which callers
		/// treat as nothing to move. The append error code is not examined.
		/// </summary>
		private (Boolean success, Int32 messageId) SendMessageUsingExchange(Data.Mail.MailMessage data, MailFolder sentFolder)
		{
			EmailErrorType serverErrorType = _exchange.SendMessage(data).ErrorType;
			if (serverErrorType != default)
			{
				return (false, -1);
			}

			if (Smtp.CopyToSent && sentFolder != null)
			{
				_exchange.AppendMessage(GetFolderPath(sentFolder), data, out Int32 appendUId);
				return (true, appendUId);
			}

			return (true, -1);
		}

		/// <summary>
		/// Находит или создает папку "Отправленные" для локально хранящихся писем
		/// </summary>
		/// <returns>Папка, в которую необходимо перемещать письма после отправки</returns>
		private MailFolder GetSentFolder()
		{
			// The configured Sent path is tried first, then a folder with the resource name
			// anywhere in the list. A null result after a failed save makes MoveToSentFolder do
			// nothing.
			MailFolder sentFolder = SentItems ?? Folders.FirstOrDefault(f => f.Name == Strings.Texts.Sended);
			if (sentFolder == null)
			{
				sentFolder = CreateRootFolder();
				sentFolder.Name = Strings.Texts.Sended;
				if (!SaveFolder(sentFolder))
				{
					sentFolder = null;
				}
			}

			return sentFolder;
		}

		/// <summary>
		/// Заполняет данные для отправки сообщения на почтовом сервере и его отправки
		/// </summary>
		/// <param name="data">Заполняемый объект сообщения</param>
		/// <param name="message">Сообщения из которых берутся данные для заполнения</param>
		private void FillMailMessageData(SelroLia.DOCs.Data.Mail.MailMessage data, MailMessage message, Boolean send)
		{
			// The key combines the message's GlobalId with this account's Guid. File attachments
			// are downloaded first so that their local path can go into ExtendedData; other
			// attachment kinds are not included.
			data.Key = new GuidKey
			{
				Id = message.GlobalId,
				Guid = _guid
			};
			data.UserItemId = message.Id;
			if (message.AttachmentCount > 0 && message.Attachments != null)
			{
				data.AttachmentCount = message.AttachmentCount;
				data.VisibleAttachmentCount = message.VisibleAttachmentCount;
				data.Attachments = new List<SelroLia.DOCs.Data.Mail.Attachment>(message.AttachmentCount);
				foreach (Attachment attachment in message.Attachments)
				{
					if (attachment is FileAttachment fileAttachment)
					{
						fileAttachment.DownloadFile();
						SelroLia.DOCs.Data.Mail.FileAttachment serverAttachment = fileAttachment.ToServerAttachment() as SelroLia.DOCs.Data.Mail.FileAttachment;
						serverAttachment.ExtendedData = fileAttachment.FilePath;
						data.Attachments.Add(serverAttachment);
					}
				}
			}

			data.Subject = message.Subject;
			data.Body = message.Body;
			data.BodyType = (SelroLia.DOCs.Data.Mail.MailBodyType)message.BodyType;
			data.ThreadGuid = message.ThreadGuid;
			data.ParentId = message.ParentItemId;

			data.ReceivedDate = message.ReceivedDate;
			data.ReadDate = message.ReadDate;

			if (send)
			{
				data.SentDate = DateTime.Now;
			}
			else
			{
				data.SentDate = message.SentDate;
			}
		}

		/// <summary>
		/// Messages that are saved (Id &gt; 0) and not yet in the Sent folder are moved on the DOCs
		/// server as pairs of message id and appended UID. Every message then gets the Sent folder
		/// locally. Counts are updated when the server move succeeded or a message had no Id.
		/// </summary>
		private void MoveToSentFolder(List<Tuple<MailMessage, Int32>> pairs, MailFolder sentFolder)
		{
			if (sentFolder == null)
			{
				return;
			}

			MailFolder.CountManager countManager = new MailFolder.CountManager();
			List<Tuple<Int32, Int32>> messageMigrations = new List<Tuple<Int32, Int32>>();

			foreach (Tuple<MailMessage, Int32> pair in pairs)
			{
				if (pair.Item1 != null && pair.Item1.Folder != sentFolder && pair.Item1.Id > 0)
				{
					messageMigrations.Add(new Tuple<Int32, Int32>(pair.Item1.Id, pair.Item2));
					countManager.OnMessageMoved(pair.Item1.Folder, sentFolder, pair.Item1.IsRead);
				}
			}

			Boolean updated = false;
			if (messageMigrations.Count > 0)
			{
				var result = RequestProcessor.Handle(Connection.MailServer.MoveMessagesToSentFolder(messageMigrations, sentFolder.Id, OwnerId));
				updated = result.Value;
			}

			foreach (MailMessage message in pairs.Select(t => t.Item1))
			{
				if (message != null && message.Folder != sentFolder)
				{
					message.Folder = sentFolder;
					if (message.Id == 0)
					{
						updated = true;
					}
				}
			}

			if (updated)
			{
				countManager.UpdateCount();
			}
		}

		public void Save()
		{
			Save(true);
		}

		public Task SaveAsync()
		{
			return SaveAsync(true);
		}

		/// <summary>
		/// An unchanged account that is already saved is skipped. The exchange is stopped, so the
		/// next server call reconnects with the saved settings. The first save stores the new id
		/// and adds the account to Connection.Mail only when its owner is the current user.
		/// </summary>
		private void Save(Boolean validateEdit)
		{
			if (validateEdit)
			{
				ValidateEdit();
			}

			if (!IsModified && _id > 0)
			{
				return;
			}

			StopExchange();

			SelroLia.DOCs.Data.Mail.Account data = ToServerSettings();
			var result = RequestProcessor.Handle(Connection.MailServer.SaveAccount(data));
			CheckServerTypeChange();
			if (_id == 0)
			{
				_id = result.Value.Id;
				if (OwnerId == Connection.ClientView.UserId)
				{
					Connection.Mail.AddAccount(this);
				}
			}
			_isModified = false;
		}

		/// <summary>
		/// Same steps as Save, with the account saved asynchronously.
		/// </summary>
		private async Task SaveAsync(Boolean validateEdit)
		{
			if (validateEdit)
			{
				ValidateEdit();
			}

			if (!IsModified && _id > 0)
			{
				return;
			}

			StopExchange();

			SelroLia.DOCs.Data.Mail.Account data = ToServerSettings();
			var result = RequestProcessor.Handle(await Connection.MailServer.SaveAccountAsync(data).ConfigureAwait(false));
			CheckServerTypeChange();
			if (_id == 0)
			{
				_id = result.Value.Id;
				if (OwnerId == Connection.ClientView.UserId)
				{
					Connection.Mail.AddAccount(this);
				}
			}
			_isModified = false;
		}

		/// <summary>
		/// Изменение типа сервера хранения почтового аккаунта
		/// </summary>
		private void CheckServerTypeChange()
		{
			if (_saveOnServer != _oldSaveOnServer && _folders != null)
			{
				foreach (MailFolder folder in _folders)
				{
					folder.UnreadMessageCount = 0;
					folder.MessageCount = 0;
				}
				if (_saveOnServer)
				{
					SaveFolders(new ReadOnlyArray<MailFolder>(GetRootFolders().ToArray()));
				}
			}
			_oldSaveOnServer = _saveOnServer;
		}

		/// <summary>
		/// Subfolders are read before the folder is reset and saved again under a new id. They get
		/// that new Id as their parent before they are saved themselves in the recursive call.
		/// </summary>
		private void SaveFolders(IEnumerable<MailFolder> folders)
		{
			foreach (MailFolder folder in folders)
			{
				var subFolders = folder.GetSubfolders();
				_folders.Remove(folder);
				folder._id = 0;
				folder.IsModified = true;
				folder.Save(true);
				folder.ClearCache();
				foreach (var subFolder in subFolders)
				{
					subFolder._parentId = folder.Id;
				}

				SaveFolders(subFolders);
			}
		}

		/// <summary>
		/// Null name, email and user name become empty strings; the folder names are passed as they
		/// are.
		/// </summary>
		private Data.Mail.Account ToServerSettings()
		{
			return new SelroLia.DOCs.Data.Mail.Account
			{
				Key = new GuidKey { Id = _id, Guid = _guid },
				Name = _name ?? String.Empty,
				Email = _email ?? String.Empty,
				UserName = _userName ?? String.Empty,
				UserID = OwnerId,
				ParentID = ParentId,
				Settings = new IMapAccountSettings
				{
					IMap = Imap.ToServerSettings(),
					Smtp = Smtp.ToServerSettings(),
					InboxFolderName = InboxFolderName,
					DeletedFolderName = DeletedFolderName,
					SentFolderName = SentFolderName,
					DraftsFolderName = DraftsFolderName,
					SaveOnServer = SaveOnServer
				}
			};
		}

		/// <summary>
		/// Stops and releases the exchange; called before saving or deleting the account and on
		/// disposal.
		/// </summary>
		private void StopExchange()
		{
			if (_exchange != null)
			{
				_exchange.Stop();
				_exchange = null;
			}
		}

		/// <summary>
		/// The finalizer only stops the exchange; Dispose does the same, clears the watchers and
		/// suppresses finalization.
		/// </summary>
		~ImapAccount()
		{
			StopExchange();

		}

		public void Dispose()
		{
			_watchers = null;
			StopExchange();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Checks the EditEmailAccounts system right; when throwing, the message names the account
		/// by Name, or by Email when Name is empty.
		/// </summary>
		private Boolean ValidateEdit(Boolean throwOnError = true)
		{
			if (!AccessRights.IsCommandAllowed(Connection, Access.AccessType.System.EditEmailAccounts))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(String.Format(Strings.Messages.AdministratorsOnlyAccountEdit, String.IsNullOrEmpty(Name) ? Email : Name));
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the delegate on the thread pool through reflection, so par must match its
		/// parameters exactly. Reflection wraps exceptions in TargetInvocationException, so the
		/// inner exception is unwrapped and passed to ThrowException on the synchronization object:
		/// asynchronously when InvokeRequired, directly otherwise.
		/// </summary>
		private void DoAsync(Delegate @delegate, Object[] par, ISynchronizeInvoke synchronizationObject)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					@delegate.Method.Invoke(@delegate.Target, par);
				}
				catch (Exception e)
				{
					ISynchronizeInvoke synchronizeInvoke = (ISynchronizeInvoke)o;
					if (synchronizeInvoke.InvokeRequired)
					{
						synchronizeInvoke.BeginInvoke(new Action<Exception>(ThrowException), new Object[] { e.InnerException ?? e });
					}
					else
					{
						synchronizeInvoke.Invoke(new Action<Exception>(ThrowException), new Object[] { e.InnerException ?? e });
					}
				}
			}, synchronizationObject);
		}

		/// <summary>
		/// Rethrows on the synchronization object's thread as InvalidOperationException with the
		/// same message, keeping the inner exception when there is one.
		/// </summary>
		private void ThrowException(Exception e)
		{
			throw new InvalidOperationException(e.Message, e.InnerException != null ? e.InnerException : e);
		}

		/// <summary>
		/// In DOCs-server mode the file comes from the mail file server, and error code 16 is
		/// turned into FileNotFoundException. In local mode it is downloaded from IMAP by folder
		/// path and message UID, and errors or empty data give null.
		/// </summary>
		internal override Stream DownloadFile(FileAttachment attachment)
		{
			if (SaveOnServer)
			{
				DownloadFile resultData = new DownloadFile { FileId = attachment.Id, Parameters = Connection.ConnectionParameters.ToServerParameters(Connection) };
				return RequestProcessor.Handle(Connection.MailFileServer.DownloadFile(resultData), error =>
				{
					if (error.Code == 16)
					{
						throw new FileNotFoundException(Strings.Messages.FileNotLocatedOnServerError);
					}

					return false;
				}).Stream;
			}
			else
			{
				MailMessage message = attachment.Owner as MailMessage;
				if (message == null)
				{
					return null;
				}

				InitializeImap();

				String path = GetFolderPath(message.Folder);

				EmailErrorType serverErrorType = _exchange.DownloadFile(path, message.Uid, attachment.Id - 1, out Byte[] serverResult);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return null;
				}

				if (!serverResult.IsNullOrEmpty())
				{
					return new MemoryStream(serverResult);
				}

				return null;
			}
		}

		/// <summary>
		/// bodyType starts as the item's own type. In local mode the body is downloaded from IMAP,
		/// and an HTML body switches it to Html and turns the returned files into HTML image
		/// attachments. A non-message item or a server error gives null.
		/// </summary>
		internal override String DownloadBody(MailItem item, out MailBodyType bodyType, out HtmlImageAttachment[] htmlImages)
		{
			htmlImages = null;

			bodyType = item.BodyType;

			if (SaveOnServer)
			{
				return RequestProcessor.Handle(item.Account.Connection.MailServer.GetBody(item.GlobalId, item.ItemType)).Value ?? String.Empty;
			}
			else
			{
				MailMessage message = item as MailMessage;
				if (message == null)
				{
					return null;
				}

				InitializeImap();

				String path = GetFolderPath(message.Folder);

				String text;
				Boolean isHtml;
				SelroLia.DOCs.Data.Mail.FileAttachment[] resentFiles;
				EmailErrorType serverErrorType = _exchange.DownloadBody(path, message.Uid, out text, out isHtml, out resentFiles);
				
				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return null;
				}

				if(isHtml)
				{
					bodyType = MailBodyType.Html;
					if (resentFiles != null && resentFiles.Length > 0)
					{
						List<HtmlImageAttachment> images = new List<HtmlImageAttachment>(resentFiles.Length);
						foreach (SelroLia.DOCs.Data.Mail.FileAttachment resentFile in resentFiles)
						{
							images.Add(new HtmlImageAttachment(resentFile, true));
						}
						htmlImages = images.ToArray();
					}
				}

				return text;
			}
		}

		/// <summary>
		/// In local mode a file attachment is downloaded and copied into a new FileAttachment. A
		/// missing file and any non-file attachment give null.
		/// </summary>
		internal override Attachment OnForwardAttachment(Attachment attachment)
		{
			if (SaveOnServer) // Для писем на сервере, нет необходимости делать копии вложений
			{
				return attachment;
			}

			if (attachment is FileAttachment fileAttachment)
			{
				try
				{
                    fileAttachment.DownloadFile(); 
                    using (FileStream stream = File.OpenRead(fileAttachment.FilePath))
					{
						return new FileAttachment(fileAttachment.Name, stream);
					}
				}
				catch (FileNotFoundException)
				{ }
			}

			return null;
		}

		public override Boolean SetMessagesRead(IEnumerable<MailMessage> messages)
		{
			return SetMessagesReadDate(messages, DateTime.Now);
		}

		public override Boolean SetFolderRead(MailItemFolder mailItemFolder)
		{
			return mailItemFolder is MailFolder folder && SetMessagesRead(folder.GetMessages());
		}

		public override Boolean SetFolderUnread(MailItemFolder mailItemFolder)
		{
			return mailItemFolder is MailFolder folder && SetMessagesUnread(folder.GetMessages());
		}

		public override Boolean SetMessagesUnread(IEnumerable<MailMessage> messages)
		{
			return SetMessagesReadDate(messages, null);
		}

		/// <summary>
		/// Requires full message access. Only messages of this account whose ReadDate differs from
		/// the new value are sent, grouped per folder for the IMAP flag update. The first error
		/// returns false, and folders handled earlier stay changed. DOCs-server mode stores the
		/// dates on the server; local mode updates the messages and counts directly.
		/// </summary>
		private Boolean SetMessagesReadDate(IEnumerable<MailMessage> messages, DateTime? readDate)
		{
			if(MessagesAccess != MailMessagesAccess.All)
			{
				throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
			}
			InitializeImap();
			foreach (IGrouping<MailFolder, MailMessage> grouping in messages.Where(o => o.Account == this && o.ReadDate != readDate).GroupBy(m => m.Folder))
			{
				EmailErrorType serverErrorType = _exchange.SetMessageReadState(GetFolderPath(grouping.Key), grouping.Select(m => m.Uid).ToArray(), readDate != null);

				AnalyzeAndGenerateException(serverErrorType);

				if (serverErrorType != default)
				{
					return false;
				}

				if (SaveOnServer)
				{
					if (!MailMessage.SetReadDate(grouping, readDate))
					{
						return false;
					}
				}
				else
				{
					MailFolder.CountManager countManager = new MailFolder.CountManager();
					foreach(var message in grouping)
					{
						countManager.OnReadStateChanged(message);
						message.ReadDate = readDate;
					}

					countManager.UpdateCount();
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the first matching sort rule action whose target folder exists. A message not
		/// passed in is loaded from the DOCs server under _syncRoot and returned through the ref
		/// parameter. The move result is returned, and false means no rule moved the message.
		/// </summary>
		internal Boolean ApplyRules(SelroLia.DOCs.Data.Mail.MailMessage messageData, ref MailMessage message)
		{
			foreach (MailRule rule in Rules.Where(r => r.Id > 0 && r.RuleType == RuleType.Sort))
			{
				if (rule.Match(messageData) && rule.Actions != null)
				{
					foreach (SortRuleAction action in rule.Actions.OfType<SortRuleAction>())
					{
						MailFolder folder = FindFolder(action.FolderPath);
						if (folder != null)
						{
							if (message == null)
							{
								lock (_syncRoot)
								{
									var result = RequestProcessor.Handle(Connection.MailServer.GetMessage(messageData.Key.Id, messageData.FolderId, OwnerId, true));
									if (result.Value != null)
									{
										var messageFolder = Folders.Find(messageData.FolderId);
										if (messageFolder != null)
										{
											message = new MailMessage(messageFolder, result.Value);
										}
									}
								}
							}

							if (message != null)
							{
								return MoveMessagesTo(folder, new SingleItemList<MailMessage>(message));
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Adding the same watcher twice has no effect.
		/// </summary>
		public void RegisterWatcher(ImapAccountWatcher watcher)
		{
			lock (_lockObject)
			{
				if (_watchers == null)
				{
					_watchers = new List<ImapAccountWatcher>();
				}

				if (!_watchers.Contains(watcher))
				{
					_watchers.Add(watcher);
				}
			}
		}

		public void UnregisterWatcher(ImapAccountWatcher watcher)
		{
			lock (_lockObject)
			{
				if (_watchers == null)
				{
					return;
				}

				_watchers.Remove(watcher);
			}
		}

		private void RaiseCheckFMStart(MailFolder folder)
		{
			RaiseWatchers(watcher => watcher.CheckFolderMessagesStart(folder));
		}

		private void RaiseCheckFMStop(MailFolder folder)
		{
			RaiseWatchers(watcher => watcher.CheckFolderMessagesStop(folder));
		}

		private void RaiseCheckFMDeleteUnused(MailFolder folder, Int32[] uids)
		{
			if (_watchers.IsNullOrEmpty())
			{
				return;
			}
			RaiseWatchers(watcher => watcher.CheckFolderMessagesDeleteUnused(folder, uids));
		}

		private void RaiseCheckFMSyncUnread(MailFolder folder, Int32[] unreadUids, bool alreadyUpdated)
		{
			RaiseWatchers(watcher => watcher.CheckFolderMessagesSyncUnread(folder, new MailReadDateUpdateProvider(unreadUids, alreadyUpdated)));
		}

		private void RaiseCheckFMStartLoad(MailFolder folder, Int32 allMessagesCount)
		{
			RaiseWatchers(watcher => watcher.CheckFolderMessagesStartLoad(folder, allMessagesCount));
		}

		private void RaiseFoldersChecked()
		{
			RaiseWatchers(watcher => watcher.FoldersChecked(this));
		}

		private void RaiseLoginStatusChanged()
		{
			RaiseWatchers(watcher => watcher.LoginStatusChanged(this));
		}

		/// <summary>
		/// Watchers are copied under the lock and called outside it, so a callback may register or
		/// unregister watchers. An exception from one watcher stops the remaining ones.
		/// </summary>
		private void RaiseWatchers(Action<ImapAccountWatcher> action)
		{
			List<ImapAccountWatcher> watchers = null;
			lock (_lockObject)
			{
				if (_watchers.IsNullOrEmpty())
				{
					return;
				}

				watchers = _watchers.ToList();
			}

			watchers.ForEach(x =>
			{
				action.Invoke(x);
			});
		}

		/// <summary>
		/// Name tree of the server folder paths. Id is used only by
		/// LoadFoldersWithoutSavingOnServer to give children their parent id.
		/// </summary>
		private class FoldersTree
		{
			public FoldersTree()
			{
				Folders = new List<Folder>();
			}

			public List<Folder> Folders { get; private set; }

			[System.Diagnostics.DebuggerDisplay("Name")]
			public class Folder
			{
				public Folder()
				{
					Chidren = new List<Folder>();
				}

				public string Name { get; set; }
				public List<Folder> Chidren { get; private set; }
				public Int32 Id { get; set; }
			}
		}
	}
}
