/*
 * Maps mail access enums between the model and server data layers, and manages the per-user access
 * entries of either a mail account or a user's mailbox. MailAccessManager loads entries from the
 * server on first use and wraps each server record as a model entry. It tracks entries created in
 * this session through IsAdded, changed ones through IsModified, and removed loaded ones in a
 * separate deleted list. Save or SaveAsync then sends only those entries to the server.
 * MailAccessInfo holds the owner, account and user-object ids that the concrete entries share, and
 * looks up the user object on demand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;

#nullable disable

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Each mapping pairs enum values by name, one to one. Any value without an arm throws
	/// NotImplementedException, so a member added to either enum needs a matching arm in both
	/// directions.
	/// </summary>
	internal static class MailAccessExtensions
	{
		public static Data.Mail.MailMessagesAccess ToServer(this Model.Mail.MailMessagesAccess access) => access switch
		{
			Model.Mail.MailMessagesAccess.Read => Data.Mail.MailMessagesAccess.Read,
			Model.Mail.MailMessagesAccess.ReadReply => Data.Mail.MailMessagesAccess.ReadReply,
			Model.Mail.MailMessagesAccess.All => Data.Mail.MailMessagesAccess.All,
			Model.Mail.MailMessagesAccess.Forbidden => Data.Mail.MailMessagesAccess.Forbidden,
			_ => throw new NotImplementedException("Unknown MailMessagesAccess"),
		};

		public static Model.Mail.MailMessagesAccess ToModel(this Data.Mail.MailMessagesAccess access) => access switch
		{
			Data.Mail.MailMessagesAccess.Read => Model.Mail.MailMessagesAccess.Read,
			Data.Mail.MailMessagesAccess.ReadReply => Model.Mail.MailMessagesAccess.ReadReply,
			Data.Mail.MailMessagesAccess.All => Model.Mail.MailMessagesAccess.All,
			Data.Mail.MailMessagesAccess.Forbidden => Model.Mail.MailMessagesAccess.Forbidden,
			_ => throw new NotImplementedException("Unknown MailMessagesAccess"),
		};

		public static Data.Mail.MailTasksAccess ToServer(this Model.Mail.MailTasksAccess access) => access switch
		{
			Model.Mail.MailTasksAccess.Read => Data.Mail.MailTasksAccess.Read,
			Model.Mail.MailTasksAccess.ReadExecute => Data.Mail.MailTasksAccess.ReadExecute,
			Model.Mail.MailTasksAccess.All => Data.Mail.MailTasksAccess.All,
			Model.Mail.MailTasksAccess.Forbidden => Data.Mail.MailTasksAccess.Forbidden,
			_ => throw new NotImplementedException("Unknown MailTasksAccess"),
		};

		public static Model.Mail.MailTasksAccess ToModel(this Data.Mail.MailTasksAccess access) => access switch
		{
			Data.Mail.MailTasksAccess.Read => Model.Mail.MailTasksAccess.Read,
			Data.Mail.MailTasksAccess.ReadExecute => Model.Mail.MailTasksAccess.ReadExecute,
			Data.Mail.MailTasksAccess.All => Model.Mail.MailTasksAccess.All,
			Data.Mail.MailTasksAccess.Forbidden => Model.Mail.MailTasksAccess.Forbidden,
			_ => throw new NotImplementedException("Unknown MailTasksAccess"),
		};

		public static Data.Mail.MailAccessType ToServer(this Model.Mail.MailAccessType accessType) => accessType switch
		{
			Model.Mail.MailAccessType.Messages => Data.Mail.MailAccessType.Messages,
			Model.Mail.MailAccessType.Tasks => Data.Mail.MailAccessType.Tasks,
			_ => throw new NotImplementedException("Unknown MailAccessType"),
		};

		public static Model.Mail.MailAccessType ToModel(this Data.Mail.MailAccessType access) => access switch
		{
			Data.Mail.MailAccessType.Messages => Model.Mail.MailAccessType.Messages,
			Data.Mail.MailAccessType.Tasks => Model.Mail.MailAccessType.Tasks,
			_ => throw new NotImplementedException("Unknown MailAccessType"),
		};
	}

	public abstract class MailAccessInfo
	{
		public abstract MailAccessType AccessType { get; }

		public abstract SelroLia.DOCs.Data.Mail.MailAccessInfo ToServer();

		/// <summary>
		/// Used for entries created in this session. Ids are null when owner or account is null,
		/// and the connection comes from the owner first, then from the account. UserObjectId
		/// starts at -1, which differs from 0 and from any id SetAccess assigns, so that assignment
		/// always passes the change check and marks the entry modified.
		/// </summary>
		internal MailAccessInfo(References.Users.User owner, Account account)
		{
			_ownerId = owner?.Id;
			_accountId = account?.Id;

			if (owner != null)
			{
				Connection = owner.Reference.Connection;
			}
			else if (account != null)
			{
				Connection = account.Connection;
			}

			_userObjectId = -1;
		}

		/// <summary>
		/// Wraps a record loaded from the server. Neither IsAdded nor IsModified is set, so an
		/// untouched loaded entry is left out of the save payload.
		/// </summary>
		internal MailAccessInfo(ServerConnection connection, SelroLia.DOCs.Data.Mail.MailAccessInfo info)
		{
			_ownerId = info.OwnerId;
			_accountId = info.AccountId;
			_userObjectId = info.UserObjectId;

			Connection = connection;
		}

		internal ServerConnection Connection { get; private set; }

		internal bool IsAdded { get; set; }

		public int? AccountId => _accountId;

		public int? OwnerId => _ownerId;

		public int UserObjectId
		{
			get => _userObjectId;
			// Marks the entry modified only on a real change; assigning the current value leaves
			// IsModified as it was.
			set
			{
				if (_userObjectId == value)
				{
					return;
				}

				_userObjectId = value;
				SetModified();
			}
		}

		public Model.References.Users.UserReferenceObject UserObject
		{
			get
			{
				// Id 0 means no user object; SetAccess stores 0 when it is given a null user.
				if (_userObjectId == 0)
				{
					return null;
				}

				// The cached object is fetched again when nothing is cached yet or the cached one
				// reports IsNotActual.
				if (_userObject == null || _userObject.IsNotActual)
				{
					_userObject = Connection.References.Users.Find(_userObjectId);
				}

				return _userObject;
			}
		}

		public bool IsModified => _isModified;

		protected void SetModified()
		{
			_isModified = true;
		}

		private int _userObjectId;
		private bool _isModified;
		private int? _ownerId;
		private int? _accountId;

		private Model.References.Users.UserReferenceObject _userObject;
	}

	public class MailAccessManager : System.Collections.Generic.IEnumerable<MailAccessInfo>
	{
		/// <summary>
		/// Each factory sets exactly one of account or owner and passes null for the other; that
		/// pair, with the access type, selects what the server loads.
		/// </summary>
		private MailAccessManager(ServerConnection connection, MailAccessType accessType, Account account, References.Users.User owner)
		{
			_account = account;
			_owner = owner;
			_accessType = accessType;

			_connection = connection;
		}

		/// <summary>
		/// The caller chooses the access type, and the user's connection is used for all server
		/// calls.
		/// </summary>
		public static MailAccessManager GetManager(References.Users.User user, MailAccessType accessType)
		{
			if (user == null)
			{
				throw new NullReferenceException("User");
			}

			return new MailAccessManager(user.Reference.Connection, accessType, null, user);
		}

		/// <summary>
		/// Account managers always handle the Messages access type.
		/// </summary>
		public static MailAccessManager GetManager(Account account)
		{
			if (account == null)
			{
				throw new NullReferenceException("Account");
			}

			return new MailAccessManager(account.Connection, MailAccessType.Messages, account, null);
		}

		internal System.Collections.Generic.List<MailAccessInfo> Accesses
		{
			get
			{
				// Loads synchronously on first read, so enumerating, setting, removing or saving
				// can trigger a server call.
				if (_accesses == null)
				{
					LoadAccess();
				}

				return _accesses;
			}
		}

		public Account Account => _account;

		public Model.References.Users.User Owner => _owner;

		public MailAccessType AccessType => _accessType;

		public ServerConnection Connection => _connection;

		public void SetMessagesAccess(Model.References.Users.UserReferenceObject userObject, MailMessagesAccess access)
		{
			// The access is applied only if the returned entry is a messages entry. If this user
			// already has a tasks entry, SetAccess returns it unchanged and nothing is set.
			if (SetAccess(userObject, MailAccessType.Messages) is MailMessagesAccessInfo accessInfo)
			{
				accessInfo.Access = access;
			}
		}

		public void SetTasksAccess(Model.References.Users.UserReferenceObject userObject, MailTasksAccess access)
		{
			if (SetAccess(userObject, MailAccessType.Tasks) is MailTasksAccessInfo accessInfo)
			{
				accessInfo.Access = access;
			}
		}

		/// <summary>
		/// Looks the user up by id, with null treated as 0. An existing entry is returned whatever
		/// its type. Otherwise an entry removed in this session is restored, and failing that a new
		/// entry is created with IsAdded set.
		/// </summary>
		private MailAccessInfo SetAccess(SelroLia.DOCs.Model.References.Users.UserReferenceObject userObject, MailAccessType accessType)
		{
			MailAccessInfo accessInfo = Accesses.FirstOrDefault(a => a.UserObjectId == (userObject == null ? 0 : userObject.SystemFields.Id));

			if (accessInfo == null)
			{
				// Re-adding a user removed in this session restores the old entry instead of
				// creating a new one. It returns the restored entry, so callers apply the
				// requested access to it.
				if (_deleted != null)
				{
					accessInfo = _deleted.FirstOrDefault(a => a.UserObjectId == (userObject == null ? 0 : userObject.SystemFields.Id));

					if (accessInfo != null)
					{
						Accesses.Add(accessInfo);
						// Taking it off the deleted list means the next save no longer sends it as
						// a deletion.
						_deleted.Remove(accessInfo);

						return accessInfo;
					}
				}

				accessInfo = CreateAccessInfo(accessType);
				accessInfo.UserObjectId = userObject == null ? 0 : userObject.SystemFields.Id;

				Accesses.Add(accessInfo);

				return accessInfo;
			}

			return accessInfo;
		}

		/// <summary>
		/// New entries are marked IsAdded, so the save payload flags them as additions.
		/// </summary>
		private MailAccessInfo CreateAccessInfo(MailAccessType accessType)
		{
			switch (accessType)
			{
				case MailAccessType.Messages:
					return new MailMessagesAccessInfo(_owner, _account)
					{
						IsAdded = true
					};

				case MailAccessType.Tasks:
					return new MailTasksAccessInfo(_owner, _account)
					{
						IsAdded = true
					};

				default:
					throw new NotImplementedException("MailAccessType");
			}
		}

		public void RemoveAccess(Model.References.Users.UserReferenceObject userObject)
		{
			MailAccessInfo accessInfo = Accesses.FirstOrDefault(a => a.UserObjectId == (userObject == null ? 0 : userObject.SystemFields.Id));

			if (accessInfo == null)
			{
				return;
			}

			Accesses.Remove(accessInfo);

			// Entries created in this session were never on the server, so they are just dropped
			// and nothing is sent for them.
			if (accessInfo.IsAdded)
			{
				return;
			}

			// The deleted list is created on the first removal of a loaded entry, and the Contains
			// check keeps it free of duplicates.
			if (_deleted == null)
			{
				_deleted = new System.Collections.Generic.List<MailAccessInfo>(1)
				{
					accessInfo
				};
			}
			else
			{
				if (!_deleted.Contains(accessInfo))
				{
					_deleted.Add(accessInfo);
				}
			}
		}

		public void Save()
		{
			System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo> data = GetDataToSave();
			// The payload is built before the request, so the administrator check throws before
			// any server call.
			RequestProcessor.Handle(_connection.MailServer.SaveAccess(data), null);
		}

		public async Task SaveAsync()
		{
			System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo> data = GetDataToSave();
			RequestProcessor.Handle(await _connection.MailServer.SaveAccessAsync(data).ConfigureAwait(false), null);
		}

		public System.Collections.Generic.IEnumerator<MailAccessInfo> GetEnumerator()
		{
			return Accesses.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Accesses.GetEnumerator();
		}

		public async Task<System.Collections.Generic.List<MailAccessInfo>> LoadAccessesAsync()
		{
			// Returns the list already loaded, whether it came from here or from the lazy Accesses
			// getter, without another server call.
			if (_accesses != null)
			{
				return _accesses;
			}

			var objects = RequestProcessor.Handle(await _connection.MailServer.GetAccessAsync(_account?.Id, _owner?.Id, _accessType.ToServer()).ConfigureAwait(false), null).Objects;
			FillAccesses(objects);

			return _accesses;
		}

		private void LoadAccess()
		{
			if (_accesses != null)
			{
				return;
			}

			// The synchronous twin of LoadAccessesAsync, sending the same account id, owner id and
			// access type filter.
			var objects = RequestProcessor.Handle(_connection.MailServer.GetAccess(_account?.Id, _owner?.Id, _accessType.ToServer()), null).Objects;
			FillAccesses(objects);
		}

		private void FillAccesses(System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo> collection)
		{
			// Replaces the list each time it is called. A null collection leaves it empty, and
			// records of any other access type are skipped.
			_accesses = new System.Collections.Generic.List<MailAccessInfo>();

			if (collection != null)
			{
				foreach (SelroLia.DOCs.Data.Mail.MailAccessInfo data in collection)
				{
					switch (data.AccessType)
					{
						case SelroLia.DOCs.Data.Mail.MailAccessType.Messages:
							// The as cast gives null when a record is not the matching subtype,
							// and that null is passed to the entry constructor.
							_accesses.Add(new MailMessagesAccessInfo(_connection, data as SelroLia.DOCs.Data.Mail.MailMessagesAccessInfo));
							break;

						case SelroLia.DOCs.Data.Mail.MailAccessType.Tasks:
							_accesses.Add(new MailTasksAccessInfo(_connection, data as SelroLia.DOCs.Data.Mail.MailTasksAccessInfo));
							break;
					}
				}
			}
		}

		private System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo> GetDataToSave()
		{
			// Only an administrator connection may save; anyone else gets
			// InvalidOperationException.
			if (!_connection.IsAdministrator)
			{
				throw new InvalidOperationException("Only administrators can change mail access");
			}

			System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo> result = new System.Collections.Generic.List<SelroLia.DOCs.Data.Mail.MailAccessInfo>();

			// Reads through Accesses, so the list loads first if nothing has loaded it yet.
			foreach (MailAccessInfo accessInfo in Accesses.Where(a => a.IsModified || a.IsAdded))
			{
				SelroLia.DOCs.Data.Mail.MailAccessInfo accessInfoData = accessInfo.ToServer();
				// New entries carry the added flag; modified loaded entries go with it false, so
				// the server treats them as updates.
				accessInfoData.Addedd = accessInfo.IsAdded;
				result.Add(accessInfoData);
			}

			if (_deleted != null)
			{
				// Deletions are appended after the additions and updates, each flagged Deleted.
				foreach (MailAccessInfo accessInfo in _deleted)
				{
					SelroLia.DOCs.Data.Mail.MailAccessInfo accessInfoData = accessInfo.ToServer();
					accessInfoData.Deleted = true;
					result.Add(accessInfoData);
				}
			}

			return result;
		}

		private Account _account;
		private References.Users.User _owner;
		private System.Collections.Generic.List<MailAccessInfo> _accesses;
		/// <summary>
		/// Loaded entries removed in this session; null until the first such removal.
		/// </summary>
		private System.Collections.Generic.List<MailAccessInfo> _deleted;
		private MailAccessType _accessType;
		private ServerConnection _connection;
	}
}
