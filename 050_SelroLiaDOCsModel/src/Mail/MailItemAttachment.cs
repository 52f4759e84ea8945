/*
 * Represents an attachment that points to another mail item, either a message or a task, by its
 * global id. Built around a live item, it is loaded at once. Built from server data, the Item
 * getter fetches the message or task on first access and caches the outcome, even a null one. Only
 * the id is sent back to the server.
 */
using System;
using Data = SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Mail
{
    public class MailItemAttachment : Attachment
    {
        private ServerConnection _connection;
        private MailItem _item;
        private String _subject;
        private Data.Mail.MailItemType _type;
        private bool _isLoaded;

        public MailItemAttachment(MailItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            _connection = item.Account.Connection;

            // The id comes from the item's GlobalId, so an unsaved item gives 0. FillItemData then
            // treats the attachment as a new local one and gives it a fresh GUID.
            Id = item.GlobalId;
            _item = item;
            _type = item.ItemType;

            _subject = item.Subject;

            _isLoaded = true;
        }

        internal MailItemAttachment(ServerConnection connection, Data.Mail.MailItemAttachment itemAttachment) : base(itemAttachment)
        {
            _connection = connection;

            _subject = itemAttachment.Subject;
            _type = itemAttachment.ItemType;
        }

        public MailItem Item
        {
            get
            {
                if (_isLoaded)
                    return _item;

                // Tasks are first looked up among the account's tasks and fetched from the server
                // only if not found. Messages are always fetched and placed in the inbox. Any
                // other type leaves the item null.
                switch (_type)
                {
                    case Data.Mail.MailItemType.Message:
                        var messageResult = RequestProcessor.Handle(_connection.MailServer.GetAttachedMessage(Id, false, null));
                        if (messageResult.Value != null)
                            _item = new MailMessage(_connection.Mail.DOCsAccount.Inbox, messageResult.Value);
                        break;

                    case Data.Mail.MailItemType.Task:
                        _item = _connection.Mail.DOCsAccount.FindTask(Id);
                        if (_item == null)
                        {
                            var taskResult = RequestProcessor.Handle(_connection.MailServer.GetAttachedTask(Id, false, null));
                            if (taskResult.Value != null)
                                _item = new MailTask(_connection.Mail.DOCsAccount, taskResult.Value) { IsAttachment = true };
                        }
                        break;
                }

                // The flag is set even when nothing was found, so a failed lookup is not retried.
                _isLoaded = true;
                return _item;
            }
        }

        public override String Name
        {
            get { return _subject; }
        }

        public override bool IsMessage
        {
            get { return _type == Data.Mail.MailItemType.Message; }
        }

        public override bool IsTask
        {
            get { return _type == Data.Mail.MailItemType.Task; }
        }

        internal override SelroLia.DOCs.Data.Mail.Attachment ToServerAttachment()
        {
            var data = new SelroLia.DOCs.Data.Mail.MailItemAttachment();
            data.Key = new Data.PrimaryKey { Id = Id };
            return data;
        }
    }
}
