/*
 * Keeps the user's reminders loaded from the server plus the subset already due, raising
 * RemindersToShowChanged after each load. WaitRemindThread is a loop meant to run on its own
 * thread: it reloads, then waits until the next reminder falls due or OnReminderChanged signals
 * the AutoResetEvent. Both lists are replaced with new instances on each load, never changed in
 * place. The loop ends on a ConcurrencyException or when the connection reports a normal shutdown
 * after a wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC;

namespace SelroLia.DOCs.Model.Mail.Reminders
{
	public class ReminderManager : IDisposable
	{
		public List<Reminder> Reminders { get; private set; } = new List<Reminder>();

		public List<Reminder> RemindersToShow { get; private set; } = new List<Reminder>();

		public event EventHandler<EventArgs> RemindersToShowChanged;

		internal ReminderManager(ServerConnection connection)
		{
			_connection = connection;
		}

		public ReferenceObjectReminder GetReminder(ReferenceObject refObj)
		{
			var data = _connection.MailServer.GetReminderForReferenceObject(refObj.Reference.Id, refObj.SystemFields.Id, null);

			return data != null ? new ReferenceObjectReminder(_connection, data) : null;
		}

		public MailItemReminder GetReminder(MailItem mailItem)
		{
			var data = _connection.MailServer.GetReminderForMailItem(mailItem.GlobalId, null);

			return data != null ? new MailItemReminder(_connection, data) : null;
		}

		private void RaiseRemindersToShowChanged()
		{
			RemindersToShowChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void OnReminderChanged()
		{
			// Wakes the waiting loop early so it reloads at once; AutoResetEvent releases one wait
			// per Set.
			_remindersChangedEvent.Set();
		}

		public void WaitRemindThread(object state)
		{
			while (true)
			{
				TimeSpan waitNextReminderInterval;

				try
				{
					Reminders = LoadReminders();
					// Due means a Date at or before _lastLoadTime, which LoadReminders set when
					// this load began.
					RemindersToShow = Reminders.Where(r => r.Date <= _lastLoadTime).ToList();
					RaiseRemindersToShowChanged();

					waitNextReminderInterval = GetWaitNextReminderInterval();
				}
				catch (ConcurrencyException)
				{
					// A ConcurrencyException stops the loop for good; any other failure retries
					// after two minutes.
					break;
				}
				catch
				{
					waitNextReminderInterval = TimeSpan.FromMinutes(2);
				}

				// True means OnReminderChanged signalled; false means the interval ran out. Both
				// paths stop on a normal shutdown and otherwise reload.
				if (_remindersChangedEvent.WaitOne(waitNextReminderInterval, false))
				{
					if (_connection.NormalShutdown)
						break;

					if (!_connection.IsConnected)
						continue;
				}
				else
				{
					if (_connection.NormalShutdown)
						break;
				}
			}
		}

		private List<Reminder> LoadReminders()
		{
			_lastLoadTime = DateTime.Now;

			var reminderDatas = _connection.MailRemindersServer.GetReminders(_connection.ConnectionParameters.ToServerParameters(_connection), null);
			var result = new List<Reminder>();

			foreach (var reminderData in reminderDatas)
			{
				// Item types other than these two are skipped without error.
				switch (reminderData.ItemType)
				{
					case ReminderItemType.MailItem:
						result.Add(new MailItemReminder(_connection, (MailItemReminderData)reminderData));
						break;

					case ReminderItemType.ReferenceObject:
						result.Add(new ReferenceObjectReminder(_connection, (ReferenceObjectReminderData)reminderData));
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Reminders dated after the last load decide the wait. None gives 5 minutes; a reminder 90
		/// seconds away gives 90 seconds; one already past gives zero, so the loop reloads at once.
		/// </summary>
		private TimeSpan GetWaitNextReminderInterval()
		{
			var rs = Reminders.Where(r => r.Date > _lastLoadTime);

			if (!rs.Any())
				return TimeSpan.FromMinutes(5);

			var interval = rs.Min(r => r.Date) - DateTime.Now;

			if (interval.Ticks <= 0)
				return TimeSpan.Zero;

			// The wait is capped at int.MaxValue ticks, about 214.7 seconds, so a distant reminder
			// still causes a reload every few minutes.
			if (interval.Ticks > int.MaxValue)
				return new TimeSpan(int.MaxValue);

			return interval;
		}

		public void Dispose()
		{
			_remindersChangedEvent.Dispose();
			GC.SuppressFinalize(this);
		}

		private readonly ServerConnection _connection;
		private readonly AutoResetEvent _remindersChangedEvent = new AutoResetEvent(false);
		/// <summary>
		/// Stays MinValue until the first load, so nothing counts as due before then.
		/// </summary>
		private DateTime _lastLoadTime = DateTime.MinValue;
	}
}
