/*
 * Identifies a reminder watch by user id alone, so keys with equal UserId compare equal and hash
 * alike, e.g. two keys for user 7 both hash to 7.
 */
using System;

using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.DatabaseObjects;


namespace SelroLia.DOCs.Server.Mail
{
	public class ReminderWatchKey : WatchKey
	{
		public ReminderWatchKey(int userId)
		{
			UserId = userId;
		}

		public int UserId { get; }

		public override int GetHashCode()
		{
			return UserId;
		}

		public override bool Equals(object obj)
		{
			ReminderWatchKey key = obj as ReminderWatchKey;

			// Objects that are not a ReminderWatchKey, including null, fall back to base WatchKey
			// equality instead of returning false.
			if ((object)key == null)
			{
				return base.Equals(obj);
			}

			return key.UserId == this.UserId;
		}

		public override string ToString()
		{
			return UserId.ToString();
		}
	}
}
