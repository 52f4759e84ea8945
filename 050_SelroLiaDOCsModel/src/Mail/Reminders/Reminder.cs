/*
 * Base for a mail reminder that holds a date, text and id, and stores itself through the
 * connection's mail server. Subclasses supply the reminded object and build the ReminderData that
 * Save sends. The id the server returns replaces the current one, so a reminder with id 0 stops
 * being new after Save. Delete and DeleteAsync use the current id.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail.Reminders
{
    public abstract class Reminder
    {
        #region Свойства
        public abstract object Object { get; }
        #endregion

        #region Методы
        /// <summary>
        /// Called on every Save; whatever it returns is what gets stored.
        /// </summary>
        protected abstract ReminderData GetData();
        #endregion

        #region Конструкторы

        protected Reminder() { }

        /// <summary>
        /// Takes date, text and id from stored data, so a loaded reminder with a nonzero id is not
        /// new.
        /// </summary>
        protected Reminder(ServerConnection connection, ReminderData data)
            : this(connection)
        {
            Date = data.Date;
            Text = data.Text;
            Id = data.Id;
        }

        protected Reminder(ServerConnection connection)
        {
            Connection = connection;
        }
        #endregion

        public ServerConnection Connection { get; private set; }

        public int Id { get; private set; }

        public bool IsNew
        {
            get { return Id == 0; }
        }

        public DateTime Date { get; set; }

        public string Text { get; set; }

        public void Save()
        {
            ReminderData data = GetData();
            // Overwrites Id with the server's result, even on an already saved reminder.
            Id = Connection.MailServer.SaveReminder(data);
        }

        public bool Delete()
        {
            return Connection.MailServer.DeleteReminder(Id);
        }

        public ValueTask<bool> DeleteAsync()
        {
            return Connection.MailServer.DeleteReminderAsync(Id);
        }

        public override string ToString()
        {
            if (Object != null)
                return Object.ToString();
            return base.ToString();
        }

        public override bool Equals(object obj)
        {
            // Object and Connection are not compared, and neither is the runtime subclass.
            Reminder other = obj as Reminder;
            if (other == null)
                return false;
            return Id == other.Id &&
                Date == other.Date &&
                Text == other.Text;
        }

        public static bool operator ==(Reminder r1, Reminder r2)
        {
            // Also catches both operands being null.
            if (ReferenceEquals(r1, r2))
                return true;

            if (ReferenceEquals(r1, null) || ReferenceEquals(r2, null))
                return false;

            return r1.Equals(r2);
        }

        public static bool operator !=(Reminder r1, Reminder r2)
        {
            return !(r1 == r2);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal reminders hash alike; null text adds
            // 0.
            return Id.GetHashCode() ^ Date.GetHashCode() ^ (Text != null ? Text.GetHashCode() : 0);
        }
    }
}
