/*
 * Represents a mail message of an account: its To and Copy recipient lists and the folder it lives
 * in, converted to and from the server's message data. A message loaded from a folder is rebuilt
 * from server address records sorted by type, while a new one starts in the Drafts folder of the
 * connection's DOCs account. Save builds a server message from the item data and addresses,
 * optionally runs the DOCs account's send step, saves it, then adjusts folder counts through a
 * CountManager and moves a sent message to Sent Items. Static helpers batch read-state changes and
 * deletion per account, and the linked-body methods build the header block inserted into a linked
 * message's body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Mail
{
    using Data = SelroLia.DOCs.Data.Mail;
    using Strings = SelroLia.DOCs.Resources.Strings;

    public partial class MailMessage : MailItem
    {
        /// <summary>
        /// Created lazily by the To and Copy getters; Save reads these fields directly, so a list
        /// that was never touched adds no addresses and is not allocated.
        /// </summary>
        private MailAddressCollection _to;
        private MailAddressCollection _copy;

        /// <summary>
        /// Folder holding the message; Account is read from it and its Id is sent as FolderId on
        /// save.
        /// </summary>
        private MailFolder _folder;

        /// <summary>
        /// Uses the singleton DOCs account, so the message starts in that account's connection's
        /// Drafts folder.
        /// </summary>
        [Obsolete]
        public MailMessage() : this((Account)DOCsAccount.Instance)
        {
        }

        /// <summary>
        /// Copies the base item data and adds each address of the source's To and Copy lists to
        /// this message's own lists; the source's folder is not carried over.
        /// </summary>
        public MailMessage(MailMessage source) : base(source)
        {
            _folder = source.Account.Connection.Mail.DOCsAccount.Drafts; // По умолчанию кладем в Черновики

            foreach (var item in source.To)
            {
                To.Add(item);
            }

            foreach (var item in source.Copy)
            {
                Copy.Add(item);
            }
        }

        /// <summary>
        /// The Drafts folder comes from the connection's DOCs account even when a different account
        /// is passed.
        /// </summary>
        public MailMessage(Account account) : base(account)
        {
            _folder = account.Connection.Mail.DOCsAccount.Drafts; // По умолчанию кладем в Черновики
        }

        /// <summary>
        /// CheckNull guards the connection before the base call; a connection without a DOCs
        /// account ends in ArgumentException.
        /// </summary>
        public MailMessage(ServerConnection connection) : base(connection.CheckNull().Mail.DOCsAccount)
        {
            if (connection.Mail.DOCsAccount == null)
            {
                throw new ArgumentException(nameof(connection.Mail.DOCsAccount));
            }
            _folder = connection.Mail.DOCsAccount.Drafts; // По умолчанию кладем в Черновики
        }

        /// <summary>
        /// Rebuilds a stored message from server data; a null Addresses list throws
        /// InvalidOperationException.
        /// </summary>
        internal MailMessage(MailFolder folder, Data.MailMessage messageData) : base(folder.Account, messageData)
        {
            _folder = folder;


            // These properties have private setters, and in this file only this constructor
            // assigns them, so the other constructors leave them at 0.
            Uid = messageData.Uid;
            AccountId = messageData.AccountId;

            if (messageData.Addresses == null)
            {
                throw new InvalidOperationException();
            }

            foreach (var serverAddress in messageData.Addresses)
            {
                var address = MailAddress.Convert(this.Account.Connection, serverAddress);

                // An address that cannot be converted is skipped; the addresses after it are
                // still loaded.
                if (address == null)
                    continue;

                // One From is allowed and a second one throws; To and Copy entries are appended in
                // server order; address types not listed here are ignored.
                switch (serverAddress.Type)
                {
                    case Data.MessageAddressType.From:
                        if (From != null)
                        {
                            throw new InvalidOperationException();
                        }

                        From = address;
                        break;
                    case Data.MessageAddressType.To:
                        To.AddAddress(address);
                        break;
                    case Data.MessageAddressType.Copy:
                        Copy.AddAddress(address);
                        break;
                    case Data.MessageAddressType.Sender:
                        // The as cast yields null when the converted sender is not a MailUser,
                        // leaving RealSender null.
                        RealSender = address as MailUser;
                        break;
                }
            }
        }

        internal override Data.MailItemType ItemType => Data.MailItemType.Message;

        /// <summary>
        /// Account follows the folder, so a message placed in another account's folder reports that
        /// account; a null Folder makes this throw.
        /// </summary>
        public override Account Account => this.Folder.Account;

        public override bool IsMessage => true;

        /// <summary>
        /// Reading To allocates the list on first use; the getter never returns null.
        /// </summary>
        public MailAddressCollection To
        {
            get
            {
                if (this._to == null)
                {
                    this._to = new MailAddressCollection(this);
                }

                return this._to;
            }
        }

        protected override IEnumerable<MailAddress> GetToList()
        {
            return To;
        }

        public MailAddressCollection Copy
        {
            get
            {
                if (this._copy == null)
                {
                    this._copy = new MailAddressCollection(this);
                }

                return this._copy;
            }
        }

        public MailFolder Folder { get => this._folder; internal set => this._folder = value; }

        /// <summary>
        /// Loads user data for each MailUser in To; other address kinds are skipped.
        /// </summary>
        internal void LoadToUsers()
        {
            if (this.To.IsNullOrEmpty())
            {
                return;
            }

            foreach (var user in this.To.OfType<MailUser>())
            {
                user.LoadUser();
            }
        }

        /// <summary>
        /// Same as LoadToUsers, for the Copy list.
        /// </summary>
        internal void LoadCopyToUsers()
        {
            if (this.Copy.IsNullOrEmpty())
            {
                return;
            }

            foreach (var user in this.Copy.OfType<MailUser>())
            {
                user.LoadUser();
            }
        }

        /// <summary>
        /// Only a From that is a MailUser is loaded; other address kinds and null are skipped.
        /// </summary>
        internal void LoadFrom()
        {
            if (this.From is MailUser user)
            {
                user.LoadUser();
            }
        }

        /// <summary>
        /// A message passes only when it is neither deleted (per ValidateDeleted) nor sent;
        /// throwOnError chooses between throwing and returning false.
        /// </summary>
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
                    throw new InvalidOperationException(Strings.Messages.ChangeSentMessagePropertyError);
                }

                return false;
            }

            return true;
        }

        public int Uid { get; private set; }
        public int AccountId { get; private set; }

        /// <summary>
        /// Saves as a draft, without the send checks and Sent Items move.
        /// </summary>
        public void Save()
        {
            this.Save(false);
        }

        /// <summary>
        /// Only the Forbidden access level blocks replies; every other level passes.
        /// </summary>
        internal override void ValidateReply()
        {
            if (this.Account.MessagesAccess == MailMessagesAccess.Forbidden)
            {
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoRightsForOperation);
            }
        }

        /// <summary>
        /// An already sent message is refused; sending itself is delegated to the account.
        /// </summary>
        public void Send()
        {
            if (IsSent)
            {
                throw new InvalidOperationException();
            }

            this.Account.SendMessage(this);
        }

        /// <summary>
        /// Writes the message to the server. With send false it returns early for an unmodified
        /// message that already has a GlobalId, takes From from the message, and counts a new
        /// message into its folder. With send true it needs at least one To address, takes From
        /// from the account, adds a Sender record unless the account is the client view account,
        /// runs the DOCs account's send step first, and afterwards moves the message to Sent Items.
        /// </summary>
        internal void Save(bool send)
        {
            this.ValidateDeleted(true);

            if (send && To.Count == 0)
            {
                throw new InvalidOperationException(Strings.Messages.ToIsEmptyError);
            }

            // Example: an unchanged draft with GlobalId 42 returns here, while a new draft with
            // GlobalId 0 is saved even when unmodified.
            if (!send && !IsModified && GlobalId > 0)
            {
                return;
            }

            var serverMessage = new Data.MailMessage();

            // FillItemData writes the base item fields into serverMessage and returns the
            // attachments that OnSave later receives together with the save result.
            var attachments = FillItemData(serverMessage, send);

            serverMessage.Addresses = new Data.MailAddressCollection();

            if (send)
            {
                serverMessage.Addresses.Add(Account.CreateFromAddress().ToServerAddress(Data.MessageAddressType.From));
            }
            else
            {
                // A draft uses the message's own From, so From must be set before a draft is
                // saved.
                serverMessage.Addresses.Add(From.ToServerAddress(Data.MessageAddressType.From));
            }

            // Backing fields are read so that untouched lists are skipped without being created.
            if (this._to != null && this._to.Count > 0)
            {
                serverMessage.Addresses.AddRange(this._to.Select(address => address.ToServerAddress(Data.MessageAddressType.To)));
            }

            if (this._copy != null && this._copy.Count > 0)
            {
                serverMessage.Addresses.AddRange(this._copy.Select(address => address.ToServerAddress(Data.MessageAddressType.Copy)));
            }

            // The Sender record carries the client view user's id, which marks who sent a message
            // from an account other than the client view account.
            if (send && !this.Account.IsClientViewAccount)
            {
                serverMessage.Addresses.Add(new Data.MailAddress { UserId = Account.Connection.ClientView.UserId, Type = Data.MessageAddressType.Sender });
            }

            serverMessage.FolderId = this._folder.Id;

            if (send)
            {
                // This runs before SaveMessage, so if it throws the message is not saved.
                this.Account.Connection.Mail.DOCsAccount.SendEmailMessage(this);
            }

            // A NoFileToAttach error becomes an InvalidOperationException naming the first error
            // data item; for any other error the handler returns false.
            var saveResult = RequestProcessor.Handle(this.Account.Connection.MailServer.SaveMessage(serverMessage, this.Account.OwnerId), error =>
            {
                if (((Data.RequestResultError)error).Code == Data.RequestErrorCode.NoFileToAttach)
                {
                    throw new InvalidOperationException(string.Format(Strings.Messages.FileNotUploadedError, error.Data[0]));
                }

                return false;
            });

            // Evaluated before OnSave receives the save result, so the counting below can tell a
            // first save from a resave.
            var newMessage = this.GlobalId <= 0;

            this.OnSave(attachments, saveResult.Value);

            MailFolder.CountManager counter = new MailFolder.CountManager();

            if (send)
            {
                this.SentDate = serverMessage.SentDate;

                // Sending a message that was already saved removes it from its current folder's
                // count before the folder switches to Sent Items.
                if (!newMessage)
                {
                    counter.OnMessageRemoved(this._folder, IsRead);
                }

                // Sent Items is taken from the account of the message's current folder.
                this._folder = Folder.Account.SentItems;
            }
            else
            {
                // A draft is counted into its folder only on its first save.
                if (newMessage)
                {
                    counter.OnMessageAdded(this._folder, IsRead);
                }
            }

            // Applies the collected count changes once, after the folder change.
            counter.UpdateCount();

            this.SetModified(false);
        }

        public override string ToString()
        {
            return Subject;
        }

        /// <summary>
        /// Requires the All access level; any other level throws. The move is done by the target
        /// folder's AddMessages, whose result is returned.
        /// </summary>
        public bool MoveTo(MailFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (Account.MessagesAccess != MailMessagesAccess.All)
            {
                throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
            }

            return folder.AddMessages(new[] { this });
        }

        public bool SetRead()
        {
            return Account.SetMessageRead(this);
        }

        public bool SetUnread()
        {
            return Account.SetMessageUnread(this);
        }

        /// <summary>
        /// Groups messages by account and calls each account's batch method once. Returns false at
        /// the first account that fails, leaving later groups unprocessed, and also for an empty
        /// sequence. Example: messages from accounts A, A, B give two calls, A with two messages
        /// and B with one.
        /// </summary>
        public static bool SetRead(IEnumerable<MailMessage> messages)
        {
            var any = false;
            foreach (var items in messages.GroupBy(m => m.Account))
            {
                any = true;
                if (!items.Key.SetMessagesRead(items))
                {
                    return false;
                }
            }
            return any;
        }


        /// <summary>
        /// Same grouping, early exit and empty-input result as SetRead, for the unread state.
        /// </summary>
        public static bool SetUnread(IEnumerable<MailMessage> messages)
        {
            var any = false;
            foreach (var items in messages.GroupBy(m => m.Account))
            {
                any = true;
                if (!items.Key.SetMessagesUnread(items))
                {
                    return false;
                }
            }
            return any;
        }

        /// <summary>
        /// Sets ReadDate on each message whose read state differs from readDate. Saved messages (Id
        /// &gt; 0) go to the server in one call; unsaved ones change only locally. Returns true
        /// when the server reports at least one change or an unsaved message changed, and folder
        /// counts are updated only then.
        /// </summary>
        internal static bool SetReadDate(IEnumerable<MailMessage> messages, DateTime? readDate)
        {
            if (messages == null)
            {
                return false;
            }

            MailFolder.CountManager counter = new MailFolder.CountManager();
            Account account = null;
            List<int> idList = new List<int>();
            foreach (MailMessage message in messages)
            {
                if (message != null)
                {
                    // Only a switch between read and unread qualifies: ReadDate null with readDate
                    // set does, both set with different dates does not.
                    if (message.ReadDate.HasValue != readDate.HasValue && message.Id > 0)
                    {
                        idList.Add(message.Id);
                        counter.OnReadStateChanged(message);
                        if (account == null)
                        {
                            // The first qualifying message's account, and its owner, are used for
                            // the whole batch.
                            account = message.Account;
                        }
                    }
                }
            }

            bool changed = false;
            if (idList.Count > 0 && account != null)
            {
                changed = RequestProcessor.Handle(account.Connection.MailServer.SetMessageReadDate(idList, readDate, account.OwnerId)).Value > 0;
            }

            // Second pass sets the local value; its check still sees the old ReadDate because
            // nothing was assigned in the first pass.
            foreach (var message in messages)
            {
                if (message != null)
                {
                    if (message.ReadDate.HasValue != readDate.HasValue)
                    {
                        message.ReadDate = readDate;
                        // An unsaved message counts as a change without any server call.
                        if (message.Id == 0)
                        {
                            changed = true;
                        }
                    }
                }
            }

            if (changed)
            {
                counter.UpdateCount();
            }

            return changed;
        }

        /// <summary>
        /// Routes through the batch delete with a single-element array.
        /// </summary>
        public bool Delete()
        {
            return Delete(new[] { this });
        }

        /// <summary>
        /// Deletes saved messages (Id &gt; 0) in one server call through the first such message's
        /// account, counting each out of its folder. Returns false without a call when nothing
        /// qualifies, and false when the server reports failure. On success OnDelete runs for every
        /// non-null message, including unsaved ones, and counts are updated.
        /// </summary>
        internal static bool Delete(IEnumerable<MailMessage> messages)
        {
            if (messages == null)
            {
                return false;
            }

            MailFolder.CountManager counter = new MailFolder.CountManager();
            Account account = null;
            List<int> idList = new List<int>();
            foreach (MailMessage message in messages)
            {
                if (message != null && message.Id > 0)
                {
                    idList.Add(message.Id);
                    counter.OnMessageRemoved(message.Folder, message.IsRead);
                    if (account == null)
                    {
                        account = message.Account;
                    }
                }
            }

            if (idList.Count == 0 || account == null)
            {
                return false;
            }

            if (!RequestProcessor.Handle(account.Connection.MailServer.DeleteMessages(idList, account.OwnerId)).Value)
            {
                return false;
            }

            foreach (var message in messages)
            {
                if (message != null)
                {
                    message.OnDelete();
                }
            }
            counter.UpdateCount();
            return true;
        }

        /// <summary>
        /// Copies To and Copy addresses into the reply, leaving out each address the folder's
        /// account recognizes as its own.
        /// </summary>
        protected override void OnReplyAll(MailMessage replyMessage)
        {
            foreach (var toAddress in To)
            {
                if (Folder.Account.IsAccountAddress(toAddress) == false)
                    replyMessage.To.Add(toAddress);
            }
            foreach (var copyAddress in Copy)
            {
                if (Folder.Account.IsAccountAddress(copyAddress) == false)
                    replyMessage.Copy.Add(copyAddress);
            }
        }

        #region Linked Message

        /// <summary>
        /// Plain-text header: two blank lines, a 50-dash rule, then From, the sent date in the 'f'
        /// pattern (full date, short time), To, Copy only when non-empty, and Subject.
        /// SentDate.Value throws when the message has no sent date.
        /// </summary>
        protected override string GetLinkedTextBody()
        {
            return InsertBodyText(builder =>
            {
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine(String.Empty.PadRight(50, '-'));
                builder.AppendFormat("{0}: {1}", Strings.Texts.FromText, From).AppendLine();
                builder.AppendFormat("{0}: {1:f}", Strings.Texts.SentText, SentDate.Value).AppendLine();
                builder.AppendFormat("{0}: {1}", Strings.Texts.ToMailFieldText, To).AppendLine();
                if(Copy.Count>0)
                {
                    builder.AppendFormat("{0}: {1}", Strings.Texts.CopyText, Copy).AppendLine();
                }
                builder.AppendFormat("{0}: {1}", Strings.Texts.SubjectText, Subject).AppendLine();
                builder.AppendLine();
            });
        }

        /// <summary>
        /// HTML header in a small-font paragraph after a rule; From, To, Copy and Subject are
        /// HTML-encoded before insertion, and SentDate.Value throws when there is no sent date.
        /// </summary>
        protected override string GetLinkedHtmlBody()
        {
            return InsertBodyHtml(builder =>
            {
                builder.Append("<br />");
                builder.Append("<hr />");

                builder.Append("<p style='font-size:0.8em;'>");
                var from = this.From?.ToString();
                if (!string.IsNullOrEmpty(from))
                {
                    from = HttpUtility.HtmlEncode(from);
                }

                builder.AppendFormat("<b>{0}:</b> {1}<br />", Strings.Texts.FromText, from);

                builder.AppendFormat("<b>{0}:</b> {1:f}<br />", Strings.Texts.SentText, SentDate.Value);

                var to = this.To?.ToString();
                to = HttpUtility.HtmlEncode(to);
                if (!string.IsNullOrEmpty(to))
                {
                    to = to.Replace("<", "&lt;").Replace(">", "&gt;");
                }

                builder.AppendFormat("<b>{0}:</b> {1}<br />", Strings.Texts.ToMailFieldText, to);

                if (Copy.Count > 0)
                {
                    string copy = this.Copy?.ToString();
                    if (!string.IsNullOrEmpty(copy))
                    {
                        copy = HttpUtility.HtmlEncode(copy);
                    }

                    builder.AppendFormat("<b>{0}:</b> {1}<br />", Strings.Texts.CopyText, copy);
                }

                builder.AppendFormat("<b>{0}:</b> {1}", Strings.Texts.SubjectText, HttpUtility.HtmlEncode(Subject));

                builder.Append("</p>");
            }, false);
        }
        #endregion

        /// <summary>
        /// Only EMailAddress entries are returned; other address kinds in To are dropped.
        /// </summary>
        internal override EMailAddress[] GetToEmails()
        {
            return this.To.OfType<EMailAddress>().ToArray();
        }

        /// <summary>
        /// Only EMailAddress entries of Copy are returned.
        /// </summary>
        internal override EMailAddress[] GetCopyToEmails()
        {
            return this.Copy.OfType<EMailAddress>().ToArray();
        }
    }
}
