/*
 * Time trigger that first fires at StartTime and then once per Interval after each run. The
 * interval is serialized to XML as a Ticks attribute, while Interval itself is ignored by the
 * serializer. Name builds a readable label from the nonzero day, hour, minute and second parts of
 * the interval. MessageRecipient pairs a recipient kind with the text that send-message actions
 * resolve into mail addresses.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Notification.ServerTasks.Triggers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
    public class RegularTimeTrigger : TimeTrigger
    {
        public static readonly TimeSpan MinTaskInterval = TimeSpan.FromMinutes(5);

        public RegularTimeTrigger()
            : base()
        {
            // Defaults give a trigger that starts now and repeats hourly until the XML attributes
            // overwrite them.
            this.StartTime = DateTime.Now;
            this.Interval = TimeSpan.FromHours(1);
        }

        [XmlIgnore]
        public TimeSpan Interval { get; set; }

        [XmlAttribute]
        public long Ticks
        {
            get => this.Interval.Ticks;
            set
            {
                var timeSpan = TimeSpan.FromTicks(value);
                // Rebuilding from whole days, hours, minutes and seconds drops any fraction of a
                // second, so 15,000,000 ticks (1.5 s) become an interval of 1 s.
                this.Interval = new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
        }

        public override string Name
        {
            get
            {
                var timeParts = new System.Collections.Generic.List<string>();
                if (this.Interval.Days > 0)
                {
                    timeParts.Add(DateTimeParameterOffsetExtensions.GetDateUnitString(this.Interval.Days, Texts.DaysSingular, Texts.DaysPlural, Texts.DaysGenitive));
                }
                if (this.Interval.Hours > 0)
                {
                    timeParts.Add(string.Format(Texts.HoursShort, this.Interval.Hours));
                }
                if (this.Interval.Minutes > 0)
                {
                    timeParts.Add(string.Format(Texts.MinutesShort, this.Interval.Minutes));
                }
                if (this.Interval.Seconds > 0)
                {
                    timeParts.Add(string.Format(Texts.SecondsShort, this.Interval.Seconds));
                }
                // An interval of 1 day 2 hours gives two parts joined by a comma; an interval
                // under one second yields no parts and an empty string in the label.
                var inLine = string.Join(", ", timeParts);
                return string.Format(Texts.RegularTimeTriggerName, inLine);
            }
        }

        public override DateTime GetExecuteTime(DateTime lastExecuteTime)
        {
            // A first run (MinValue) or a start time still in the future uses StartTime; otherwise
            // the last run plus the interval, so 10:00 with a 1 h interval gives 11:00.
            if (lastExecuteTime == DateTime.MinValue || this.StartTime > DateTime.Now)
            {
                return this.StartTime;
            }
            return lastExecuteTime.Add(this.Interval);
        }
    }

    /// <summary>
    /// RecipientType decides how Value is read: as an e-mail address, a user or group id, or a
    /// formula.
    /// </summary>
    public class MessageRecipient
    {
        public MessageRecipientType RecipientType { get; set; }

        public string Value { get; set; }
    }
}
