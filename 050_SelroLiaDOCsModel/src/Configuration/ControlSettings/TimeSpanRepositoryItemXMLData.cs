using System.ComponentModel;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>Дата/время</summary>
    public class TimeSpanRepositoryItemXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public TimeSpanRepositoryItemXMLData()
        {
            // Every time component is shown by default, matching the DefaultValue(true)
            // attributes.
            ShowYears = true;
            ShowMonths = true;
            ShowDays = true;
            ShowHours = true;
            ShowMinutes = true;
            ShowSeconds = true;
        }

        /// <summary> Год </summary>
        [DefaultValue(true)]
        public bool ShowYears { get; set; }

        /// <summary> Месяц </summary>
        [DefaultValue(true)]
        public bool ShowMonths { get; set; }

        /// <summary> День </summary>
        [DefaultValue(true)]
        public bool ShowDays { get; set; }

        /// <summary> Часы </summary>
        [DefaultValue(true)]
        public bool ShowHours { get; set; }

        /// <summary> Минуты </summary>
        [DefaultValue(true)]
        public bool ShowMinutes { get; set; }

        /// <summary> Секунды </summary>
        [DefaultValue(true)]
        public bool ShowSeconds { get; set; }
    }
}
