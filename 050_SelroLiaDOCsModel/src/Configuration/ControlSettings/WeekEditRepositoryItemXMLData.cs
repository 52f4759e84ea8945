using System.ComponentModel;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>Настройки контола выбора недели</summary>
    public class WeekEditRepositoryItemXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public WeekEditRepositoryItemXMLData()
        {
            // Defaults to true, matching its DefaultValue, so only false is written to XML.
            UseStartOfWeek = true;
        }

        /// <summary>
        /// Инвертировать выбор, При выборе начала недели, будет вставляться конец и наоборот
        /// </summary>
        [DefaultValue(true)]
        public bool UseStartOfWeek { get; set; }
    }
}
