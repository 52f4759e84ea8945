/*
 * Holds a mail account template with a name, email, user name, IMAP and SMTP settings and three
 * flags. The flags choose whether child accounts copy the template's user name, email and login or
 * take them from their owner. Settings are stored through the connection's mail server. The first
 * successful save takes the server Id and registers the template with the connection's mail
 * collection, and Delete undoes both. Child ImapAccount objects load lazily by Id into one cached
 * list that AddUser, AddUserAsync and RemoveUserAccount change in place, and setters and the add,
 * remove, save and delete methods check ValidateEdit first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
    public class ImapAccountTemplate
    {
        /// <summary>
        /// Cached child accounts, null until the Accounts property or GetAccountsAsync first loads
        /// them, then reused and edited in place.
        /// </summary>
        private List<ImapAccount> _accounts;
        private Guid _guid;
        private int _parentId;
        /// <summary>
        /// Server Id, where 0 means not yet saved or already deleted; it chooses between create and
        /// update in Save and decides whether child accounts are queried at all.
        /// </summary>
        private int _id;
        private string _name;
        /// <summary>
        /// Server data received by the internal constructor; only SetServersSettings reads it.
        /// </summary>
        private Data.Mail.Account _data;
        private Smtp _smtp;
        private IMap _imap;
        /// <summary>
        /// Tracks changes to this object's own fields only; IsModified also adds in the IMAP and
        /// SMTP objects' flags.
        /// </summary>
        private bool _isModified;
        private string _email;
        private string _userName;
        private ServerConnection _connection;
        private bool _copyAccountUserName;
        private bool _copyAccountEmail;
        private bool _copyAccountLogin;

        #region Конструкторы

        public ImapAccountTemplate(ServerConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            _connection = connection;
            // A new template gets a fresh Guid here, and with Id 0 it forms the key
            // ToServerSettings sends on the first save.
            _guid = Guid.NewGuid();

            _smtp = new Smtp();
            // New templates default to asking for the IMAP password, and CopyToAccount passes this
            // AskPassword value to each child.
            _imap = new IMap { AskPassword = true };
        }

        /// <summary>
        /// Builds a template from server data, so data must not be null. The CopyAccount flags are
        /// read into the fields directly, so no administrator check runs here.
        /// </summary>
        internal ImapAccountTemplate(ServerConnection connection, Data.Mail.Account data)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            _connection = connection;
            _data = data;

            // This runs before the fields are read from data. Its CopyAccount assignments set the
            // fields directly, so a freshly loaded template is not marked modified.
            SetServersSettings();

            // The key and text fields are taken as stored, so a later Save sends them back under
            // the same Guid and Id.
            _guid = data.Key.Guid;
            _id = data.Key.Id;
            _name = data.Name;
            _email = data.Email;
            _userName = data.UserName;
            _parentId = data.ParentID;
        }

        #endregion

        #region Свойства

        public ServerConnection Connection
        {
            get { return _connection; }
        }

        #region CopyAccount... свойства

        public bool CopyAccountUserName
        {
            get
            {
                return _copyAccountUserName;
            }

            set
            {
                // The administrator check runs before the equality test, so a non-administrator
                // gets an exception even when assigning the current value; the other setters
                // follow the same order.
                ValidateEdit();

                // Assigning the same value returns early, so it does not mark the template
                // modified.
                if (_copyAccountUserName == value)
                    return;

                _copyAccountUserName = value;

                SetModified();
            }
        }

        public bool CopyAccountEmail
        {
            get
            {
                return _copyAccountEmail;
            }

            set
            {
                ValidateEdit();

                if (_copyAccountEmail == value)
                    return;

                _copyAccountEmail = value;

                SetModified();
            }
        }

        public bool CopyAccountLogin
        {
            get
            {
                return _copyAccountLogin;
            }

            set
            {
                ValidateEdit();

                if (_copyAccountLogin == value)
                    return;

                _copyAccountLogin = value;

                SetModified();
            }
        }

        #endregion

        public Smtp Smtp
        {
            get { return _smtp; }
        }

        public IMap Imap
        {
            get { return _imap; }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                ValidateEdit();
                if (_email == value)
                    return;

                _email = value;

                SetModified();
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                ValidateEdit();
                if (_userName == value)
                    return;

                _userName = value;

                SetModified();
            }
        }

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                ValidateEdit();

                if (_name == value)
                    return;

                _name = value;

                SetModified();
            }
        }

        public bool IsModified
        {
            // True when the template's own fields changed or the IMAP or SMTP settings report a
            // change; Save uses it to skip needless updates.
            get { return _isModified || Smtp.IsModified || Imap.IsModified; }
        }

        /// <summary>
        /// Синхронное получение списка дочерних аккаунтов
        ///
        /// Синхронное использование может привести к задержкам работы приложения(блокировке UI при запуске).
        /// Для асинхронных запросов следует использовать метод <see cref="GetAccountsAsync"/>
        /// </summary>
        public ReadOnlyCollection<ImapAccount> Accounts
        {
            get
            {
                // Loaded once and cached; an unsaved template with Id 0 gets an empty list without
                // any server request.
                if (_accounts == null)
                {
                    var accounts = new List<ImapAccount>();
                    if (Id > 0)
                        accounts.AddRange(GetDependentAccounts().Select(a => new ImapAccount(_connection, a)));
                    _accounts = accounts;
                }

                // AsReadOnly wraps the cached list itself, so callers holding it see later
                // additions and removals made through AddUser and RemoveUserAccount.
                return _accounts.AsReadOnly();
            }
        }

        public async Task<ReadOnlyCollection<ImapAccount>> GetAccountsAsync()
        {
            if (_accounts == null)
            {
                var accounts = new List<ImapAccount>();
                if (Id > 0)
                {
                    var result = await Connection.MailServer.GetDependentAccountsAsync(Id).ConfigureAwait(false);

                    accounts.AddRange(result.Objects.Select(a => new ImapAccount(_connection, a)));
                }
                // Another call may have filled the cache while this one awaited the server;
                // keeping the existing list makes every caller share the first one stored.
                _accounts = _accounts ?? accounts;
            }

            return _accounts.AsReadOnly();
        }

        /// <summary>
        /// Applies the template's current settings to every cached child through CopyToAccount; the
        /// children change only in memory, since this method saves none of them.
        /// </summary>
        public void CopyToAccounts()
        {
            foreach (var account in Accounts)
            {
                CopyToAccount(account);
            }
        }

        #endregion

        #region Публичные методы

        /// <summary>
        /// Синхронное использование может привести к задержкам работы приложения(блокировке UI при запуске).
        /// Для асинхронных запросов следует использовать аналогичный метод с суффексом <see cref="AddUserAsync"/>
        /// </summary>
        public ImapAccount AddUser(User user)
        {
            ValidateEdit();

            if (user == null)
                return null;

            // Enumerating Accounts also loads the cache, so _accounts is not null when the new
            // account is added below; a user who already owns a child account yields null instead
            // of a duplicate.
            foreach (var account in Accounts)
            {
                if (account.OwnerId == user.SystemFields.Id)
                    return null;
            }

            var result = new ImapAccount(Connection);
            result._parentId = Id;
            result.OwnerId = user.Id;

            CopyToAccount(result);

            // The account is saved before it joins the cached list, so a failing save leaves the
            // list unchanged.
            result.Save();

            _accounts.Add(result);

            return result;
        }

        public async Task<ImapAccount> AddUserAsync(User user)
        {
            ValidateEdit();

            if (user == null)
                return null;

            // The duplicate check reads the synchronous Accounts property, so on first use it
            // loads the children with a blocking request.
            foreach (var account in Accounts)
            {
                if (account.OwnerId == user.SystemFields.Id)
                    return null;
            }

            var result = new ImapAccount(Connection);
            result._parentId = Id;
            result.OwnerId = user.Id;

            CopyToAccount(result);

            await result.SaveAsync().ConfigureAwait(false);

            _accounts.Add(result);

            return result;
        }

        #region Internal

        /// <summary>
        /// Each CopyAccount flag picks either the template value or the owner's own value: with
        /// CopyAccountEmail false, the child gets account.Owner.Email instead of Email. The IMAP
        /// password comes from the template's stored password field, and the SMTP part copies
        /// server, port, SSL and authentication options.
        /// </summary>
        private void CopyToAccount(ImapAccount account)
        {
            account.SetName(Name);

            account.UserName = CopyAccountUserName ? UserName : account.Owner.FullName;
            account.Email = CopyAccountEmail ? Email : account.Owner.Email;

            account.Imap.ServerName = Imap.ServerName;
            account.Imap.Login = CopyAccountLogin ? Imap.Login : account.Owner.Login;

            account.Imap.SetPassword(Imap._password);
            account.Imap.AskPassword = Imap.AskPassword;
            account.Imap.Port = Imap.Port;
            account.Imap.SSLMode = Imap.SSLMode;

            account.Smtp.ServerName = Smtp.ServerName;
            account.Smtp.Port = Smtp.Port;
            account.Smtp.UseSSL = Smtp.UseSSL;
            account.Smtp.UseAuthentication = Smtp.UseAuthentication;
            account.Smtp.AuthenticationType = Smtp.AuthenticationType;
            account.Smtp.AuthenticationAsIncomingMail = Smtp.AuthenticationAsIncomingMail;
            account.Smtp.AskPassword = Smtp.AskPassword;
        }

        public bool RemoveUserAccount(ImapAccount account)
        {
            ValidateEdit();

            // Returns false with no server call for null, for an account whose parent is another
            // template, or for one missing from the cached list.
            if (account == null || account.ParentId != Id || !Accounts.Contains(account))
                return false;

            // Deleting before removing means the list keeps the account if Delete throws.
            account.Delete();
            _accounts.Remove(account);

            return true;
        }

        #endregion

        /// <summary>
        /// Синхронное использование может привести к задержкам работы приложения(блокировке UI при запуске).
        /// Для асинхронных запросов следует использовать метод <see cref="SaveAsync"/>
        /// </summary>
        public void Save()
        {
            ValidateEdit();

            // An unsaved template is always sent, even when unchanged, so the first Save creates
            // it; a stored one is skipped when nothing changed.
            if (!IsModified && _id > 0)
                return;

            var data = ToServerSettings();
            var result = Internal.Connection.RequestProcessor.Handle(Connection.MailServer.SaveAccount(data));
            // Only the first save takes the Id from the server reply and registers this template
            // with the connection's mail collection; later saves send the existing key.
            if (_id == 0)
            {
                _id = result.Value.Id;
                Connection.Mail.AddAccountTemplate(this);
            }

            // Only this object's own flag is reset here.
            _isModified = false;
        }

        public async Task SaveAsync()
        {
            ValidateEdit();

            if (!IsModified && _id > 0)
                return;

            var data = ToServerSettings();
            // Same flow as Save, with the server call awaited.
            var result = Internal.Connection.RequestProcessor.Handle(await Connection.MailServer.SaveAccountAsync(data).ConfigureAwait(false));
            if (_id == 0)
            {
                _id = result.Value.Id;
                Connection.Mail.AddAccountTemplate(this);
            }

            _isModified = false;
        }

        public bool Delete()
        {
            ValidateEdit();

            // A template never saved, or already deleted, has Id 0 and cannot be deleted.
            if (_id == 0) throw new InvalidOperationException(String.Format(Messages.AccountNotExistsOrDeleted, this));

            var result = Internal.Connection.RequestProcessor.Handle(Connection.MailServer.DeleteAccount(new GuidKey(_id, _guid)));
            // On success the Id returns to 0 and the template leaves the connection's mail
            // collection, so a later Save would send it as new under the same Guid.
            if (result.Value)
            {
                _id = 0;
                Connection.Mail.RemoveAccountTemplate(this);
            }

            return result.Value;
        }

        #endregion

        #region Внутренние методы

        private Data.Mail.Account ToServerSettings()
        {
            // Null text fields are sent as empty strings; for an unsaved template the key carries
            // Id 0 and the Guid from the constructor.
            return new Data.Mail.Account
            {
                Key = new GuidKey { Id = _id, Guid = _guid },
                Name = _name ?? String.Empty,
                Email = _email ?? String.Empty,
                UserName = _userName ?? String.Empty,
                Settings = new IMapAccountSettings
                {
                    IMap = Imap.ToServerSettings(),
                    Smtp = Smtp.ToServerSettings(),
                    CopyAccountUserName = CopyAccountUserName,
                    CopyAccountEmail = CopyAccountEmail,
                    CopyAccountLogin = CopyAccountLogin
                }
            };
        }

        private List<Data.Mail.Account> GetDependentAccounts()
        {
            // Blocking request for the children of this template's Id, used by the Accounts
            // property.
            return Internal.Connection.RequestProcessor.Handle(Connection.MailServer.GetDependentAccounts(Id)).Objects;
        }

        /// <summary>
        /// Builds the IMAP and SMTP objects from the stored server settings; without data, default
        /// objects are created and the CopyAccount flags stay false.
        /// </summary>
        private void SetServersSettings()
        {
            if (_data != null)
            {
                _imap = new IMap(_data.Settings.IMap);
                _smtp = new Smtp(_data.Settings.Smtp);

                _copyAccountUserName = _data.Settings.CopyAccountUserName;
                _copyAccountEmail = _data.Settings.CopyAccountEmail;
                _copyAccountLogin = _data.Settings.CopyAccountLogin;
            }
            else
            {
                _imap = new IMap();
                _smtp = new Smtp();
            }
        }

        private void SetModified()
        {
            _isModified = true;
        }

        private void ValidateEdit()
        {
            // Every edit path relies on this check of the connection's administrator right.
            if (!_connection.IsAdministrator)
                throw new InvalidOperationException(Messages.AdministatorsOnlyAccountChange);
        }

        #endregion
    }
}
