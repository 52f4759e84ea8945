/*
 * Event data for a new mail message. It takes the sender from the message's From address and loads
 * the full MailMessage on demand. GetMessage fetches the message once, under a lock, and caches
 * it. When a message is supplied through the first constructor, no fetch happens at all.
 */
using System;

using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Mail
{
	public class NewMessageEventArgs : NewMailItemEventArgs
	{
		public int FolderId { get; }
		public int AccountId { get; }

		private readonly object _syncRoot = new object();

		private readonly MailAddress _from;
		private MailMessage _message;
		private readonly int _ownerId;

		internal NewMessageEventArgs(ServerConnection connection, Data.Mail.MailMessage messageData, MailMessage message, int ownerId)
			: this(connection, messageData, ownerId)
		{
			_message = message;
		}

		internal NewMessageEventArgs(ServerConnection connection, Data.Mail.MailMessage messageData, int ownerId)
			: base(connection, messageData)
		{
			// Only the first From address is used. When there is none, From stays null.
			var address = messageData.Addresses.Find(a => a.Type == MessageAddressType.From);
			if (address != null)
				_from = MailAddress.Convert(connection, address);

			FolderId = messageData.FolderId;
			AccountId = messageData.AccountId;
			_ownerId = ownerId;
		}

		public override MailAddress From => _from;

		public MailMessage GetMessage()
		{
			lock (_syncRoot)
			{
				// A positive _id means no load has been tried yet. If the server returns nothing,
				// or the folder cannot be found locally, _id is negated (for example 42 becomes
				// -42), so later calls return null without another request.
				if (_message == null && _id > 0)
				{
					var result = RequestProcessor.Handle(Connection.MailServer.GetMessage(_id, FolderId, _ownerId, true), null);
					if (result.Value == null)
						_id = -_id;
					else
					{
						var folder = Connection.Mail.FindFolder(FolderId, AccountId);
						if (folder == null)
							_id = -_id;
						else
							_message = new MailMessage(folder, result.Value);
					}
				}
			}

			return _message;
		}
	}
}
