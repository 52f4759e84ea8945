using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
    public class MailFolder : MailItemFolder
    {
        #region Поля

        internal int _parentId;
        private int _unreadMessageCount;
        private int _messageCount;
        private List<MailMessage> _messages;

        private readonly object _syncRoot = new object();

        #endregion

        #region Конструкторы

        internal MailFolder(Account account, string name)
            : base(account, name)
        {
        }

        /// <summary>
        /// The parent is validated in the base-constructor argument, so a null or unsaved parent
        /// throws before the base runs; the Id read below is then safe.
        /// </summary>
        public MailFolder(MailFolder parentFolder)
            : base(ValidateParentFolder(parentFolder), GenerateNewName(parentFolder))
        {
            // The new folder takes the parent's Id; an unsaved parent would have Id 0 and read as
            // "no parent", which is why validation rejects it.
            _parentId = parentFolder.Id;
        }

        internal MailFolder(Account account, SelroLia.DOCs.Data.Mail.MailFolder folderData)
            : base(account, folderData)
        {
        }

        private static Account ValidateParentFolder(MailFolder parentFolder)
        {
            if (parentFolder == null)
            {
                throw new ArgumentNullException(nameof(parentFolder));
            }
            if (parentFolder.Id == 0)
            {
                throw new ArgumentException(String.Format(Strings.Messages.FolderNotExistOrDeletedError, parentFolder), nameof(parentFolder));
            }

            return parentFolder.Account;
        }

        /// <summary>
        /// Picks the first free name among the parent's subfolders: with "New Folder" and "New
        /// Folder [1]" taken, the result is "New Folder [2]". The comparison is case-sensitive.
        /// </summary>
        private static String GenerateNewName(MailFolder parentFolder)
        {
            var newName = Strings.Texts.NewFolder;
            if (parentFolder == null)
            {
                return newName;
            }
            HashSet<String> folderNames = new HashSet<String>(parentFolder.GetSubfolders().Select(f => f.Name));

            Int32 index = 1;
            while (folderNames.Contains(newName))
            {
                newName = String.Format("{0} [{1}]", Strings.Texts.NewFolder, index++);
            }

            return newName;
        }

        #endregion
        
        internal override void Refresh(SelroLia.DOCs.Data.Mail.MailFolder folderData)
        {
            base.Refresh(folderData);

            _parentId = folderData.ParentId;
            _messageCount = folderData.MessageCount;
            _unreadMessageCount = folderData.UnreadMessageCount;
        }

        #region Свойства

        public Int32 MessageCount
        {
            get
            {
                return _messageCount;
            }
            internal set
            {
                // Only the compare and store are locked; the event is raised outside the lock so
                // handlers cannot deadlock against another setter, and it fires only when the
                // value actually changes.
                lock (_syncRoot)
                {
                    if (_messageCount == value)
                        return;

                    _messageCount = value;
                }

                if (MessageCountChanged != null)
                    MessageCountChanged(this);
            }
        }

        public Int32 UnreadMessageCount
        {
            get
            {
                return _unreadMessageCount;
            }
            internal set
            {
                lock (_syncRoot)
                {
                    if (_unreadMessageCount == value)
                        return;

                    _unreadMessageCount = value;
                }
                if (UnreadMessageCountChanged != null)
                    UnreadMessageCountChanged(this);
            }
        }

        #endregion

        #region События

        public event MessageCountChangedHandler MessageCountChanged;
        public event FolderMovedHandler Moved;
        public event MessageCountChangedHandler UnreadMessageCountChanged;

        #endregion

        #region Методы 
        
        public virtual MailFolderType Type
        {
            get
            {
                return Account.GetFolderType(this);
            }
        }

        internal override System.Drawing.Icon GetSystemIcon()
        {
            switch (Type)
            {
                case MailFolderType.Inbox:
                    return Resources.Icons.Icons.Inbox;

                case MailFolderType.SentItems:
                    return Resources.Icons.Icons.Outbox;

                case MailFolderType.DeletedItems:
                    return Resources.Icons.Icons.RecycleBin;

                case MailFolderType.Drafts:
                    return Resources.Icons.Icons.Drafts;

                default:
                    return base.GetSystemIcon();
            }
        }

        internal override byte[] GetSystemSvgIcon()
        {
            switch (Type)
            {
                case MailFolderType.Inbox:
                    return Resources.Icons.Icons.Inbox_small;

                case MailFolderType.SentItems:
                    return Resources.Icons.Icons.Sent_small;

                case MailFolderType.DeletedItems:
                    return Resources.Icons.Icons.Deleted_small;

                case MailFolderType.Drafts:
                    return Resources.Icons.Icons.Drafts_small;

                case MailFolderType.Outbox:
                    return Resources.Icons.Icons.Outbox_small;

                default:
                    return base.GetSystemSvgIcon();
            }
        }

        internal override System.Drawing.Icon GetDefaultIcon()
        {
            return Resources.Icons.Icons.FolderClosed;
        }
        
        public MailFolder GetParent()
        {
            // Zero or a negative parent Id means a top-level folder, so there is no parent to look
            // up.
            if (_parentId <= 0)
            {
                return null;
            }

            return Account.Folders.Find(_parentId);
        }

        public List<MailFolder> GetSubfolders()
        {
            // Subfolders come from the account's flat folder list filtered by parent Id; the tree
            // is not stored in the folders themselves.
            var result = Account.Folders.Where(f => f._parentId == Id).ToList();
            SortSubfolders(result);
            return result;
        }

        public async ValueTask<List<MailFolder>> GetSubfoldersAsync(CancellationToken token = default)
        {
            var result = (await Account.GetFoldersAsync(token).ConfigureAwait(false)).Where(f => f._parentId == Id).ToList();
            SortSubfolders(result);
            return result;
        }

        private static void SortSubfolders(List<MailFolder> folders)
        {
            // Culture-sensitive ordinal-free compare by name; null names sort first.
            folders.Sort((first, second) => String.Compare(first.Name, second.Name));
        }

        public bool HasSubfolders()
        {
            // An unsaved folder has Id 0, which would otherwise match every top-level folder whose
            // parent Id is also 0.
            if (Id == 0)
            {
                return false;
            }

            return Account.Folders.Any(f => f._parentId == Id);
        }

        internal override void OnSaving(SelroLia.DOCs.Data.Mail.MailFolder folderData)
        {
            folderData.Type = MailItemType.Message;
            folderData.ParentId = _parentId;
        }

        /// <summary>
        /// Returns false when the server reports no move without a known error code; known codes
        /// are turned into the same exceptions as the local checks.
        /// </summary>
        internal Boolean MoveTo(MailFolder newParentFolder)
        {
            if (IsSystem)
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.MoveSystemFolderError, this));
            }
            if (newParentFolder == null)
            {
                throw new ArgumentNullException(nameof(newParentFolder));
            }
            if (newParentFolder.Account != Account)
            {
                throw new ArgumentException(String.Format(Strings.Messages.MoveFolderToDifferentMailAccountError, this, newParentFolder), nameof(newParentFolder));
            }
            if (newParentFolder.Id == 0)
            {
                throw new ArgumentException(String.Format(Strings.Messages.FolderNotExistOrDeletedError, newParentFolder), nameof(newParentFolder));
            }
            // Only the direct self-move is caught here; moving into one's own descendant is left
            // to the server.
            if (newParentFolder == this)
            {
                throw new ArgumentException(String.Format(Strings.Messages.MoveFolderToItselfError, this), nameof(newParentFolder));
            }
            // A folder not yet saved only needs its parent Id changed; OnSaving sends it with the
            // next save.
            if (Id == 0)
            {
                _parentId = newParentFolder.Id;
                return true;
            }

            var result = RequestProcessor.Handle<BooleanRequestResult>(
                Account.Connection.MailServer.MoveFolder(Id, newParentFolder.Id),
                (IRequestResultError error) =>
                {
                    switch (((RequestResultError) error).Code)
                    {
                        case RequestErrorCode.MoveSystemFolder:
                           throw new InvalidOperationException(String.Format(Strings.Messages.MoveSystemFolderError, this));

                        case RequestErrorCode.NewParentFolderNotFound:
                            throw new ArgumentException(String.Format(Strings.Messages.FolderNotExistOrDeletedError, newParentFolder), nameof(newParentFolder));

                        case RequestErrorCode.MoveFolderIntoItself:
                            throw new ArgumentException(String.Format(Strings.Messages.MoveFolderToItselfError, this), nameof(newParentFolder));
                    }

                    return false;
                });

            // Local parent and the Moved event change only after the server confirms, so a failed
            // move leaves the tree as it was.
            if (result.Value)
            {
                _parentId = newParentFolder.Id;
                Moved?.Invoke(this);
            }

            return result.Value;
        }

        internal override void OnDelete()
        {
            // Subfolders are deleted depth-first before this folder, so each descendant gets its
            // own OnDelete.
            foreach (var subfolder in GetSubfolders())
            {
                subfolder.OnDelete();
            }

            base.OnDelete();
        }

        internal override Boolean ValidateDeleteAccess(Boolean throwOnError = true)
        {
            if (Account.MessagesAccess != MailMessagesAccess.All)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
            }

            return true;
        }
        
        public List<MailMessage> GetMessages(Int32 count = 0, Int32 startIndex = 0)
        {
            return GetMessages(new MessageLoadSettings { Count = count, Startindex = startIndex });
        }

        public List<MailMessage> GetMessages(MessageLoadSettings loadSettings)
        {
            loadSettings = loadSettings ?? new MessageLoadSettings();

            // When the server stores messages, every call loads through MessageLoader and the
            // local cache is ignored; otherwise paging settings have no effect and the whole cache
            // is returned as a copy.
            if (Account.CanSaveMessagesOnServer)
            {
                var loader = new MessageLoader(Account, this);
                return loader.Load(loadSettings);
            }
            
            if (_messages != null)
            {
                return new List<MailMessage>(_messages);
            }

            return new List<MailMessage>();
        }

        public List<MailMessage> GetUnreadMessages()
        {
            return GetMessages().Where(m => !m.IsRead).ToList();
        }

        public List<MailMessage> GetReadMessages()
        {
            return GetMessages().Where(m => m.IsRead).ToList();
        }

        internal Boolean AddMessages(IEnumerable<MailMessage> messages)
        {
            if (Id == 0 || messages == null)
            {
                return false;
            }

            // Counts are gathered before the server call but applied only if something changed, so
            // a failed move leaves folder counts untouched.
            CountManager countManager = new CountManager();
            var ids = new List<Int32>();
            foreach (var message in messages)
            {
                // Only saved messages (Id above 0) go to the server; unsaved ones are just
                // reassigned locally in the second loop.
                if (message != null && message.Folder != this && message.Id > 0)
                {
                    ids.Add(message.Id);
                    countManager.OnMessageMoved(message.Folder, this, message.IsRead);
                }
            }

            var change = false;
            if (ids.Count > 0)
            {
                var result = RequestProcessor.Handle<Int32RequestResult>(
                    Account.Connection.MailServer.MoveMessages(ids, Id, Account.OwnerId));
                change = result.Value > 0;
            }
            
            // The sequence is enumerated twice, so it should not be a one-shot enumerable.
            foreach (var message in messages)
            {
                if (message != null && message.Folder != this)
                {
                    message.Folder = this;
                    // Moving an unsaved message counts as a change even without a server call, yet
                    // it added nothing to countManager, so counts do not cover it.
                    if (message.Id == 0)
                    {
                        change = true;
                    }
                }
            }

            if (change)
            {
                countManager.UpdateCount();
            }

            return change;
        }

        internal void DeleteCacheMessages(IEnumerable<MailMessage> messages)
        {
            // The cache exists only for accounts that cannot save messages on the server;
            // otherwise there is nothing to remove.
            if (Account.CanSaveMessagesOnServer || _messages == null)
            {
                return;
            }

            CountManager countManager = new CountManager();
            foreach (var message in messages)
            {
                if (_messages.Remove(message))
                {
                    // Counts are adjusted against the message's own folder, which normally is this
                    // one since it sat in this cache.
                    countManager.OnMessageRemoved(message.Folder, message.IsRead);
                    message.OnDelete();
                }
            }
            countManager.UpdateCount();
        }

        internal MailMessage AddCacheMessage(SelroLia.DOCs.Data.Mail.MailMessage messageData)
        {
            if (_messages == null)
            {
                _messages = new List<MailMessage>();
            }

            // Messages are deduplicated by Uid, so adding the same server message twice returns
            // the cached instance instead of a copy.
            var message = _messages.FirstOrDefault(m => m.Uid == messageData.Uid);
            if (message == null)
            {
                message = new MailMessage(this, messageData);
                // Cached messages use their Uid as Id, since they have no server-assigned Id.
                message.Id = message.Uid;
                _messages.Add(message);
            }

            return message;
        }

        internal void ClearCache()
        {
            if (_messages != null)
            {
                _messages.Clear();
                _messages = null;
            }
        }

        protected override void ValidateSave()
        {
            if (Account.MessagesAccess != MailMessagesAccess.All)
            {
                throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
            }
        }

        public override String ToString()
        {
            return Name;
        }

        public override Int32 GetHashCode()
        {
            // Id and Account.Id are combined with XOR; Equals also compares Guids, so equal
            // folders still hash alike.
            return Id ^ Account.Id;
        }

        public override Boolean Equals(Object obj)
        {
            if (obj is MailFolder)
            {
                MailFolder folder = (MailFolder)obj;
                return Guid == folder.Guid && Id == folder.Id && Account.Guid == folder.Account.Guid;
            }

            return base.Equals(obj);
        }

        #endregion

        #region Вложенные классы
        
        /// <summary>
        /// Collects per-folder count deltas so several message changes apply as one update per
        /// folder, raising each change event at most once.
        /// </summary>
        internal class CountManager : IDisposable
        {
            private Dictionary<MailFolder, Int32> _messageCount = new Dictionary<MailFolder, Int32>();
            private Dictionary<MailFolder, Int32> _unreadMessageCount = new Dictionary<MailFolder, Int32>();

            public void OnMessageAdded(MailFolder folder, Boolean isRead)
            {
                ChangeCount(folder, 1, isRead);
            }

            public void OnMessageRemoved(MailFolder folder, Boolean isRead)
            {
                ChangeCount(folder, -1, isRead);
            }

            public void OnMessageMoved(MailFolder fromFolder, MailFolder toFolder, Boolean isRead)
            {
                ChangeCount(fromFolder, -1, isRead);
                ChangeCount(toFolder, 1, isRead);
            }

            /// <summary>
            /// A message now read adds to this unread delta and an unread one subtracts; callers
            /// must pass a message whose state has actually flipped.
            /// </summary>
            public void OnReadStateChanged(MailMessage message)
            {
                if (!_unreadMessageCount.ContainsKey(message.Folder))
                {
                    _unreadMessageCount.Add(message.Folder, 0);
                }
                if (message.IsRead)
                {
                    _unreadMessageCount[message.Folder]++;
                }
                else
                {
                    _unreadMessageCount[message.Folder]--;
                }
            }

            private void ChangeCount(MailFolder folder, Int32 count, Boolean isRead)
            {
                if (!_messageCount.ContainsKey(folder))
                {
                    _messageCount.Add(folder, 0);
                }
                _messageCount[folder] += count;

                // Read messages change only the total; unread ones change both totals.
                if (!isRead)
                {
                    if (!_unreadMessageCount.ContainsKey(folder))
                    {
                        _unreadMessageCount.Add(folder, 0);
                    }
                    _unreadMessageCount[folder] += count;
                }
            }

            /// <summary>
            /// Applies the counted changes when the block the manager wraps ends.
            /// </summary>
            public void Dispose()
            {
                UpdateCount();
            }

            public void UpdateCount()
            {
                foreach (var pair in _messageCount)
                {
                    pair.Key.MessageCount += pair.Value;
                }
                foreach (var pair in _unreadMessageCount)
                {
                    pair.Key.UnreadMessageCount += pair.Value;
                }
                // Deltas are cleared after applying, so calling UpdateCount twice does not double
                // them.
                _messageCount.Clear();
                _unreadMessageCount.Clear();
            }
        }

        #endregion
    }
}
