/*
 * Base event data for a newly arrived mail item. The constructor snapshots the subject, sent date,
 * attachment counts and read state from the server record, and keeps the item's numeric key in _id
 * for subclasses that load the full item later.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Mail
{
	public abstract class NewMailItemEventArgs : EventArgs
	{
		/// <summary>
		/// The field is internal and mutable because derived classes negate it after a failed load,
		/// which stops any further fetch attempts.
		/// </summary>
		internal int _id;

		public ServerConnection Connection { get; }
		public abstract MailAddress From { get; }
		public string Subject => _subject;
		public DateTime SentDate => _sentDate;
		public bool IsRead => _isRead;
		public int AttachmentCount => _attachmentCount;
		public int VisibleAttachmentCount => _visibleAttachmentCount;

		private string _subject;
		private DateTime _sentDate;
		private int _attachmentCount;
		private int _visibleAttachmentCount;
		private bool _isRead;

		internal NewMailItemEventArgs(ServerConnection connection, Data.Mail.MailItem messageData)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_id = ((PrimaryKey)messageData.Key).Id;

			_subject = messageData.Subject;
			// .Value throws if the server record has no sent date.
			_sentDate = messageData.SentDate.Value;
			_attachmentCount = messageData.AttachmentCount;
			_visibleAttachmentCount = messageData.VisibleAttachmentCount;
			// Any present read date, whatever its value, marks the item as read.
			_isRead = messageData.ReadDate != null;
		}
	}
}
