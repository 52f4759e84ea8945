/*
 * Wraps one mail item, such as a message or a task, for a single account: it holds identity,
 * sender, subject, body, dates, categories and attachments, and derived types supply recipients,
 * sent-state checks and quoted bodies. An item is either created new from an account, loaded from
 * server data, or copied from another item. The body, categories and attachments are loaded lazily
 * on first read and cached in fields. To save, FillItemData writes the state into a server data
 * object, and OnSave then takes the server's keys back, matching new attachments by the Guid it
 * assigned. Reply, ReplyAll and Forward build a new MailMessage linked to this item's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataMail = SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Mail.Converters;
using Resources = SelroLia.DOCs.Resources;
using Environment = System.Environment;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Content setters call ValidateIsSent first and only mark the item modified when the value
    /// actually changes, so IsModified reflects real edits.
    /// </summary>
    public abstract class MailItem : IDisposable
    {
        /// <summary>
        /// Server-wide key; zero until the item is saved, and checked as such by Attachments and
        /// CreateLinkedMessage.
        /// </summary>
        private int _globalId;
        private int _userItemId;
        private Guid _guid;

        private MailAddress _from;
        private AttachmentCollection _attachments;
        /// <summary>
        /// Counts taken from server data, used only until the attachment collection exists; after
        /// that the collection's own counts are reported.
        /// </summary>
        private int _attachmentCount;
        private int _visibleAttachmentCount;

        private string _subject;
        private string _body;
        private MailBodyType _bodyType;
        private bool _isModified;

        private DateTime? _sentDate;
        private DateTime? _receivedDate;
        private DateTime? _readDate;
        private Guid _threadGuid;
        private int _parentItemId;

        private bool _deleted;
        private MailCategoryCollection _categories;
        /// <summary>
        /// Raw category keys from the server, turned into MailCategory objects on the first read of
        /// Categories.
        /// </summary>
        private DataMail.MailCategoryCollection _categoriesData;

        internal abstract DataMail.MailItemType ItemType { get; }

        public abstract Account Account { get; }

        protected abstract IEnumerable<MailAddress> GetToList();

        internal abstract EMailAddress[] GetToEmails();

        internal abstract EMailAddress[] GetCopyToEmails();

        internal abstract bool ValidateIsSent(bool throwOnError = true);

        internal abstract void ValidateReply();

        protected abstract string GetLinkedTextBody();

        protected abstract string GetLinkedHtmlBody();

        internal MailItem(Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            // A new item starts its own thread, so the thread Guid is its own Guid; received and
            // read dates are set to now, so IsRead is true and IsSent is false until a sent date
            // is set.
            _guid = Guid.NewGuid();
            _from = account.CreateFromAddress();

            _readDate = _receivedDate = DateTime.Now;
            _threadGuid = _guid;

            _bodyType = MailBodyType.Text;
            _subject = String.Empty;
            // An empty body rather than null marks it as already known, so the Body getter never
            // tries to download it for a new item.
            _body = String.Empty;

            _attachments = new AttachmentCollection(this, account.Connection);
        }

        /// <summary>
        /// Disposes every attachment that implements IDisposable and drops the collection; for a
        /// saved item a later read of Attachments loads it again from the server, because _globalId
        /// is still above zero.
        /// </summary>
        public virtual void Dispose()
        {
            if (_attachments != null)
            {
                foreach (var disposable in _attachments.OfType<IDisposable>())
                    disposable.Dispose();

                _attachments = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// If the data carries no attachments, _attachments stays null and is loaded on demand; if
        /// it carries no body, the first read of Body downloads it.
        /// </summary>
        internal MailItem(Account account, DataMail.MailItem itemData)
        {
            _globalId = itemData.Key.Id;
            _userItemId = itemData.UserItemId;
            _guid = itemData.Key.Guid;

            _attachmentCount = itemData.AttachmentCount;
            _visibleAttachmentCount = itemData.VisibleAttachmentCount;

            if (itemData.Attachments != null)
                _attachments = new AttachmentCollection(this, account.Connection, itemData.Attachments);

            _categoriesData = itemData.Categories;

            _subject = itemData.Subject;
            _body = itemData.Body;
            _bodyType = (MailBodyType)itemData.BodyType;
            _threadGuid = itemData.ThreadGuid;
            _parentItemId = itemData.ParentId;

            _sentDate = itemData.SentDate;
            _receivedDate = itemData.ReceivedDate;
            _readDate = itemData.ReadDate;
        }

        /// <summary>
        /// Creates an unsent copy with a new Guid and its own thread, a fresh sender address from
        /// the source account, and the source's subject, body and attachments; parent item and sent
        /// date are not carried over.
        /// </summary>
        internal MailItem(MailItem source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _guid = Guid.NewGuid();
            _from = source.Account.CreateFromAddress();

            _attachments = new AttachmentCollection(this, source.Account.Connection);
            foreach (var attachment in source.Attachments)
                _attachments.Add(attachment);

            _attachmentCount = source._attachmentCount;
            _visibleAttachmentCount = source._visibleAttachmentCount;

            if (source._categoriesData != null)
                _categoriesData = source._categoriesData;

            _subject = source._subject;
            // Reads the Body property, not the field, so a body the source has not loaded yet is
            // downloaded first.
            _body = source.Body;
            _bodyType = source._bodyType;

            _readDate = _receivedDate = DateTime.Now;
            _threadGuid = _guid;
        }

        #region MailUser

        public MailUser RealSender { get; internal set; }

        #endregion MailUser

        #region ID

        /// <summary>
        /// Default for the base class; derived types override it to say which kind of item they
        /// are.
        /// </summary>
        public virtual bool IsMessage
        {
            get { return false; }
        }

        public virtual bool IsTask
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the per-user item id, which is separate from GlobalId; both are assigned from
        /// the save result in OnSave.
        /// </summary>
        public int Id
        {
            get { return _userItemId; }
            internal set { _userItemId = value; }
        }

        public int GlobalId
        {
            get { return _globalId; }
            internal set { _globalId = value; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        #endregion ID

        #region From

        public MailAddress From
        {
            get { return _from; }
            internal set { _from = value; }
        }

        #endregion From

        #region To

        public IEnumerable<MailAddress> To
        {
            get { return GetToList(); }
        }

        #endregion To

        #region Социальные атрибуты

        #region SentDate

        public DateTime? SentDate
        {
            get { return _sentDate; }
            internal set { _sentDate = value; }
        }

        #endregion SentDate

        #region ReceivedDate

        public DateTime? ReceivedDate
        {
            get { return _receivedDate; }
        }

        #endregion ReceivedDate

        #region ReadDate

        public DateTime? ReadDate
        {
            get { return _readDate; }
            internal set { _readDate = value; }
        }

        #endregion ReadDate

        #endregion Социальные атрибуты

        #region Subject

        /// <summary>
        /// Null is stored as an empty string, so Subject is never null once it has been set.
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set
            {
                ValidateIsSent();

                if (value == null)
                    value = String.Empty;

                if (_subject != value)
                {
                    _subject = value;
                    SetModified();
                }
            }
        }

        #endregion Subject

        #region Body

        public MailBodyType BodyType
        {
            get { return _bodyType; }
            set
            {
                ValidateIsSent();

                if (_bodyType != value)
                {
                    _bodyType = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// A null _body means "not loaded": the getter asks the account to download it, stores the
        /// body type the download reports, and stores an empty string when nothing comes back, so
        /// the download is not repeated.
        /// </summary>
        public string Body
        {
            get
            {
                if (_body == null)
                {
                    _body = Account.DownloadBody(this, out var t, out var imageAttachments) ?? String.Empty;
                    _bodyType = t;

                    // For HTML bodies, images that came with the download are added as
                    // attachments; the collection is created here only when no collection exists
                    // or can be loaded, otherwise the stored count is raised by the number of
                    // images.
                    if (t == MailBodyType.Html && imageAttachments != null)
                    {
                        if (_attachments == null && Attachments == null)
                            _attachments = new AttachmentCollection(this, Account.Connection);
                        else
                            _attachmentCount += imageAttachments.Length;

                        foreach (var a in imageAttachments)
                            _attachments.Add(a);
                    }
                }

                return _body;
            }
            set
            {
                ValidateIsSent();

                if (value == null)
                    value = String.Empty;

                if (_body != value)
                {
                    _body = value;
                    SetModified();
                }
            }
        }
        /// <summary>
        /// Sets the body before the type; each setter validates on its own and marks the item
        /// modified only if its value changed.
        /// </summary>
        public void SetBody(String body, MailBodyType type = MailBodyType.Text)
        {
            Body = body; BodyType = type;
        }
        #endregion Body

        #region Categories

        /// <summary>
        /// Built once and cached: each stored key is looked up in the connection's category
        /// manager, and keys it cannot find are skipped; later changes to _categoriesData are not
        /// picked up after the first read.
        /// </summary>
        public MailCategoryCollection Categories
        {
            get
            {
                if (_categories == null)
                {
                    var categories = new List<MailCategory>();

                    if (_categoriesData != null && _categoriesData.Count > 0)
                    {
                        foreach (var categoryData in _categoriesData)
                        {
                            var category = Account.Connection.Mail.CategoryManager.Find(categoryData.Key.Id);
                            if (category != null)
                                categories.Add(category);
                        }
                    }

                    _categories = new MailCategoryCollection(this, categories);
                }

                return _categories;
            }
        }

        #endregion Categories

        #region Attachments

        public AttachmentCollection Attachments
        {
            get
            {
                // Loads only for items already on the server; a saved item whose stored count is
                // zero gets an empty collection with no server call. For an unsaved item without a
                // collection the getter returns null.
                if (_attachments == null && _globalId > 0)
                {

                    List<DataMail.Attachment> list;
                    if (_attachmentCount > 0)
                    {
                        list = RequestProcessor.Handle(Account.Connection.MailServer.GetAttachments(
                             _globalId, Account.OwnerId, ItemType,
                            null)).Objects;
                    }
                    else
                    {
                        list = new List<DataMail.Attachment>();
                    }


                    _attachments = new AttachmentCollection(this, Account.Connection, list);
                }

                return _attachments;
            }
        }

        /// <summary>
        /// Example: data reporting 3 attachments returns 3 until the collection is loaded, after
        /// which the collection's real count is returned.
        /// </summary>
        public int AttachmentCount
        {
            get
            {
                if (_attachments != null)
                    return _attachments.Count;

                return _attachmentCount;
            }
        }

        public int VisibleAttachmentCount
        {
            get
            {
                if (_attachments != null)
                    return _attachments.VisibleCount;

                return _visibleAttachmentCount;
            }
        }

        #endregion Attachments

        internal int ParentItemId
        {
            get { return _parentItemId; }
            set { _parentItemId = value; }
        }

        internal Guid ThreadGuid
        {
            get { return _threadGuid; }
            set { _threadGuid = value; }
        }

        public bool IsModified
        {
            get { return _isModified; }
        }

        /// <summary>
        /// An item counts as sent only once it has a sent date; IsDraft is simply the opposite.
        /// </summary>
        public bool IsSent
        {
            get { return SentDate != null; }
        }

        public bool IsRead
        {
            get { return ReadDate != null; }
        }

        public bool IsDraft
        {
            get { return !IsSent; }
        }

        protected void SetModified()
        {
            SetModified(true);
        }

        internal void SetModified(bool value)
        {
            _isModified = value;
        }

        public bool IsDeleted
        {
            get { return _deleted; }
        }

        /// <summary>
        /// Returns false instead of throwing when throwOnError is false; the message is formatted
        /// with this item, so it shows the subject through ToString.
        /// </summary>
        protected internal bool ValidateDeleted(bool throwOnError = true)
        {
            if (IsDeleted)
            {
                if (throwOnError)
                    throw new InvalidOperationException(String.Format(Resources.Strings.Messages.ItemIsDeletedError, this));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws when the connection lacks the send-mail license, before any data is filled.
        /// Returns the new local attachments keyed by the Guid given to each, or null when there
        /// are none; OnSave needs this dictionary to assign server ids.
        /// </summary>
        internal Dictionary<Guid, Attachment> FillItemData(DataMail.MailItem itemData, bool send)
        {
            Debug.WriteLineIfConnectionLWD($"{nameof(MailItem)}.{nameof(FillItemData)}");

            if (!Account.Connection.HasLicense(DOCs.Model.Licensing.LicenseFunction.SendMailItem))
                throw new InvalidOperationException(Resources.Strings.Messages.NoMailLicense);

            itemData.Key = new GuidKey { Id = _globalId, Guid = _guid };
            itemData.UserItemId = _userItemId;

            Dictionary<Guid, Attachment> newAttachments = null;

            // Attachment fields of itemData are only written when there is at least one
            // attachment; otherwise they keep whatever the caller put there.
            if (_attachments != null && _attachments.Count > 0)
            {
                itemData.AttachmentCount = _attachments.Count;

                itemData.Attachments = new List<DataMail.Attachment>(_attachments.Count);

                itemData.VisibleAttachmentCount = _attachments.VisibleCount;

                foreach (var attachment in _attachments)
                {
                    var dataAttachment = attachment.ToServerAttachment();

                    // если это локальное вложение, добавленное в этом объекте
                    if (dataAttachment.Key.Id == 0)                    
                    {
                        if (newAttachments == null)
                            newAttachments = new Dictionary<Guid, Attachment>();

                        // The fresh Guid goes into both the data object and the dictionary, so the
                        // server's AddedAttachments can be matched back to the local attachment;
                        // file attachments are uploaded under that same Guid.
                        newAttachments.Add(dataAttachment.Guid = Guid.NewGuid(), attachment);

                        if (attachment.IsFile)
                            ((FileAttachment)attachment).UploadFile(Account.Connection, dataAttachment.Guid);
                    }

                    itemData.Attachments.Add(dataAttachment);
                }
            }

            itemData.Subject = _subject;
            // The field is written directly, so a body that was never loaded is not downloaded
            // here.
            itemData.Body = _body;
            itemData.BodyType = (DataMail.MailBodyType)_bodyType;
            itemData.ThreadGuid = _threadGuid;
            itemData.ParentId = _parentItemId;

            itemData.ReceivedDate = _receivedDate;
            itemData.ReadDate = _readDate;

            // When sending, the data gets the current time as sent date; the item's own SentDate
            // is not changed by this method.
            if (send)
                itemData.SentDate = DateTime.Now;
            else
                itemData.SentDate = _sentDate;

            return newAttachments;
        }

        /// <summary>
        /// Does nothing if Categories was never read; removes from a snapshot array so the
        /// collection is not changed while it is being enumerated.
        /// </summary>
        internal void ClearCategories()
        {
            if (_categories == null)
                return;

            foreach (var category in _categories.ToArray())
                _categories.Remove(category);
        }

        /// <summary>
        /// Meant to follow a save of the data produced by FillItemData: it takes the server's ids
        /// for the item and, by matching Guids, for each attachment that was new.
        /// </summary>
        internal void OnSave(Dictionary<Guid, Attachment> newAttachments, SaveItemResult result)
        {
            _globalId = result.Key.Id;
            _userItemId = result.UserItemId;

            if (newAttachments != null && result.AddedAttachments != null)
            {
                foreach (var attachmentKey in result.AddedAttachments)
                {
                    if (newAttachments.TryGetValue(attachmentKey.Guid, out var attachment))
                        attachment.Id = attachmentKey.Key.Id;
                }
            }
        }

        internal void OnDelete()
        {
            _deleted = true;
        }

        /// <summary>
        /// The reply goes to the original sender; derived types can add more in OnReply. The
        /// modified flag is cleared at the end because setting subject and body while building the
        /// reply marked it modified.
        /// </summary>
        public MailMessage Reply(bool copyBody = false)
        {
            ValidateReply();

            var replyMessage = CreateLinkedMessage(Account, "RE:", copyBody);

            replyMessage.To.Add(From);
            OnReply(replyMessage);

            replyMessage.SetModified(false);

            return replyMessage;
        }

        protected virtual void OnReply(MailMessage replyMessage)
        {
        }

        public MailMessage ReplyAll(bool copyBody = false)
        {
            ValidateReply();

            var replyMessage = CreateLinkedMessage(Account, "RE:", copyBody);
            // The sender is left out when it is one of the account's own addresses, so replying to
            // all on one's own message does not address oneself.
            if (!Account.IsAccountAddress(From))
                replyMessage.To.Add(From);

            OnReplyAll(replyMessage);

            replyMessage.SetModified(false);

            return replyMessage;
        }

        protected virtual void OnReplyAll(MailMessage replyMessage)
        {
        }

        /// <summary>
        /// Each attachment passes through the account's OnForwardAttachment, and those for which it
        /// returns null are not forwarded; reading Attachments may load them from the server first.
        /// </summary>
        public MailMessage Forward(bool copyBody = false)
        {
            ValidateForward();
            var forwardMessage = CreateLinkedMessage(Account, "FW:", copyBody);

            foreach (var attachment in Attachments)
            {
                var forwardAttachment = Account.OnForwardAttachment(attachment);
                if (forwardAttachment != null)
                    forwardMessage.Attachments.Add(forwardAttachment);
            }

            OnForward(forwardMessage);

            forwardMessage.SetModified(false);
            return forwardMessage;
        }

        protected virtual void OnForward(MailMessage forwardMessage)
        {
        }

        /// <summary>
        /// Forwarding requires full access to the account's messages; any other access level
        /// throws.
        /// </summary>
        protected virtual void ValidateForward()
        {
            if (Account.MessagesAccess != MailMessagesAccess.All)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.NoRightsForOperation);
            }
        }

        /// <summary>
        /// Only a sent item already saved on the server can be replied to or forwarded. The new
        /// message gets this item as parent and joins its thread.
        /// </summary>
        protected MailMessage CreateLinkedMessage(Account account, String subjectPrefix, bool copyBody)
        {
            if (!IsSent || GlobalId == 0)
                throw new InvalidOperationException(String.Format(Resources.Strings.Messages.CreateLinkedMessageError, this));

            var forwardMessage = new MailMessage(account);

            forwardMessage.ParentItemId = GlobalId;
            forwardMessage.ThreadGuid = ThreadGuid;

            // Example with prefix "RE:": subject "Hello" becomes "RE: Hello", while "RE: Hello"
            // stays as it is, so prefixes do not pile up.
            forwardMessage.Subject = Subject.StartsWith(subjectPrefix) ? Subject : subjectPrefix + " " + Subject;

            if (copyBody)
            {
                // The body type is copied first and then chosen on: RTF bodies are quoted as HTML,
                // so the type is switched to Html before the quoted HTML body is set.
                switch (forwardMessage.BodyType = BodyType)
                {
                    case MailBodyType.Text:
                        forwardMessage.Body = GetLinkedTextBody();
                        break;

                    case MailBodyType.Rtf:
                        forwardMessage.BodyType = MailBodyType.Html;
                        forwardMessage.Body = GetLinkedHtmlBody();
                        break;

                    case MailBodyType.Html:
                        forwardMessage.Body = GetLinkedHtmlBody();
                        break;
                }
            }

            return forwardMessage;
        }

        /// <summary>
        /// The type is detected from the text, HTML checked before RTF, with plain text otherwise;
        /// null text gives an empty plain-text body. The type is set before Body so that the later
        /// insert converts the body correctly.
        /// </summary>
        public void BuildBody(String text, String comments = null)
        {
            var bodyType = MailBodyType.Text;

            if (text == null)
                text = String.Empty;
            else
            {
                if (RtfHtmlManager.IsHtmlString(text))
                    bodyType = MailBodyType.Html;
                else if (RtfHtmlManager.IsRtfString(text))
                    bodyType = MailBodyType.Rtf;
            }

            BodyType = bodyType;

            switch (bodyType)
            {
                case MailBodyType.Html:
                    Body = text;
                    if (comments != null)
                    {
                        // Line breaks become HTML breaks so the comments keep their layout, and
                        // they are then added at the end of the body.
                        comments = comments.Replace(Environment.NewLine, "<br />");

                        Body = InsertBodyHtml(builder =>
                        {
                            builder.Append(comments);
                            builder.Append("<br />");
                        }, true);
                    }
                    break;

                case MailBodyType.Rtf:
                    Body = text;
                    if (comments != null)
                    {
                        comments += Environment.NewLine;

                        Body = InsertBodyRtf(comments);
                    }
                    break;

                default:
                    // For plain text the comments are appended with no separator, and a null
                    // comments value adds nothing.
                    Body = text + comments;
                    break;
            }
        }

        /// <summary>
        /// Converts the body to HTML, or uses an empty string if conversion fails, and inserts the
        /// builder's content inside the body element. Example: for
        /// "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;", the opening tag ends at 11 and
        /// "&lt;/body&gt;" starts at 14, so with insertInEnd the new line and content go in at 14,
        /// right after "Hi".
        /// </summary>
        protected string InsertBodyHtml(Action<System.Text.StringBuilder> appendHtml, bool insertInEnd = true)
        {
            var converted = MailBodyTypeConverter.Convert(this, MailBodyType.Html);
            String html = converted.IsSuccessed ? converted.Body : String.Empty;

            var builder = new System.Text.StringBuilder();

            int bodyIndex = html.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);
            if (bodyIndex >= 0)
                bodyIndex = html.IndexOf(">", bodyIndex);
            if (bodyIndex < -1)
                bodyIndex = -1;

            // With no body element the result is wrapped in a new html and body pair; otherwise
            // the inserted content starts on a new line.
            if (bodyIndex < 0)
                builder.Append("<html><body>");
            else
                builder.AppendLine();

            appendHtml(builder);

            if (bodyIndex < 0)
            {
                // GetText returns an empty string for HTML bodies, so an HTML body with no body
                // tag is appended as is.
                builder.Append(BodyType == MailBodyType.Html ? Body : GetText());
                builder.Append("</body></html>");
                return builder.ToString();
            }

            int endBodyIndex = html.IndexOf("</body>", StringComparison.InvariantCultureIgnoreCase);
            // Without insertInEnd, or when no closing tag is found, the content goes straight
            // after the ">" of the opening body tag.
            int index = (insertInEnd && endBodyIndex > 0) ? endBodyIndex : bodyIndex + 1;
            return html.Insert(index, builder.ToString());
        }

        /// <summary>
        /// Converts the body to RTF, or uses an empty string if conversion fails, and inserts the
        /// escaped text just before the final closing brace. Example: "{\rtf1 abc}" has length 11,
        /// so the text goes in at index 10. Blank text, or RTF that does not end in "}", returns
        /// the converted body unchanged.
        /// </summary>
        protected string InsertBodyRtf(String appendRtf)
        {
            var converted = MailBodyTypeConverter.Convert(this, MailBodyType.Rtf);
            String rtf = converted.IsSuccessed ? converted.Body : String.Empty;

            if (!String.IsNullOrWhiteSpace(appendRtf))
            {
                if (rtf.Length > 4 && rtf[rtf.Length - 1] == '}')
                {
                    String str = RtfHtmlManager.GetRtfUnicodeEscapedString(appendRtf);

                    return rtf.Insert(rtf.Length - 1, str);
                }
            }

            return rtf;
        }

        /// <summary>
        /// Plain text is returned as is and RTF is reduced to its text through a Windows Forms
        /// RichTextBox, which is disposed right after.
        /// </summary>
        private string GetText()
        {
            if (String.IsNullOrEmpty(Body))
                return String.Empty;

            switch (BodyType)
            {
                case MailBodyType.Text:
                    return Body;

                case MailBodyType.Rtf:
                    using (var rt = new System.Windows.Forms.RichTextBox { Rtf = Body })
                    {
                        return rt.Text;
                    }

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// The supplied text is put in front of the body converted to plain text, or in front of an
        /// empty string if conversion fails.
        /// </summary>
        protected string InsertBodyText(Action<System.Text.StringBuilder> appendText)
        {
            var converted = MailBodyTypeConverter.Convert(this, MailBodyType.Text);
            String text = converted.IsSuccessed ? converted.Body : String.Empty;

            var builder = new System.Text.StringBuilder();

            appendText(builder);
            builder.Append(text);

            return builder.ToString();
        }

        /// <summary>
        /// The subject is what error messages show when they are formatted with the item.
        /// </summary>
        public override String ToString()
        {
            return Subject;
        }

        /// <summary>
        /// A null field returns false with value null, and no lookup is made.
        /// </summary>
        public bool TryGetValue(MailField field, out object value)
        {
            value = null;
            return field != null && field.TryGetValue(this, out value);
        }

        public bool TryGetStringValue(MailField field, out String value)
        {
            value = null;
            return field != null && field.TryGetStringValue(this, out value);
        }        
    }
}
