/*
 * Update providers choose which messages to change and return them. The read-date provider sets
 * read dates from a set of message uids.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Mail
{
	public abstract class MailUpdateProvider
	{
		public abstract MailMessage[] Update(IEnumerable<MailMessage> messages);
	}

	internal class MailReadDateUpdateProvider : MailUpdateProvider
	{
		private HashSet<int> _uids;
		private bool _alreadyUpdated;

		public MailReadDateUpdateProvider(int[] uids, bool alreadyUpdated)
		{
			if (uids != null && uids.Length > 0)
				_uids = new HashSet<int>(uids);
			_alreadyUpdated = alreadyUpdated;
		}

		/// <summary>
		/// Returns null when no uids were given. With alreadyUpdated, it returns the listed
		/// messages unchanged. Otherwise a listed read message gets ReadDate null and an unlisted
		/// unread message gets the local current time; all other messages are left out.
		/// </summary>
		public override MailMessage[] Update(IEnumerable<MailMessage> messages)
		{
			if (_uids == null)
				return null;
			List<MailMessage> updates = new List<MailMessage>();
			if (_alreadyUpdated)
			{
				foreach (MailMessage message in messages)
					if (_uids.Contains(message.Uid))
						updates.Add(message);
			}
			else
			{
				foreach (MailMessage message in messages)
					if (_uids.Contains(message.Uid))
					{
						if (message.IsRead)
						{
							message.ReadDate = null;
							updates.Add(message);
						}
					}
					else if (!message.IsRead)
					{
						message.ReadDate = DateTime.Now;
						updates.Add(message);
					}
			}
			return updates.ToArray();
		}
	}
}
