// Stand-in for Chilkat .NET (Chilkat.Email): an email held as a MimeKit MimeMessage, with the
// members EmailExchange calls. "Attachments" are the parts marked as attachments; "related items"
// are the parts of a multipart/related beside its root (the images an HTML body shows).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MimeKit;
using MimeKit.Utils;

namespace Chilkat
{
    public class Email
    {
        private MimeMessage _message;
        private BodyBuilder _builder;
        private bool _bodyChanged;
        private string _fromName;
        private string _fromAddress;

        // Attachments as the server's body structure lists them, for emails fetched as headers.
        internal List<BodyPartBasic> HeaderAttachments;

        internal uint Uid;

        public Email()
        {
            _message = new MimeMessage();
        }

        internal Email(MimeMessage message, uint uid)
        {
            _message = message;
            Uid = uid;
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            _fromName = from?.Name;
            _fromAddress = from?.Address;
        }

        internal MimeMessage GetMimeMessage()
        {
            if (_bodyChanged)
            {
                _message.Body = _builder.ToMessageBody();
                _bodyChanged = false;
            }
            return _message;
        }

        private BodyBuilder Builder
        {
            get
            {
                _bodyChanged = true;
                return _builder ?? (_builder = new BodyBuilder());
            }
        }

        #region Header

        public string Subject
        {
            get => _message.Subject ?? string.Empty;
            set => _message.Subject = value;
        }

        public string FromAddress
        {
            get => _fromAddress ?? string.Empty;
            set
            {
                _fromAddress = value;
                SetFrom();
            }
        }

        public string FromName
        {
            get => _fromName ?? string.Empty;
            set
            {
                _fromName = value;
                SetFrom();
            }
        }

        private void SetFrom()
        {
            _message.From.Clear();
            if (!string.IsNullOrEmpty(_fromAddress))
            {
                _message.From.Add(new MailboxAddress(_fromName ?? string.Empty, _fromAddress));
            }
        }

        public DateTime LocalDate
        {
            get => _message.Date.LocalDateTime;
            set
            {
                if (value != DateTime.MinValue && value != DateTime.MaxValue)
                {
                    _message.Date = new DateTimeOffset(value);
                }
            }
        }

        public int NumTo => _message.To.Mailboxes.Count();

        public int NumCC => _message.Cc.Mailboxes.Count();

        public string GetToAddr(int index) => _message.To.Mailboxes.ElementAt(index).Address;

        public string GetToName(int index) => _message.To.Mailboxes.ElementAt(index).Name ?? string.Empty;

        public string GetCcAddr(int index) => _message.Cc.Mailboxes.ElementAt(index).Address;

        public string GetCcName(int index) => _message.Cc.Mailboxes.ElementAt(index).Name ?? string.Empty;

        public bool AddTo(string friendlyName, string emailAddress)
        {
            _message.To.Add(new MailboxAddress(friendlyName ?? string.Empty, emailAddress));
            return true;
        }

        public bool AddCC(string friendlyName, string emailAddress)
        {
            _message.Cc.Add(new MailboxAddress(friendlyName ?? string.Empty, emailAddress));
            return true;
        }

        /// <summary>
        /// Chilkat returns -1 when an email carries no IMAP UID, but this stub casts the stored
        /// Uid, so an email made with the public constructor gives 0.
        /// </summary>
        public int GetImapUid() => (int)Uid;

        #endregion

        #region Bodies

        public string Body
        {
            get => GetMimeMessage().TextBody ?? GetMimeMessage().HtmlBody ?? string.Empty;
            set => Builder.TextBody = value;
        }

        public bool HasHtmlBody() => GetMimeMessage().HtmlBody != null;

        public string GetHtmlBody() => GetMimeMessage().HtmlBody;

        public bool HasPlainTextBody() => GetMimeMessage().TextBody != null;

        public string GetPlainTextBody() => GetMimeMessage().TextBody;

        public void SetHtmlBody(string html)
        {
            Builder.HtmlBody = html;
        }

        #endregion

        #region Related items (images of the HTML body)

        private List<MimePart> RelatedItems
        {
            get
            {
                var items = new List<MimePart>();
                CollectRelated(GetMimeMessage().Body, items);
                return items;
            }
        }

        private static void CollectRelated(MimeEntity entity, List<MimePart> items)
        {
            if (entity is MultipartRelated related)
            {
                MimeEntity root = related.Root;
                foreach (MimeEntity child in related)
                {
                    if (child == root)
                    {
                        CollectRelated(child, items);
                    }
                    else if (child is MimePart part && !part.IsAttachment)
                    {
                        items.Add(part);
                    }
                }
            }
            else if (entity is Multipart multipart)
            {
                foreach (MimeEntity child in multipart)
                {
                    CollectRelated(child, items);
                }
            }
        }

        public int NumRelatedItems => RelatedItems.Count;

        public string GetRelatedContentType(int index) => RelatedItems[index].ContentType.MimeType.ToLowerInvariant();

        public string GetRelatedContentID(int index) => RelatedItems[index].ContentId ?? string.Empty;

        public string GetRelatedFilename(int index)
        {
            MimePart part = RelatedItems[index];
            return part.FileName ?? part.ContentLocation?.ToString() ?? string.Empty;
        }

        public byte[] GetRelatedData(int index) => GetData(RelatedItems[index]);

        /// <summary>Adds the file as an item of the HTML body; returns its Content-ID.</summary>
        public string AddRelatedFile(string path)
        {
            MimeEntity resource = Builder.LinkedResources.Add(path);
            resource.ContentId = MimeUtils.GenerateMessageId();
            return resource.ContentId;
        }

        #endregion

        #region Attachments

        private List<MimeEntity> Attachments => GetMimeMessage().Attachments.ToList();

        public int NumAttachments => Attachments.Count;

        public string GetAttachmentContentType(int index) => Attachments[index].ContentType.MimeType.ToLowerInvariant();

        public string GetAttachmentContentID(int index) => Attachments[index].ContentId ?? string.Empty;

        public string GetAttachmentFilename(int index) => GetFileName(Attachments[index]) ?? string.Empty;

        public void SetAttachmentFilename(int index, string fileName)
        {
            MimeEntity entity = Attachments[index];
            if (entity is MimePart part)
            {
                part.FileName = fileName;
            }
            else
            {
                (entity.ContentDisposition ?? (entity.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment))).FileName = fileName;
            }
        }

        public byte[] GetAttachmentData(int index) => GetData(Attachments[index]);

        public int GetAttachmentSize(int index) => GetData(Attachments[index]).Length;

        public bool SaveAttachedFile(int index, string directory)
        {
            string fileName = GetFileName(Attachments[index]);
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            File.WriteAllBytes(Path.Combine(directory, fileName), GetData(Attachments[index]));
            return true;
        }

        /// <summary>Attaches the file; returns its content type.</summary>
        public string AddFileAttachment(string path)
        {
            return Builder.Attachments.Add(path).ContentType.MimeType;
        }

        #endregion

        internal static string GetFileName(MimeEntity entity)
        {
            return entity is MimePart part ? part.FileName : entity.ContentDisposition?.FileName;
        }

        internal static byte[] GetData(MimeEntity entity)
        {
            using (var stream = new MemoryStream())
            {
                if (entity is MimePart part)
                {
                    part.Content?.DecodeTo(stream);
                }
                else if (entity is MessagePart messagePart)
                {
                    messagePart.Message?.WriteTo(stream);
                }
                else
                {
                    entity.WriteTo(stream);
                }
                return stream.ToArray();
            }
        }
    }
}
